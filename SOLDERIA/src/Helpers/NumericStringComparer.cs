/*
 * Orders strings so that two all-digit strings compare by numeric value, putting "9" before "10",
 * while any other pair uses the culture-sensitive string.CompareTo. A digit string too large for
 * int makes int.Parse throw OverflowException.
 */
using SOLDERIA.Enums;
using SOLDERIA.Properties;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SOLDERIA.Helpers
{
    public class NumericStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            Regex re = new Regex(@"^\d+$");
            Match mx = re.Match(x);
            Match my = re.Match(y);

            if (mx.Success && my.Success) {
                return int.Parse(mx.Value).CompareTo(int.Parse(my.Value));
            }
            else {
                return x.CompareTo(y);
            }
        }
    }
}
