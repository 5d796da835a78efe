// Stand-in for the in-house BaseTools.Log library: the project's exception type and a plain text log.
using System;
using System.IO;

namespace BaseTools.Log
{
    public class TCustomExceptionAttribute
    {
        public string Message = "";
        public string MethodName = "";
    }

    public class TCustomException : Exception
    {
        public TCustomExceptionAttribute Attribute;

        public TCustomException(TCustomExceptionAttribute aAttribute) : base(aAttribute.Message)
        {
            Attribute = aAttribute;
            TLog.LogOut(aAttribute.MethodName + ": " + aAttribute.Message);
        }
    }

    public class TLog
    {
        /// <summary>
        /// Appends a timed line to Log\yyyyMMdd.log beside the program.
        /// </summary>
        public static void LogOut(string aText)
        {
            string vFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(vFolder);
            File.AppendAllText(Path.Combine(vFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + aText + Environment.NewLine);
        }
    }
}
