// Stand-in for the in-house AllocateNumberN library (the FIS number allocator).
// It gives the next free number of the product's range in fisdb..NUMBER_RANGE (BTID and MAC as 12 hex digits, MAC ranges
// per interface type: 0 for a PT order, 1 otherwise), records the unit and rule that got it in fisdb..NUMBER_ALLOCATED and
// writes it to the unit's PSID row in the product's database; a unit that already has a number gets the same one again.
// A customer SN is the model's codes (fisdb..CSN_CODE) + year (yy) + week (ww) + a 4-digit serial.
using System;
using System.Data;
using System.Linq;
using BaseTools.DBControl;
using FISTools;

namespace AllocateNumberN
{
    public class TAllocateNumber
    {
        private TDBTOOLS mDB;
        private const string GIVEN = "select Number from fisdb..NUMBER_ALLOCATED where ProductID = @p0 and NumberType = @p1 and SNO = @p2 order by Number";

        public bool AllocateBTID(string aServer, string aRule, string aLoginID, string aProductID, string aPdLine,
            string aSNO, int aCount, ref string oResult, ref string oMsg)
        {
            return Allocate(aServer, "BTID", null, aRule, aLoginID, aProductID, aPdLine, aSNO, aCount, ref oResult, ref oMsg);
        }

        public bool AllocateMAC(string aServer, string aLoginID, string aProductID, string aPdLine, string aSNO,
            string aRule, int aInterfaceType, ref string oResult, ref string oMsg)
        {
            return Allocate(aServer, "MAC", aInterfaceType, aRule, aLoginID, aProductID, aPdLine, aSNO, 1, ref oResult, ref oMsg);
        }

        public bool AllocatePosSelneliaCustomerSN2(string aServer, string aProductID, string aSNO, string aModelID, string aSAOrderID,
            out string oCSN, out string oCustomerIdCode, out string oProductIdCode, out string oSiteCode,
            out string oYearCode, out string oWeekCode, out string oMsg)
        {
            oCSN = oCustomerIdCode = oProductIdCode = oSiteCode = oYearCode = oWeekCode = oMsg = "";
            string vDB = Open(aServer, aProductID, ref oMsg);
            if (vDB == null)
                return false;
            DataTable vCode = mDB.ExecuteQueryCommand("select CustomerIdCode, ProductIdCode, SiteCode, datepart(year, getdate()) as YearNo,"
                + " datepart(week, getdate()) as WeekNo from fisdb..CSN_CODE where ProductID = @p0 and ModelID = @p1",
                int.Parse(aProductID), int.Parse(aModelID)).Tables[0];
            if (vCode.Rows.Count == 0)
            {
                oMsg = "機種" + aModelID + "沒有客戶序列號編碼！";
                return false;
            }
            DataRow vRow = vCode.Rows[0];
            oCustomerIdCode = vRow["CustomerIdCode"].ToString();
            oProductIdCode = vRow["ProductIdCode"].ToString();
            oSiteCode = vRow["SiteCode"].ToString();
            string vCodes = oCustomerIdCode + oProductIdCode + oSiteCode;
            DataTable vGiven = mDB.ExecuteQueryCommand(GIVEN, int.Parse(aProductID), "CSN", aSNO).Tables[0];
            if (vGiven.Rows.Count > 0)
                oCSN = vGiven.Rows[0]["Number"].ToString();
            else
            {
                string vPrefix = vCodes + (Convert.ToInt32(vRow["YearNo"]) % 100).ToString("00") + Convert.ToInt32(vRow["WeekNo"]).ToString("00");
                object vLast = mDB.ExecuteQueryCommand("select max(Number) from fisdb..NUMBER_ALLOCATED where NumberType = 'CSN' and Number like @p0",
                    vPrefix + "%").Tables[0].Rows[0][0];
                int vSerial = vLast is DBNull ? 1 : int.Parse(vLast.ToString().Substring(vPrefix.Length)) + 1;
                if (vSerial > 9999)
                {
                    oMsg = "客戶序列號已用完！";
                    return false;
                }
                oCSN = vPrefix + vSerial.ToString("0000");
                Record(aProductID, "CSN", null, oCSN, aSNO, "SA" + aSAOrderID, "", "");
            }
            oYearCode = oCSN.Substring(vCodes.Length, 2);
            oWeekCode = oCSN.Substring(vCodes.Length + 2, 2);
            WritePSID(vDB, "CustomerSN", aSNO, oCSN);
            return true;
        }

