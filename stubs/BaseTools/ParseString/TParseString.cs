// Stand-in for the in-house BaseTools.ParseString library: value and text helpers.
using System;
using System.Globalization;

namespace BaseTools.ParseString
{
    public class TParseString
    {
        /// <summary>
        /// A null or DBNull value becomes the empty value of aType ("" or 0); any other value is returned as it is.
        /// </summary>
        public static object CheckNull(object aValue, Type aType)
        {
            if (aValue != null && aValue != DBNull.Value)
                return aValue;
            if (aType == typeof(string))
                return "";
            return Activator.CreateInstance(aType);
        }

        public static string ManageSingleQuotes(string aText)
        {
            return aText == null ? null : aText.Replace("'", "''");
        }

        public static bool IsNumeric(string aText)
        {
            return double.TryParse(aText, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        public static string ConvertDateTimeToString(DateTime aDateTime)
        {
            return aDateTime.ToString("yyyy/MM/dd HH:mm:ss");
        }
    }
}
