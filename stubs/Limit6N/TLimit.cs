// Stand-in for the in-house Limit6N library (the FIS user-rights service).
using System;

namespace Limit6N
{
    public class TLimit
    {
        public static string gServerName = "";

        public void GetLimit(string aLoginID, ref int oResult)
        {
            throw new NotSupportedException("GetLimit");
        }

        public void CheckLimit(string aLimitCode, ref int oResult)
        {
            throw new NotSupportedException("CheckLimit");
        }
    }
}
