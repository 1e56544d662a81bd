using Evnolio.SDK.ConnectionManager;
using Evnolio.SDK.UI.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evnolio.SDK.UI
{
    public static class Utils
    {
        /// <summary>
        /// Takes text between the first and last quote, so inner quotes stay: a "b" c "d" e gives
        /// b" c "d. Fewer than two quotes gives an empty string; null text throws.
        /// </summary>
        public static string GetTextInQuotes(string text)
        {
            var result = string.Empty;

            // Find the first occurrence of a quotation mark
            var firstQuoteIndex = text.IndexOf("\"");

            // Find the last occurrence of a quotation mark
            var secondQuoteIndex = text.LastIndexOf("\"");

            // Extract the substring within the quotation marks
            if (firstQuoteIndex != -1 && secondQuoteIndex > firstQuoteIndex)
            {
                // Length excludes both quotes, e.g. quotes at 2 and 6 give the 4 characters from 3
                // to 6.
                result = text.Substring(firstQuoteIndex + 1, secondQuoteIndex - firstQuoteIndex - 1);
            }

            return result;
        }

        /// <summary>
        /// Only the last name's initial is kept: "Anna", "smith" gives "Anna S.". An empty last
        /// name returns the first name unchanged, even if null.
        /// </summary>
        public static string GetUserName(string firstName, string lastName)
        {
            string name = firstName;

            if (!string.IsNullOrEmpty(lastName))
            {
                name += " " + lastName[0].ToString().ToUpper() + ".";
            }

            return name;
        }

        /// <summary>
        /// Constructs a unique name for a given name, using an existing collection of names.
        /// E.g., existing names = Layer, Wall, Layer (1). For a given name = "Layer", result = "Layer (2)"
        /// </summary>
        public static string GetUniqueName(IEnumerable<string> names, string name)
        {
            var uniqueName = name;

            var index = 0;
            // An empty or null name is returned as is, without checking the collection.
            while (!string.IsNullOrEmpty(uniqueName) && names.Contains(uniqueName))
            {
                index++;
                // Suffixes always build on the base name, so "Layer (1)" taken leads to "Layer
                // (2)", never "Layer (1) (1)".
                uniqueName = string.Format("{0} ({1})", name, index);
            }

            return uniqueName;
        }


        #region Description

        /// <summary>
        /// helps to retrieve the description attribute for a enum field
        /// </summary>
        /// <typeparam name="T">type of the declaring enum</typeparam>
        /// <param name="fieldName">field name as string</param>
        /// <returns>description content as string</returns>
        internal static string GetEnumDescriptions<T>(string fieldName)
        {
            // An unknown field name makes field null and the next line throws.
            var field = typeof(T).GetField(fieldName);
            var descriptions = (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);
            // Returns null when the field has no Description attribute.
            if (descriptions.Any()) return descriptions.FirstOrDefault().Description;

            return null;
        }

        /// <summary>
        /// helps to retrieve the value of a enum matching the description
        /// </summary>
        /// <typeparam name="T">type of the declaring enum</typeparam>
        /// <param name="description">description content as string</param>
        /// <returns>value of the matching enum</returns>
        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            // Non-enum types are rejected before scanning, since their fields would not cast to T.
            if (!type.IsEnum) throw new InvalidOperationException();

            foreach (var field in type.GetFields())
            {
                // A described field matches only by its description; its own name is never
                // compared.
                if (Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }

            // No match throws rather than returning a default, since enum defaults are valid
            // values.
            throw new ArgumentException("Failed to find a match in enum.");
        }

        #endregion Description


        public static T FindAncestor<T>(DependencyObject obj) where T : DependencyObject
        {
            // Checks the starting element itself first, so it can return obj.
            while (obj != null)
            {
                if (obj is T)
                    return (T)obj;
                obj = VisualTreeHelper.GetParent(obj);
            }
            return default(T);
        }

        public static T FindLogicalAncestor<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T)
                    return (T)obj;
                // The logical tree reaches elements the visual parent chain skips, such as popup
                // content.
                obj = LogicalTreeHelper.GetParent(obj);
            }
            return default(T);
        }
    }
}
