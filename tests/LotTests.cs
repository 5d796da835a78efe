/*
 * Runs the lot and part-lot methods of TPUB_TEST_FUNC_DLL against rows that each test seeds with
 * Sql, then checks both the returned values and the rows left behind with Scalar and Count. Reopen
 * takes a station code and, where given, a product ID, so one test can compare stations or
 * products. The lot tests rely on the constructor's line L1 and its lot setting. Across the lot
 * methods, SaveLotInfo's result and CheckIfAllocateLotNum's result together tell whether a lot is
 * still usable.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part lots, lots and the OQC FA partial check.
    /// </summary>
    public class LotTests : TestBase
    {
        /// <summary>
        /// Evaluated once when the class loads, as yyMMdd; expected lot numbers are this date, then
        /// the line code, then a four-digit count, such as Today + "L10001".
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyMMdd");

        /// <summary>
        /// xUnit builds a new instance for each fact, so these rows are inserted before every test.
        /// </summary>
        public LotTests()
        {
            Sql("insert into fisdb..pdline(PDLineCode) values('L1')");
            // Lot quantity 2 and sample quantity 1 for product 900; the 3 and 4 come back as
            // SettingAQLID and SettingLevelID in the "2|1|3|4|1|1" check.
            Sql("insert into fisdb..LotNum_Setting(ProductID, LotQty, SampleQty, AQLID, LevelID) values(900, 2, 1, 3, 4)");
        }

        /// <summary>
        /// Discards the message and returns SaveLotInfo's code. In these tests 1 means the unit was
        /// taken, 2 means the lot was already full, 0 means it was finished or aborted, and -1
        /// means an unknown lot.
        /// </summary>
        private int Save(PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL aDll, string aLot, string aSNO)
        {
            return aDll.SaveLotInfo(aLot, aSNO, out string vMsg);
        }

        [Fact]
        public void PartLotsAreListedAndSavedWithRisingRework()
        {
            // Without this ConfigType 27 row, CheckIfSavePartLots would not return true for
            // product 900 in this test.
            Sql("insert into fisdb..PRODUCT_CONFIG(ProductID, ConfigType) values(900, 27)");
            Sql("insert into fisdb..PART_LOTS_TYPE_BASIC(PartType, PartName) values(1, 'Cap'), (2, 'Res')");
            Sql("insert into fisdb..PART_LOTS_TYPE_PRODUCT(ProductID, PartType) values(900, 1), (900, 2)");
            // CAP-OLD has Enable 0 and is left out of the list, while the two enabled rows come
            // back in insert order.
            Sql("insert into " + ProductDB + "..PART_LOTS_BASIC(PartType, PartLotsNo, Enable) values(1, 'CAP-A', 1), (1, 'CAP-OLD', 0), (1, 'CAP-B', 1)");
            var vDll = Open();
            Assert.True(vDll.CheckIfSavePartLots(out string vMsg));
            Assert.True(vDll.GetPartLotsType(out string vTypes, out vMsg));
            Assert.Equal("1;Cap,2;Res,", vTypes);
            Assert.True(vDll.GetPartLotsBasic("1", out string vNos, out vMsg));
            Assert.Equal("CAP-A,CAP-B,", vNos);
            Assert.True(vDll.SavePartLotsSNO("SN01", "CAP-A", "1", out vMsg));
            // The padded " SN01 " is filed under SN01. A second lot for the same unit and part
            // type is stored with Rework 1, so the query returns CAP-A:0 and CAP-B:1.
            Assert.True(vDll.SavePartLotsSNO(" SN01 ", "CAP-B", "1", out vMsg));
            Assert.Equal("CAP-A:0,CAP-B:1", Scalar("select group_concat(PartLotsNo || ':' || Rework) from " + ProductDB + "..PART_LOTS_SNO where SNO='SN01' and LoginID='U001'"));
        }

        [Fact]
        public void PartLotsOffFor809At72AndBlankArgumentsRefused()
        {
            Sql("insert into fisdb..Product(ProductID, ProductName, DatabaseName, CustomerID) values(809, 'P809', 'P900', 7)");
            Sql("insert into fisdb..PRODUCT_CONFIG(ProductID, ConfigType) values(809, 27)");
            // The same product is refused at station 72 but accepted at 2A.
            Assert.False(Reopen("72", "809").CheckIfSavePartLots(out string vMsg));
            var vDll = Reopen("2A", "809");
            Assert.True(vDll.CheckIfSavePartLots(out vMsg));
            // Without the product argument the instance works on product 900, which has no
            // ConfigType 27 row in this test.
            Assert.False(Reopen("2A").CheckIfSavePartLots(out vMsg));
            Assert.False(vDll.GetPartLotsType(out string vTypes, out vMsg));
            Assert.Equal("未設定PartLots類型，請聯繫IE！", vMsg);
            // A blank type counts as empty. Type 2 below has no PART_LOTS_BASIC rows, which gives
            // a different message.
            Assert.False(vDll.GetPartLotsBasic(" ", out string vNos, out vMsg));
            Assert.Equal("PartLots類型不能為空！", vMsg);
            Assert.False(vDll.GetPartLotsBasic("2", out vNos, out vMsg));
            Assert.Equal("未設定PartLots基本信息，請聯繫IE！", vMsg);
            Assert.False(vDll.SavePartLotsSNO("SN01", " ", "1", out vMsg));
            Assert.Equal("PartLots不能為空！", vMsg);
            Assert.False(vDll.SavePartLotsSNO(" ", "CAP-A", "1", out vMsg));
            Assert.Equal("SNO不能為空！", vMsg);
            // None of the refused calls wrote a part-lot row.
            Assert.Equal(0, Count(ProductDB + "..PART_LOTS_SNO", "1 = 1"));
        }

        [Fact]
        public void LotIsAllocatedFilledAndReported()
        {
            var vDll = Open();
            Assert.True(vDll.AllocateNewLotNum(out string vLot, out string vMsg));
            Assert.Equal(Today + "L10001", vLot);
            Assert.Equal(1, Save(vDll, vLot, "SN01"));
            Assert.True(vDll.GetLotNumUseInfo(vLot, out int vSet, out int vPdt, out int vStatus, out vMsg));
            Assert.Equal(new[] { 2, 1, 0 }, new[] { vSet, vPdt, vStatus });
            // The setting values are copied into the lot row when it is allocated. RealSampleQty
            // and RealLotQty are 1 after one unit.
            Assert.Equal("2|1|3|4|1|1", Scalar("select SettingLotQty || '|' || SettingSampleQty || '|' || SettingAQLID || '|' || SettingLevelID || '|' || RealSampleQty || '|' || RealLotQty from " + ProductDB + "..PRODUCT_LOTNUM"));
        }

        [Fact]
        public void LotsAreNumberedByDayAndLineAndReusedWhileRoomIsLeft()
        {
            // Yesterday's L1 lot reached 0007, but today's count still starts at 0001, so
            // numbering restarts with each date.
            Sql("insert into fisdb..LotNum_basic(ProductID, LotNum, Depart, CDT) values(900, '" + DateTime.Now.AddDays(-1).ToString("yyMMdd") + "L10007', 'L1', datetime('now', 'localtime', '-1 day'))");
            // An L2 lot today does not advance L1's count.
            Sql("insert into fisdb..LotNum_basic(ProductID, LotNum, Depart) values(900, '" + Today + "L20005', 'L2')");
            Sql("insert into " + ProductDB + "..PRODUCT_LOTNUM(LotNum, SettingLotQty) values('" + DateTime.Now.AddDays(-1).ToString("yyMMdd") + "L10007', 2)");
            // No where clause: at this point it only marks yesterday's lot as full (2 of 2) with
            // status 1.
            Sql("update " + ProductDB + "..PRODUCT_LOTNUM set RealLotQty=2, LotStatus=1");
            Sql("insert into " + ProductDB + "..PRODUCT_LOTNUM(LotNum, SettingLotQty) values('" + Today + "L20005', 2)");
            var vDll = Open();
            // Returns 1 for another line's lot, as it does for a full, aborted or unknown lot. It
            // returns 0, with the open lot in the out argument, when the lot can still take units.
            Assert.Equal(1, vDll.CheckIfAllocateLotNum(Today + "L20005", out string vOther, out string vMsg));
            Assert.True(vDll.AllocateNewLotNum(out string vLot, out vMsg));
            Assert.Equal(Today + "L10001", vLot);
            Assert.Equal(1, Save(vDll, vLot, "SN01"));
            Assert.True(vDll.AllocateNewLotNum(out vLot, out vMsg));
            // With LotQty 2 and only one unit saved, the same lot is handed out again.
            Assert.Equal(Today + "L10001", vLot);
            Assert.Equal(1, Save(vDll, vLot, "SN02"));
            Assert.True(vDll.AllocateNewLotNum(out vLot, out vMsg));
            // After two units the lot is full, so the next number is 0002.
            Assert.Equal(Today + "L10002", vLot);
            // Yesterday's lot plus today's 0001 and 0002.
            Assert.Equal(3, Count("fisdb..LotNum_basic", "Depart='L1' and ProductID=900"));
        }

        [Fact]
        public void LotFinishesAtItsSettingAndAbortEndsIt()
        {
            var vDll = Open();
            Assert.True(vDll.AllocateNewLotNum(out string vLot, out string vMsg));
            Assert.Equal(0, vDll.CheckIfAllocateLotNum(vLot, out string vOpen, out vMsg));
            Assert.Equal(vLot, vOpen);
            Assert.Equal(1, Save(vDll, vLot, "SN01"));
            // Saving SN01 again still returns 1, but no second row is stored and the produced
            // count stays unchanged (see the SN01,SN02 check).
            Assert.Equal(1, Save(vDll, vLot, "SN01"));
            Assert.Equal(1, Save(vDll, vLot, "SN02"));
            Assert.True(vDll.GetLotNumUseInfo(vLot, out int vSet, out int vPdt, out int vStatus, out vMsg));
            // Status turns to 1 as soon as produced reaches the setting of 2.
            Assert.Equal(new[] { 2, 2, 1 }, new[] { vSet, vPdt, vStatus });
            // A third unit returns 2 and is not stored.
            Assert.Equal(2, Save(vDll, vLot, "SN03"));
            Assert.Equal(1, vDll.CheckIfAllocateLotNum(vLot, out vOpen, out vMsg));
            Assert.Equal("SN01,SN02", Scalar("select group_concat(SNO) from " + ProductDB + "..LOTNUM_SNO"));

            Assert.True(vDll.AllocateNewLotNum(out vLot, out vMsg));
            // Only RealLotQty is raised to the setting, and LotStatus is left as it was;
            // SaveLotInfo still refuses with 0.
            Sql("update " + ProductDB + "..PRODUCT_LOTNUM set RealLotQty=2 where LotNum='" + vLot + "'");
            Assert.Equal(0, vDll.SaveLotInfo(vLot, "SN04", out vMsg));
            Assert.Equal("LotNum:" + vLot + " 此批次已生產完或已被強行中止！", vMsg);
            Assert.False(vDll.LotAbort("", out vMsg));
            Assert.Equal("LotNum為空！", vMsg);
            Assert.True(vDll.LotAbort(vLot, out vMsg));
            // An aborted lot is no longer offered, the same as an unknown one.
            Assert.Equal(1, vDll.CheckIfAllocateLotNum(vLot, out vOpen, out vMsg));
            Assert.Equal(1, vDll.CheckIfAllocateLotNum("NOLOT", out vOpen, out vMsg));
            Assert.Equal(-1, vDll.SaveLotInfo("NOLOT", "SN05", out vMsg));
            // the abort is committed: a new connection still sees it
            Reconnect();
            Assert.Equal(1, Scalar("select LotStatus from " + ProductDB + "..PRODUCT_LOTNUM where LotNum='" + vLot + "'"));
        }

        // the stand-in drops its connection (and any open transaction) when the server changes
        private void Reconnect()
        {
            // serverName is static, so every TProperty created after this, including the one on
            // the next line, sees the new value.
            BaseTools.DBControl.TProperty.serverName = System.IO.Path.Combine(Folder, "other");
            new BaseTools.DBControl.TDBTOOLS(new BaseTools.DBControl.TProperty(), true, "Tests").ExecuteQueryCommand("select 1");
        }

        [Fact]
        public void OqcPartialCheckRunsAtItsStationWhenFlagged()
        {
            // With the flag on and no OQCFAPartialCheckWS row, stations 72 and 75 run the check
            // and 2A does not.
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('OQC_FA_Partial_Check', '1')");
            Assert.False(Reopen("2A").CheckIfOQCFAPartialCheck());
            Assert.True(Reopen("72").CheckIfOQCFAPartialCheck());
            Assert.True(Reopen("75").CheckIfOQCFAPartialCheck());
            // Once a station is named, only that station runs the check, and 72 no longer does.
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('OQCFAPartialCheckWS', '7P')");
            Assert.False(Reopen("72").CheckIfOQCFAPartialCheck());
            var vDll = Reopen("7P");
            Assert.True(vDll.CheckIfOQCFAPartialCheck());
            // The instance was opened before this update, yet it now returns false, so the flag is
            // read on each call.
            Sql("update " + ProductDB + "..SYSPARAM set KeyValue='0' where KeyWord='OQC_FA_Partial_Check'");
            Assert.False(vDll.CheckIfOQCFAPartialCheck());

            // SN01 is in a passed lot and a failed lot and is refused. SN02 is only in a passed
            // lot. SN03 is in no lot, passes and gets an empty message.
            Sql("insert into " + ProductDB + "..PRODUCT_LOTNUM(LotNum, CheckResult, CDT) values('OLD', 1, '2025-01-01'), ('NEW', 0, '2025-02-01'), ('OK', 1, '2025-03-01')");
            Sql("insert into " + ProductDB + "..LOTNUM_SNO(LotNum, SNO) values('OLD', 'SN01'), ('NEW', 'SN01'), ('OK', 'SN02')");
            Assert.False(vDll.CheckOQC_FA_PartialCheckIfPass_AndCanPack("SN01", out string vMsg));
            Assert.Equal("SN01:OQC FA抽檢未過!請聯繫OQC處理!", vMsg);
            Assert.True(vDll.CheckOQC_FA_PartialCheckIfPass_AndCanPack("SN02", out vMsg));
            Assert.True(vDll.CheckOQC_FA_PartialCheckIfPass_AndCanPack("SN03", out vMsg));
            Assert.Equal("", vMsg);
        }

        [Fact]
        public void StationSevenOLoadsStageFlowAndPartialCheckForItsProducts()
        {
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('OQC_FA_Partial_Check', '1'), ('Import_FA3_StageFlow', '1')");
            // Products 924, 933, 943, 944 and 945 at station 7o turn on both the partial-check
            // field and the FA3 stage-flow value. Product 900 turns on neither.
            foreach (string vPid in new[] { "924", "933", "943", "944", "945", "900" })
            {
                // Product 900 is not inserted again; the others copy its database P900.
                if (vPid != "900")
                    Sql("insert into fisdb..Product(ProductID, ProductName, DatabaseName, CustomerID) values(" + vPid + ", 'P" + vPid + "', 'P900', 7)");
                // The SYSPARAM rows exist before Reopen, so the fields are filled when the
                // instance is opened.
                var vDll = Reopen("7o", vPid);
                Assert.Equal(vPid != "900", Field<bool>(vDll, "mCheckOQC_FA_PARTIAL_TEST"));
                Assert.Equal(vPid != "900" ? "1" : "", Field<string>(vDll, "mKeyValue_Import_FA3_StageFlow"));
            }
            // The same product at station 72 gets neither setting.
            var vAt72 = Reopen("72", "924");
            Assert.False(Field<bool>(vAt72, "mCheckOQC_FA_PARTIAL_TEST"));
            Assert.Equal("", Field<string>(vAt72, "mKeyValue_Import_FA3_StageFlow"));
        }
    }
}
