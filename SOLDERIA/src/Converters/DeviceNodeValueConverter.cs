/*
 * Turns a DeviceNode into the text shown for its value, choosing the formatting by ParamType and
 * DisplayFormat. The binding entry Convert and ConvertWithoutUnit both route into one private
 * Convert; they differ only in whether the unit is appended and whether empty-value notes are
 * collected into an EmptyConvertMessage. Conversion can change the node itself: date floats are
 * written back into ParamValue and EditValue, and some list nodes are hidden. ConvertBack only
 * turns timestamp text back into a float. DoubleTryParse is the shared numeric parser, tried first
 * with invariant culture and then with the current culture.
 */
using System;
using System.Linq;
using SOLDERIA.Models;
using System.Windows.Data;
using System.Globalization;
using SOLDERIA.Enums;
using SOLDERIA.Resources;

namespace SOLDERIA.Converters
{
    internal sealed class DeviceNodeValueConverter : IValueConverter
    {
        /// <summary>
        /// Shared conversion behind both public entry points. withUnit controls the unit suffix for
        /// T_FLOAT and T_INT. When messages is given, it receives a note for each node whose value
        /// became empty because it was -1. Returns null when a T_INT value cannot be parsed as an
        /// integer.
        /// </summary>
        object Convert(object value, bool withUnit = true, EmptyConvertMessage messages = null)
        {
            if (value == null)
            {
                return "";
            }

            string resultString = "";
            DeviceNode node = value as DeviceNode;

            // For DATETIME nodes a raw float is replaced in place by the helper's date-time value
            // and copied to EditValue, so the node itself changes. Once ParamValue no longer holds
            // a float, the type check keeps this from repeating on later conversions.
            if (node.DisplayFormat == (int)AttributeDisplayFormat.DATETIME && node.ParamValue != null)
            {

                if (node.ParamValue.GetType() == typeof(float))
                {
                    node.ParamValue = SOLDERIA.Helpers.DataHelper.GetECRDateTimeFromFloat((float)node.ParamValue);
                    node.EditValue = node.ParamValue;
                }
            }

            // This null check comes after the date step because that step may have replaced
            // ParamValue.
            if (node.ParamValue == null)
                return "";

            // Runs for every ParamType: a value whose text parses as the integer -1 becomes empty
            // text. The node name keys the message, so EmptyConvertMessage records it once per
            // name. Text such as -1.0 does not parse as an int and goes on to the switch.
            if (int.TryParse(node.ParamValue.ToString(), out int valueInt))
            {
                if (valueInt == -1)
                {
                    string messageError = string.Format("{0} '{1}' {2}", Resources.Resources.ValueOfParameter, node.Name, Resources.Resources.HasBeenConvertedToEmptyString);
                    if (messages != null)
                        messages.AddMessage(node.Name, messageError);
                    return "";
                }
            }

