/*
 * Builds a project from the XML file at the given path and passes its device parameter list to
 * XMLHelper.GetDeviceTree with TransMode.NoTranslation; the project itself is neither kept nor
 * returned.
 */
namespace SOLDERIA.Helpers
{
    using SOLDERIA.Communication;
    using SOLDERIA.DevCommands;
    using SOLDERIA.Models;
    using SOLDERIA.Resources;
    using System.Windows;
    using Xceed.Wpf.Toolkit;

    public static class DeviceHelper
    {
        public static void UploadDeviceParameters(string filePath)
        {
            Data.SolderiaProject project = XMLHelper.BuildProjectbyXML(filePath, false);
            XMLHelper.GetDeviceTree(project.DeviceParameters, TransMode.NoTranslation, null, false);
        }
    }
}
