/*
 * Lists the device files of one folder for the standard applications window. GetFilesFromFolder
 * fills DeviceFiles from the files of that folder, and the view binds to the list and sets
 * SelectedFile.
 */
using SOLDERIA.Base;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using System.Collections.Generic;
using System.IO;

namespace SOLDERIA.WindowsModels
{
    public class StandardApplicationsWindowModel : BaseViewModel
    {
        private List<DeviceFile> deviceFiles;
        private DeviceFile selectedFile;

        public List<DeviceFile> DeviceFiles
        {
            get
            {
                return deviceFiles;
            }
            set
            {
                deviceFiles = value;
                OnPropertyChanged("DeviceFiles");
            }
        }

        public DeviceFile SelectedFile
        {
            get
            {
                return selectedFile;
            }
            set
            {
                selectedFile = value;
            }
        }

        public bool GetFilesFromFolder(string path)
        {
            try
            {
                // Only files directly in the folder are read, not those in subfolders. Any
                // exception, such as a missing folder, returns false and keeps the previous list.
                string[] allFoundFiles = Directory.GetFiles(path);
                deviceFiles = XMLHelper.GetDeviceFileListFromPathArray(allFoundFiles);
                OnPropertyChanged("DeviceFiles");

            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
