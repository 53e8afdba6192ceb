/*
 * Translates four-character datapoint identifiers that start with "7" into other identifiers
 * through a fixed lookup table, and reports whether the connected device is one of the ECR device
 * types. The table keys hold an "x" placeholder, which TranslateECRPoint fills with the caller's
 * application id before the lookup, so one table serves every application number. Identifiers that
 * don't fit the pattern, or aren't in the table, come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLDERIA.Enums;

namespace SOLDERIA.Helpers
{
    public static class ECRHelper
    {
        /// <summary>
        /// Keys are four-character patterns in which "x" stands for an application id, and values
        /// are the identifiers that TranslateECRPoint returns. A key is only compared after that
        /// substitution, never as written.
        /// </summary>
        public static Dictionary<string, string> ECRDict = new Dictionary<string, string>
        {
            { "7x01","12"},
            { "7x02","312"},
            { "7x03","159"},
            { "7x04","160"},
            { "7x05","205"},
            { "7x06","161"},
            { "7x07","162"},
            { "7x08","208"},
            { "7x09","209"},
            { "7x10","10"},
            { "7x11","311"},
            { "7x12","112"},
            { "7x13","113"},
            { "7x14","14"},
            { "7x15","462"},
            { "7x16","470"},
            { "7x17","571"},
            { "7x18","473"},
            { "7x19","474"},
            { "7x20","578"},
            { "7x21","864"},
            { "7x22","910"},
            { "7x23","674"},
            { "7x24","675"},
            { "7x25","678"},
            { "7x26","75"},
            { "7x27","679"},
            { "7x28","216"},
            { "7x29","217"},
            { "7x30","830"},
            { "7x31","668"},
            { "7x32","669"},
            { "7x33","691"},
            { "7x34","680"},
            { "7x35","681"},
            { "7x36","682"},
            { "7x37","672"},
            { "7x38","671"},
            { "7x39","673"},
            { "7x40","685"},
            { "7x41","686"},
            { "7x42","687"},
            { "7x43","683"},
            { "7x44","344"},
            { "7x45","345"},
            { "7x46","346"},
            { "7x47","684"},
            { "7x48","3070"},
            { "7x49","3078"},
            { "7x50","3085"},
            { "7x51","670"},
            { "7x52","3569"},
            { "7x53","153"},
            { "7x54","154"},
            { "7x55","3576"},
            { "7x56","356"},
            { "7x57","357"},
            { "7x58","358"},
            { "7x59","359"},
            { "7x60","60"},
            { "7x61","61"},
            { "7x62","62"},
            { "7x63","863"},
            { "7x64","164"},
            { "7x65","165"},
            { "7x66","3600"},
            { "7x67","167"},
            { "7x68","168"},
            { "7x69","169"},
            { "7x70","170"},
            { "7x71","171"},
            { "7x72","172"},
            { "7x73","173"},
            { "7x74","174"},
            { "7x75","475"},
            { "7x76","676"},
            { "7x77","477"},
            { "7x78","478"},
            { "7x79","479"},
            { "7x80","180"},
            { "7x81","181"},
            { "7x82","182"},
            { "7x83","183"},
            { "7x84","3679"},
            { "7x85","3686"},
            { "7x86","186"},
            { "7x87","4081"},
            { "7x88","688"},
            { "7x89","689"},
            { "7x90","690"},
            { "7x91","691"},
            { "7x92","692"},
            { "7x93","3562"},
            { "7x94","814"},
            { "7x95","5080"},
            { "7x96","3541"},
            { "7x97","3542"},
            { "7x98","398"},
            { "7x99","3543"},
            { "79x1","5081"},
            { "79x2","854"},
            { "79x3","196"}
        };
        
        /// <summary>
        /// Returns dp itself whenever a guard fails or no expanded key matches, so callers can pass
        /// every identifier through without checking it first.
        /// </summary>
        public static string TranslateECRPoint(string dp, string appId)
        {
            // Only four-character identifiers can match. Every expanded key is four characters
            // long when appId is a single character, and a longer appId makes every key longer, so
            // nothing can match.
            if (dp.Length != 4) { return dp; }
            if (dp.Contains("NULL")) { return dp;}
            if (!dp.StartsWith("7", StringComparison.Ordinal)) { return dp; }

            // The expanded table is rebuilt on every call. With appId "2", "7x01" becomes "7201"
            // and "79x3" becomes "7923", so dp "7201" returns "12".
            Dictionary<string, string> tempExtDict = new Dictionary<string, string>();
            foreach (string key in ECRDict.Keys)
            {
                tempExtDict.Add(key.Replace("x", appId), ECRDict[key]);
            }
            if (tempExtDict.ContainsKey(dp)) {
                return tempExtDict[dp];
            }
            return dp;
        }
        /// <summary>
        /// True only for the ECR3xx, ECR4xx and ECR4x2 device types of the current
        /// ApplicationManager instance.
        /// </summary>
        public static bool IsECR()
        {
            if(ApplicationManager.Instance.DeviceType == DevicesEnum.ECR3xx
                || ApplicationManager.Instance.DeviceType == DevicesEnum.ECR4xx
                || ApplicationManager.Instance.DeviceType == DevicesEnum.ECR4x2)
            {
                return true;
            }
            return false; 
        }
    }
}
