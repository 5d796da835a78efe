/*
 * Exercises station services against seeded rows: user rights for the login U001, the age of a
 * fixture calibration, air pressure per area, the defect rate of fixture FIX-01 and the
 * pulling-force range. Each test opens a session with Open. The WS, product 900, implement 1 and
 * area 3 written to Param.tmp then select which rows count.
 */
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Station services (rights, fixture calibration, air pressure, defect rate, pulling force).
    /// </summary>
    public class StationServicesTests : TestBase
    {
        [Fact]
        public void RightsNeedAKnownEnabledLoginHoldingWD25()
        {
            // U001 is the LastLogin written by Login, and WD25 is the right that CheckLimit looks
            // for. A different code, or Enabled = 0, gives the same refusal.
            Sql("insert into fisdb..USER_LIMIT(LoginID, LimitCode, Enabled) values('U001', 'WD25', 1)");
            var vDll = Open();
            Assert.True(vDll.CheckLimit(out string vMsg));
            Sql("update fisdb..USER_LIMIT set LimitCode = 'WD10'");
            Assert.False(vDll.CheckLimit(out vMsg));
            Assert.Equal("沒有權限(檢查用戶權限)", vMsg);
            Sql("update fisdb..USER_LIMIT set LimitCode = 'WD25', Enabled = 0");
            Assert.False(vDll.CheckLimit(out vMsg));
            Assert.Equal("沒有權限(檢查用戶權限)", vMsg);
            // Pointing the Server setting at an ordinary file makes the query itself fail. That
            // gives a system-error message distinct from the missing-rights one.
            File.WriteAllText(Path.Combine(Folder, "file"), "");
            SetAttribute("Server", Path.Combine(Folder, "file"));
            Assert.False(vDll.CheckLimit(out vMsg));
            Assert.Equal("系統錯誤(檢查用戶權限)", vMsg);
        }

        [Fact]
        public void FreshCalibrationGivesItsID()
        {
            // Both rows are for product 900, WS 2A and FIX-01, and both are within the 24-hour
            // limit. The 2-hour-old row, ID 7, is returned rather than the 5-hour-old ID 6.
            Sql("insert into FIS_PE..CAL_LOSS(ID, ProductID, WS, Implement, CDT) values(6, 900, '2A', 'FIX-01', dateadd(hour, -5, getdate()))");
            Sql("insert into FIS_PE..CAL_LOSS(ID, ProductID, WS, Implement, CDT) values(7, 900, '2A', 'FIX-01', dateadd(hour, -2, getdate()))");
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('LOSS_TIME_LIMIT', '24')");
            Assert.True(Open().CheckCALLOSS(out string vID, out string vMsg));
            Assert.Equal("7", vID);
        }

        [Fact]
        public void CalibrationMustExistBeLimitedAndYoungerThanTheLimit()
        {
            var vDll = Open();
            // The three failures come in order: no calibration row, then a row but no
            // LOSS_TIME_LIMIT, then a limit of 1.5 hours. That limit is 90 minutes, shorter than
            // the row's age of 100 minutes.
            Assert.False(vDll.CheckCALLOSS(out string vID, out string vMsg));
            Assert.Equal("此治具沒有經過校準,不允許使用!", vMsg);
            Sql("insert into FIS_PE..CAL_LOSS(ID, ProductID, WS, Implement, CDT) values(7, 900, '2A', 'FIX-01', dateadd(minute, -100, getdate()))");
            Assert.False(vDll.CheckCALLOSS(out vID, out vMsg));
            Assert.Equal("校準校準信息未設定!", vMsg);
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('LOSS_TIME_LIMIT', '1.5')");
            Assert.False(vDll.CheckCALLOSS(out vID, out vMsg));
            Assert.Equal("此治具校準校準信息已經超時,不允許使用!", vMsg);
            // On failure the ID is an empty string, not null.
            Assert.Equal("", vID);
        }

        [Fact]
        public void SavedAirPressureIsReadBackForTheArea()
        {
            var vDll = Open();
            // Reading before any save fails with the not-set message. After SaveAtmosValue, the
            // saved value is read back exactly.
            Assert.False(vDll.GetAtmosValue(out float vValue, out string vMsg));
            Assert.Equal("該區域的大氣壓值未設定！", vMsg);
            Assert.True(vDll.SaveAtmosValue(1013.2f, out vMsg));
            Assert.True(vDll.GetAtmosValue(out vValue, out vMsg));
            Assert.Equal(1013.2f, vValue);
            // The row is stored under area 3, taken from Param.tmp, and under the login U001.
            Assert.Equal(3, Scalar("select AREA_ID from FIS_LOG..ATMOS_DATA where LoginID = 'U001'"));
        }

        [Theory]
        [InlineData("0", "當前獲取的區域ID不能為0！")]
        [InlineData("x", "當前獲取的區域的信息有誤！")]
        public void AirPressureNeedsANonZeroNumericArea(string aArea, string aMessage)
        {
            var vDll = Open();
            // The Area setting is changed after the object opens, and both calls use the changed
            // value. "0" and a non-number give different messages, and nothing is written.
            SetAttribute("Area", aArea);
            Assert.False(vDll.SaveAtmosValue(1000f, out string vMsg));
            Assert.Equal(aMessage, vMsg);
            Assert.False(vDll.GetAtmosValue(out float vValue, out vMsg));
            Assert.Equal(aMessage, vMsg);
            Assert.Equal(0, Count("FIS_LOG..ATMOS_DATA", "1 = 1"));
        }

        [Fact]
        public void DefectRateOfTheFixtureComesFromItsTests()
        {
            var vDll = Open();
            // With no test rows the call still returns true, but with an empty rate, zero counts
            // and a message naming the fixture.
            Assert.True(vDll.GetWelraNixRealtimeDefectRate(out string vRate, out int vTotal, out int vNg, out string vWarning, out string vMsg));
            Assert.Equal(new object[] { "", 0, 0, "治具FIX-01在此站沒有測試記錄" }, new object[] { vRate, vTotal, vNg, vMsg });
            // Six rows belong to FIX-01 (ImplementID 1): passes at 1, 3 and 4 hours and failures
            // at 2, 30 and 100 hours. The single FIX-02 row must not count.
            foreach (var (vFixture, vPass, vHours) in new[] { ("FIX-01", 1, 1), ("FIX-01", 0, 2), ("FIX-01", 1, 3), ("FIX-01", 1, 4), ("FIX-01", 0, 30), ("FIX-01", 0, 100), ("FIX-02", 0, 1) })
                Sql($"insert into {ProductDB}..SA_TEST(SNO, Pass, Rework, Cdt, ImplementID) values('S', {vPass}, 0, dateadd(hour, -{vHours}, getdate()), {(vFixture == "FIX-01" ? 1 : 2)})");
            Sql("insert into fisdb..SYSPARAM(KeyWord, KeyValue) values('WELRANIX_DEFECT_WARNING', '30.00%')");
            Assert.True(vDll.GetWelraNixRealtimeDefectRate(out vRate, out vTotal, out vNg, out vWarning, out vMsg));
            // All six FIX-01 rows count regardless of age, so 3 failures out of 6 gives 50.00%.
            // The warning is the value from fisdb.
            Assert.Equal(new object[] { "50.00%", 6, 3, "30.00%" }, new object[] { vRate, vTotal, vNg, vWarning });
            Assert.True(vDll.GetWelraNixRealtimeDefectRateBy24Hours(out vTotal, out vNg, out vMsg));
            // Only rows from the last 24 hours count here: those at 1, 2, 3 and 4 hours, of which
            // only the 2-hour row failed.
            Assert.Equal(new[] { 4, 1 }, new[] { vTotal, vNg });
            Assert.True(vDll.StatWelraNixDefectRate(1, out vMsg));
            // The statistics row for FIX-01 holds the same 6 tests and 50.00% as the real-time
            // call.
            Assert.Equal("50.00%", Scalar("select DefectRate from fis_pub..WelraNix_DefectStat where ImplementName = 'FIX-01' and TestQty = 6"));
        }

        [Fact]
        public void PullingForceRangeIsLowerCommaUpper()
        {
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('PULLING_FORCE_PARAM_RANGE', '10,50')");
            // The key holds the lower bound first, so "10,50" gives lower 10 and upper 50. The out
            // parameters, however, come upper before lower.
            Assert.True(Open().GetFA2_PULLING_FORCE_TEST_PARAM_RANGE(out string vUpper, out string vLower, out string vMsg));
            Assert.Equal(new[] { "10", "50" }, new[] { vLower, vUpper });
        }

        [Theory]
        [InlineData(null, "拉力測試參數未設定，請聯繫IE！")]
        [InlineData("10,50,", "拉力測試參數設定格式不正確，請聯繫IE！")]
        [InlineData("10", "拉力測試參數設定格式不正確，請聯繫IE！")]
        [InlineData("a,b", "拉力測試參數設定格式不正確，請聯繫IE！")]
        public void PullingForceRangeMustBeTwoNumbers(string aRange, string aMessage)
        {
            // The null case inserts no key at all. A trailing comma, a single value and
            // non-numbers are all format errors, and both outputs are left empty.
            if (aRange != null)
                Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('PULLING_FORCE_PARAM_RANGE', '" + aRange + "')");
            Assert.False(Open().GetFA2_PULLING_FORCE_TEST_PARAM_RANGE(out string vUpper, out string vLower, out string vMsg));
            Assert.Equal(aMessage, vMsg);
            Assert.Equal("", vUpper + vLower);
        }
    }
}
