/*
 * Drives the session object through its start-up paths. Open writes a fresh Param.tmp and
 * constructs the object, and the tests then read its online state, its parameters and its private
 * fields. The age of the login and a missing ProductDB key decide whether a new object comes up
 * online. ResetSettings must run before a changed Param.tmp is read again in the same process.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Open a station session.
    /// </summary>
    public class SessionTests : TestBase
    {
        [Fact]
        public void OpensOnlineFromParamFile()
        {
            var vDll = Open();
            Assert.True(vDll.CheckOnLine(out string vMsg));
            // The server is this test's folder. The message names the implement FIX-01, which
            // TestBase seeds as ImplementID 1 in PUB_IMPLEMENT.
            Assert.True(vDll.GetParamInfoForPE(out string vProductDB, out string vWS, out string vServer, out vMsg));
            Assert.Equal(new[] { ProductDB, "2A", Folder, "ImplementID:FIX-01" }, new[] { vProductDB, vWS, vServer, vMsg });
            Assert.True(vDll.GetParamInfoForPE2(out string vPdLine, out vMsg));
            Assert.Equal("L1", vPdLine);
            Assert.True(vDll.SetMultiThreadFlag(1, out vMsg));
            // Both private fields come from seeded rows: SA_TEST is the Test_TableName of WS 2A in
            // wsfunc, and 7 is the CustomerID of product 900.
            Assert.Equal("SA_TEST", Field<string>(vDll, "mTest_Table"));
            Assert.Equal(7, Field<int>(vDll, "m_CustomerID"));
            vDll.ReleasePUB_TEST_FUNC_DLL();
            // Releasing the object removes the Param.tmp that Login wrote.
            Assert.False(File.Exists(Path.Combine(Application.StartupPath, "Param.tmp")));
        }

        [Fact]
        public void StaleLoginOrMissingProductDBLeavesStationOffline()
        {
            // A login 2100 seconds old keeps the station offline. A login 1900 seconds old, in the
            // next test, is still online.
            Login(aAgeSeconds: 2100);
            var vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL();
            Assert.False(vDll.CheckOnLine(out string vMsg));
            Assert.Equal("禁止線外操作！", vMsg);
            Assert.False(vDll.SetMultiThreadFlag(1, out vMsg));

            Login(aAgeSeconds: 2100);
            Assert.False(new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL("a1").CheckOnLine(out vMsg));

            // Without the reset, the settings already loaded would stay in place. After it, the
            // Param.tmp without ProductDB is read, and the object stays offline even though the
            // login is brand new.
            ResetSettings();
            Login(aProductDB: null);
            Assert.False(new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL().CheckOnLine(out vMsg));
        }

        [Fact]
        public void SecondConstructorOpensOnlineWithFreshLogin()
        {
            Login(aAgeSeconds: 1900);
            var vDll = new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL("a1");
            Assert.True(vDll.CheckOnLine(out string vMsg));
            Assert.Equal("SA_TEST", Field<string>(vDll, "mTest_Table"));
            // a later object in the same process is online too
            Assert.True(new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL("a1").CheckOnLine(out vMsg));
            // The two stamps are exactly 2000 seconds apart, which passes. A gap of 2001 seconds
            // fails, and a string that is not a date returns false instead of throwing.
            Assert.True(vDll.CheckDateSecondsInterval_2("2026/01/01 10:00:00", "2026/01/01 10:33:20"));
            Assert.False(vDll.CheckDateSecondsInterval_2("2026/01/01 10:00:00", "2026/01/01 10:33:21"));
            Assert.False(vDll.CheckDateSecondsInterval_2("not a date", "2026/01/01 10:00:00"));
        }

        [Fact]
        public void ProductLimitOverridesOnlyWhenFisLimitIsSet()
        {
            // The SA key exists in fisdb, so the product value 5 replaces it. The FA key exists
            // only in the product database, so its field keeps 1.
            Sql("insert into fisdb..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_SA', '3')");
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_SA', '5')");
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_FA', '4')");
            var vDll = Open();
            Assert.Equal(5, Field<int>(vDll, "_ng_count_limit_pub_test_sa"));
            Assert.Equal(1, Field<int>(vDll, "_ng_count_limit_pub_test_fa"));
        }

        [Fact]
        public void InitCheckNeedsTheFactoryCode()
        {
            var vDll = Open();
            string vFolder = Path.Combine(Application.StartupPath, "Renvelio");
            Directory.CreateDirectory(vFolder);
            // The factory code is padded with spaces and still passes, so surrounding spaces are
            // ignored. Another code fails, and so does a missing file.
            File.WriteAllText(Path.Combine(vFolder, "FACCODE.INI"), "[FACCODE]\r\nFAC= lanlalor \r\n");
            Assert.True(vDll.InitCheck(out string vMsg));
            File.WriteAllText(Path.Combine(vFolder, "FACCODE.INI"), "[FACCODE]\r\nFAC=OTHER\r\n");
            Assert.False(vDll.InitCheck(out vMsg));
            File.Delete(Path.Combine(vFolder, "FACCODE.INI"));
            Assert.False(vDll.InitCheck(out vMsg));
        }
    }
}
