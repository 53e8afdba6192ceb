/*
 * Translates a stored display-format code into the parameter type used to show and edit a value.
 * Codes 0 to 24 each have a fixed type, several codes share one type, and any other code becomes
 * UNKNOWN.
 */
using SOLDERIA.Models;
using SOLDERIA.Enums;

namespace SOLDERIA.Mappers
{
    public static class InternalDataTypeMapper
    {
        /// <summary>
        /// interni metoda, pro detekci typu zobrazeni
        /// </summary>
        /// <param name="DisplayFormatValue">hodnota ulozene v db pro displayformat </param>
        /// <returns></returns>
        public static ParamTypeEnum DisplayFormatToParamType(int DisplayFormatValue)
        {
            // Codes 8, 9 and 16 map to NOT_SUPPORTED rather than UNKNOWN, which keeps them apart
            // from unrecognised codes: 9 gives NOT_SUPPORTED, while 25 or -1 gives UNKNOWN.
            switch (DisplayFormatValue)
            {
                // Float comes from 1, 4, 10, 18 and 19; int from 2, 5, 6, 7, 13 and 14; string
                // from 3, 20, 21 and 22; timestamp from 11, 12, 15, 17, 23 and 24. Only 0 yields
                // T_LIST.
                case 0:
                    return ParamTypeEnum.T_LIST;
                case 1:
                    return ParamTypeEnum.T_FLOAT;
                case 2:
                    return ParamTypeEnum.T_INT;
                case 3:
                    return ParamTypeEnum.T_STRING;
                case 4:
                    return ParamTypeEnum.T_FLOAT;
                case 5:
                    return ParamTypeEnum.T_INT;
                case 6:
                    return ParamTypeEnum.T_INT;
                case 7:
                    return ParamTypeEnum.T_INT;
                case 8:
                    return ParamTypeEnum.NOT_SUPPORTED;
                case 9:
                    return ParamTypeEnum.NOT_SUPPORTED;
                case 10:
                    return ParamTypeEnum.T_FLOAT;
                case 11:
                    return ParamTypeEnum.TIMESTAMP;
                case 12:
                    return ParamTypeEnum.TIMESTAMP;
                case 13:
                    return ParamTypeEnum.T_INT;
                case 14:
                    return ParamTypeEnum.T_INT;
                case 15:
                    return ParamTypeEnum.TIMESTAMP;
                case 16:
                    return ParamTypeEnum.NOT_SUPPORTED;
                case 17:
                    return ParamTypeEnum.TIMESTAMP;
                case 18:
                    return ParamTypeEnum.T_FLOAT;
                case 19:
                    return ParamTypeEnum.T_FLOAT;
                case 20:
                    return ParamTypeEnum.T_STRING;
                case 21:
                    return ParamTypeEnum.T_STRING;
                case 22:
                    return ParamTypeEnum.T_STRING;
                case 23:
                    return ParamTypeEnum.TIMESTAMP;
                case 24:
                    return ParamTypeEnum.TIMESTAMP;

                // Negative codes and codes above 24 land here.
                default:
                    return ParamTypeEnum.UNKNOWN;
            }
        }
    }
}
