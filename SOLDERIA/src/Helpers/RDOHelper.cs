/*
 * Rewrites device node OIds for RDO device types and reports which RDO family the current device
 * belongs to. TranslateRDONode is the entry point. It reads the shared
 * ApplicationManager.Instance.DeviceType and, for matching devices, applies in order a first-digit
 * strip, an error-memory offset, zero padding, and a lookup in RDOBoilerDict or RDODHWDict chosen
 * by the node's ApplicationId. The two point-translation methods replace the "x" in each
 * dictionary key with a one-digit appId and return the mapped value. They return the input
 * unchanged when it is not a four-character point with the right leading digit. The Is methods are
 * separate checks against that same shared device type.
 */
using SOLDERIA.Models;
using System.Collections.Generic;

namespace SOLDERIA.Helpers
{
    public class RDOHelper
    {
        /// <summary>
        /// Returns the RDOBoilerDict value for a four-character, non-NULL point starting with "9",
        /// after putting appId in place of the "x" in every key; any other input comes back
        /// unchanged. Example: dp "9201" with appId "2" matches key "9x01" and returns "20".
        /// </summary>
        public static string TranslateBoilerPoint(string dp, string appId)
        {
            if(dp.Length != 4)
            {
                return dp;
            }
            if (dp.Contains("NULL"))
            {
                return dp;
            }
            if (!dp.StartsWith("9", System.StringComparison.Ordinal))
            {
                return dp;
            }

            // The lookup table is rebuilt on every call, and Dictionary.Add throws if two keys
            // become equal after substitution. A single-character appId, such as the "1" to "4"
            // that TranslateRDONode passes, keeps all keys distinct and four characters long.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (var key in RDOBoilerDict.Keys)
            {
                dict.Add(key.Replace("x", appId), RDOBoilerDict[key]);
            }
            if (dict.ContainsKey(dp))
                return dict[dp];
            return dp;
        }