            // Each case either sets resultString or returns early; early returns skip both the
            // unit suffix and the empty-text fallback at the end.
            switch (node.ParamType)
            {
                case ParamTypeEnum.T_INT:
                    resultString = node.ParamValue.ToString();
                    // The listed strings, in int and float text forms and with either sign, are
                    // shown as NA. The later unit step skips any text that contains NA.
                    if (resultString == "32767" || resultString == "32767.0" || resultString == "-32767" || resultString == "-32767.0")
                        resultString = "NA";
                    else if (resultString == "327")
                        return "NA";
                    else
                    {
                        int temp;
                        // Only the first space-separated word is parsed, so 42 rpm yields 42. A
                        // non-integer word gives null unless the text already is NA.
                        if (int.TryParse(node.ParamValue.ToString().Split(' ')[0], out temp))
                        {
                            resultString = temp.ToString();
                        }
                        else
                        {
                            if (resultString == "NA")
                                return "NA";
                            else
                                resultString = null;
                        }
                    }
                    break;
                case ParamTypeEnum.T_STRING:
                    resultString = node.ParamValue.ToString();
                    if (resultString == "32767" || resultString == "32767.0" || resultString == "-32767" || resultString == "-32767.0")
                        resultString = "NA";
                    else if (resultString == "327.7" || resultString == "327")
                        return "NA";

                    // On RDO, numeric ParamValues get two or one decimals, chosen by DisplayFormat
                    // or by a name containing Software release, formatted in the current culture.
                    // string.Format ignores the pattern when ParamValue is a string, so such text
                    // comes through unchanged. Formats not listed keep the text set above.
                    if (Helpers.RDOHelper.IsRDO())
                    {
                        if (node.DisplayFormat == (int)AttributeDisplayFormat.FOUR_DIGITS_WITH_TWO_SIGNS || (node.Name.Contains("Software release") is true))
                        {
                            resultString = string.Format("{0:0.00}", node.ParamValue);
                        }
                        else if (node.DisplayFormat == (int)AttributeDisplayFormat.ONE_DIGIT_WITH_SIGN)
                        {
                            resultString = string.Format("{0:0.0}", node.ParamValue);
                        }
                        else if (node.DisplayFormat == (int)AttributeDisplayFormat.TWOS_DIGIT_WITH_SIGN || node.DisplayFormat == (int)AttributeDisplayFormat.NO_SIGN)
                        {
                            resultString = string.Format("{0:0.00}", node.ParamValue);
                        }
                    }
                    break;

                // Timestamps keep their ToString text unless it is a listed NA string. Formats
                // other than JUST_DATE fall through to the end, where empty text is replaced by
                // the raw value.
                case ParamTypeEnum.TIMESTAMP:
                    resultString = node.ParamValue.ToString();
                    if (resultString == "32767" || resultString == "32767.0")
                        resultString = "NA";

                    // JUST_DATE keeps only the first space-separated word and turns its colons
                    // into dots, for example a:b c becomes a.b. It returns without a unit.
                    if (node.DisplayFormat == (int)AttributeDisplayFormat.JUST_DATE)
                    {
                        var words = resultString.Split(' ');

                        if (words.Count() > 1)
                            resultString = words[0].Replace(':', '.');

                        return resultString;
                    }

                    break;

                case ParamTypeEnum.T_FLOAT:

                    // A double value on the node with OId 2 returns at once with two decimals in
                    // invariant culture, e.g. 1.5 becomes 1.50, with no unit and no NA mapping.
                    if (node.OId == "2")
                    {
                        if (node.ParamValue is double)
                        {
                            return ((double)node.ParamValue).ToString("0.00", CultureInfo.InvariantCulture);
                        }
                    }

                    // Only the text before the first space is kept, so any unit already in the
                    // value is dropped. 327,7 is listed beside 327.7 to cover a comma decimal
                    // separator.
                    resultString = node.ParamValue.ToString().Split(' ')[0];
                    if (resultString == "32767" || resultString == "32767.0" || resultString == "-32767" || resultString == "-32767.0")
                        resultString = "NA";
                    else if (resultString == "327.7" || resultString == "327,7" || resultString == "327")
                        return "NA";

                    //SHIFT_STOP& CYCLE_TIME
                    if (node.DisplayFormat == (int)AttributeDisplayFormat.TIME)
                    {
                        // Later checks override earlier ones, so a colon wins over a dot and a dot
                        // over a comma. parts stays null when none of them occurs.
                        string[] parts = null;

                        if (resultString.Contains(","))
                            parts = resultString.Split(',');
                        if (resultString.Contains("."))
                            parts = resultString.Split('.');
                        if (resultString.Contains(":"))
                            parts = resultString.Split(':');

                        // OId 9003 renders as hours:minutes, padding the hour on the left and the
                        // minutes on the right: 7.5 gives 07:50 and 7 gives 07:00. With more than
                        // two parts it falls through to numeric formatting.
                        if (node.OId == "9003")
                        {
                            if (parts == null)
                            {
                                if (resultString.Count() == 1)
                                {
                                    resultString = '0' + resultString;
                                }
                                return resultString + ':' + "00";
                            }

                            if (parts.Length == 1)
                            {
                                var hour = parts[0];
                                if (hour.Length == 1)
                                    hour = "0" + hour;

                                return hour + ':' + "00";
                            }


                            if (parts.Length == 2)
                            {
                                var hour = parts[0];
                                var minutes = parts[1];
                                if (hour.Length == 1)
                                    hour = "0" + hour;
                                if (minutes.Length == 1)
                                    minutes = minutes + '0';

                                return hour + ':' + minutes;
                            }
                        }
                        else if (node.OId == "9004")
                        {
                            // OId 9004 renders as minutes.seconds with the same padding, so 3.5
                            // gives 03.50. Text with no separator is returned as is, and any part
                            // count other than two throws.
                            if (parts == null)
                                return resultString;
                            if (parts.Length == 2)
                            {
                                var minutes = parts[0];
                                var seconds = parts[1];
                                if (minutes.Length == 1)
                                    minutes = '0' + minutes;
                                if (seconds.Length == 1)
                                    seconds = seconds + '0';

                                return minutes + '.' + seconds;
                            }
                            else
                            {
                                throw new System.SystemException("Wtf?");
                            }
                        }
                    }

                    // Other TIME OIds and all non-TIME floats arrive here. Parsed values are
                    // formatted with the current culture, so 3 becomes 3.00 when not on RDO.
                    double tempFloat;
                    if (DoubleTryParse(resultString, out tempFloat))
                    {
                        // On RDO the decimals follow DisplayFormat: two for the two-sign,
                        // two-digit, no-sign and zero formats, one for ONE_DIGIT_WITH_SIGN, and
                        // none for any other. For example 12.34 gives 12.3 or 12. Text that does
                        // not parse, such as NA, is left as is.
                        if (Helpers.RDOHelper.IsRDO())
                        {
                            if (node.DisplayFormat == (int)AttributeDisplayFormat.FOUR_DIGITS_WITH_TWO_SIGNS || (node.Name.Contains("Software release") is true))
                            {
                                resultString = string.Format("{0:0.00}", tempFloat);
                            }
                            else if (node.DisplayFormat == (int)AttributeDisplayFormat.ONE_DIGIT_WITH_SIGN)
                            {
                                resultString = string.Format("{0:0.0}", tempFloat);
                            }
                            else if (node.DisplayFormat == (int)AttributeDisplayFormat.TWOS_DIGIT_WITH_SIGN || node.DisplayFormat == (int)AttributeDisplayFormat.NO_SIGN)
                            {
                                resultString = string.Format("{0:0.00}", tempFloat);
                            }
                            else if(node.DisplayFormat == 0)
                            {
                                resultString = string.Format("{0:0.00}", tempFloat);
                            }
                            else
                            {
                                resultString = string.Format("{0:0}", tempFloat);
                            }
                        }
                        else
                        {
                            resultString = string.Format("{0:0.00}", tempFloat);
                        }
                    }

                    break;

                // ParamValue is used as an index. With a NodeCollection list, the entry at that
                // index is shown, and a value that cannot be converted to an int is returned as
                // its own text.
                case ParamTypeEnum.T_LIST:
                    if (node.NodeCollection != null)
                    {
                        if (node.NodeCollection.NodeCollection != null)
                        {
                            int index = 0;
                            try
                            {
                                if (node.ParamValue == null)
                                    return "";

                                if (node.ParamValue.ToString() == "")
                                    return "";

                                index = System.Convert.ToInt32(node.ParamValue);
                            }
                            catch
                            {
                                return node.ParamValue.ToString();
                            }
                            resultString = node.NodeCollection.NodeCollection[index];
                            if (resultString == "32767" || resultString == "32767.0" || resultString == "-32767" || resultString == "-32767.0")
                                resultString = "NA";
                        }
                        // When a NodeDictionary is present it is checked after the list, and its
                        // Key: Value text replaces the list text. An index below -999 hides the
                        // node and sets ParamValue to false. An index outside the dictionary
                        // leaves resultString as it was.
                        if (node.NodeCollection.NodeDictionary != null)
                        {
                            int index = 0;
                            try
                            {
                                index = System.Convert.ToInt32(node.ParamValue);
                                if (index < -999)
                                {
                                    resultString = "";
                                    node.ParamValue = false;
                                    node.IsVisible = false;

                                }
                            }
                            catch
                            {
                                return node.ParamValue.ToString();
                            }
                            if (index >= 0 && index < node.NodeCollection.NodeDictionary.Count)
                                resultString = node.NodeCollection.NodeDictionary.ElementAt(index).Key + ": " + node.NodeCollection.NodeDictionary.ElementAt(index).Value;
                            if (resultString == "32767" || resultString == "32767.0" || resultString == "-32767" || resultString == "-32767.0")
                                resultString = "NA";
                        }
                    }
                    break;

                // Other parameter types produce empty text, which the fallback below replaces with
                // the raw value.
                default:
                    resultString = "";
                    break;
            }

