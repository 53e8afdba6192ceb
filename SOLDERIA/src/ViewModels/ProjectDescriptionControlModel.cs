namespace SOLDERIA.ViewModels
{
    using Base;
    using Helpers;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Class of ProjectDescriptionControlModel.
    /// </summary>
    public class ProjectDescriptionControlModel : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the DeviceFiles.
        /// </summary>
        /// <value>
        /// The DeviceFiles.
        /// </value>
        public List<DeviceFile> DeviceFiles
        {
            get { return deviceFiles; }
            set
            {
                deviceFiles = value;
                OnPropertyChanged("DeviceFiles");
            }
        }
        private List<DeviceFile> deviceFiles;

        /// <summary>
        /// Gets or sets the SelectedFile.
        /// </summary>
        /// <value>
        /// The SelectedFile.
        /// </value>
        public DeviceFile SelectedFile
        {
            get { return selectedFile; }
            set
            {
                selectedFile = value;
                OnPropertyChanged("SelectedFile");
            }
        }
        private DeviceFile selectedFile;

        /// <summary>
        /// Gets or sets open folder.
        /// </summary>
        /// <value>
        /// The SelectedPath.
        /// </value>
        public string SelectedPath
        {
            get { return selectedPath; }
            set
            {
                selectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }
        private string selectedPath;

        /// <summary>
        /// Get files from folder.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>Return true if everything is oky, otherwise returns false.</returns>
        public bool GetFilesFromFolder(string path)
        {
            string[] files;

            // Any failure while listing or parsing the folder, such as a missing permission or a
            // bad path, is reported as false instead of thrown. DeviceFiles keeps its previous
            // value in that case.
            try
            {
                // A folder that does not exist returns false before any file is read, and the
                // current list stays unchanged.
                if (!Directory.Exists(path))
                {
                    return false;
                }

                files = Directory.GetFiles(path);

                // Assigns the field rather than the property, so the change notice on the next
                // line is what tells bindings the list was replaced.
                deviceFiles = XMLHelper.GetDeviceFileListFromPathArray(files);

                OnPropertyChanged("DeviceFiles");
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