        private bool Allocate(string aServer, string aType, object aInterfaceType, string aRule, string aLoginID, string aProductID,
            string aPdLine, string aSNO, int aCount, ref string oResult, ref string oMsg)
        {
            string vDB = Open(aServer, aProductID, ref oMsg);
            if (vDB == null)
                return false;
            int vProductID = int.Parse(aProductID);
            DataTable vGiven = mDB.ExecuteQueryCommand(GIVEN, vProductID, aType, aSNO).Tables[0];
            if (vGiven.Rows.Count == 0)
            {
                DataTable vRanges = mDB.ExecuteQueryCommand("select RangeID, StartNo, EndNo, (select max(Number) from fisdb..NUMBER_ALLOCATED a"
                    + " where a.RangeID = r.RangeID) as LastNo from fisdb..NUMBER_RANGE r where ProductID = @p0 and NumberType = @p1"
                    + " and (@p2 is null or InterfaceType = @p2) order by RangeID", vProductID, aType, aInterfaceType).Tables[0];
                foreach (DataRow vRange in vRanges.Rows)
                {
                    long vNext = vRange["LastNo"] is DBNull ? Hex(vRange["StartNo"]) : Hex(vRange["LastNo"]) + 1;
                    if (vNext + aCount - 1 > Hex(vRange["EndNo"]))
                        continue;
                    for (int i = 0; i < aCount; i++)
                        Record(aProductID, aType, vRange["RangeID"], (vNext + i).ToString("X12"), aSNO, aRule, aLoginID, aPdLine);
                    break;
                }
                vGiven = mDB.ExecuteQueryCommand(GIVEN, vProductID, aType, aSNO).Tables[0];
                if (vGiven.Rows.Count == 0)
                {
                    oMsg = aType + "號段已用完！";
                    return false;
                }
            }
            oResult = string.Join(",", vGiven.Rows.Cast<DataRow>().Select(r => r["Number"].ToString()));
            WritePSID(vDB, aType, aSNO, oResult);
            return true;
        }

        // opens the FIS server folder; answers the product's database name (null when the product is unknown)
        private string Open(string aServer, string aProductID, ref string oMsg)
        {
            TProperty.serverName = aServer;
            mDB = new TDBTOOLS(new TProperty(), true, "AllocateNumberN");
            DataTable vProduct = new TData().GetProductInfo(aProductID);
            if (vProduct.Rows.Count == 0)
            {
                oMsg = "產品" + aProductID + "不存在！";
                return null;
            }
            return vProduct.Rows[0]["DatabaseName"].ToString();
        }

        private void Record(string aProductID, string aType, object aRangeID, string aNumber, string aSNO, string aRule, string aLoginID, string aPdLine)
        {
            mDB.ExecuteNoneQueryCommand("insert into fisdb..NUMBER_ALLOCATED(ProductID, NumberType, RangeID, Number, SNO, Rule, LoginID, PdLine, Cdt)"
                + " values(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, getdate())", int.Parse(aProductID), aType, aRangeID, aNumber, aSNO, aRule, aLoginID, aPdLine);
        }

        private void WritePSID(string aDB, string aColumn, string aSNO, string aNumber)
        {
            if (mDB.ExecuteNoneQueryCommand("update " + aDB + "..PSID set " + aColumn + " = @p0 where SNO = @p1", aNumber, aSNO) == 0)
                mDB.ExecuteNoneQueryCommand("insert into " + aDB + "..PSID(SNO, " + aColumn + ") values(@p1, @p0)", aNumber, aSNO);
        }

        private static long Hex(object aValue)
        {
            return Convert.ToInt64(aValue.ToString(), 16);
        }
    }
}
