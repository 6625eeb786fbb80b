/*
 * Static helpers that each trim outer whitespace and split a string on one delimiter. String.Split
 * keeps empty fields, so "a^^b" gives ["a","","b"] and an empty string gives one empty element. A
 * null argument throws from Trim.
 */
using System;

namespace PccPlus.Core
{
    public class RpmsString
    {
        public RpmsString()
        {
        }

        public static string[] SemiColonPeices(string aString)
        {
            // Trim affects only the ends, so " a ; b " split on semicolons gives ["a "," b"].
            string s1 = aString.Trim();
            char[] c = { ';' };
            return s1.Split(c);
        }

        public static string[] PercentPeices(string aString)
        {
            string s1 = aString.Trim();
            char[] c = { '%' };
            return s1.Split(c);
        }

        public static string[] BackslashPeices(string aString)
        {
            string s1 = aString.Trim();
            char[] c = {'\\'};
            return s1.Split(c);
        }

        public static string[] CarrotPeices(string aString)
        {
            string s1 = aString.Trim();
            char[] c = { '^' };
            return s1.Split(c);
        }

        public static string[] TildaPeices(string aString)
        {
            string s1 = aString.Trim();
            char[] c = { '~' };
            return s1.Split(c);
        }

        public static string[] PipePeices(string aString)
        {
            string s1 = aString.Trim();
            char[] c = { '|' };
            return s1.Split(c);
        }
    }
}
