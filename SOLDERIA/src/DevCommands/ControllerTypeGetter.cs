/*
 * Declares a command type with no members of its own; everything it offers comes from
 * FirmwareCommand.
 */
using SOLDERIA.Devices;
using SOLDERIA.Enums;
using System.Threading;
using System.Windows.Forms;
using SOLDERIA.Helpers;
using SOLDERIA.Models;
using SOLDERIA.Commands;
using Timer = System.Timers.Timer;

namespace SOLDERIA.DevCommands
{
    public class ControllerTypeGetter : FirmwareCommand
    {
    }
}
