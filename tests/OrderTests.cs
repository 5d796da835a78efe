/*
 * Runs the SA and FA work order methods: listing open orders, booking units, closing filled
 * orders, moving a unit between orders and checking model groups. The constructor points product
 * 900 at template 900 and seeds four models in groups 3 and 4, one of them deleted. SaOrder,
 * FaOrder and Unit insert rows with the counts each test needs. Order reads back a count, the
 * status and whether the open and close dates are set, all in one string.
 */
using System;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Assembly (SA) and final-assembly (FA) work orders.
    /// </summary>
    public class OrderTests : TestBase
    {
        /// <summary>
        /// Table prefix for the product database.
        /// </summary>
        private const string P = ProductDB + "..";

        public OrderTests()
        {
            // Every Product row is set to template 900.
            Sql("update fisdb..Product set TemplateID = 900");
            // A unit booked at 2A moves on to the OK station 2B.
            Sql("insert into fisdb..template(TemplateID, WS, OKWS, NGWS) values(900, '2A', '2B', '2R')");
            // Model 8 is deleted, and its order is never listed. Models 5, 6 and 8 are group 3 and
            // model 7 is group 4, which the group checks depend on.
            Sql("insert into " + P + "MODEL(ModelID, ProductID, ModelName, GroupID, ConfigCode, Description, ColorCode, Deleted) values"
                + "(5, 900, 'M5', 3, 'C5', 'Five', 'blk', null), (6, 900, 'M6', 3, 'C6', 'Six', 'wht', 0), (7, 900, 'M7', 4, 'C7', 'Seven', 'red', 0), (8, 900, 'M8', 3, 'C8', 'Gone', 'x', 1)");
        }

        /// <summary>
        /// By default an order has nothing printed yet, is open ("O") and belongs to product 900.
        /// </summary>
        private void SaOrder(int aWnID, string aWorkNo, int aModelID, int aTotal, int aPrinted = 0, string aStatus = "O", int aProductID = 900)
        {
            Sql("insert into " + P + "SA_ORDER(WnID, WorkNo, ProductID, ModelID, TotalQty, PrintQty, Status) values(" + aWnID + ", '" + aWorkNo + "', " + aProductID + ", " + aModelID + ", " + aTotal + ", " + aPrinted + ", '" + aStatus + "')");
        }

        private void FaOrder(int aWnID, string aWorkNo, int aModelID, int aTotal, int aInput = 0)
        {
            Sql("insert into " + P + "FA_ORDER(WnID, WorkNo, ProductID, ModelID, TotalQty, FaInputQty, Status) values(" + aWnID + ", '" + aWorkNo + "', 900, " + aModelID + ", " + aTotal + ", " + aInput + ", 'O')");
        }

        /// <summary>
        /// Units start at 2A on model 5; an order of 0 means none.
        /// </summary>
        private void Unit(string aSNO, int aMakeOrder = 0, int aMakeOrderFA = 0)
        {
            Sql("insert into " + P + "PRODUCT_STATUS(SNO, WS, ModelID, MakeOrder, MakeOrderFA) values('" + aSNO + "', '2A', 5, " + aMakeOrder + ", " + aMakeOrderFA + ")");
        }

        /// <summary>
        /// Convert.ToString turns a null result into an empty string.
        /// </summary>
        private string ScalarText(string aSql) => Convert.ToString(Scalar(aSql));

        private string Order(string aTable, int aWnID, string aQtyColumn) =>
            ScalarText("select " + aQtyColumn + " || ',' || Status || ',' || (OpenDate is not null) || (CloseDate is not null) from " + P + aTable + " where WnID = " + aWnID);

        [Fact]
        public void SaOrderIsListedAndBookedThroughSaveDataWithOrder()
        {
            SaOrder(11, "S11PT", 5, 2);
            Unit("U1");
            var vDll = Open();
            Assert.True(vDll.GetSaOrder(out string vOrders, out string vMsg));
            // Each entry is WnID, WorkNo, total, remaining (total minus the count), model name and
            // description, ending in a semicolon.
            Assert.Equal("11,S11PT,2,2,M5,Five;", vOrders);
            // The lowercase "u1" books unit U1.
            Assert.True(vDll.SaveDataWithOrder("11", "u1", true, out vMsg));
            Assert.Equal("投入成功！", vMsg);
            Assert.Equal("1,O,10", Order("SA_ORDER", 11, "PrintQty"));
            Assert.Equal("2B,11", ScalarText("select WS || ',' || MakeOrder from " + P + "PRODUCT_STATUS where SNO = 'U1'"));
            Assert.Equal(1, Count(P + "SA_TEST", "SNO = 'U1' and Pass = 1"));
        }

        [Fact]
        public void FaOrderBooksTheUnitWithItsRevisionAndGivesItsColour()
        {
            FaOrder(21, "F21LT", 6, 5);
            Sql("insert into " + P + "FA_ORDER_LB(WnID, ModelID) values(21, 6)");
            // Only rows with fa 1 are listed. R2's null SwRev shows as an empty field.
            Sql("insert into " + P + "HWREV(RevNo, HwRev, SwRev, fa) values('R2', 'H2', null, 1), ('R1', 'H1', 'S1', 1), ('R0', 'H0', 'S0', 0)");
            Unit("U1");
            Unit("U2");
            var vDll = Open();
            Assert.True(vDll.GetFaOrder(out string vOrders, out string vMsg));
            Assert.Equal("21,F21LT,5,5,M6,Six;", vOrders);
            Assert.True(vDll.GetMasterModeVersion(out string vVersions, out vMsg));
            Assert.Equal("R1,H1,S1;R2,H2,;", vVersions);
            Assert.False(vDll.GetTPColorCode("U1", out string vColor, out vMsg));
            Assert.Equal("SNO【U1】還沒有成制制令信息！", vMsg);

            Assert.True(vDll.SaveDataWithFAOrder("21", "U1", "R1", true, out vMsg));
            Assert.Equal("投入成功！", vMsg);
            Assert.True(vDll.SaveDataWithFAOrderWithOutVersion("21", "U2", true, out vMsg));
            Assert.Equal("2,O,10", Order("FA_ORDER", 21, "FaInputQty"));
            // The WithOutVersion call leaves HWRev null.
            Assert.Equal("2B,21,R1;2B,21,", ScalarText("select group_concat(WS || ',' || MakeOrderFA || ',' || ifnull(HWRev, ''), ';') from " + P + "PRODUCT_STATUS"));
            Assert.True(vDll.GetTPColorCode("U1", out vColor, out vMsg));
            // The colour follows the FA order's model 6 ('wht'), not the unit's model 5, and comes
            // back uppercase.
            Assert.Equal("WHT", vColor);
        }

        [Fact]
        public void OrderClosesWhenFilledAndRefusesMoreUnits()
        {
            SaOrder(11, "S11PT", 5, 2);
            FaOrder(21, "F21PT", 5, 1);
            Sql("insert into " + P + "SYSPARAM(KeyWord, KeyValue) values('ProcessLoss', '1')");
            foreach (string vSNO in new[] { "U1", "U2", "U3" })
                Unit(vSNO);
            var vDll = Open();
            Assert.True(vDll.SaveDataWithOrder("11", "U1", true, out string vMsg));
            Assert.True(vDll.SaveDataWithOrder("11", "U2", true, out vMsg));
            // The second unit fills the total of 2, so the order closes and gets a close date.
            Assert.Equal("2,C,11", Order("SA_ORDER", 11, "PrintQty"));
            Assert.False(vDll.GetSaOrder(out string vOrders, out vMsg));
            Assert.Equal("沒有符合條件的記錄！", vMsg);
            Assert.False(vDll.SaveDataWithOrder("11", "U3", true, out vMsg));
            Assert.Equal("製令已經用完！", vMsg);
            Assert.False(vDll.SaveSaOrder("11", "U3", out vMsg));
            Assert.Equal("製令已經用完！", vMsg);
            // A refused booking leaves the unit at 2A with no order.
            Assert.Equal("2A,0", ScalarText("select WS || ',' || MakeOrder from " + P + "PRODUCT_STATUS where SNO = 'U3'"));

            Assert.True(vDll.CheckMakeOrderFa("U1", "21", out vMsg, out bool vAsk));
            Assert.True(vDll.SaveFaInput("21", "U1", "R1", out vMsg));
            // The FA order of total 1 closes after one unit.
            Assert.Equal("1,C,11", Order("FA_ORDER", 21, "FaInputQty"));
            Assert.False(vDll.SaveFaInput("21", "U2", "R1", out vMsg));
            Assert.Equal("製令已經用完！", vMsg);
            Assert.False(vDll.SaveFaInput("21", "U2", " ", out vMsg));
            Assert.Equal("RevNo為空！", vMsg);
            Assert.False(vDll.SaveSaOrder(" ", "U3", out vMsg));
            Assert.Equal("WnID為空！", vMsg);
            Assert.False(vDll.CheckMakeOrderSa("", "11", out vMsg, out vAsk));
            Assert.Equal("SNO為空！", vMsg);
            Assert.False(vDll.CheckMakeOrderFa("U1", "", out vMsg, out vAsk));
            Assert.Equal("Fa Order為空！", vMsg);
        }

        [Fact]
        public void UnitMovedToAnotherOrderAsksAndGivesTheOldOrderItsCountBack()
        {
            // Order 11 is already closed at its total of 1, and U1 is booked on it and on FA order
            // 21.
            SaOrder(11, "S11PT", 5, 1, 1, "C");
            SaOrder(12, "S12PT", 6, 5);
            FaOrder(21, "F21PT", 5, 1, 1);
            FaOrder(22, "F22PT", 6, 5);
            Unit("U1", 11, 21);
            var vDll = Open();
            // the host asks the operator; closing the box answers Cancel and nothing changes
            Assert.False(vDll.SaveDataWithOrder("12", "U1", true, out string vMsg));
            Assert.Equal("現在制令的機型代碼和上次投入的不同,您選擇了取消繼續作業", vMsg);
            // The host showed exactly one OK/Cancel prompt.
            Assert.Single(Shown, s => s.EndsWith("OK Cancel"));
            Assert.Equal("0,O,00", Order("SA_ORDER", 12, "PrintQty"));

            Assert.False(vDll.CheckMakeOrderSa("U1", "12", out vMsg, out bool vAsk));
            // A different model is a question for the operator, not a plain refusal.
            Assert.True(vAsk);
            Assert.True(vDll.SaveSaOrder("12", "U1", out vMsg));
            // The move takes the count back from order 11 and reopens it; both of its dates are
            // cleared.
            Assert.Equal("0,O,00", Order("SA_ORDER", 11, "PrintQty"));
            Assert.Equal("1,O,10", Order("SA_ORDER", 12, "PrintQty"));
            // an earlier order that can't be given its count back stops the move
            Unit("U2", 99);
            Assert.False(vDll.CheckMakeOrderSa("U2", "12", out vMsg, out vAsk));
            Assert.False(vDll.SaveSaOrder("12", "U2", out vMsg));
            // Order 99 does not exist, so the move is refused and order 12 keeps its count.
            Assert.Equal("沒有符合條件的記錄！", vMsg);
            Assert.Equal("1,O,10", Order("SA_ORDER", 12, "PrintQty"));

            Assert.False(vDll.CheckMakeOrderFa("U1", "22", out vMsg, out vAsk));
            Assert.Equal(" 現在制令和上次投入的不同, 確定是否繼續? ", vMsg);
            Assert.True(vAsk);
            Assert.True(vDll.SaveFaInput("22", "U1", "R2", out vMsg));
            Assert.Equal("0,O,00", Order("FA_ORDER", 21, "FaInputQty"));
            Assert.Equal("1,O,10", Order("FA_ORDER", 22, "FaInputQty"));
            // The FA move also stores the new revision on the unit.
            Assert.Equal("12,22,R2", ScalarText("select MakeOrder || ',' || MakeOrderFA || ',' || HWRev from " + P + "PRODUCT_STATUS"));
            // the same order again changes no count
            Assert.True(vDll.CheckMakeOrderSa("U1", "12", out vMsg, out vAsk));
            Assert.True(vDll.SaveSaOrder("12", "U1", out vMsg));
            Assert.Equal("1,O,10", Order("SA_ORDER", 12, "PrintQty"));
        }

        [Fact]
        public void OnlyOpenPtAndLtOrdersWithRoomOfLiveModelsAreListed()
        {
            SaOrder(11, "S11LT", 5, 5, 2);
            SaOrder(12, "S12PT", 6, 5);
            SaOrder(13, "S13XT", 5, 5);
            SaOrder(14, "S14PTX", 5, 5);
            SaOrder(15, "S15PT", 5, 5, 5);
            SaOrder(16, "S16PT", 5, 5, 0, "C");
            SaOrder(17, "S17PT", 8, 5);
            SaOrder(18, "S18PT", 5, 5, 0, "O", 901);
            FaOrder(21, "F21PT", 5, 3, 1);
            FaOrder(22, "F22ST", 5, 3);
            var vDll = Open();
            Assert.True(vDll.GetSaOrder(out string vOrders, out string vMsg));
            // Order 11 has 5-2=3 left. Orders 13 and 14 have suffixes other than PT or LT, 15 is
            // full, 16 is closed, 17 is on deleted model 8 and 18 belongs to product 901.
            Assert.Equal("11,S11LT,5,3,M5,Five;12,S12PT,5,5,M6,Six;", vOrders);
            Assert.True(vDll.GetFaOrder(out vOrders, out vMsg));
            // FA order 21 has 3-1=2 left; the ST order 22 is not listed.
            Assert.Equal("21,F21PT,3,2,M5,Five;", vOrders);
        }

        [Fact]
        public void BoardAndFaOrderMustBelongToTheSaOrdersGroup()
        {
            SaOrder(11, "S11PT", 5, 5);
            SaOrder(12, "S12PT", 7, 5);
            FaOrder(21, "F21PT", 6, 5);
            FaOrder(22, "F22LT", 6, 5);
            FaOrder(23, "F23PT", 7, 5);
            Sql("insert into " + P + "SMT_ORDER(WnID, ModelID) values(31, 6); insert into " + P + "SMT_PANELNO(PANELNO, OrderID) values('PN1', '31')");
            // The padded ' 1 ' still turns on the SMT order check.
            Sql("insert into " + P + "SMT_PANELNO_SNO(PANELNO, SNO) values('PN1', 'U1'); insert into " + P + "SYSPARAM(KeyWord, KeyValue) values('SACheckSMTOrder', ' 1 ')");
            Unit("U1", 11);
            Unit("U2");
            var vDll = Open();
            // Panel PN1's SMT order is on model 6 (group 3), which matches order 11's model 5 but
            // not order 12's model 7 (group 4).
            Assert.True(vDll.CheckSMTOrder("U1", "11", out string vMsg));
            Assert.False(vDll.CheckSMTOrder("U1", "12", out vMsg));
            Assert.Equal("SMT Group:3, SA Group: 4 , 機板不屬於該機型12碼,請檢查是否投錯機型12碼或聯繫IE處理!", vMsg);
            Assert.False(vDll.CheckSMTOrder("U2", "11", out vMsg));
            Assert.Equal("沒有符合條件的SMT制令！", vMsg);
            Assert.False(vDll.CheckMakeOrderSa("U1", "12", out vMsg, out bool vAsk));
            // A group mismatch is a refusal, and the operator is not asked.
            Assert.False(vAsk);
            Assert.StartsWith("SMT Group:3, SA Group: 4", vMsg);
            Assert.True(vDll.CheckMakeOrderSa("U1", "11", out vMsg, out vAsk));

            Assert.True(vDll.CheckIfSaFaOrder("U1", "21", out vMsg));
            Assert.False(vDll.CheckIfSaFaOrder("U1", "22", out vMsg));
            // SA order S11PT and FA order F22LT differ in their PT/LT suffix.
            Assert.Equal("SA製令（S11PT）與FA製令(F22LT)不一致！", vMsg);
            Assert.False(vDll.CheckIfSaFaOrder("U1", "23", out vMsg));
            Assert.Equal("SA製令群組（3）與FA製令群組(4)不一致！", vMsg);
            Assert.False(vDll.SaveFaInput("23", "U1", "R1", out vMsg));
            // U2 has no SA order.
            Assert.False(vDll.CheckIfSaFaOrder("U2", "21", out vMsg));
            Assert.Equal("無法查詢到U2的SA製令信息！", vMsg);
            Sql("insert into " + P + "SYSPARAM(KeyWord, KeyValue) values('ProcessLoss', '2')");
            // With ProcessLoss 2 the PT/LT difference is allowed, and order 22 passes.
            Assert.True(vDll.CheckIfSaFaOrder("U1", "22", out vMsg));
        }
    }
}
