/*
 * Tests TPUB_TEST_FUNC_DLL at an automated station. The constructor gives this computer's IP
 * segment a production line and gives its name a WS_CONFIG row at station 2A of product 900, so a
 * library opened here runs as automated. Tests add units, open the library, and check the
 * messages, the database rows and the lines reported to the peer file. The working directory moves
 * to Folder for the test and returns in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using BaseTools.MySystem;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Automated stations, found by this computer's IP segment and name in FIS_AT.
    /// </summary>
    public class AutomatedStationTests : TestBase
    {
        /// <summary>
        /// Read before the constructor changes the working directory, so Dispose can put the
        /// starting one back.
        /// </summary>
        private readonly string mCurrentDirectory = Environment.CurrentDirectory;
        private readonly string mPeerFile;
        private readonly string mIPSegment;

        public AutomatedStationTests()
        {
            string vIP = TSystem.GetLocalIP();
            mIPSegment = vIP.Substring(0, vIP.LastIndexOf('.'));
            // The working directory is process-wide, hence the restore in Dispose.
            Environment.CurrentDirectory = Folder;
            mPeerFile = Path.Combine(Folder, "peer.txt");
            // Peer reads the RESULT lines from this file, whose path goes out in IACJ_PEER_FILE.
            Environment.SetEnvironmentVariable("IACJ_PEER_FILE", mPeerFile);
            Sql("update fisdb..Product set TemplateID = 900");
            Sql("insert into fisdb..template(TemplateID, WS, OKWS, NGWS) values(900, '2A', '2B', '2R'), (900, '6U', '6V', '')");
            Sql("insert into fisdb..Defect(DefectCode, DefectName) values('AB10', 'CAM')");
            // SegmentWithoutLineLeavesStationManual moves IPSegment away from this segment to make
            // the station manual.
            Sql("insert into FIS_AT..PRODUCTION_LINE(IPSegment, PdLine, VenderID, ProductID, ProcessID, MO, WorkflowID, Enable) values('"
                + mIPSegment + "', 'L1', 1, 900, 2, 0, 1, 1)");
            Sql("insert into FIS_AT..VENDER(VenderID, VenderLogID, VenderName) values(1, 'D', 'DALBENO')");
            Sql("insert into FIS_AT..WS_CONFIG(ComputerName, ProductID, WS, ImplementID, TestScheme, Enable) values('" + TSystem.GetComputerName() + "', 900, '2A', 1, 'T1', 1)");
            Sql("insert into FIS_AT..WS_Test_RetryCfg(ProductID, WS, Test_RetryAttempts) values(900, '2A', 2)");
        }

        public override void Dispose()
        {
            Environment.CurrentDirectory = mCurrentDirectory;
            base.Dispose();
        }

        /// <summary>
        /// FSN is F + SNO and CPUID is CPU- + SNO, so SN1 is found as FSN1 and U1 as CPU-U1.
        /// </summary>
        private void Unit(string aSNO, string aWS = "2A")
        {
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS, ModelID) values('" + aSNO + "', '" + aWS + "', 5)");
            Sql("insert into " + ProductDB + "..PSID(SNO, FSN, CPUID) values('" + aSNO + "', 'F" + aSNO + "', 'CPU-" + aSNO + "')");
        }

        /// <summary>
        /// A missing file reads as no lines, so Assert.Empty holds when nothing was reported.
        /// </summary>
        private string[] Peer() => File.Exists(mPeerFile) ? File.ReadAllLines(mPeerFile) : new string[0];

        /// <summary>
        /// A pass given by FSN saves one SA_TEST row with Pass 1 for SN1, writes one pass line to
        /// the peer, and adds a log row whose automation flag is YES.
        /// </summary>
        [Fact]
        public void AutomatedPassIsReportedToThePeer()
        {
            Unit("SN1");
            var vDll = Open();
            Assert.True(vDll.SaveData("FSN1", true, out string vMsg));
            Assert.Equal("投入成功！", vMsg);
            Assert.Equal(new[] { "RESULT=FSN1:pass" }, Peer());
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'SN1' and Pass = 1"));
            Assert.Equal(1, Count("FIS_LOG..PUBDLL_LOG", "instr(Remark, '是否自動化=[YES]') > 0"));
        }

        /// <summary>
        /// Lower-case sn1 still finds SN1, which is refused at 2B and reported by its FSN after
        /// FSN2; NOPE and the unknown result 2 add no peer line.
        /// </summary>
        [Fact]
        public void FailedAndRefusedUnitsAreReportedAsFail()
        {
            Unit("SN1", "2B");
            Unit("SN2");
            var vDll = Open();
            Assert.False(vDll.SaveData("FSN2", false, out string vMsg));
            Assert.False(vDll.SaveData("sn1", true, out vMsg));
            Assert.Equal("CheckSNOAndWS失敗！站別錯誤！當前站別:2B，不能投入2A站", vMsg);
            Assert.False(vDll.SaveData("NOPE", true, out vMsg));
            Assert.Equal("無法查詢對應的SNO和FSN！", vMsg);
            Assert.False(vDll.SendTestResult("FSN2", 2, out vMsg));
            Assert.Equal("未知的測試結果！", vMsg);
            Assert.Equal(new[] { "RESULT=FSN2:fail", "RESULT=FSN1:fail" }, Peer());
        }

        /// <summary>
        /// Each Open runs with one wrong setting: station 2B against 2A, product 901 against the
        /// opened 900, the only retry row on 2B, then no retry row at all. Each text must appear
        /// exactly once in Shown after the shared prefix.
        /// </summary>
        [Fact]
        public void ConstructionFailsWhenStationProductOrRetestSetupDoesNotMatch()
        {
            Sql("update FIS_AT..WS_CONFIG set WS = '2B'");
            Open();
            Sql("update FIS_AT..WS_CONFIG set WS = '2A', ProductID = 901; update FIS_AT..PRODUCTION_LINE set ProductID = 901");
            Sql("insert into fisdb..Product(ProductID, ProductName, DatabaseName) values(901, 'P901', 'P901')");
            Open();
            Sql("update FIS_AT..WS_CONFIG set ProductID = 900; update FIS_AT..PRODUCTION_LINE set ProductID = 900; update FIS_AT..WS_Test_RetryCfg set WS = '2B'");
            Open();
            Sql("delete from FIS_AT..WS_Test_RetryCfg");
            Open();
            foreach (string vText in new[] { "當前電腦配置為自動化【2B】站與調用工具的站別【2A】站不一致！", "當前電腦設定的自動化機種ID(901)與實際打開的機種ID(900)不同！",
                "沒有找到當前測試站的重測次數信息！", "測試站的重測次數為空！" })
                Assert.Single(Shown, s => s.StartsWith("創建對象失敗！\n" + vText));
        }

        /// <summary>
        /// With two retry attempts, SN3's first failure writes no DEFECT row. The second writes
        /// AB10, the code named CAM, and sends the unit to 2R; both failures are reported as fail.
        /// </summary>
        [Fact]
        public void RetestLimitComesFromRetryCfgWithZeroCountedAsOne()
        {
            Unit("SN3");
            var vDll = Open();
            Assert.True(vDll.SaveDefect("FSN3", "CAM", "camera", out string vMsg));
            Assert.Equal(0, Count(ProductDB + "..DEFECT", "SNO = 'SN3'"));
            Assert.True(vDll.SaveDefect("FSN3", "CAM", "camera", out vMsg));
            Assert.Equal(1, Count(ProductDB + "..DEFECT", "SNO = 'SN3' and DefectCode = 'AB10'"));
            Assert.Equal(1, Count(ProductDB + "..PRODUCT_STATUS", "SNO = 'SN3' and WS = '2R'"));
            Assert.Equal(new[] { "RESULT=FSN3:fail", "RESULT=FSN3:fail" }, Peer());

            Unit("SN4");
            // A stored 0 counts as 1, as the logged retestCount=1,NG_COUNT_LIMIT=1 shows, so SN4's
            // first failure already writes DEFECT.
            Sql("update FIS_AT..WS_Test_RetryCfg set Test_RetryAttempts = 0");
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('LOG_FOR_PUB_TEST_FUNC_DLL', '1')");
            Assert.True(Reopen().SaveDefect("FSN4", "CAM", "", out vMsg));
            Assert.Equal(1, Count(ProductDB + "..DEFECT", "SNO = 'SN4'"));
            Assert.Equal(1, Count("FIS_LOG..PUBDLL_LOG", "instr(Remark, 'retestCount=1,NG_COUNT_LIMIT=1,') > 0"));
        }

        /// <summary>
        /// With no line for the segment the station is manual: FSN5 is not taken as an SNO but SN5
        /// is, nothing reaches the peer, and no exchange folder appears.
        /// </summary>
        [Fact]
        public void SegmentWithoutLineLeavesStationManual()
        {
            Unit("SN5");
            Sql("update FIS_AT..PRODUCTION_LINE set IPSegment = '10.99.99'");
            var vDll = Open();
            Assert.False(vDll.SaveData("FSN5", true, out string vMsg));
            Assert.Equal("CheckSNOAndWS失敗！SNO不存在！", vMsg);
            Assert.True(vDll.SaveData("SN5", true, out vMsg));
            Assert.Empty(Peer());
            Assert.False(Directory.Exists(Path.Combine(Folder, "FIS_AUTO_EXCHANGE")));
            // A login 2100 seconds old fails CheckOnLine at a manual station but passes once the
            // segment matches the line again.
            Assert.False(Reopen(aAgeSeconds: 2100).CheckOnLine(out vMsg));
            // an automated station does not look at the login's age
            Sql("update FIS_AT..PRODUCTION_LINE set IPSegment = '" + mIPSegment + "'");
            Assert.True(Reopen(aAgeSeconds: 2100).CheckOnLine(out vMsg));
            Assert.True(new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL().CheckOnLine(out vMsg));
        }

        /// <summary>
        /// Saving a 6U unit by CPUID leaves exactly U1.txt in the exchange folder; CheckCPUID for
        /// another unit then empties it.
        /// </summary>
        [Fact]
        public void Station6UWritesTheUnitFileAndCheckCPUIDEmptiesTheFolder()
        {
            Sql("update FIS_AT..WS_CONFIG set WS = '6U'; update FIS_AT..WS_Test_RetryCfg set WS = '6U'");
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Test_TableName, ProcessID) values('6U', 'PCBA', 'SA_TEST', 1)");
            Unit("U1", "6U");
            Unit("U2", "6U");
            Sql("insert into " + ProductDB + "..PA_INPUT(SNO, PackMO) values('U1', 'PM1'), ('U2', 'PM1'); insert into " + ProductDB + "..PACK_MO_LB(PackMO, ModelID) values('PM1', 5)");
            Sql("insert into " + ProductDB + "..PACK_MO(PackMO, ModelID) values('PM1', 5); insert into " + ProductDB + "..HWREV(RevNo) values('V1.2')");
            // No column list, so the values follow the table's column order.
            Sql("insert into " + ProductDB + "..EXPAND_FIELD_VALUE values('model', 'ImagePath', 'modelid', '5', 'D:\\img\\V1.2')");
            var vDll = Open("6U");
            string vFolder = Path.Combine(Folder, "FIS_AUTO_EXCHANGE");
            Assert.True(vDll.SaveDataByCPUID("CPU-U1", true, out string vMsg));
            Assert.Equal(new[] { "U1.txt" }, Directory.GetFiles(vFolder).Select(Path.GetFileName).ToArray());
            Assert.True(vDll.CheckCPUID("CPU-U2", out string vPath, out vMsg));
            Assert.Empty(Directory.GetFiles(vFolder));
        }
    }
}
