/*
 * Device adapter for the ECR400 on a serial port at the given baud rate, with no parity, eight
 * data bits and one stop bit. Each override builds a frame with CommandManagerECR400 and hands it
 * to the base class's message manager, tagged with its command type. Opening and closing the
 * device are delegated to the same manager.
 */
using SOLDERIA.Commands;
using SOLDERIA.Communication;
using SOLDERIA.Enums;
using System;
using System.IO.Ports;


    namespace SOLDERIA.Devices
    {
        public class ECR400Device : DeviceBase
        {
            CommandTranslatorECR translator;
            CommandManagerECR400 commands;
            public ECR400Device(string portName, int baudRate) : base(portName, baudRate, Parity.None, 8, StopBits.One)
            {
                translator = new CommandTranslatorECR();
                commands = new CommandManagerECR400();
            }

            public override void GetTime()
            {
                man.SendMessage(CommandTypeEnum.GET_TIME, DevicesEnum.NONE, commands.GetTime(), false);
            }
            public override void SetTime(DateTime dt)
            {
                man.SendMessage(CommandTypeEnum.SET_TIME, DevicesEnum.NONE, commands.SetTime(dt), false);
            }

            /// <summary>
            /// HolidayProgramElementGetter calls this with the shifted record id as dayzone and the
            /// zone as adress, and they are passed on in that order.
            /// </summary>
            public override void GetHoliday(int dayzone, int adress)
            {
                man.SendMessage(CommandTypeEnum.GET_HDAY, DevicesEnum.NONE, commands.GetHolidayProgramData(dayzone, adress), false);
            }

            /// <summary>
            /// HTimeSetter passes the record id plus 6 as zone, the years already reduced by 2000,
            /// and its zone as adress.
            /// </summary>
            public override void SetHTime(int zone, int y, int m, int d, int y1, int m1, int d1, int adress)
            {
                man.SendMessage(CommandTypeEnum.SET_HDAY, DevicesEnum.NONE, commands.SetHTime(zone, y, m, d, y1, m1, d1, adress), false);
            }

            public override void CloseDevice()
            {
                man.CloseDevice();
            }

            public override bool OpenDevice()
            {
                return man.OpenDevice();
            }

        }
    }