        /// <summary>
        /// True only for a four-character, non-NULL oid whose first digit is 1 to 7. The first
        /// character goes through int.Parse, so it has to be a digit. Example: "3105" gives true,
        /// while "9105" and "105" give false.
        /// </summary>
        public static bool CheckForRdoFastTranslation(string oid)
        {
            if (oid.Contains("NULL"))
            {
                return false;
            }
            if(oid.Length == 4)
            {
                var firstDigit = int.Parse(oid[0].ToString());
                if (firstDigit > 0 && firstDigit < 8)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites node.OId in place, and only when the device type is RDO3x3, RDO3x4 or RDO244;
        /// RDO344 is not included here, although IsRDO counts it. The steps below run in order, and
        /// each one sees the OId left by the previous step.
        /// </summary>
        public static void TranslateRDONode(DeviceNode node)
        {
            if(ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x4
                    || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO244)
            {
                // Fast path: drops the leading digit and returns at once, skipping every later
                // step. Example: "3105" becomes "105".
                if (CheckForRdoFastTranslation(node.OId))
                {
                    if (node.OId.Contains("NULL"))
                    {
                        return;
                    }
                    node.OId = node.OId.Remove(0, 1);
                    return;
                }

                // Nodes whose name contains "error memory", in any letter case, get 150 added when
                // the numeric OId is below 200, so "45" becomes "195". Convert.ToInt32 needs the
                // OId to be numeric at this point.
                if (node.Name.ToLower().Contains("error memory"))
                {
                    if (node.OId.Contains("NULL"))
                    {
                        return;
                    }
                    if (System.Convert.ToInt32(node.OId) < 200)
                        node.OId = (System.Convert.ToInt32(node.OId) + 150).ToString();
                }

                // Two-character OIds of applications 1 to 7 get a leading zero, so "45" becomes
                // "045". This runs after the error-memory step, so a "45" already raised to "195"
                // is no longer two characters and is left alone.
                if (node.ApplicationId >= 1 && node.ApplicationId <= 7 && node.OId.Length == 2)
                {
                    node.OId = "0" + node.OId;
                }

                // ApplicationIds 11 to 14 map to appId "1" to "4" for the RDOBoilerDict lookup;
                // inside this range the switch default is never reached.
                if (node.ApplicationId >= 11 && node.ApplicationId <= 14)
                {
                    string appId = "1";
                    switch (node.ApplicationId)
                    {
                        case 11:
                            appId = "1";
                            break;
                        case 12:
                            appId = "2";
                            break;
                        case 13:
                            appId = "3";
                            break;
                        case 14:
                            appId = "4";
                            break;
                        default:
                            break;
                    }

                    node.OId = TranslateBoilerPoint(node.OId, appId);

                }

                // ApplicationIds 21 to 24 likewise map to "1" to "4", here for the RDODHWDict
                // lookup. The appId returned through the out parameter is not used by this caller.
                if (node.ApplicationId >= 21 && node.ApplicationId <= 24)
                {
                    string appId = "1";
                    switch (node.ApplicationId)
                    {
                        case 21:
                            appId = "1";
                            break;
                        case 22:
                            appId = "2";
                            break;
                        case 23:
                            appId = "3";
                            break;
                        case 24:
                            appId = "4";
                            break;
                        default:
                            break;
                    }
                    var x = 0;
                    node.OId = TranslateDhwPoint(node.OId, appId, out x);
                }
            }
        }

        /// <summary>
        /// Same scheme as TranslateBoilerPoint, but for points starting with "8" and looked up in
        /// RDODHWDict. outAppId stays 0 unless a key matches, in which case it is appId parsed as
        /// an int. Example: "8305" with appId "3" returns "116" and sets outAppId to 3.
        /// </summary>
        public static string TranslateDhwPoint(string dp, string appId,out int outAppId)
        {
            outAppId = 0;
            if (dp.Length != 4)
            {
                return dp;
            }
            if (dp.Contains("NULL"))
            {
                return dp;
            }
            if (!dp.StartsWith("8", System.StringComparison.Ordinal))
            {
                return dp;
            }

            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (var key in RDODHWDict.Keys)
            {
                dict.Add(key.Replace("x", appId), RDODHWDict[key]);
            }
            if (dict.ContainsKey(dp))
            {
                outAppId = System.Int32.Parse(appId);
                return dict[dp];
            }
            return dp;
        }

        /// <summary>
        /// True for any of the four RDO device types, RDO344 and RDO244 included.
        /// </summary>
        public static bool IsRDO()
        {
            if (ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x4
                || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO344 || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO244)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as IsRDO except that it is false for RDO244.
        /// </summary>
        public static bool IsRDONo244()
        {
            if (ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x4
                || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO344)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for RDO3x3 and RDO3x4.
        /// </summary>
        public static bool IsNewRDO()
        {
            if (ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x3 || ApplicationManager.Instance.DeviceType == Enums.DevicesEnum.RDO3x4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each key holds a literal "x" that TranslateBoilerPoint replaces with a one-digit appId
        /// before matching; each value is the OId that replaces the matched point.
        /// </summary>
        public static Dictionary<string, string> RDOBoilerDict = new Dictionary<string, string>()
        {
            {"9x01","20"},
            {"9x02","21"},
            {"9x03","23"},
            {"9x04","30"},
            {"9x05","31"},
            {"9x06","40"},
            {"9x07","41"},
            {"9x08","45"},
            {"9x10","102"},
            {"9x11","103"},
            {"9x12","105"},
            {"9x13","109"},
            {"9x14","800"},
            {"9x15","801"},
            {"9x16","802"},
            {"9x18","806"},
            {"9x19","126"},
            {"9x20","831"},
            {"9x21","140"},
            {"9x22","141"},
            {"9x23","142"},
            {"9x24","143"},
            {"9x25","144"},
            {"9x26","145"},
            {"9x27","146"},
            {"9x28","147"},
            {"9x29","148"},
            {"9x30","845"},
            {"9x31","150"},
            {"9x32","155"},
            {"9x33","156"},
            {"9x34","157"},
            {"9x35","188"},
            {"9x36","331"},
            {"9x37","237"},
            {"9x38","338"},
            {"9x39","339"},
            {"9x40","340"},
            {"9x41","341"},
            {"9x42","342"},
            {"9x43","343"},
            {"9x44","354"},
            {"9x45","314"},
            {"9x46","318"},
            {"9x47","321"},
            {"9x48","322"},
            {"9x49","258"},
            {"9x50","811"},
            {"9x51","151"},
            {"9x52","855"},
            {"9x53","88" },
            {"9x54","5390" },
        };

        /// <summary>
        /// Same layout as RDOBoilerDict, read by TranslateDhwPoint for points beginning with "8".
        /// </summary>
        public static Dictionary<string, string> RDODHWDict = new Dictionary<string, string>()
        {
            {"8x01", "3"},
            {"8x02", "4"},
            {"8x03", "364"},
            {"8x04", "365"},
            {"8x05", "116"},
            {"8x06", "117"},
            {"8x07", "832"},
            {"8x08", "190"},
            {"8x09", "191"},
            {"8x10", "192"},
            {"8x11", "193"},
            {"8x12", "194"},
            {"8x13", "197"},
            {"8x14", "198"},
            {"8x15", "199"},
            {"8x16", "892"},
            {"8x17", "893"},
            {"8x18", "894"},
            {"8x19", "895"},
            {"8x20", "896"},
            {"8x21", "372"},
            {"8x22", "373"},
            {"8x23", "374"},
            {"8x24", "375"},
            {"8x25", "376"},
            {"8x26", "377"},
            {"8x27", "379"},
            {"8x28", "380"},
            {"8x29", "381"},
            {"8x30", "382"},
            {"8x31", "175"},
            {"8x32", "70"},
            {"8x33", "71"},
            {"8x34", "72"},
            {"8x35", "73"},
            {"8x36", "207"},
            {"8x37", "391"},
            {"8x38", "392"},
            {"8x39", "815"},
            {"8x40", "2590"},
            {"8x41", "2598"},
            {"8x42", "397"},
            {"8x43", "2599"},
            {"8x44", "3466"},
            {"8x45", "5255"},
            {"8x46", "423"},
        };
    }
}
