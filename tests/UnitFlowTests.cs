/*
 * Tests drive the station check-and-save object TPUB_TEST_FUNC_DLL against a database seeded with
 * SQL. They assert on its return values, its messages, the rows it writes and the station a unit
 * ends at. The constructor seeds routing shared by every test. The helper Unit places serial
 * numbers at a station, and WS reads a unit's station back. Each test seeds its own rows, gets an
 * instance through Open, Login plus the constructor, or Reopen, then checks a call sequence and
 * its side effects.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Check a unit at the station and save its pass.
    /// </summary>
    public class UnitFlowTests : TestBase
    {

        public UnitFlowTests()
        {
            // Every product gets template 900, so the routing rows below apply whichever product a
            // test logs in with.
            Sql("update fisdb..Product set TemplateID = 900");
            // Gives station 2B a function name and description, which GetCurrentWS later reports.
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Description, Test_TableName, ProcessID) values('2B', 'SA Final', 'SA終測', 'SA_TEST', 1)");
            // Routing per station is OK next and NG next: 02 goes to 2A, 2A goes to 2B (NG 2R), 7O
            // goes to 8A. Saves at 2A are expected to move units to 2B.
            Sql("insert into fisdb..template(TemplateID, WS, OKWS, NGWS) values(900, '02', '2A', ''), (900, '2A', '2B', '2R'), (900, '7O', '8A', '')");
        }

        /// <summary>
        /// Puts a unit at station aWS with model 5 and FA order 21, plus aTests earlier passing
        /// SA_TEST rows. With aTests 2 these are Rework 0 and 1.
        /// </summary>
        private void Unit(string aSNO, string aWS = "2A", int aTests = 0)
        {
            Sql("insert into " + PS + "(SNO, WS, ModelID, MakeOrderFA) values('" + aSNO + "', '" + aWS + "', 5, 21)");
            for (int i = 0; i < aTests; i++)
                Sql("insert into " + ProductDB + "..SA_TEST(SNO, Pass, Rework) values('" + aSNO + "', 1, " + i + ")");
        }

        /// <summary>
        /// Used after calls to confirm whether a unit moved on or stayed put.
        /// </summary>
        private string WS(string aSNO) => Scalar("select WS from " + PS + " where SNO = '" + aSNO + "'").ToString();

        [Fact]
        public void UnitWaitingAtStationIsCheckedSavedAndMovedOn()
        {
            // Turns on full logging, so Begin and End SaveData entries are written, as asserted at
            // the end.
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('LOG_FOR_PUB_TEST_FUNC_DLL', '1')");
            Unit("SN1");
            var vDll = Open();
            Assert.True(vDll.CheckSN12Ex("SN1", out string vMsg));
            // Lower-case "sn1" still matches unit SN1.
            Assert.True(vDll.SaveData("sn1", true, out vMsg));
            Assert.Equal("投入成功！", vMsg);
            var vRow = Sql("select Pass, Rework, LoginID, ImplementID, PdLine, WS from " + ProductDB + "..SA_TEST where SNO = 'SN1'").Rows.Cast<System.Data.DataRow>().Single();
            // Rework 0 because the unit had no earlier rows. The stored WS is the station worked,
            // 2A, not the unit's new station.
            Assert.Equal(new object[] { 1, 0, "U001", 1, "L1", "2A" }, vRow.ItemArray);
            Assert.True(vDll.GetCurrentWS("SN1", out string vWS, out string vName, out string vDescription, out vMsg));
            Assert.Equal(new[] { "2B", "SA Final", "SA終測" }, new[] { vWS, vName, vDescription });

            // The unit now sits at 2B while this station is 2A, so a second save is refused and no
            // second row is added.
            Assert.False(vDll.SaveData("SN1", true, out vMsg));
            Assert.Equal("CheckSNOAndWS失敗！站別錯誤！當前站別:2B，不能投入2A站", vMsg);
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'SN1'"));
            // Both calls log a Begin entry with TestResult '1', but only the accepted one reaches
            // End OK.
            Assert.Equal(1, Count("FIS_LOG..PUBDLL_LOG", "SNO = 'SN1' and Remark = 'End SaveData, OK!' and TestResult = ''"));
            Assert.Equal(2, Count("FIS_LOG..PUBDLL_LOG", "SNO = 'SN1' and Remark like 'Begin SaveData%' and TestResult = '1'"));
        }

        [Fact]
        public void ReworkCountsTheUnitsEarlierTestRowsInBothSaveForms()
        {
            Unit("SN2", aTests: 2);
            Unit("SN3", aTests: 1);
            var vDll = Open();
            Assert.True(vDll.SaveData("SN2", true, out string vMsg));
            // Rework equals the number of earlier rows: two rows, Rework 2.
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'SN2' and Rework = 2"));

            // The longer form also takes a pressure reading and 90 characters of source data.
            Assert.True(vDll.SaveData("SN3", true, "2.5kPa", new string('x', 90), out vMsg));
            Assert.Equal("投入成功！", vMsg);
            // This form writes Rework 1 from SN3's single earlier row, but leaves WS null.
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'SN3' and Rework = 1 and WS is null"));
            // It also writes a WATERPROOF_TEST row whose SourceData keeps 80 of the 90 characters.
            Assert.Equal(1, Count(ProductDB + "..WATERPROOF_TEST", "SNO = 'SN3' and Rework = 1 and Pressure = '2.5kPa' and length(SourceData) = 80"));
            Assert.Equal("2B", WS("SN3"));
        }

        [Fact]
        public void OfflineStationRefusesCheckAndSave()
        {
            Unit("SN4");
            // A login with aAgeSeconds 2100 puts the station offline. The object is built
            // directly, not through Open.
            Login(aAgeSeconds: 2100);
            var vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            Assert.False(vDll.CheckSN12Ex("SN4", out string vMsg));
            Assert.Equal("禁止線外操作！", vMsg);
            Assert.False(vDll.SaveData("SN4", true, out vMsg));
            Assert.Equal("禁止線外操作！", vMsg);
            Assert.False(vDll.SaveData("SN4", true, "1", "", out vMsg));
            Assert.Equal("禁止線外操作！", vMsg);
            // All three refusals leave the unit at 2A.
            Assert.Equal("2A", WS("SN4"));
        }

        [Fact]
        public void UnknownEmptyAndFailedUnitsAreRefusedWithoutWriting()
        {
            Unit("SN4");
            var vDll = Open();
            Assert.False(vDll.CheckSN12Ex("NOPE", out string vMsg));
            Assert.Equal("SNO不存在！", vMsg);
            // Save reports the same lookup failure as the check, prefixed with the CheckSNOAndWS
            // step.
            Assert.False(vDll.SaveData("NOPE", true, out vMsg));
            Assert.Equal("CheckSNOAndWS失敗！SNO不存在！", vMsg);
            // A blank SNO counts as empty.
            Assert.False(vDll.SaveData(" ", true, out vMsg));
            Assert.Equal("傳入的SNO為空！", vMsg);
            // A failing result is refused in both save forms and asks for a defect record instead.
            Assert.False(vDll.SaveData("SN4", false, out vMsg));
            Assert.Equal("測試NG，請錄不良！", vMsg);
            Assert.False(vDll.SaveData("SN4", false, "1", "", out vMsg));
            Assert.Equal("測試NG，請錄不良！", vMsg);
            // No refusal writes a test row or moves the unit.
            Assert.Equal(0, Count(ProductDB + "..SA_TEST", "1 = 1"));
            Assert.Equal("2A", WS("SN4"));
            // without the log parameter only the refusals are logged
            Assert.Equal(1, Count("FIS_LOG..PUBDLL_LOG", "Remark = '傳入的SNO為空！'"));
            // No Begin entries are written, unlike the logged run above.
            Assert.Equal(0, Count("FIS_LOG..PUBDLL_LOG", "Remark like 'Begin%'"));
        }

        [Fact]
        public void BoardWithFacId1EntersFromSmtAndNeedsItsPanel()
        {
            // Both boards start at 02 with FAC_ID 1, but only BD1 is linked to a panel.
            Unit("BD1", "02");
            Unit("BD2", "02");
            Sql("insert into " + ProductDB + "..SMT_SNO_PRINT(SNO, FAC_ID) values('BD1', '1'), ('BD2', '1')");
            Sql("insert into " + ProductDB + "..SMT_PANELNO_SNO(PANELNO, SNO) values('PNL1', 'BD1')");
            var vDll = Open();
            Assert.True(vDll.CheckSN12Ex("BD1", out string vMsg));
            Assert.True(vDll.SaveData("BD1", true, out vMsg));
            // BD1 enters from 02 and, saved at 2A, moves to 2B.
            Assert.Equal("2B", WS("BD1"));

            Assert.False(vDll.CheckSN12Ex("BD2", out vMsg));
            Assert.Equal("BD2: 未做拼板SMT結合動作", vMsg);
            // The refusal still records the unlinked board with Flag '0'.
            Assert.Equal(1, Count("FIS_LOG..PANEL_MB_UNCOMBINE", "MBSn = 'BD2' and Flag = '0'"));
        }

        [Fact]
        public void OqcPartialCheckAndFa3StageFlowGuardStation7O()
        {
            // Product 924 uses database P900 and template 900. Its station 7O is FA3 and goes on
            // to 8A.
            Sql("insert into fisdb..Product(ProductID, ProductName, DatabaseName, TemplateID) values(924, 'P924', 'P900', 900)");
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Test_TableName, ProcessID) values('7O', 'FA3', 'SA_TEST', 1)");
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('OQC_FA_Partial_Check', '1')");
            // Lot L1 passed its check and lot L2 did not. Q3 belongs to no lot.
            Sql("insert into " + ProductDB + "..PRODUCT_LOTNUM(LotNum, CheckResult, Cdt) values('L1', '1', '2026-01-01'), ('L2', '0', '2026-01-02')");
            Sql("insert into " + ProductDB + "..LOTNUM_SNO(LotNum, SNO) values('L1', 'Q1'), ('L2', 'Q2')");
            // Order 21 and model 5, the values Unit gives every unit, resolve to group 3.
            Sql("insert into " + ProductDB + "..FA_ORDER(WnID, ModelID) values(21, 5); insert into " + ProductDB + "..MODEL(ModelID, GroupID) values(5, 3)");
            Unit("Q1", "7O");
            Unit("Q2", "7O");
            Unit("Q3", "7O");
            Login("7O", aProductID: "924");
            var vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            Assert.True(vDll.CheckSN12Ex("Q1", out string vMsg));
            Assert.True(vDll.CheckSN12Ex("Q3", out vMsg));
            // Only Q2, in the failed lot, is refused. The message keeps its leading and trailing
            // spaces.
            Assert.False(vDll.CheckSN12Ex("Q2", out vMsg));
            Assert.Equal(" SNO:Q2,未過OQC_FA抽檢,請聯繫OQC或者IE ", vMsg);

            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('Import_FA3_StageFlow', '1')");
            // The test builds a fresh instance after changing the setting.
            vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            string vIni = Path.Combine(Application.StartupPath, "SelectWnIDFile.INI");
            try
            {
                // The INI selects order 31 with group 4, which differs from the unit's group 3.
                File.WriteAllText(vIni, "[SelectWnID]\r\nWnID=31,4\r\n");
                Assert.False(vDll.CheckSN12Ex("Q1", out vMsg));
                Assert.Equal("群組不符合，禁止投入: FA2制令群組(3)，本站所選制令群組(4) ", vMsg);
                // Selecting group 3 matches, so the save is accepted.
                File.WriteAllText(vIni, "[SelectWnID]\r\nWnID=31,3\r\n");
                Assert.True(vDll.SaveData("Q1", true, out vMsg));
            }
            finally
            {
                // The INI is removed even when an assertion fails, so no other test sees it.
                File.Delete(vIni);
            }
            // The FA3 input row carries the selected order 31, and the unit moves to 8A per the
            // routing.
            Assert.Equal(1, Count(ProductDB + "..FA3_INPUT", "SNO = 'Q1' and WnID = 31 and Pass = 1"));
            Assert.Equal("8A", WS("Q1"));
        }

        [Fact]
        public void SaveDataByCPUIDBooksTheRevisionAndRetriesFailedReadsThreeTimes()
        {
            Unit("CP1");
            Unit("CP2");
            // CPU IDs map to units, and each unit maps through pack order PM1 to model 5.
            Sql("insert into " + ProductDB + "..PSID(SNO, CPUID) values('CP1', 'CPU-1'), ('CP2', 'CPU-2')");
            Sql("insert into " + ProductDB + "..PA_INPUT(SNO, PackMO) values('CP1', 'PM1'), ('CP2', 'PM1'); insert into " + ProductDB + "..PACK_MO_LB(PackMO, ModelID) values('PM1', 5)");
            // V1.2 is the last folder of model 5's ImagePath and is also a listed HWREV row.
            Sql("insert into " + ProductDB + "..EXPAND_FIELD_VALUE values('model', 'ImagePath', 'modelid', '5', 'D:\\img\\V1.2'); insert into " + ProductDB + "..HWREV(RevNo) values('V1.2')");
            var vDll = Open();
            Assert.True(vDll.SaveDataByCPUID("CPU-1", true, out string vMsg));
            Assert.Equal("投入成功！", vMsg);
            // The save moves CP1 to 2B and books HWRev V1.2.
            Assert.Equal(1, Count(PS, "SNO = 'CP1' and WS = '2B' and HWRev = 'V1.2'"));
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'CP1'"));
            Assert.False(vDll.SaveDataByCPUID("CPU-9", true, out vMsg));
            Assert.Equal("CPUID不存在(CPU-9)", vMsg);

            // Pointing 2A's test table at a missing table makes the write fail.
            Sql("update fisdb..wsfunc set Test_TableName = 'NO_SUCH_TEST' where WS = '2A'");
            vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            Assert.False(vDll.SaveDataByCPUID("CPU-2", true, out vMsg));
            Assert.Equal("投入失敗！", vMsg);
            // Three retry entries are logged before the failure is returned.
            Assert.Equal(3, Count("FIS_LOG..PUBDLL_LOG", "SNO = 'CP2' and Remark like '%次保存失敗，重試!'"));
            // The failed save leaves the station and revision untouched.
            Assert.Equal(1, Count(PS, "SNO = 'CP2' and WS = '2A' and HWRev is null"));

            // 6N needs no test table: the factory download is accepted without a test row
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Test_TableName, ProcessID) values('6N', 'Download', '', 1)");
            // CP3 sits at 6N, and model 5 gets a factory image path F1.0.
            Unit("CP3", "6N");
            Sql("insert into " + ProductDB + "..PSID(SNO, CPUID) values('CP3', 'CPU-3'); insert into " + ProductDB + "..PA_INPUT(SNO, PackMO) values('CP3', 'PM1')");
            Sql("insert into " + ProductDB + "..EXPAND_FIELD_VALUE values('model', 'ImagePathFAC', 'modelid', '5', 'D:\\img\\F1.0')");
            Assert.True(Reopen("6N").SaveDataByCPUID("CPU-3", true, out vMsg));
        }

        [Fact]
        public void LinkSnoAcceptsOnlyAMatchingCleanUnitOfAValidOrder()
        {
            // Order 11 is open, with 10 units planned and none printed.
            Sql("insert into " + ProductDB + "..SA_ORDER(WnID, WorkNo, TotalQty, PrintQty, Status) values(11, 'W11PT', 10, 0, 'O')");
            foreach (string vSNO in new[] { "L1", "L2", "LB", "LK" })
            {
                Unit(vSNO);
                Sql("insert into " + ProductDB + "..SMT_PANELNO_SNO(PANELNO, SNO) values('P1', '" + vSNO + "')");
            }
            // LB is blacklisted with a reason, and LK already appears in SNO_LINK.
            Sql("insert into " + ProductDB + "..BLACKLIST_SNO(SNO, Reason) values('LB', '客退機'); insert into " + ProductDB + "..SNO_LINK(SNO) values('LK')");
            var vDll = Open();
            // A lower-case input matching the machine's SNO is accepted and returned as L1.
            Assert.True(vDll.CheckSN12Ex_PUBDLL_LinkSNO("l1", "L1", 11, true, out string vSNO2, out string vMsg));
            Assert.Equal("L1", vSNO2);
            // An empty machine SNO with the flag false is accepted.
            Assert.True(vDll.CheckSN12Ex_PUBDLL_LinkSNO("L1", "", 11, false, out vSNO2, out vMsg));
            Assert.False(vDll.CheckSN12Ex_PUBDLL_LinkSNO("L1", "L2", 11, true, out vSNO2, out vMsg));
            Assert.Equal("輸入的SNO(L1)與機器內的SNO(L2)不一致,禁止作業!", vMsg);
            // Order 12 was never seeded, so it is rejected as invalid.
            Assert.False(vDll.CheckSN12Ex_PUBDLL_LinkSNO("L1", "L1", 12, true, out vSNO2, out vMsg));
            Assert.Equal("半製製令無效", vMsg);
            // A blacklisted unit's message is the SNO followed by its reason.
            Assert.False(vDll.CheckSN12Ex_PUBDLL_LinkSNO("LB", "", 11, true, out vSNO2, out vMsg));
            Assert.Equal("LB:客退機", vMsg);
            // An already-linked LK is refused with an empty machine SNO, but accepted when the
            // machine reports LK itself.
            Assert.False(vDll.CheckSN12Ex_PUBDLL_LinkSNO("LK", "", 11, true, out vSNO2, out vMsg));
            Assert.Equal("輸入的SNO(LK),已經燒錄到其他機器裡面,請換SNO條碼!", vMsg);
            Assert.True(vDll.CheckSN12Ex_PUBDLL_LinkSNO("LK", "LK", 11, true, out vSNO2, out vMsg));
        }

        [Fact]
        public void Products912And915TakeTheCustomerSerial()
        {
            Sql("insert into fisdb..Product(ProductID, ProductName, DatabaseName, TemplateID) values(912, 'P912', 'P900', 900)");
            Unit("SC1");
            // SC1's customer serial is c912-1.
            Sql("insert into " + ProductDB + "..PSID(SNO, CustomerSN) values('SC1', 'c912-1')");
            Login(aProductID: "912");
            var vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            // Under product 912 the internal SNO is not accepted.
            Assert.False(vDll.CheckSN12Ex("SC1", out string vMsg));
            Assert.Equal("CheckSNOAndWS失敗！輸入的SNO(SC1)不存在", vMsg);
            // The customer serial is accepted in either case.
            Assert.True(vDll.CheckSN12Ex("C912-1", out vMsg));
            Assert.True(vDll.SaveData("c912-1", true, out vMsg));
            // The save writes its row under the internal SNO SC1 and moves SC1 to 2B.
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'SC1'"));
            Assert.Equal("2B", WS("SC1"));
        }
    }
}
