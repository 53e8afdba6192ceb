/*
 * Switches the UI culture and translates device texts into the active language through
 * ApplicationManager's DeviceTranslateDictionary. TranslateString first tries the whole
 * lower-cased text, then the part after a colon, then a chain of steps. Step1 removes a trailing
 * star, Step2 a trailing number, and Step3 replaces one digit run at a time with "#" before the
 * lookup. If all of these fail, it translates word by word, and any text with no known word is
 * recorded in NotTranslated.
 */
using SOLDERIA.Enums;
using SOLDERIA.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace SOLDERIA.Helpers
{
    public class LocalizationHelper
    {
        public static bool DoNotTranslate { get; set; } = false;
        /// <summary>
        /// Collects each input for which no translation was found; this class only adds to it.
        /// </summary>
        public static HashSet<string> NotTranslated = new HashSet<string>();
        
        private static Regex codeRegex = new Regex(@"\d+");
        private static Regex endWithNumberRegex = new Regex(@"\s*\d+$");
        private static Regex endWithStarRegex = new Regex(@"\s*\*$");

        /// <summary>
        /// Sets the current thread's UI culture, which is per thread, and the resource culture,
        /// then relabels and registers MessageBoxManager's buttons. Any exception from the
        /// relabelling is swallowed, so the culture change still holds.
        /// </summary>
        private static void ChangeCulture(CultureInfo ci)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            Resources.Resources.Culture = ci;
            try
            {
                MessageBoxManager.OK = Resources.Resources.OK;
                MessageBoxManager.Yes = Resources.Resources.Yes;
                MessageBoxManager.No = Resources.Resources.No;
                MessageBoxManager.Register();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Any language other than German, French or Italian falls back to en-US.
        /// </summary>
        public static void ChangeAppLanguage(EnumLanguages language)
        {
            switch (language)
            {
                case EnumLanguages.DEUTSH:
                    ChangeCulture(new CultureInfo("de-DE"));
                    break;

                case EnumLanguages.FRANCAIS:
                    ChangeCulture(new CultureInfo("fr-FR"));
                    break;

                case EnumLanguages.ITALIANO:
                    ChangeCulture(new CultureInfo("it-IT"));
                    break;

                default:
                    ChangeCulture(new CultureInfo("en-US"));
                    break;
            }
        }
        public static string TranslateString(string str)
        {
            // German returns the input unchanged, and DoNotTranslate does the same for every
            // language.
            if (ApplicationManager.Instance.ActualLanguage == EnumLanguages.DEUTSH)
            {
                return str;
            }
            if (DoNotTranslate)
            {
                return str;
            }

            // Keys are matched in lower case, so the input's casing never affects the lookup.
            if(ApplicationManager.Instance.DeviceTranslateDictionary.ContainsKey(str.ToLower()))
            {
                return ApplicationManager.Instance.DeviceTranslateDictionary[str.ToLower()];
            }

            // Only the text after the first colon is translated, and the prefix is kept as it was.
            // For example, "Zone 1: Heating" gives "Zone 1: " plus the translation of "heating".
            // Text after a second colon is dropped.
            if (str.Contains(":")) {
                string[] split = System.Text.RegularExpressions.Regex.Split(str, @":");
                
                if (ApplicationManager.Instance.DeviceTranslateDictionary.ContainsKey(split[1].TrimStart().ToLower()))
                {
                    return (split[0] + ": " + ApplicationManager.Instance.DeviceTranslateDictionary[split[1].TrimStart().ToLower()]);
                }
                else
                {
                    
                    string temp = TranslateStringStep1(split[1].TrimStart().ToLower());
                    if(temp != null)
                    {
                        return (split[0] + ": " + temp);
                    }
                    NotTranslated.Add(str);
                    return str;
                }
            }
            // Step1 receives lower-cased text. Step3 depends on this because it does no case
            // folding of its own.
            string result = TranslateStringStep1(str.ToLower());
            if (result != null)
            {
                return result;
            }

            // In the word-by-word fallback, known words are replaced and unknown ones kept. A
            // space follows every word, so the result always ends in a space.
            bool found = false;
            string[] splittedStrings = System.Text.RegularExpressions.Regex.Split(str, @" ");
            StringBuilder sb = new StringBuilder();
            foreach(string splitted in splittedStrings){
                if (ApplicationManager.Instance.DeviceTranslateDictionary.ContainsKey(splitted.ToLower())) {

                    sb.Append(ApplicationManager.Instance.DeviceTranslateDictionary[splitted.ToLower()] + " ");
                    found = true;
                    continue;
                }
                sb.Append(splitted + " ");
            }
            if (!found)
            {
                NotTranslated.Add(str);
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// "pump*" is tried as "pump", and a match is returned with its end trimmed and "*"
        /// re-added, along with any space that came before the star. Otherwise the unstarred text
        /// goes through Step2, and if that also fails, the full text with its star is tried.
        /// </summary>
        private static string TranslateStringStep1(string str)
        {
            Match endsWithStar = endWithStarRegex.Match(str);
            if (endsWithStar.Success)
            {

                string withoutFeature = str.Substring(0, str.Length - endsWithStar.Length);

                if (ApplicationManager.Instance.DeviceTranslateDictionary.ContainsKey(withoutFeature))
                {
                    return ApplicationManager.Instance.DeviceTranslateDictionary[withoutFeature].TrimEnd() + endsWithStar.Value;
                }
                var tempresult = TranslateStringStep2(withoutFeature);
                if (tempresult != null)
                {
                    return tempresult + endsWithStar.Value;
                }
            }
            return TranslateStringStep2(str);
        }

        /// <summary>
        /// Works like Step1 but for a trailing number: "valve 3" tries "valve" and re-adds " 3". It
        /// then tries Step3 on the shortened text and finally Step3 on the full text, returning
        /// null when nothing matches.
        /// </summary>
        private static string TranslateStringStep2(string str)
        {
            Match endsWithTailNum = endWithNumberRegex.Match(str);
            if (endsWithTailNum.Success)
            {

                string withoutTail = str.Substring(0, str.Length - endsWithTailNum.Length);

                if (ApplicationManager.Instance.DeviceTranslateDictionary.ContainsKey(withoutTail))
                {
                    return ApplicationManager.Instance.DeviceTranslateDictionary[withoutTail].TrimEnd() + endsWithTailNum.Value;
                }
                var tempresult = TranslateStringStep3(withoutTail);
                if (tempresult != null)
                {
                    return tempresult + endsWithTailNum.Value;
                }
            }
            return TranslateStringStep3(str);
        }

        /// <summary>
        /// Tries each digit run in turn, replacing only that one with "#". "mixer 2 circuit 4"
        /// tries "mixer # circuit 4", then "mixer 2 circuit #". The first key found is returned
        /// with its "#" replaced by the removed digits; if none matches, the result is null.
        /// </summary>
        public static string TranslateStringStep3(string str)
        {
            
            for (Match match = codeRegex.Match(str); match.Success; match = match.NextMatch())
            {
                string replaced = match.Replace(str, "#");
                if (ApplicationManager.Instance.DeviceTranslateDictionary.ContainsKey(replaced))
                {
                    return ApplicationManager.Instance.DeviceTranslateDictionary[replaced].Replace("#", match.Value);
                }
            }
            
            return null;
        }
    }
    public static class RegexExtensions
    {
        /// <summary>
        /// Places the replacement over this match's span only, so match "12" at index 3 in "abc12d"
        /// with "#" gives "abc#d".
        /// </summary>
        public static string Replace(this Match match, string source, string replacement)
        {
            return source.Substring(0, match.Index)
                   + replacement
                   + source.Substring(match.Index + match.Length);
        }
    }
}
