// Stand-in for the in-house FISTools library: the session's parameters, FIS data look-ups,
// the login client's Param.tmp and the exception wrapper.
using System;
using System.Data;
using System.IO;
using BaseTools.DBControl;
using BaseTools.FileOperation;
using BaseTools.Log;

namespace FISTools
{
    public class ProgramParams
    {
        public static string ServerName = "";
        public static string ProductName = "";
        public static int ProductID;
        public static string WS = "";
        public static string LoginID = "";
        public static string PDLine = "";
        public static string ClientIP = "";
        public static string ComputerName = "";
    }

    public class TMyException
    {
        public TCustomExceptionAttribute MyExceptionAttr = new TCustomExceptionAttribute();

        public TMyException(string aMessage, string aMethodName, Type aType)
        {
            MyExceptionAttr.Message = aMessage;
            MyExceptionAttr.MethodName = aType.Name + "." + aMethodName;
        }
    }

    public class TPublicTools
    {
        public const string PARAM_FILE_NAME = "Param.tmp";

        /// <summary>
        /// The value of [aSection] aKey in Param.tmp in the folder aPath; "" when the file or key is missing.
        /// </summary>
        public string ReadValueFromParamFile(string aSection, string aKey, string aPath)
        {
            string vFile = Path.Combine(aPath, PARAM_FILE_NAME);
            return File.Exists(vFile) ? new TFile().ReadIniFile(aSection, aKey, vFile) : "";
        }

        public void DeleteParamFile(string aPath)
        {
            File.Delete(Path.Combine(aPath, PARAM_FILE_NAME));
        }

        /// <summary>
        /// The login-age rule: true when aEndDate is at most 2000 seconds after aBeginDate; unreadable dates give false.
        /// </summary>
        public bool CheckDateSecondsInterval(string aBeginDate, string aEndDate)
        {
            try
            {
                return (Convert.ToDateTime(aEndDate) - Convert.ToDateTime(aBeginDate)).TotalSeconds <= 2000;
            }
            catch
            {
                return false;
            }
        }
    }

    public class TData
    {
        private TDBTOOLS mDB = new TDBTOOLS(new TProperty(), true, "FISTools");

        /// <summary>
        /// The product's row of fisdb..Product.
        /// </summary>
        public DataTable GetProductInfo(string aProductID)
        {
            return mDB.ExecuteQueryCommand("select * from fisdb..Product where ProductID = @p0", aProductID).Tables[0];
        }

        public void RecordEvent(string aClass, string aEvent, string aComment, string aLoginID, string aComputerName, string aProductDB)
        {
            mDB.ExecuteNoneQueryCommand("insert into " + aProductDB + "..EventLog(Class, Event, Comment, LoginID, IP, Cdt) values(@p0, @p1, @p2, @p3, @p4, getdate())",
                aClass, aEvent, aComment, aLoginID, aComputerName);
        }

        public static bool static_GetFIS_SYSParam(TDBTOOLS aDB, string aKeyWord, out string oKeyValue, out string oMsg)
        {
            return GetSysParam(aDB, "fisdb", aKeyWord, out oKeyValue, out oMsg);
        }

        public static bool static_GetProduct_SYSParam(TDBTOOLS aDB, string aProductDB, string aKeyWord, out string oKeyValue, out string oMsg)
        {
            return GetSysParam(aDB, aProductDB, aKeyWord, out oKeyValue, out oMsg);
        }

        /// <summary>
        /// True when the table aTable of aDBName has the column aField.
        /// </summary>
        public static bool static_IfFieldExist(TDBTOOLS aDB, string aDBName, string aTable, string aField, out string oMsg)
        {
            oMsg = "";
            if (aDB.IsColumnExist(aDBName, aTable, aField))
                return true;
            oMsg = aDBName + ".." + aTable + " 沒有欄位 " + aField;
            return false;
        }

        private static bool GetSysParam(TDBTOOLS aDB, string aDBName, string aKeyWord, out string oKeyValue, out string oMsg)
        {
            oKeyValue = "";
            oMsg = "";
            DataTable vTable = aDB.ExecuteQueryCommand("select KeyValue from " + aDBName + "..SYSPARAM where KeyWord = @p0", aKeyWord).Tables[0];
            if (vTable.Rows.Count == 0)
            {
                oMsg = aDBName + "..SYSPARAM 沒有參數 " + aKeyWord;
                return false;
            }
            oKeyValue = vTable.Rows[0][0] == DBNull.Value ? "" : vTable.Rows[0][0].ToString().Trim();
            return true;
        }
    }
}
