/*
 * String helpers that pull out quoted text and number a name until it is unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evnolio.SDK.ConnectionManager
{
    public static class Utils
    {
        /// <summary>
        /// Returns the text between the first and last double quote. For a "b" c it gives b, and
        /// with fewer than two quotes it gives empty.
        /// </summary>
        public static string GetTextInQuotes(string text)
        {
            string result = String.Empty;

            int firstQuote = text.IndexOf("\"");
            int lastQuote = text.LastIndexOf("\"");
            if (firstQuote != -1 && lastQuote > firstQuote)
            {
                result = text.Substring(firstQuote + 1, lastQuote - firstQuote - 1);
            }

            return result;
        }

        /// <summary>
        /// Appends " (n)" from 1 upward until the name is absent, so Part among Part and Part (1)
        /// gives Part (2). An empty name comes back unchanged.
        /// </summary>
        public static string GetUniqueName(List<String> names, string name)
        {
            string newName = name;
            string result = String.IsNullOrEmpty(newName) ? name : newName;
            int n = 0;
            while (String.IsNullOrEmpty(result) == false && (names.Contains(result) == true))
            {
                n++;
                result = String.Format("{0} ({1})", name, n);
            }

            return result;
        }
    }
}
