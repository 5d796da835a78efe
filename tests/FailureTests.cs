/*
 * Tests how TPUB_TEST_FUNC_DLL saves failures with SaveDefect and SaveNGResult. The constructor
 * puts every product on template 900, where stations 2A, 3A and 6A each have an OK station and an
 * R repair station. It puts every wsfunc row on process 2 and seeds defect-code ranges, suffixes
 * and a deleted defect AB10. Tests fail units until the NG count limit sends them to repair, then
 * check the codes, range flags and rows.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Save a failure (SaveDefect, SaveNGResult).
    /// </summary>
    public class FailureTests : TestBase
    {

        public FailureTests()
        {
            Sql("update fisdb..Product set TemplateID = 900; update fisdb..wsfunc set ProcessID = 2");
            Sql("insert into fisdb..template(TemplateID, WS, OKWS, NGWS) values(900, '2A', '2B', '2R'), (900, '3A', '3B', '3R'), (900, '6A', '6B', '6R')");
            // AA10–AA19 is deleted, so AB10–AB11 is the lowest open range and AC10–AC19 comes
            // next.
            Sql("insert into fisdb..DEFECT_RANGE(DefectCodeBeg, DefectCodeEnd, Deleted, UseFlag) values('AC10', 'AC19', 0, 0), ('AB10', 'AB11', 0, 0), ('AA10', 'AA19', 1, 0)");
            // Only these suffixes are used, so AC10–AC19 can give AC10, AC11 and AC19.
            Sql("insert into fisdb..DEFECT_SUFFIX(CodeSuffix) values('10'), ('11'), ('19')");
            // AB10 is taken though deleted, so the first new code is AB11.
            Sql("insert into fisdb..Defect(DefectCode, DefectName, Deleted) values('AB10', 'retired', 1)");
        }

        private void Unit(string aSNO, string aWS = "2A") => Sql("insert into " + PS + "(SNO, WS, ModelID) values('" + aSNO + "', '" + aWS + "', 5)");

        private string Code(string aName) => Scalar("select DefectCode from fisdb..Defect where DefectName = '" + aName + "'").ToString();

        [Fact]
        public void FailuresGetACodeAndTheOneReachingTheLimitGoesToRepair()
        {
            // With the fisdb SA limit at 2, U1's second failure sends it to repair.
            Sql("insert into fisdb..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_SA', '2')");
            Unit("U1");
            var vDll = Open();
            // Lower-case u1 finds U1. The new name gets AB11 and only a retest-rate row with
            // TestFlag 1, no DEFECT row.
            Assert.True(vDll.SaveDefect("u1", "Camera Fail", "", out string vMsg));
            Assert.Equal("上傳不良成功!", vMsg);
            Assert.Equal("AB11", Code("Camera Fail"));
            Assert.Equal(1, Count(ProductDB + "..DEFECT_RETEST_RATE", "SNO = 'U1' and WS = '2A' and Rework = 0 and TestFlag = 1 and DefectCode = 'AB11' and DefectDescription = 'Camera Fail'"));
            Assert.Equal(0, Count(ProductDB + "..DEFECT", "1 = 1"));

            // The name matches regardless of case, so no code is added. Both retest-rate rows then
            // read TestFlag 0, DEFECT takes blurry as its description, and SA_REPAIR, SA_TEST and
            // the 2R status follow.
            Assert.True(vDll.SaveDefect("U1", "camera fail", "blurry", out vMsg));
            Assert.Equal("上傳不良成功!", vMsg);
            Assert.Equal(1, Count("fisdb..Defect", "DefectCode = 'AB11'"));
            Assert.Equal(2, Count(ProductDB + "..DEFECT_RETEST_RATE", "SNO = 'U1' and TestFlag = 0 and DefectCode = 'AB11'"));
            Assert.Equal(1, Count(ProductDB + "..DEFECT", "SNO = 'U1' and WS = '2A' and Rework = 0 and DefectCode = 'AB11' and DefectDescription = 'blurry'"));
            Assert.Equal(1, Count(ProductDB + "..SA_REPAIR", "SNO = 'U1' and Rework = 0 and Defect = 'AB11' and ErrCnt = 1 and WS = '2A'"));
            Assert.Equal(1, Count(ProductDB + "..SA_TEST", "SNO = 'U1' and Pass = 0 and Rework = 0"));
            Assert.Equal(1, Count(PS, "SNO = 'U1' and WS = '2R'"));
        }

        [Fact]
        public void CodesComeFromTheLowestOpenRangeWhichIsMarkedWhenItsLastCodeGoes()
        {
            foreach (string vSNO in new[] { "U1", "U2", "U3" })
                Unit(vSNO);
            Sql("insert into fisdb..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_SA', '9')");
            var vDll = Open();
            // An empty name is stored under a fixed name and takes AB11, which uses up AB10–AB11
            // and marks it.
            Assert.True(vDll.SaveDefect("U1", "", "", out string vMsg));
            Assert.Equal("AB11", Code("M1 Tool input Error Code is NULL"));
            Assert.Equal(1, Count("fisdb..DEFECT_RANGE", "DefectCodeBeg = 'AB10' and UseFlag = 1"));
            foreach (string vName in new[] { "N1", "N2" })
                Assert.True(vDll.SaveDefect("U2", vName, "", out vMsg));
            Assert.Equal(0, Count("fisdb..DEFECT_RANGE", "DefectCodeBeg = 'AC10' and UseFlag = 1"));
            Assert.True(vDll.SaveDefect("U2", "N3", "", out vMsg));
            Assert.Equal(new[] { "AC10", "AC11", "AC19" }, new[] { Code("N1"), Code("N2"), Code("N3") });
            Assert.Equal(1, Count("fisdb..DEFECT_RANGE", "DefectCodeBeg = 'AC10' and UseFlag = 1"));
            Assert.False(vDll.SaveDefect("U3", "N4", "", out vMsg));
            Assert.Equal("沒有有效的不良代碼號段，無法生成新的不良代碼！", vMsg);
            // Clearing the flag on a range with no code left gives the other message.
            Sql("update fisdb..DEFECT_RANGE set UseFlag = 0 where DefectCodeBeg = 'AC10'");
            Assert.False(vDll.SaveDefect("U3", "N4", "", out vMsg));
            Assert.Equal("不良代碼分配的號段已被用完，無法生成新的不良代碼！", vMsg);
            // n2 matches N2 regardless of case, so no code is made; the five codes are AB10, AB11,
            // AC10, AC11 and AC19.
            Assert.True(vDll.SaveDefect("U3", "n2", "", out vMsg));
            Assert.Equal(5, Count("fisdb..Defect", "1 = 1"));
            // Refused calls wrote no retest rows: U3 has only the n2 one.
            Assert.Equal(new[] { 1, 3, 1 }, new[] { "U1", "U2", "U3" }.Select(s => Count(ProductDB + "..DEFECT_RETEST_RATE", "SNO = '" + s + "' and TestFlag = 1")).ToArray());
        }

        /// <summary>
        /// A blank SNO, a unit at another station, or a library built after LastLoginDate is set
        /// far back all refuse, and nothing is written.
        /// </summary>
        [Fact]
        public void OfflineStationEmptySnoAndRefusedUnitWriteNothing()
        {
            Unit("U1");
            Unit("U2", "2B");
            var vDll = Open();
            Assert.False(vDll.SaveDefect(" ", "N1", "", out string vMsg));
            Assert.Equal("傳入的SNO為空！", vMsg);
            Assert.False(vDll.SaveDefect("U2", "N1", "", out vMsg));
            Assert.Equal("站別錯誤！當前站別:2B，不能投入2A站", vMsg);
            SetAttribute("LastLoginDate", "2020/01/01 00:00:00");
            Assert.False(new PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL().SaveDefect("U1", "N1", "", out vMsg));
            Assert.Equal("禁止線外操作！", vMsg);
            Assert.Equal(0, Count(ProductDB + "..DEFECT_RETEST_RATE", "1 = 1"));
            Assert.Equal(1, Count("fisdb..Defect", "1 = 1"));
        }

        /// <summary>
        /// Traced from the rows: 3A with process 3 or 4 takes the product FA limit 2 over fisdb's 5
        /// and gets an FA_REPAIR row. 6A takes the product PA limit 1. 2A keeps fisdb's SA 3, the
        /// product setting no SA value, yet with process 5 expects FA_REPAIR.
        /// </summary>
        [Theory]
        [InlineData("3A", 3, 2, "FA_REPAIR")]
        [InlineData("3A", 4, 2, "FA_REPAIR")]
        [InlineData("6A", 6, 1, null)]
        [InlineData("2A", 5, 3, "FA_REPAIR")]
        public void LimitFollowsTheUnitsProcessWithTheProductOverride(string aWS, int aProcessID, int aLimit, string aRepair)
        {
            Sql("insert into fisdb..wsfunc(WS, FunctionName, Test_TableName, ProcessID) values('3A', 'FA Test', 'SA_TEST', 0), ('6A', 'PA Test', 'SA_TEST', 0)");
            Sql("update fisdb..wsfunc set ProcessID = " + aProcessID + " where WS = '" + aWS + "'");
            Sql("insert into fisdb..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_SA', '3'), ('NG_COUNT_LIMIT_PUB_TEST_FA', '5'), ('NG_COUNT_LIMIT_PUB_TEST_PA', '4')");
            Sql("insert into " + ProductDB + "..SYSPARAM(KeyWord, KeyValue) values('NG_COUNT_LIMIT_PUB_TEST_FA', '2'), ('NG_COUNT_LIMIT_PUB_TEST_PA', '1')");
            Unit("U1", aWS);
            var vDll = Open(aWS);
            int vFails = 0;
            // Counts calls until the first DEFECT row; 9 caps the loop if that row never comes,
            // and a limit of 2 ends with vFails 2.
            for (; vFails < 9 && Count(ProductDB + "..DEFECT", "SNO = 'U1'") == 0; vFails++)
                Assert.True(vDll.SaveDefect("U1", "Camera Fail", "", out string vMsg));
            Assert.Equal(aLimit, vFails);
            // The repair station is the first character plus R, e.g. 3A gives 3R.
            Assert.Equal(1, Count(PS, "SNO = 'U1' and WS = '" + aWS.Substring(0, 1) + "R'"));
            if (aRepair != null)
                Assert.Equal(1, Count(ProductDB + ".." + aRepair, "SNO = 'U1' and ErrCnt = 1"));
        }

        /// <summary>
        /// SaveNGResult takes an SNO, a result (1 is NG), ';'-separated SMT defect IDs with
        /// positions paired by order, and a test type. Each accepted call adds one SA_TEST row and
        /// each NG defect adds one smt2_test row.
        /// </summary>
        [Fact]
        public void SaveNGResultWritesTheTestRowAndEachCheckedDefectWithItsPosition()
        {
            Sql("insert into fisdb..SMT_DefectCode(ID, Code, ChiDesc) values(101, 'C01', '短路'), (102, 'C02', '缺件')");
            Unit("U1");
            var vDll = Open();
            Assert.True(vDll.SaveNGResult("U1", 0, "", "", 0, out string vMsg));
            Assert.True(vDll.SaveNGResult("U1", 1, "101;102;", "U12_05;U3_1;", 2, out vMsg));
            Assert.True(vDll.SaveNGResult("U1", 1, "101;", "U12_05;", 2, out vMsg));
            // 101 at U12_05 is written with Rework 0 and then 1; the call with result 0 adds no
            // smt2_test row.
            Assert.Equal(2, Count(ProductDB + "..smt2_test", "SNO = 'U1' and DefectID = 101 and DefPos = 'U12_05' and TestTypeID = 2 and Pass = 0 and Rework < 2 and LoginID = 'U001'"));
            Assert.Equal(1, Count(ProductDB + "..smt2_test", "DefectID = 101 and Rework = 1"));
            Assert.Equal(1, Count(ProductDB + "..smt2_test", "DefectID = 102 and DefPos = 'U3_1' and Rework = 0"));
            Assert.Equal(3, Count(ProductDB + "..SA_TEST", "SNO = 'U1' and Pass = 0 and Rework < 3"));

            Assert.False(vDll.SaveNGResult("U1", 1, "101;102;", "U12_05;U3;", 2, out vMsg));
            Assert.Equal("輸入的不良點位:U3格式有誤", vMsg);
            Assert.False(vDll.SaveNGResult("U1", 1, "101;109;", "U12_05;U3_1;", 2, out vMsg));
            Assert.Equal(" 109:在FIS中不存在 ", vMsg);
            Assert.False(vDll.SaveNGResult("U1", 1, "", "", 2, out vMsg));
            Assert.Equal(" NG的SNO必須輸入不良代碼! ", vMsg);
            // Refused calls wrote nothing, so both totals stay at 3.
            Assert.Equal(3, Count(ProductDB + "..smt2_test", "1 = 1"));
            Assert.Equal(3, Count(ProductDB + "..SA_TEST", "1 = 1"));
        }
    }
}
