/*
 * Defines a view model that adds nothing to BaseViewModel except an empty parameterless
 * constructor.
 */
using SOLDERIA.Base;
using Microsoft.Win32;
using System.Windows;
using SOLDERIA.Windows;
using System.Windows.Controls;

namespace SOLDERIA.WindowsModels
{
    public class DeviceEditorWindowModel : BaseViewModel
    {
        
        public DeviceEditorWindowModel()
        {

        }
       
    }
}
