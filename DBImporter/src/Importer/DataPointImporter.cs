/*
 * Parses two text exports into memory. ImportDataPoints reads records that each end at a semicolon
 * and hold one field per CRLF-separated line, and builds one DataPointModel per readable record.
 * ImportDataPointsTranslation maps the text after the first space of each line to the token before
 * it. Both read through getStringFromFile, so a missing file gives an empty result.
 */
using DBImporter.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DBImporter.Importer
{
    public class DataPointImporter
    {
        /// <summary>
        /// Returns the whole file as one string, or the empty string when the file does not exist;
        /// a byte order mark, if present, picks the encoding, otherwise Encoding.Default is used.
        /// </summary>
        private static string getStringFromFile(string path)
        {
            string text = string.Empty;
            if(File.Exists(path))
                using (StreamReader sr = new StreamReader(path, Encoding.Default, true))
                {
                    text = sr.ReadToEnd();
                    sr.Close();
                }
            return text;
        }

        public static List<DataPointModel> ImportDataPoints(out string err,string path)
        {
            err = "";
            List<DataPointModel> dataPoints = new List<DataPointModel>();
            if (File.Exists(path))
            {
                var text = getStringFromFile(path);
                // Each semicolon ends one record; whatever follows the last semicolon becomes one
                // more record, kept only if it has at least 23 fields.
                var records = Regex.Split(text, ";");
                

                foreach (var record in records)
                {
                    var fields = Regex.Split(record.TrimStart(),"\r\n");
                    try
                    {
                        DataPointModel data = new DataPointModel();

                        // Index 0 is the IID field, once the line break left after the
                        // previous ";" is trimmed, and is not read.
                        data.NameRef = fields[1];
                        data.Name = fields[2];
                        data.Value = fields[3];
                        data.DefaultValue = fields[4];
                        data.MinValue = fields[5];
                        data.MaxValue = fields[6];
                        // A record with fewer than 23 lines, or a non-numeric value at index 11,
                        // 12 or 16, throws here or below and is skipped by the empty catch;
                        // DisplayFormat and DataType both take index 11.
                        data.DisplayFormat = Convert.ToInt32(fields[11]);
                        data.ValueLocation = Convert.ToInt32(fields[16]);
                        data.DataType = Convert.ToInt32(fields[11]);
                        data.Unit = Convert.ToInt32(fields[12]);
                        if (!string.IsNullOrEmpty(fields[22]))
                        {
                           data.CollectionRefName = fields[22];
                        }
                        dataPoints.Add(data);

                    }
                    catch
                    {

                    }
                }
                
                

            }
            return dataPoints;
        }

        public static Dictionary<string,string> ImportDataPointsTranslation(string filename)
        {
            Dictionary<string, string> translations = new Dictionary<string, string>();

            var text = getStringFromFile(filename);
            var lines = Regex.Split(text, "\r\n");

            // Starting at 1 skips the first line, and empty lines, such as the one after a
            // trailing CRLF, are ignored.
            for(int i = 1; i < lines.Length; i++)
            {
                if(!string.IsNullOrEmpty(lines[i]))
                {
                    var line = lines[i].TrimStart().TrimEnd();
                    // Example: "  R12  Some text " is trimmed to "R12  Some text", giving nameRef
                    // "R12" and key "Some text"; a line without a space makes IndexOf return -1
                    // and Substring throw, which is not caught here.
                    var nameRef = line.Substring(0, line.IndexOf(" "));
                    line = line.Remove(0, line.IndexOf(" "));
                    line = line.TrimStart();
                    // A display name repeated with a different reference name keeps the first.
                    if(!translations.ContainsKey(line))    
                        translations.Add(line, nameRef);
                }
            }

            return translations;
        }
    }
}
