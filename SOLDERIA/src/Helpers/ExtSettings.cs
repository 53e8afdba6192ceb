/*
 * Holds the two temp-directory file paths that the grabbers append their text dumps to: one for
 * the offline data dump and one for the holiday table.
 */
using SOLDERIA.Enums;
using SOLDERIA.Models;
using SOLDERIA.Properties;
using System.IO;

namespace SOLDERIA.Helpers
{
    public static class ExtSettings
    {
        /// <summary>
        ///  Path of string generator dump file
        /// </summary>
        ///  
        public static string stringPath = Path.Combine(Path.GetTempPath(),"dataGrabExt.txt");
        public static string tableStringPath = Path.Combine(Path.GetTempPath(), "tableGrab.txt");
    }
    
}
