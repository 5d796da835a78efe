// Stand-in for the in-house Limit6N library (the FIS user-rights service).
// It answers from fisdb's USER_LIMIT table (a login's rights, one row per right code) in the gServerName
// database folder: GetLimit gives 1 for a known enabled login, 0 for another, 99 when the database
// can't be read; CheckLimit gives 1 when the login of the last GetLimit holds the right.
using System;
using BaseTools.DBControl;

namespace Limit6N
{
    public class TLimit
    {
        public static string gServerName = "";
        private string mLoginID = "";

        public void GetLimit(string aLoginID, ref int oResult)
        {
            mLoginID = aLoginID;
            int vCount = Count("select count(*) from fisdb..USER_LIMIT where LoginID = @p0 and Enabled = 1", aLoginID);
            oResult = vCount < 0 ? 99 : vCount > 0 ? 1 : 0;
        }

        public void CheckLimit(string aLimitCode, ref int oResult)
        {
            oResult = Count("select count(*) from fisdb..USER_LIMIT where LoginID = @p0 and LimitCode = @p1 and Enabled = 1", mLoginID, aLimitCode) > 0 ? 1 : 0;
        }

        // the first value of the query, or -1 when the database can't be read
        private static int Count(string aSql, params object[] aValues)
        {
            try
            {
                TProperty.serverName = gServerName;
                return Convert.ToInt32(new TDBTOOLS(new TProperty(), true, "Limit6N").ExecuteQueryCommand(aSql, aValues).Tables[0].Rows[0][0]);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
