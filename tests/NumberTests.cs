/*
 * Runs the BTID, MAC and customer-SN allocators and the customer-SN label print. Seed stores
 * units, SA and FA orders, number ranges and one CSN code row, and returns an opened instance. The
 * tests then compare allocated values with what the PSID and NUMBER_ALLOCATED rows hold. Printing
 * writes to a file named COM1 under Folder, which the test reads back. Week recomputes the
 * year-week that the CSN prefixes contain.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Numbers (BTID, MAC, customer SN) and the label print.
    /// </summary>
    public class NumberTests : TestBase
    {
        // SN001/SN002 on SA order 5 (..PT) and FA order 8 (..PT), SN004/SN006 on SA 6 (..LT) and FA 9 (..LZ), SN003 on none
        private PUB_TEST_FUNC_DLL.TPUB_TEST_FUNC_DLL Seed()
        {
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, WS, ModelID, MakeOrder, MakeOrderFA) values('SN001', '2A', 11, 5, 8),"
                + " ('SN002', '2A', 11, 5, 8), ('SN003', '2A', 11, null, null), ('SN004', '2A', 11, 6, 9), ('SN006', '2A', 11, 6, 9)");
            Sql("insert into " + ProductDB + "..SA_ORDER(WnID, WorkNo, ModelID) values(5, 'SA26PT', 11), (6, 'SA26LT', 11)");
            Sql("insert into " + ProductDB + "..FA_ORDER(WnID, WorkNo, ModelID) values(8, 'FA26PT', 11), (9, 'FA26LZ', 11)");
            // Only SA order 5 is in SA_ORDER_LB; SN004's order 6 is refused by the customer-SN
            // allocator.
            Sql("insert into " + ProductDB + "..SA_ORDER_LB(WnID, WorkNo, ModelID) values(5, 'SA26PT', 11)");
            // The BTID range holds three hex numbers: ...FF, ...100 and ...101. The MAC range with
            // interface 0 holds ...0000 and ...0001, and the one with interface 1 holds ...80FE to
            // ...8100.
            Sql("insert into fisdb..NUMBER_RANGE(RangeID, ProductID, NumberType, InterfaceType, StartNo, EndNo) values"
                + " (1, 900, 'BTID', null, '00A0C60000FF', '00A0C6000101'), (2, 900, 'MAC', 0, '001122330000', '001122330001'),"
                + " (3, 900, 'MAC', 1, '0011223380FE', '001122338100')");
            // These codes form the CP9S start of the customer SN.
            Sql("insert into fisdb..CSN_CODE(ProductID, ModelID, CustomerIdCode, ProductIdCode, SiteCode) values(900, 11, 'C', 'P9', 'S')");
            return Open();
        }

        private string Psid(string aColumn, string aSNO)
        {
            // Reads one PSID column for a unit as text.
            return Scalar("select " + aColumn + " from " + ProductDB + "..PSID where SNO = '" + aSNO + "'").ToString();
        }

        [Fact]
        public void BtidsGoInOrderAndAUnitGetsItsOwnBack()
        {
            var vDll = Seed();
            Assert.True(vDll.AllocateBTID("SN001", out string vFirst, out string vMsg));
            Assert.True(vDll.AllocateBTID("SN002", out string vSecond, out vMsg));
            Assert.True(vDll.AllocateBTID("SN001", out string vAgain, out vMsg));
            // Numbers rise in hex across FF to 100. Asking again for SN001 returns its first BTID
            // and uses up no number.
            Assert.Equal(new[] { "00A0C60000FF", "00A0C6000100", "00A0C60000FF" }, new[] { vFirst, vSecond, vAgain });
            Assert.Equal("00A0C6000100", Psid("BTID", "SN002"));
            // Rule records the order type and WnID the number was taken under, here SA order 5.
            Assert.Equal("SA5", Scalar("select Rule from fisdb..NUMBER_ALLOCATED where SNO = 'SN002'"));
        }

        [Fact]
        public void BtidRefusesUnitsWithoutOrderOrSnoAndAUsedUpRange()
        {
            var vDll = Seed();
            Assert.False(vDll.AllocateBTID("SN003", out string vBTID, out string vMsg));
            Assert.Equal("SNO半制制令為空！", vMsg);
            Assert.False(vDll.AllocateBTID("SN999", out vBTID, out vMsg));
            Assert.Equal("SNOSNO不存在！", vMsg);
            Assert.False(vDll.AllocateBTID("", out vBTID, out vMsg));
            Assert.Equal("SNO為空！", vMsg);
            // The NotNeedFAOrder variant still refuses SN003, which has no FA order.
            Assert.False(vDll.AllocateBTID_NotNeedFAOrder("SN003", out vBTID, out vMsg));
            Assert.Equal("SNO成制制令為空", vMsg);
            Assert.True(vDll.AllocateBTID_NotNeedFAOrder("SN004", out vBTID, out vMsg));
            // This variant files the number under FA order 9.
            Assert.Equal("FA9", Scalar("select Rule from fisdb..NUMBER_ALLOCATED where SNO = 'SN004'"));
            Assert.True(vDll.AllocateBTID("SN001", out vBTID, out vMsg));
            Assert.True(vDll.AllocateBTID("SN002", out vBTID, out vMsg));
            Assert.False(vDll.AllocateBTID("SN006", out vBTID, out vMsg));
            // SN004 took ...FF, SN001 ...100 and SN002 ...101, so nothing is left for SN006.
            Assert.Equal("BTID號段已用完！", vMsg);
        }

        [Fact]
        public void MacByFaWorkNo()
        {
            var vDll = Seed();
            // An FA work number ending in LZ draws from the interface 1 range.
            Assert.True(vDll.AllocateMAC("SN006", out string vMAC, "FA26LZ", out string vMsg));
            Assert.Equal("0011223380FE", vMAC);
            Assert.Equal(vMAC, Psid("MAC", "SN006"));
            Assert.False(vDll.AllocateMAC("SN006", out vMAC, "FA26XX", out vMsg));
            Assert.Equal("輸入的成制制令(FA26XX)無法找到!", vMsg);
        }

        [Fact]
        public void MacRangeFollowsThePtOrLtOrderAndNeedsAnOrder()
        {
            var vDll = Seed();
            Assert.True(vDll.AllocateMAC_SA("SN001", out string vPT, out string vMsg));
            Assert.True(vDll.AllocateMAC_DK001("SN004", out string vLT, out vMsg));
            Assert.True(vDll.AllocateMAC_NotNeedFAOrder("SN002", out string vFaPT, out vMsg));
            Assert.True(vDll.AllocateMAC_NotNeedFAOrder("SN006", out string vFaLZ, out vMsg));
            // PT orders draw from the interface 0 range and LT or LZ orders from the interface 1
            // range, each counting up: SN001 0000, SN004 80FE, SN002 0001, SN006 80FF.
            Assert.Equal(new[] { "001122330000", "0011223380FE", "001122330001", "0011223380FF" }, new[] { vPT, vLT, vFaPT, vFaLZ });
            Assert.False(vDll.AllocateMAC_SA("SN003", out vPT, out vMsg));
            Assert.Equal("輸入的SNO沒有半制制令,未透過半制制令的機器不能進行此操作!", vMsg);
            Assert.False(vDll.AllocateMAC_NotNeedFAOrder("SN003", out vPT, out vMsg));
            Assert.Equal("輸入的SNO沒有成制制令,未投過成制制令的機器不能進行此操作!", vMsg);
            // By now both interface 0 numbers are taken; SN007 is on PT order 5 and is refused.
            Sql("insert into " + ProductDB + "..PRODUCT_STATUS(SNO, MakeOrder) values('SN007', 5)");
            Assert.False(vDll.AllocateMAC_SA("SN007", out vPT, out vMsg));
            Assert.Equal("分配MAC失敗,請重試!", vMsg);
        }

        [Fact]
        public void CustomerSnFromTheModelCodesYearAndWeek()
        {
            var vDll = Seed();
            string vYearWeek = DateTime.Now.ToString("yy") + Week().ToString("00");
            Assert.True(vDll.AllocateTorvaNiaCustomerSN("SN001", out string vCSN, out string vDetail, out string vMsg));
            // The code pieces, then yy and the zero-padded week, then a four-digit count starting
            // at 0001.
            Assert.Equal("CP9S" + vYearWeek + "0001", vCSN);
            Assert.Equal("C,P9,S," + vYearWeek.Substring(0, 2) + "," + vYearWeek.Substring(2), vDetail);
            Assert.True(vDll.AllocateTorvaNiaCustomerSN("SN002", out vCSN, out vDetail, out vMsg));
            Assert.Equal("CP9S" + vYearWeek + "0002", Psid("CustomerSN", "SN002"));
            // A unit that already has a customer SN gets the same one back.
            Assert.True(vDll.AllocateTorvaNiaCustomerSN("SN001", out vCSN, out vDetail, out vMsg));
            Assert.Equal("CP9S" + vYearWeek + "0001", vCSN);
            Assert.False(vDll.AllocateTorvaNiaCustomerSN("SN004", out vCSN, out vDetail, out vMsg));
            Assert.Equal("選擇的SA制令不存在,請重新選擇制令!", vMsg);
            Assert.False(vDll.AllocateTorvaNiaCustomerSN("SN003", out vCSN, out vDetail, out vMsg));
            Assert.Equal("SA 制令為空！", vMsg);
        }

        [Fact]
        public void Cd1mSerialIncrementsUnderTheYearWeekPrefixAndPrints()
        {
            var vDll = Open();
            string vWeek = "";
            // The week comes back without zero padding.
            vDll.GetCurrWeek(ref vWeek);
            Assert.Equal(Week().ToString(), vWeek);
            // yy and the two-digit week are read as one decimal number and written in hex; for
            // example, 2607 becomes A2F.
            string vPrefix = "CD1M" + Convert.ToInt32(DateTime.Now.ToString("yy") + Week().ToString("00")).ToString("X");
            // This row's prefix differs from today's, so it does not continue the count, and the
            // first serial is 00001.
            Sql("insert into " + ProductDB + "..CUSTOMERSN_NJUE(CSN, PrintCount) values('CD1M0000000009', 0)");
            Assert.True(vDll.AllocateCustomerSN(out string vFirst, out string vMsg));
            Assert.True(vDll.AllocateCustomerSN(out string vSecond, out vMsg));
            Assert.Equal(new[] { vPrefix + "00001", vPrefix + "00002" }, new[] { vFirst, vSecond });

            string vPort = Path.Combine(Folder, "COM1");
            Assert.True(vDll.PrintCustomerSN(vPort, 10, -5, vFirst, out vMsg));
            // The printer output is one line with the SN and the X and Y offsets, negatives
            // included.
            Assert.Equal("CSN=" + vFirst + " X=10 Y=-5\r\n", File.ReadAllText(vPort));
            // Each print raises PrintCount.
            Assert.Equal(1, Scalar("select PrintCount from " + ProductDB + "..CUSTOMERSN_NJUE where CSN = '" + vFirst + "'"));
            Assert.False(vDll.PrintCustomerSN(vPort, 0, 0, " ", out vMsg));
            Assert.Equal("請輸入客戶序列號", vMsg);
            // A port path in a folder that does not exist makes the print fail.
            Assert.False(vDll.PrintCustomerSN(Path.Combine(Folder, "none", "COM1"), 0, 0, vFirst, out vMsg));
            Assert.Equal("打印失敗!", vMsg);
        }

        // SQL Server's week: week 1 holds January 1, weeks start on Sunday
        private static int Week()
        {
            DateTime vNow = DateTime.Now;
            // Shifts the day of the year by the weekday of January 1. If January 1 is a Wednesday
            // (3), then January 4 gives (4+3-1)/7+1 = 1 and Sunday, January 5 gives (5+3-1)/7+1 =
            // 2.
            return (vNow.DayOfYear + (int)new DateTime(vNow.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
        }

        [Fact]
        public void IfWriteNumberByInterfaceConfigOrRanges()
        {
            var vDll = Open();
            Assert.False(vDll.IfWriteNumber(out string vType, out string vName, out string vMsg));
            Assert.Equal("不需要燒號！", vMsg);
            Sql("insert into fisdb..RANGE_BASIC(RangeID, RangeName) values(1, 'BTID'), (2, 'MAC')");
            Sql("insert into fisdb..PROCESS_INFO(ProcessID) values(4)");
            // Only rows at stage 4, the stage in PROCESS_INFO, are used; the stage 3 row is
            // ignored.
            Sql("insert into fisdb..RANGE_PRODUCT(ProductID, RangeID, StageID, Interface_Write) values(900, 1, 4, 'BT_W'), (900, 2, 4, 'MAC_W'), (900, 2, 3, 'X')");
            Assert.True(vDll.IfWriteNumber(out vType, out vName, out vMsg));
            Assert.Equal(new[] { "BTID;MAC;", "BT_W;MAC_W;", "" }, new[] { vType, vName, vMsg });
            // ConfigType 6 switches to the interface tables, and the ranges no longer decide the
            // result.
            Sql("insert into fisdb..PRODUCT_CONFIG(ProductID, ConfigType) values(900, 6)");
            Sql("insert into fisdb..INTERFACE_TYPE(InterfaceTypeID, InterfaceTypeName) values(2, 'MAC'), (7, 'LOGO')");
            Sql("insert into fisdb..INTERFACE_BASIC(InterfaceID, InterfaceName, InterfaceTypeID) values(20, 'WriteMAC', 2), (21, 'WriteLogo', 7), (22, 'Other', 2)");
            // The lowercase '2a' still matches station 2A. 3B is another station, and WriteLogo at
            // 2A is not returned, so only some interface types count.
            Sql("insert into fisdb..INTERFACE_PRODUCT(ProductID, WS, InterfaceID) values(900, '2a', 20), (900, '2A', 21), (900, '3B', 22)");
            Assert.True(vDll.IfWriteNumber(out vType, out vName, out vMsg));
            Assert.Equal(new[] { "MAC;", "WriteMAC;" }, new[] { vType, vName });
        }
    }
}