            if (resultString == null)
                return resultString;
            // Units are added only to T_FLOAT and T_INT text that does not contain NA, e.g. 3.00
            // with Unit V gives 3.00 V.
            if (withUnit)
            {
                if (node.ParamType == ParamTypeEnum.T_FLOAT || node.ParamType == ParamTypeEnum.T_INT)
                {
                    if (resultString != null)
                    {
                        if (!resultString.Contains("NA"))
                        {
                            resultString = resultString + " " + node.Unit;
                        }
                    }
                }
            }
            // Empty text at this point, from the default case or an unmatched list, falls back to
            // the raw ParamValue text.
            if (resultString.Length == 0)
                resultString = node.ParamValue.ToString();
            return resultString;
        }
        #region IValueConverter Members

        /// <summary>
        /// Binding entry point: targetType, parameter and culture are ignored, and the unit is
        /// always appended.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, true, null);
        }
        /// <summary>
        /// Gives the bare value without a unit while collecting, into messages, which nodes came
        /// out empty.
        /// </summary>
        public object ConvertWithoutUnit(DeviceNode node, EmptyConvertMessage messages = null)
        {
            return Convert(node, false, messages);
        }

        /// <summary>
        /// Only a DeviceNode is converted back; any other value is returned untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DeviceNode)
            {
                var node = value as DeviceNode;
                // Timestamp text has its colons turned into dots and is parsed as a float in the
                // current culture, and the result is stored back into ParamValue. If parsing
                // fails, the original value is returned and the node is left as it was.
                if (node.ParamType == ParamTypeEnum.TIMESTAMP)
                {
                    if (node.DisplayFormat == (int)AttributeDisplayFormat.JUST_DATE || node.DisplayFormat == (int)AttributeDisplayFormat.DATETIME)
                    {
                        if (node.ParamValue != null)
                        {
                            var valueToEdit = node.ParamValue.ToString().Replace(':', '.');
                            //Nothing should react here.
                            try
                            {
                                node.ParamValue = float.Parse(valueToEdit);
                                return node;
                            }
                            catch { return value; }
                        }
                    }
                }

                // TIME values have no reverse conversion; with a debugger attached, execution
                // pauses here.
                if(node.DisplayFormat == (int)AttributeDisplayFormat.TIME && System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }

            return value;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Parses the first space-separated word, first in invariant culture allowing only a
        /// decimal point, so 12.5 V gives 12.5. Text with a sign or a comma fails that attempt and
        /// is retried with the current culture's default number rules. Returns false and 0 when
        /// both fail, including for null text.
        /// </summary>
        public static bool DoubleTryParse(String text, out double value)
        {
            try
            {
                value = double.Parse(text.Split(' ')[0], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
            }
            try
            {
                value = double.Parse(text.Split(' ')[0]);
                return true;
            }
            catch
            {
            }
            value = 0;
            return false;
        }
        #endregion
    }
}
