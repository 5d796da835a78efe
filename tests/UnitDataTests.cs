/*
 * Tests the unit-level calls: saving identifiers, finding a unit by one label and reading its
 * others, comparing labels with the stored ones, IMEI ranges, and mapping a CPUID to an image
 * path. Units seeds two units whose PSID rows differ in which columns are filled, plus a MEID row
 * tied to the first unit. Look folds a result and its outputs into one string array, so each call
 * needs only one assertion.
 */
using BaseTools.Log;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Unit data, look-ups and checks.
    /// </summary>
    public class UnitDataTests : TestBase
    {
        /// <summary>
        /// S001 is at station 6N with every PSID column filled, and its MEID A0001 links it to the
        /// MEID row. S002 is at 7A with no PSID, MAC, IMEI2, CATCustomerSN, EISN or MEID.
        /// </summary>
        private void Units()
        {
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS) values('S001', '6N')");
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS) values('S002', '7A')");
            Sql("insert into " + ProductDB + "..PSID(SNO, PSID, PID, IMEI, IMEI2, BTID, MAC, CPUID, CustomerSN, CATCustomerSN, EISN, MEID) "
                + "values('S001', 'ABCDEFGHI', 'PID1', '351234567890123', '351234567890456', 'BT1', 'AA:01', 'CPU-A', 'CSN1', 'CAT1', 'EI1', 'A0001')");
            Sql("insert into " + ProductDB + "..PSID(SNO, PID, IMEI, BTID, CPUID, CustomerSN) values('S002', 'PID2', '352222222222222', 'BT2', 'CPU-B', 'CSN2')");
            Sql("insert into " + ProductDB + "..MEID(MEID_Dec, MEID_Hex, MSL, BT_Mac, Lock_Code, A_KEY) values('268', 'A0001', '123456', 'BT1', 'LC', 'AK1')");
        }

        private static string[] Look(bool aResult, params string[] aOut)
        {
            // Element 0 is the result as "True" or "False", followed by the outputs, so a failing
            // assertion shows the result and its outputs together.
            string[] vAll = new string[aOut.Length + 1];
            vAll[0] = aResult.ToString();
            aOut.CopyTo(vAll, 1);
            return vAll;
        }

        [Fact]
        public void SavesUnitData()
        {
            Units();
            var vDll = Open();
            Assert.True(vDll.SaveCHIPID("S001", "CHIP-7", out string vMsg));
            Assert.Equal("CHIP-7", Scalar("select CHIPID from " + ProductDB + "..PSID where SNO = 'S001'"));
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS) values('S003', '2A')");
            // The padded SNO is accepted. S003 has no PSID row yet, and the second call updates
            // the values instead of adding rows.
            Assert.True(vDll.SaveXMProvision(" S003 ", "MIK-1", "CPUSN-1", out vMsg));
            Assert.True(vDll.SaveXMProvision("S003", "MIK-2", "CPUSN-2", out vMsg));
            // The query joins PSID and PSID_EX on SNO and appends each table's row count for S003,
            // so "1|1" means both saves together left one row per table.
            Assert.Equal("CPUSN-2|MIK-2|1|1", Scalar("select p.CPUSN || '|' || e.MIK || '|' || (select count(*) from " + ProductDB + "..PSID where SNO = 'S003') || '|' "
                + "|| (select count(*) from " + ProductDB + "..PSID_EX) from " + ProductDB + "..PSID p join " + ProductDB + "..PSID_EX e on e.SNO = p.SNO"));
            // A SNO missing from PRODUCT_STATUS is refused with a message that starts with that
            // SNO. Empty Provision and CPUSN together are also refused.
            Assert.False(vDll.SaveXMProvision("S404", "MIK-1", "", out vMsg));
            Assert.Equal("S404: 號碼無效！", vMsg);
            Assert.False(vDll.SaveXMProvision("S003", "", "", out vMsg));
            Assert.Equal("Provision和CPUSN為空！", vMsg);
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS) values('S005', '2A')");
            Sql("insert into " + ProductDB + "..PSID(SNO) values('S005')");
            // S005 has a bare PSID row, which SaveWIFI fills in. For an unknown SNO the call fails
            // its SNO check and writes nothing.
            Assert.True(vDll.SaveWIFI("S005", "AA:05", out vMsg));
            Assert.Equal("AA:05", Scalar("select MAC from " + ProductDB + "..PSID where SNO = 'S005'"));
            Assert.False(vDll.SaveWIFI("S404", "AA:99", out vMsg));
            Assert.Equal("CheckSNOAndWS失敗！", vMsg);
            Assert.Equal(0, Count(ProductDB + "..PSID", "MAC = 'AA:99'"));
        }

        [Fact]
        public void LooksUpUnitByLabel()
        {
            Units();
            var vDll = Open();
            // GetSNOByInput accepts a CustomerSN, an IMEI or a CATCustomerSN. The next test shows
            // that a SNO, a PID or an unknown string is refused.
            Assert.Equal(Look(true, "S001"), Look(vDll.GetSNOByInput("CSN1", out string vSNO, out string vMsg), vSNO));
            Assert.Equal(Look(true, "S002"), Look(vDll.GetSNOByInput("352222222222222", out vSNO, out vMsg), vSNO));
            Assert.Equal(Look(true, "S001"), Look(vDll.GetSNOByInput("CAT1", out vSNO, out vMsg), vSNO));
            // GetPIDInfo resolves from a MAC, a PID or a SNO. "X" placed before S001's PSID value
            // also finds S001. S002's missing MAC comes back as an empty string.
            Assert.Equal(Look(true, "PID1", "AA:01", "CSN1"), Look(vDll.GetPIDInfo("AA:01", out string vPID, out string vMAC, out string vCSN, out vMsg), vPID, vMAC, vCSN));
            Assert.Equal(Look(true, "PID2", "", "CSN2"), Look(vDll.GetPIDInfo("PID2", out vPID, out vMAC, out vCSN, out vMsg), vPID, vMAC, vCSN));
            Assert.Equal("PID1", vDll.GetPIDInfo("XABCDEFGHI", out vPID, out vMAC, out vCSN, out vMsg) ? vPID : vMsg);
            Assert.Equal("PID1", vDll.GetPIDInfo("S001", out vPID, out vMAC, out vCSN, out vMsg) ? vPID : vMsg);
            Assert.Equal(Look(true, "S002"), Look(vDll.GETSNOByBTID("BT2", out vSNO, out vMsg), vSNO));
            Assert.Equal(Look(false, "此BTID(BT9)不存在！"), Look(vDll.GETSNOByBTID("BT9", out vSNO, out vMsg), vMsg));
            Assert.Equal(Look(true, "S002"), Look(vDll.GetSNOByCustomerSN("CSN2", out vSNO, out vMsg), vSNO));
            Assert.Equal(Look(true, "S001", "AA:01"), Look(vDll.GetSnoMacByEISN("EI1", out vSNO, out vMAC, out vMsg), vSNO, vMAC));
            Assert.Equal(Look(true, "CSN2"), Look(vDll.GetCustomerSNBySNO("S002", out vCSN, out vMsg), vCSN));
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS) values('S006', '2A')");
            // S006 is in PRODUCT_STATUS but has no PSID row, which gives the no-BTID message. S404
            // has a PSID row but no PRODUCT_STATUS row and is reported as not existing, so
            // existence is judged by PRODUCT_STATUS.
            Assert.Equal(Look(false, "此SNO(S006)未對應BTID！"), Look(vDll.GetBTIDBySNO("S006", out string vBTID, out vMsg), vMsg));
            Sql("insert into " + ProductDB + "..PSID(SNO, BTID, CustomerSN) values('S404', 'BT4', 'CSN4')");
            Assert.Equal(Look(false, "此SNO(S404)不存在！"), Look(vDll.GetBTIDBySNO("S404", out vBTID, out vMsg), vMsg));
            Assert.Equal(Look(false, "此SNO(S404)不存在！"), Look(vDll.GetCustomerSNBySNO("S404", out vCSN, out vMsg), vMsg));
            // The A key and the SPC code come from the MEID row linked through S001's MEID; the
            // SPC code is its MSL. S002 has no MEID, so nothing matches.
            Assert.Equal(Look(true, "AK1"), Look(vDll.GetAKey("S001", out string vKey, out vMsg), vKey));
            Assert.Equal(Look(true, "123456"), Look(vDll.GetSPCCode("S001", out vKey, out vMsg), vKey));
            Assert.Equal(Look(false, "沒有符合條件的記錄！"), Look(vDll.GetSPCCode("S002", out vKey, out vMsg), vMsg));
            // The lower-case a0001 still finds A0001. The result is 17 fields joined by
            // semicolons: MEID_Dec 1st, MEID_Hex 2nd, MSL 8th, BT_Mac 10th and Lock_Code 17th,
            // with the other positions empty.
            Assert.True(vDll.GetSPCCode_2("a0001", out string vInfo, out vMsg));
            Assert.Equal("268;A0001;;;;;;123456;;BT1;;;;;;;LC", vInfo);
        }

        [Fact]
        public void LabelOfAnotherOrUnknownKindIsRejected()
        {
            Units();
            var vDll = Open();
            Assert.Equal(Look(false, "刷入的標籤無效!"), Look(vDll.GetSNOByInput("S001", out string vSNO, out string vMsg), vMsg));
            Assert.Equal(Look(false, "刷入的標籤無效!"), Look(vDll.GetSNOByInput("PID1", out vSNO, out vMsg), vMsg));
            Assert.Equal(Look(false, "刷入的標籤無效!"), Look(vDll.GetSNOByInput("NOPE", out vSNO, out vMsg), vMsg));
            // An unknown input and an empty input give two different messages.
            Assert.Equal("無法查詢此輸入序號的相關資料!", vDll.GetPIDInfo("NOPE", out string vPID, out string vMAC, out string vCSN, out vMsg) ? "" : vMsg);
            Assert.Equal("輸入為空！", vDll.GetPIDInfo("", out vPID, out vMAC, out vCSN, out vMsg) ? "" : vMsg);
        }

        [Fact]
        public void ImeiLookUpUsesTheFirst14Characters()
        {
            Units();
            var vDll = Open();
            // Only the first 14 characters are compared: ...0129 shares them with S001's ...0123,
            // while ...0000 does not. The 7-character input throws TCustomException instead of
            // returning false.
            Assert.Equal(Look(true, "S001"), Look(vDll.GetSNOByIMEI("351234567890129", out string vSNO, out string vMsg), vSNO));
            Assert.Equal(Look(false, "沒有符合條件的記錄！"), Look(vDll.GetSNOByIMEI("351234567890000", out vSNO, out vMsg), vMsg));
            Assert.Throws<TCustomException>(() => vDll.GetSNOByIMEI("3512345", out vSNO, out vMsg));
        }

        [Fact]
        public void ChecksIdentifiersAgainstTheUnit()
        {
            Units();
            var vDll = Open();
            // Either IMEI may be left empty, and is then not compared. A given IMEI2 that differs
            // fails.
            Assert.True(vDll.CheckIMEI("S001", "351234567890123", "", out string vMsg));
            Assert.True(vDll.CheckIMEI("S001", "351234567890123", "351234567890456", out vMsg));
            Assert.True(vDll.CheckIMEI("S001", "", "351234567890456", out vMsg));
            Assert.Equal(Look(false, "SNO與IMEI不匹配！"), Look(vDll.CheckIMEI("S001", "351234567890123", "351234567890000", out vMsg), vMsg));
            // Spaces around the MAC are ignored but case is not, and the failure message echoes
            // both the input and the stored value. S002 has no MAC and S404 has no PSID row, and
            // each gives its own message.
            Assert.True(vDll.CheckMAC("S001", " AA:01 ", out vMsg));
            Assert.Equal(Look(false, "MAC比對不一致! 輸入：aa:01 系統中:AA:01"), Look(vDll.CheckMAC("S001", "aa:01", out vMsg), vMsg));
            Assert.Equal(Look(false, "MAC信息不存在！"), Look(vDll.CheckMAC("S002", "AA:01", out vMsg), vMsg));
            Assert.Equal(Look(false, "SNO對應的燒號信息（PSID表記錄）不存在！"), Look(vDll.CheckMAC("S404", "AA:01", out vMsg), vMsg));
            Assert.True(vDll.CheckBTID("S001", "BT1", out vMsg));
            Assert.Equal(Look(false, "BTID與SNO不對應！"), Look(vDll.CheckBTID("S001", "BT2", out vMsg), vMsg));
        }

        [Fact]
        public void ProductWithoutTheColumnIsNotSupported()
        {
            Units();
            // With these columns dropped, calls that need them report that the model does not
            // support the field.
            Sql("alter table " + ProductDB + "..PSID drop column BTID");
            Sql("alter table " + ProductDB + "..PSID drop column EISN");
            Sql("alter table " + ProductDB + "..PSID drop column IMEI2");
            Sql("alter table " + ProductDB + "..PSID drop column CPUSN");
            Sql("alter table " + ProductDB + "..PSID_EX drop column MIK");
            var vDll = Open();
            Assert.Equal(Look(false, "此機種不支持BTID！"), Look(vDll.GETSNOByBTID("BT1", out string vSNO, out string vMsg), vMsg));
            Assert.Equal(Look(false, "此機種不支持BTID！"), Look(vDll.CheckBTID("S001", "BT1", out vMsg), vMsg));
            Assert.Equal(Look(false, "此機種不支持EISN！"), Look(vDll.GetSnoMacByEISN("EI1", out vSNO, out string vMAC, out vMsg), vMsg));
            Assert.Equal(Look(false, "此機種不支持IMEI！"), Look(vDll.CheckIMEI("S001", "351234567890123", "351234567890456", out vMsg), vMsg));
            // An empty IMEI2 still passes without the IMEI2 column, so that column is needed only
            // when an IMEI2 is given.
            Assert.True(vDll.CheckIMEI("S001", "351234567890123", "", out vMsg));
            // Provision is refused for the missing MIK column and CPUSN for the missing CPUSN
            // column, each with its own message.
            Assert.Equal(Look(false, "數據庫沒有存放小米Provision的欄位"), Look(vDll.SaveXMProvision("S001", "MIK", "", out vMsg), vMsg));
            Assert.Equal(Look(false, "數據庫沒有存放小米CPUSN的欄位"), Look(vDll.SaveXMProvision("S001", "", "C1", out vMsg), vMsg));
        }

        [Fact]
        public void ImeiRangeCheckAndNgRecord()
        {
            // The bounds are stored with a trailing space and still compare correctly:
            // 351234567895555 lies inside the range and 351234567800000 below it.
            Sql("insert into " + ProductDB + "..IMEI_RANGE(FromIMEI, ToIMEI) values('351234567890000 ', '351234567899999 ')");
            var vDll = Open();
            Assert.True(vDll.SAVVY_CheckIMEIRange("351234567895555", out string vMsg));
            Assert.Equal(Look(false, "IMEI:351234567800000不在號段中！"), Look(vDll.SAVVY_CheckIMEIRange("351234567800000", out vMsg), vMsg));
            Assert.True(vDll.SAVVY_SaveIMEIRageCheckNG("S001", "351234567800000", out vMsg));
            // Saving the same SNO and IMEI twice leaves a single NG row.
            Assert.True(vDll.SAVVY_SaveIMEIRageCheckNG("S001", "351234567800000", out vMsg));
            Assert.Equal(1, Count(ProductDB + "..IMEI_RANGE_CHECK_NG", "SNO = 'S001' and IMEI = '351234567800000'"));
        }

        [Fact]
        public void CpuidListMustResolveToOneImagePath()
        {
            Units();
            // The session opens at 6N, set up here as the DownLoad station. The template rows give
            // 6L ListIndex 5 and 7A ListIndex 7 for product 900.
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Test_SPName, Test_TableName, ProcessID) values('6N', 'DownLoad', '', 'DL_TEST', 1)");
            Sql("insert into fisdb..template(TemplateID, ProductID, WS, ListIndex) values(900, 900, '6L', 5)");
            Sql("insert into fisdb..template(TemplateID, ProductID, WS, ListIndex) values(900, 900, '7A', 7)");
            // Clearing PSID matters: the last assertion shows that a unit with a PSID value is not
            // found by its CPUID.
            Sql("update " + ProductDB + "..PSID set PSID = null");
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS) values('S003', '6N'), ('S004', '6N')");
            Sql("insert into " + ProductDB + "..PSID(SNO, CPUID) values('S003', 'CPU-C'), ('S004', 'CPU-D')");
            // S001 maps through pack order M1 to model 11, whose image path is IMG1. S003 maps
            // through M3 to model 12, which has no path yet. S004 has no pack order.
            foreach (string vRow in new[] { "'S001', 'M1'", "'S003', 'M3'" })
                Sql("insert into " + ProductDB + "..PA_INPUT(SNO, PackMO) values(" + vRow + ")");
            Sql("insert into " + ProductDB + "..PACK_MO(PackMO, ModelID) values('M1', 11)");
            Sql("insert into " + ProductDB + "..PACK_MO(PackMO, ModelID) values('M3', 12)");
            Sql("insert into " + ProductDB + "..EXPAND_FIELD_VALUE(TableName, FieldName, KeyName, KeyValue, FieldValue) values('model', 'ImagePathFAC', 'modelid', '11', 'IMG1')");
            var vDll = Open("6N");
            Assert.Equal(Look(true, "IMG1"), Look(vDll.CheckCPUID("CPU-A", out string vPath, out string vMsg), vPath));
            // The input is split on commas, and the unknown part is named with its leading space.
            Assert.Equal(Look(false, "CPUID不存在( CPU-X)"), Look(vDll.CheckCPUID("CPU-A, CPU-X", out vPath, out vMsg), vMsg));
            // S002 is at 7A instead of 6N, and it is refused with a message asking for it to be
            // sent back to before DownLoad.
            Assert.Equal(Look(false, "CheckCPUID失敗！(CPU-B),該機器必須要重流到DownLoad站之前"), Look(vDll.CheckCPUID("CPU-B", out vPath, out vMsg), vMsg));
            // Both CPUIDs exist, but S003's model 12 has no image path, so the whole list fails.
            Assert.Equal(Look(false, "ImagePath沒有設定"), Look(vDll.CheckCPUID("CPU-A,CPU-C", out vPath, out vMsg), vMsg));
            // a unit without a pack order has no model, also after one that has
            Assert.Equal(Look(false, "ImagePath沒有設定"), Look(vDll.CheckCPUID("CPU-A,CPU-D", out vPath, out vMsg), vMsg));
            Sql("insert into " + ProductDB + "..EXPAND_FIELD_VALUE(TableName, FieldName, KeyName, KeyValue, FieldValue) values('model', 'ImagePathFAC', 'modelid', '12', 'IMG2')");
            // Once model 12 has IMG2, the two units resolve to different paths and the list is
            // refused.
            Assert.Equal(Look(false, "設置的版本路徑不一致,請聯繫PE檢查!"), Look(vDll.CheckCPUID("CPU-A,CPU-C", out vPath, out vMsg), vMsg));
            Sql("insert into " + ProductDB + "..PSID(SNO, CPUID) values('S009', 'CPU-C')");
            // A second PSID row with CPU-C makes the CPUID duplicated, and both SNOs are listed.
            Assert.Equal(Look(false, "CPUID重號(CPU-C)-(S003,S009)"), Look(vDll.CheckCPUID("CPU-C", out vPath, out vMsg), vMsg));
            Sql("update " + ProductDB + "..PSID set PSID = 'P1' where SNO = 'S001'");
            // After S001 gets a PSID value, CPU-A is no longer found.
            Assert.Equal(Look(false, "CPUID不存在(CPU-A)"), Look(vDll.CheckCPUID("CPU-A", out vPath, out vMsg), vMsg));
        }

        [Fact]
        public void OfflineStationIsRefused()
        {
            Units();
            // A login 2100 seconds old leaves the session offline, so each call returns the
            // offline message.
            Login(aAgeSeconds: 2100);
            var vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            string vMsg, vOut;
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.SaveWIFI("S001", "AA:02", out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.SaveCHIPID("S001", "C9", out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.CheckIMEI("S001", "351234567890123", "", out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.CheckMAC("S001", "AA:01", out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.CheckBTID("S001", "BT1", out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.CheckCPUID("CPU-A", out vOut, out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.GetSPCCode("S001", out vOut, out vMsg), vMsg));
            Assert.Equal(Look(false, "禁止線外操作！"), Look(vDll.GetSPCCode_2("A0001", out vOut, out vMsg), vMsg));
            // S001 still has MAC AA:01 and no CHIPID, so none of the refused calls wrote anything.
            Assert.Equal("AA:01|", Scalar("select MAC || '|' || ifnull(CHIPID, '') from " + ProductDB + "..PSID where SNO = 'S001'"));
        }
    }
}
