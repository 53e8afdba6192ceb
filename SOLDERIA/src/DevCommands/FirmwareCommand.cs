/*
 * Base class for the blocking device commands. Each holds a device, a manual-reset event that its
 * Run waits on, and a Timeout flag. Initialize must be called before Run: it creates the event,
 * throws if the device is null and subscribes the subclass's reply handler to the device.
 */
using System;
using SOLDERIA.Devices;
using System.Threading;

namespace SOLDERIA.DevCommands
{
    public class FirmwareCommand
    {
        public bool Timeout;

        protected ManualResetEventSlim mres1;

        public DeviceBase Controller { get; set; }

        protected virtual void ResetState()
        {
            (mres1)?.Dispose();
        }

        protected void Initialize(DeviceBase dbase, DeviceBase.PrepairedDataDelegate function)
        {
            this.Controller = dbase;
            mres1 = new ManualResetEventSlim(false);
            if (Controller == null)
            {
                throw new ApplicationException("No controller");
            }

            Controller.PrepairedDataEvent += function;
        }
    }
}
