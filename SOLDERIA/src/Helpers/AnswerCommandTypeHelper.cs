/*
 * Classifies protocol commands as get or set, and uses the command-type byte of a device answer to
 * decide whether a command should flip to its partner. CanBeSet tests that byte. IsCommandGet and
 * IsCommandSet classify the enum value. SwitchCommand maps a command to its partner, and
 * SwitchCommandIfNeeded combines all of them. The methods keep no state, so they can be called in
 * any order.
 */
using SOLDERIA.Enums;

namespace SOLDERIA.Helpers
{
    public static class AnswerCommandTypeHelper
    {
        /// <summary>
        ///   // jestli jde o ack/nack
        /// </summary>
        public static readonly byte ACKorNACK = 0xF0;

        public static readonly int ReadSimpleDPAnswer = 0x30;
        public static readonly int ReadExtDPAnswer = 0x70;
        public static readonly int ReadDPGroupAnswer = 0x13;
        public static readonly int ReadDPGroupNACKAnswer = 0x14;
        public static readonly int ReadWriteDomainAnswer = 0xE0;

        /// <summary>
        /// Answer to read/write DP, date time stuff.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static bool CanBeSet(this byte number)
        {

            // Only an exact match with ACKorNACK counts, so every other byte gives false,
            // including the answer codes declared above.
            if (number == ACKorNACK) return true;

            return false;
        }

        public static bool IsCommandSet(this CommandTypeEnum commandToCheck)
        {
            // The get and set groups never overlap: no value is true here and in IsCommandGet.
            // NONE, CMODEM and any value not listed are neither.
            switch (commandToCheck)
            {
                case CommandTypeEnum.NONE: return false;
                case CommandTypeEnum.DATAPOINT: return false;
                case CommandTypeEnum.DATAPOINT_SET: return true;
                case CommandTypeEnum.DOMAIN_STR: return false;
                case CommandTypeEnum.GET_TIME: return false;
                case CommandTypeEnum.SET_TIME: return true;
                case CommandTypeEnum.SET_HDAY: return true;
                case CommandTypeEnum.SET_DTIME: return true;
                case CommandTypeEnum.GET_HDAY: return false;
                case CommandTypeEnum.GET_HTIME: return false;
                case CommandTypeEnum.CMODEM: return false;
                case CommandTypeEnum.GET_CONTROLLER_TYPE: return false;
                case CommandTypeEnum.GET_SOFTWARE_VERSION: return false;
                case CommandTypeEnum.GET_BASIC_LANGUAGE: return false;
                case CommandTypeEnum.SET_BASIC_LANGUAGE: return true;
                case CommandTypeEnum.GET_BAUDRATE_BACNET: return false;
                case CommandTypeEnum.SET_BAUDRATE_BACNET: return true;
                case CommandTypeEnum.GET_ADDRESS_BACNET: return false;
                case CommandTypeEnum.SET_ADDRESS_BACNET: return true;
                case CommandTypeEnum.GET_EXTREAD_SUPPORT: return false;
                default: return false;
            }
        }

        public static bool IsCommandGet(this CommandTypeEnum commandToCheck)
        {
            // A new enum member falls to the default and counts as neither get nor set until it is
            // added both here and in IsCommandSet.
            switch (commandToCheck)
            {
                case CommandTypeEnum.NONE: return false;
                case CommandTypeEnum.DATAPOINT: return true;
                case CommandTypeEnum.DATAPOINT_SET: return false;
                case CommandTypeEnum.DOMAIN_STR: return true;
                case CommandTypeEnum.GET_TIME: return true;
                case CommandTypeEnum.SET_TIME: return false;
                case CommandTypeEnum.SET_HDAY: return false;
                case CommandTypeEnum.SET_DTIME: return false;
                case CommandTypeEnum.GET_HDAY: return true;
                case CommandTypeEnum.GET_HTIME: return true;
                case CommandTypeEnum.CMODEM: return false;
                case CommandTypeEnum.GET_CONTROLLER_TYPE: return true;
                case CommandTypeEnum.GET_SOFTWARE_VERSION: return true;
                case CommandTypeEnum.GET_BASIC_LANGUAGE: return true;
                case CommandTypeEnum.SET_BASIC_LANGUAGE: return false;
                case CommandTypeEnum.GET_BAUDRATE_BACNET: return true;
                case CommandTypeEnum.SET_BAUDRATE_BACNET: return false;
                case CommandTypeEnum.GET_ADDRESS_BACNET: return true;
                case CommandTypeEnum.SET_ADDRESS_BACNET: return false;
                case CommandTypeEnum.GET_EXTREAD_SUPPORT: return true;
                default: return false;
            }
        }

