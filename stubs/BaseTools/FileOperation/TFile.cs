// Stand-in for the in-house BaseTools.FileOperation library: INI reading and the exchange-folder files.
using System;
using System.IO;

namespace BaseTools.FileOperation
{
    public class TFile
    {
        /// <summary>
        /// The value of aKey in [aSection] of the INI file aPath; "" when the key is absent. A missing file throws.
        /// </summary>
        public string ReadIniFile(string aSection, string aKey, string aPath)
        {
            string vSection = "";
            foreach (string vRawLine in File.ReadAllLines(aPath))
            {
                string vLine = vRawLine.Trim();
                if (vLine.StartsWith("[") && vLine.EndsWith("]"))
                    vSection = vLine.Substring(1, vLine.Length - 2).Trim();
                else if (vLine.Contains("=") && string.Equals(vSection, aSection, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(vLine.Substring(0, vLine.IndexOf('=')).Trim(), aKey, StringComparison.OrdinalIgnoreCase))
                    return vLine.Substring(vLine.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        public bool CheckINIFieldValueExist(string aValue)
        {
            return !string.IsNullOrEmpty(aValue) && aValue.Trim().Length > 0;
        }

        public static void static_CreateFile(string aFolder, string aFileName)
        {
            static_CreateFile(aFolder, aFileName, "");
        }

        public static void static_CreateFile(string aFolder, string aFileName, string aContent)
        {
            Directory.CreateDirectory(aFolder);
            File.WriteAllText(Path.Combine(aFolder, aFileName), aContent);
        }

        public static void static_DeleteAllFiles(string aFolder)
        {
            if (!Directory.Exists(aFolder))
                return;
            foreach (string vFile in Directory.GetFiles(aFolder))
                File.Delete(vFile);
        }
    }
}
