/*
 * Keeps process-wide settings as static fields, along with the section and key names used to store
 * them and the settings file path. The class has no instance state, so every reader shares one
 * copy of each value. PublicData compares the static ProductID string with the production line's
 * ProductID turned to text, so the two must match exactly.
 */
using System.Collections.Generic;        // Add for List support ;

using System.Windows.Forms;


namespace PUB_TEST_FUNC_DLL
{
    class TAttributeCollection
    {
        #region Section Define
        public const string Section_Name_Public = "Public";
        public const string Section_Name_Login = "Login";
        public const string Section_Name_Database = "Database";
        #endregion

        #region Key Define
        public const string Key_Name_FIS_PASS_DLL = "FIS_PASS_DLL";
        public const string Key_Name_Server = "Server";
        public const string Key_Name_Webmaster = "Webmaster";
        public const string Key_Name_LastLoginID = "LastLogin";
        public const string Key_Name_LastLoginDate = "LastLoginDate";
        public const string Key_Name_ProductDB = "ProductDB";
        public const string Key_Name_ProductID = "ProductID";
        public const string Key_Name_WS = "WS";
        public const string Key_Name_Implement = "Implement";
        public const string Key_Name_PdLine = "PdLine";
         public const string Key_Name_Area = "Area";
        #endregion

        public static string FIS_PASS_DLL = "";
        public static string Server = "";
        public static string LoginID = "";
        public static string LastLoginID = "";
        public static string LastLoginDate = "";
        public static string ProductDB = "";
        /// <summary>
        /// Starts as empty text, so it matches no line's ProductID until it is assigned.
        /// </summary>
        public static string ProductID = "";
        public static string WS = "";
        public static string ReleaseCode = "";
        public static string Implement = "";
        public static string PdLine = "";
        public static bool If_Online = false;

        /// <summary>
        /// Recomputed on each read from Application.StartupPath: a startup folder of C:\App gives
        /// C:\App\Param.tmp.
        /// </summary>
        public static string INI_File_Name { get { return Application.StartupPath + @"\Param.tmp"; } }
        public static string ImplementName = "";
        public static string Area = "";
    }
}
