// Stand-in for the in-house AllocateNumberN library (the FIS number allocator).
using System;

namespace AllocateNumberN
{
    public class TAllocateNumber
    {
        public bool AllocateBTID(string aServer, string aRule, string aLoginID, string aProductID, string aPdLine,
            string aSNO, int aCount, ref string oResult, ref string oMsg)
        {
            throw new NotSupportedException("AllocateBTID");
        }

        public bool AllocateMAC(string aServer, string aLoginID, string aProductID, string aPdLine, string aSNO,
            string aRule, int aInterfaceType, ref string oResult, ref string oMsg)
        {
            throw new NotSupportedException("AllocateMAC");
        }

        public bool AllocatePosSelneliaCustomerSN2(string aServer, string aProductID, string aSNO, string aModelID, string aSAOrderID,
            out string oCSN, out string oCustomerIdCode, out string oProductIdCode, out string oSiteCode,
            out string oYearCode, out string oWeekCode, out string oMsg)
        {
            throw new NotSupportedException("AllocatePosSelneliaCustomerSN2");
        }
    }
}
