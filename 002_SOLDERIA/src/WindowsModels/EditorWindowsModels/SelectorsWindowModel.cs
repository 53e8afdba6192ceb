using SOLDERIA.Base;
using SOLDERIA.Models;

namespace SOLDERIA.WindowsModels.EditorWindowsModels
{
    /// <summary>
    /// Carries the node whose selectors are being edited.
    /// </summary>
    public class SelectorsWindowModel : BaseViewModel
    {
        public DeviceNode Node { get; set; }
    }
}