        /// <summary>
        /// For each GET_/SET_ pair that is mapped both ways, applying this twice returns the
        /// original command, e.g. GET_TIME to SET_TIME and back to GET_TIME.
        /// </summary>
        public static CommandTypeEnum SwitchCommand(this CommandTypeEnum sourceCommand)
        {
            // SET_DTIME, CMODEM, GET_CONTROLLER_TYPE, GET_SOFTWARE_VERSION and GET_EXTREAD_SUPPORT
            // map to themselves, and any value not listed becomes NONE.
            switch (sourceCommand)
            {
                case CommandTypeEnum.NONE: return CommandTypeEnum.NONE;
                case CommandTypeEnum.DATAPOINT: return CommandTypeEnum.DATAPOINT_SET;
                case CommandTypeEnum.DATAPOINT_SET: return CommandTypeEnum.DATAPOINT;
                case CommandTypeEnum.DOMAIN_STR: return CommandTypeEnum.DATAPOINT_SET;
                case CommandTypeEnum.GET_TIME: return CommandTypeEnum.SET_TIME;
                case CommandTypeEnum.SET_TIME: return CommandTypeEnum.GET_TIME;
                case CommandTypeEnum.SET_HDAY: return CommandTypeEnum.GET_HDAY;
                case CommandTypeEnum.SET_DTIME: return CommandTypeEnum.SET_DTIME;
                case CommandTypeEnum.GET_HDAY: return CommandTypeEnum.SET_HDAY;
                case CommandTypeEnum.GET_HTIME: return CommandTypeEnum.GET_HDAY;
                case CommandTypeEnum.CMODEM: return CommandTypeEnum.CMODEM;
                case CommandTypeEnum.GET_CONTROLLER_TYPE: return CommandTypeEnum.GET_CONTROLLER_TYPE;
                case CommandTypeEnum.GET_SOFTWARE_VERSION: return CommandTypeEnum.GET_SOFTWARE_VERSION;
                case CommandTypeEnum.GET_BASIC_LANGUAGE: return CommandTypeEnum.SET_BASIC_LANGUAGE;
                case CommandTypeEnum.SET_BASIC_LANGUAGE: return CommandTypeEnum.GET_BASIC_LANGUAGE;
                case CommandTypeEnum.GET_BAUDRATE_BACNET: return CommandTypeEnum.SET_BAUDRATE_BACNET;
                case CommandTypeEnum.SET_BAUDRATE_BACNET: return CommandTypeEnum.GET_BAUDRATE_BACNET;
                case CommandTypeEnum.GET_ADDRESS_BACNET: return CommandTypeEnum.SET_ADDRESS_BACNET;
                case CommandTypeEnum.SET_ADDRESS_BACNET: return CommandTypeEnum.GET_ADDRESS_BACNET;
                case CommandTypeEnum.GET_EXTREAD_SUPPORT: return CommandTypeEnum.GET_EXTREAD_SUPPORT;
                default: return CommandTypeEnum.NONE;
            }
        }

        public static CommandTypeEnum SwitchCommandIfNeeded(this CommandTypeEnum sourceCommand, byte commandTypeByte)
        {
            // GET_HDAY and SET_HDAY skip the flip and are returned unchanged, whatever the answer
            // byte is.
            if (sourceCommand == CommandTypeEnum.GET_HDAY || sourceCommand == CommandTypeEnum.SET_HDAY)
                return sourceCommand;

            // An ACKorNACK byte with a get command flips it to its set partner, e.g. GET_TIME with
            // 0xF0 becomes SET_TIME.
            if (CanBeSet(commandTypeByte) && IsCommandGet(sourceCommand))
                return SwitchCommand(sourceCommand);

            // Any other byte with a set command flips it to its get partner, e.g. SET_TIME with
            // 0x30 becomes GET_TIME.
            if (!CanBeSet(commandTypeByte) && IsCommandSet(sourceCommand))
                return SwitchCommand(sourceCommand);

            // Commands that already match the byte pass through, as do commands that are neither
            // get nor set, such as NONE or CMODEM.
            return sourceCommand;
        }
    }
}
