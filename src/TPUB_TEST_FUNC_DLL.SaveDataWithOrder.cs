/*
 * Books one tested unit against a sub-assembly or final-assembly production order, and adds
 * lookups and checks for IMEI, BTID and pulling-force limits, all through the shared mDB
 * connection and TAttributeCollection settings. The three save methods share one path. They check
 * the test table, the result, the online state and the serial, and read the order quantity. They
 * prebuild the test-record insert and the sp_action_check call. Then they open a named
 * transaction, read the quantity again, run the order check, raise the order counters, write
 * PRODUCT_STATUS and run the prebuilt statements before committing. The counter update reads
 * instance flags such as mIfSaOrderExist, mIfFaOrderEqual and mOriginalWnID, which this file never
 * assigns, so the order checks must run before it. Caller strings pass through EscapeSqlText and
 * order ids through Convert.ToInt32 before they enter the SQL text.
 */
using System;
using System.Data;
using System.Windows.Forms;
using BaseTools.DBControl;
using BaseTools.Log;
using BaseTools.ParseString;
using FISTools;

namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        #region method
        /// <summary>
        /// Books one passing unit aSNO against sub-assembly order aWnID. It returns true only after
        /// its transaction commits, and every return leaves a user message in oMsg.
        /// </summary>
        public bool SaveDataWithOrder(string aWnID, string aSNO, bool aIfSuccess, out string oMsg)
        {
            int mTotalQty = 0, mInputQty = 0;
            bool mIfContinue = false;
            oMsg = "";
            // mTest_Table names the table that receives the test record, and a blank name stops
            // before any database work. This check runs outside the try block, so a null name
            // throws NullReferenceException straight to the caller.
            if (mTest_Table.Trim().Equals(""))
            {
                oMsg = "測試表格不存在,請通知檢查WSFunc表！";
                return false;
            }
            // A failed result returns here, so the code below runs only for a passing unit and the
            // later aIfSuccess choices always take the pass side.
            if (!aIfSuccess)
            {
                oMsg = "測試NG，請錄不良！";
                return false;
            }
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }
            // When CheckSN12Ex fails, its own message is replaced by a fixed one.
            if (!CheckSN12Ex(aSNO, out oMsg))
            {
                oMsg = "CheckSNOAndWS失敗！";
                return false;
            }

            // This first read only gives an early exit before any SQL is built. The quantity is
            // read again inside the transaction, and only that second flag decides the path.
            bool flag = GetSaOrderQty(aWnID, out mTotalQty, out mInputQty, out oMsg);

            // The order has room while InputQty + 1 <= TotalQty. With TotalQty 10 and InputQty 9
            // the unit is accepted; with InputQty 10 it is refused.
            if (mInputQty + 1 > mTotalQty)
            {
                oMsg = "製令已經用完！";
                return false;
            }

            //---//Get test_count
            string mProductDB = TAttributeCollection.ProductDB;
            // The count of earlier test rows for this serial becomes the Rework value of the new
            // row, so a unit tested twice before is stored with Rework 2.
            string aSql = " select COUNT(*) from " + mProductDB + ".." + mTest_Table + " ";
            aSql = aSql + " where SNO = '" + EscapeSqlText(aSNO) + "'";
            DataTable mTmpTable = mDB.ExecuteQueryCommand(aSql).Tables[0];
            // COUNT(*) always returns exactly one row, so Rows[0] exists even when the serial has
            // no earlier tests, and then mCount is 0.
            int mCount = (int)mTmpTable.Rows[0][0];

            string mLoginID = TAttributeCollection.LastLoginID;
            string mPdLine = TAttributeCollection.PdLine;

            // The insert is only built here. It runs inside the transaction after the order and
            // status updates, so a rollback discards it as well.
            string mSql = " insert into " + mProductDB + ".." + mTest_Table + " ";
            mSql = mSql + " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
            mSql = mSql + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess ? 1 : 0) + "," + mCount + ",'" + EscapeSqlText(mLoginID) + "' , Getdate() , " + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + EscapeSqlText(mPdLine) + "' )";

            string mSPass = aIfSuccess ? "OK" : "NG";
            // The stored procedure receives the serial, the OK/NG result, the station WS, the
            // login and the computer name. Like the insert, it is only executed inside the
            // transaction.
            string mSPSql = " exec " + mProductDB + "..sp_action_check ";
            mSPSql = mSPSql + "'" + EscapeSqlText(aSNO) + "'," + mSPass + ",'" + EscapeSqlText(TAttributeCollection.WS) + "','" + EscapeSqlText(mLoginID) + "','" + EscapeSqlText(mComputerName) + "'";


            string transactionName = "TPUB_TEST_FUNC_DLL_WithOrder";
            // Every exit below either commits or rolls back this named transaction before it
            // returns or throws.
            mDB.StartTransaction(transactionName);
            try
            {
                // The quantity is read again inside the transaction, so the room check uses the
                // value at booking time rather than the one read before the SQL was built.
                flag = GetSaOrderQty(aWnID, out mTotalQty, out mInputQty, out oMsg);
                if (mInputQty + 1 > mTotalQty)
                {
                    oMsg = "製令已經用完！";
                    mDB.RollBackTransaction(transactionName);
                    return false;
                }

                // A false flag from GetSaOrderQty rolls back and returns false, and oMsg keeps
                // that call's message.
                if (flag)
                {
                    flag = CheckMakeOrderSa(aSNO, aWnID, out oMsg, out mIfContinue);
                    if (!flag)
                    {
                        // mIfContinue marks a mismatch the operator may override. OK in the dialog
                        // goes on with the booking, Cancel rolls back. Any other failure of the
                        // check rolls back at once.
                        if (mIfContinue)
                        {
                            // The dialog blocks the calling thread while the transaction is still
                            // open, so the booking waits on the operator's answer.
                            if (MessageBox.Show(oMsg, "提示", MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel))
                            {
                                oMsg = "現在制令的機型代碼和上次投入的不同,您選擇了取消繼續作業";
                                mDB.RollBackTransaction(transactionName);
                                return false;
                            }
                        }
                        else
                        {
                            mDB.RollBackTransaction(transactionName);
                            return false;
                        }
                    }
                }
                else
                {
                    mDB.RollBackTransaction(transactionName);
                    return flag;
                }



                //---//update SaOrder

                if (!mIfSaOrderExist)
                {
                    // The order closes when this unit fills it. With TotalQty 10 and InputQty 9,
                    // the new count is 10 >= 10, so Status becomes C and CloseDate is set. With
                    // InputQty 3 it stays O.
                    string mOrderStatus = (mInputQty + 1) >= mTotalQty ? "C" : "O";
                    // PrintQty is the counter raised for sub-assembly orders. isnull treats a NULL
                    // count as 0, so the first booking stores 1.
                    aSql = " update  " + mProductDB + "..SA_ORDER ";
                    aSql = aSql + " set Status ='" + mOrderStatus + "', ";
                    aSql = aSql + "  Udt = GetDate(), PrintQty = isnull( PrintQty, 0 ) + 1 ";
                    // OpenDate is stamped only for the order's first unit, when InputQty is 0.
                    if (mInputQty == 0)
                        aSql = aSql + " , OpenDate = GetDate() ";
                    if ((mInputQty + 1) >= mTotalQty)
                        aSql = aSql + " , CloseDate = GetDate() ";
                    // Convert.ToInt32 throws FormatException for a non-numeric aWnID. The catch
                    // turns that into a rollback and a TCustomException.
                    aSql = aSql + " where WnID =" + Convert.ToInt32(aWnID);
                    mDB.ExecuteNoneQueryCommand(aSql);

                }
                else
                {
                    // This branch handles a unit already linked to an order. If the link differs,
                    // the count on mOriginalWnID is reversed first and then this order is raised
                    // as above. If it is the same order, no SA_ORDER row changes.
                    if (!mIfSaOrderEqual)
                    {
                        // A failed reversal rolls back the whole transaction, so neither the old
                        // order nor the new one is changed.
                        if (!ReverseSaOrderQty(mOriginalWnID, out oMsg))
                        {
                            mDB.RollBackTransaction(transactionName);
                            return false;
                        }
                        string mOrderStatus = (mInputQty + 1) >= mTotalQty ? "C" : "O";
                        aSql = " update  " + mProductDB + "..SA_ORDER ";
                        aSql = aSql + " set Status ='" + mOrderStatus + "', ";
                        aSql = aSql + "  Udt = GetDate(), PrintQty = isnull( PrintQty, 0 ) + 1 ";
                        if (mInputQty == 0)
                            aSql = aSql + " , OpenDate = GetDate() ";
                        if ((mInputQty + 1) >= mTotalQty)
                            aSql = aSql + " , CloseDate = GetDate() ";
                        aSql = aSql + " where WnID =" + Convert.ToInt32(aWnID);
                        mDB.ExecuteNoneQueryCommand(aSql);
                    }
                }

                //--//update FA02 out
                if (mFACID == "1")
                {
                    // This runs only when mFACID is "1". It adds an sp_action_check call for
                    // station "02" with result OK, using the serial held in the mSNO field.
                    aSql = " exec " + TAttributeCollection.ProductDB + "..sp_action_check ";
                    aSql = aSql + " '" + EscapeSqlText(mSNO) + "','OK' , '02' , '" + EscapeSqlText(TAttributeCollection.LastLoginID) + "' , '" + EscapeSqlText(mComputerName) + "'  ";
                    mDB.ExecuteNoneQueryCommand(aSql);
                    // The calling thread sleeps 100 ms inside the open transaction before the next
                    // statement.
                    System.Threading.Thread.Sleep(100);
                }

                //---//update PS_STATUS.MakeOrder
                aSql = " update " + mProductDB + "..PRODUCT_STATUS ";
                // PRODUCT_STATUS.MakeOrder is set to this order id, which ties the unit to the
                // order it was booked against.
                aSql = aSql + " set MakeOrder =" + Convert.ToInt32(aWnID);
                aSql = aSql + " where SNO ='" + EscapeSqlText(aSNO) + "' ";
                mDB.ExecuteNoneQueryCommand(aSql);
                // The prebuilt test-record insert runs after the order updates, and for a pass the
                // action call follows it. An exception in either lands in the catch and undoes
                // every change made in the transaction.
                mDB.ExecuteNoneQueryCommand(mSql);
                if (aIfSuccess)
                {
                    mDB.ExecuteNoneQueryCommand(mSPSql);
                }
                mDB.CommitTransaction(transactionName);
                oMsg = "投入成功！";
                return true;
            }
            catch (Exception e)
            {
                mDB.RollBackTransaction(transactionName);
                oMsg = "投入失敗！";
                // The exception type is matched by name. Any other exception is wrapped in a
                // TCustomException and rethrown after the rollback, while a TCustomException ends
                // as a false return with oMsg set to the failure text.
                if (!e.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + e.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new TCustomException(ExpAttrib);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// The final-assembly counterpart of SaveDataWithOrder. It follows the same checks and
        /// transaction path, but against FA_ORDER through GetFaOrderQty and CheckMakeOrderFa, and
        /// it also stores aRevNo in PRODUCT_STATUS.HWRev.
        /// </summary>
        public bool SaveDataWithFAOrder(string aWnID, string aSNO, string aRevNo, bool aIfSuccess, out string oMsg)
        {
            int mTotalQty = 0, mInputQty = 0;
            bool mIfContinue = false;
            oMsg = "";

            #region dataCheck
            if (mTest_Table.Trim().Equals(""))
            {
                oMsg = "測試表格不存在,請通知檢查WSFunc表！";
                return false;
            }
            if (!aIfSuccess)
            {
                oMsg = "測試NG，請錄不良！";
                return false;
            }
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }
            if (!CheckSN12Ex(aSNO, out oMsg))
            {
                oMsg = "CheckSNOAndWS失敗！";
                return false;
            }
            // As in the sub-assembly version, this read is only an early exit, and the flag that
            // decides the path comes from the second read inside the transaction.
            bool flag = GetFaOrderQty(aWnID, out mTotalQty, out mInputQty, out oMsg);

            if (mInputQty + 1 > mTotalQty)
            {
                oMsg = "製令已經用完！";
                return false;
            }
            #endregion
            string mProductDB = TAttributeCollection.ProductDB;
            string aSql = " select COUNT(*) from " + mProductDB + ".." + mTest_Table + " ";
            aSql = aSql + " where SNO = '" + EscapeSqlText(aSNO) + "'";
            DataTable mTmpTable = mDB.ExecuteQueryCommand(aSql).Tables[0];
            // COUNT(*) yields one row, so mCount is 0 for a serial with no earlier test rows and
            // becomes that row's Rework value.
            int mCount = (int)mTmpTable.Rows[0][0];

            string mLoginID = TAttributeCollection.LastLoginID;
            string mPdLine = TAttributeCollection.PdLine;

            string mSql = " insert into " + mProductDB + ".." + mTest_Table + " ";
            mSql = mSql + " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
            mSql = mSql + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess ? 1 : 0) + "," + mCount + ",'" + EscapeSqlText(mLoginID) + "' , Getdate() , " + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + EscapeSqlText(mPdLine) + "' )";

            string mSPass = aIfSuccess ? "OK" : "NG";
            string mSPSql = " exec " + mProductDB + "..sp_action_check ";
            mSPSql = mSPSql + "'" + EscapeSqlText(aSNO) + "'," + mSPass + ",'" + EscapeSqlText(TAttributeCollection.WS) + "','" + EscapeSqlText(mLoginID) + "','" + EscapeSqlText(mComputerName) + "'";


            // Each save method uses its own transaction name, and every commit and rollback below
            // uses this one.
            string transactionName = "TPUB_TEST_FUNC_DLL_WithFAOrder";
            mDB.StartTransaction(transactionName);
            try
            {
                // The quantity is read again under the transaction before the room check and the
                // counter update use it.
                flag = GetFaOrderQty(aWnID, out mTotalQty, out mInputQty, out oMsg);
                if (mInputQty + 1 > mTotalQty)
                {
                    oMsg = "製令已經用完！";
                    mDB.RollBackTransaction(transactionName);
                    return false;
                }
                if (flag)
                {
                    // CheckMakeOrderFa reports through oMsg and mIfContinue. mIfContinue true
                    // means the operator dialog decides, and false means an immediate rollback.
                    flag = CheckMakeOrderFa(aSNO, aWnID, out oMsg, out mIfContinue);
                    if (!flag)
                    {
                        if (mIfContinue)
                        {
                            if (MessageBox.Show(oMsg, "提示", MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel))
                            {
                                oMsg = "現在制令的機型代碼和上次投入的不同,您選擇了取消繼續作業";
                                mDB.RollBackTransaction(transactionName);
                                return false;
                            }
                        }
                        else
                        {
                            mDB.RollBackTransaction(transactionName);
                            return false;
                        }
                    }
                }
                else
                {
                    mDB.RollBackTransaction(transactionName);
                    return flag;
                }
                //---//update FAOrder
                if (!mIfFaOrderExist)
                {
                    string mOrderStatus = (mInputQty + 1) >= mTotalQty ? "C" : "O";
                    aSql = " update  " + mProductDB + "..FA_ORDER ";
                    aSql = aSql + " set Status ='" + mOrderStatus + "', ";
                    // Final-assembly orders count booked units in FAInputQty, not in PrintQty. The
                    // close rule is the same: with TotalQty 5 and InputQty 4, Status becomes C.
                    aSql = aSql + "  Udt = GetDate(), FAInputQty = isnull( FAInputQty, 0 ) + 1 ";
                    if (mInputQty == 0)
                        aSql = aSql + " , OpenDate = GetDate() ";
                    if ((mInputQty + 1) >= mTotalQty)
                        aSql = aSql + " , CloseDate = GetDate() ";
                    aSql = aSql + " where WnID =" + Convert.ToInt32(aWnID);
                    mDB.ExecuteNoneQueryCommand(aSql);
                }
                else
                {
                    // A unit linked to a different final-assembly order first gets that order's
                    // count reversed through mOriginalWnID. A unit linked to the same order
                    // changes no FA_ORDER row.
                    if (!mIfFaOrderEqual)
                    {
                        if (!ReverseFaOrderQty(mOriginalWnID, out oMsg))
                        {
                            // A failed reversal rolls back, so the old and new FA_ORDER rows stay
                            // as they were.
                            mDB.RollBackTransaction(transactionName);
                            return false;
                        }
                        string mOrderStatus = (mInputQty + 1) >= mTotalQty ? "C" : "O";
                        aSql = " update  " + mProductDB + "..FA_ORDER ";
                        aSql = aSql + " set Status ='" + mOrderStatus + "', ";
                        aSql = aSql + "  Udt = GetDate(), FAInputQty = isnull( FAInputQty, 0 ) + 1 ";
                        if (mInputQty == 0)
                            aSql = aSql + " , OpenDate = GetDate() ";
                        if ((mInputQty + 1) >= mTotalQty)
                            aSql = aSql + " , CloseDate = GetDate() ";
                        aSql = aSql + " where WnID =" + Convert.ToInt32(aWnID);
                        mDB.ExecuteNoneQueryCommand(aSql);
                    }
                }
                //----------//
                aSql = " update " + mProductDB + "..PRODUCT_STATUS ";//---//update FAMarkOrder
                // MakeOrderFA is the final-assembly link column, kept apart from the sub-assembly
                // MakeOrder column written by SaveDataWithOrder.
                aSql = aSql + " set MakeOrderFA =" + Convert.ToInt32(aWnID);
                aSql = aSql + " where SNO ='" + EscapeSqlText(aSNO) + "' ";
                mDB.ExecuteNoneQueryCommand(aSql);




                //-----UPDATE HWREV
                aSql = " update  " + mProductDB + "..PRODUCT_STATUS ";
                // HWRev is overwritten with the escaped aRevNo on every successful booking, inside
                // the same transaction as the order update.
                aSql = aSql + " set HWRev ='" + EscapeSqlText(aRevNo) + "' ";
                aSql = aSql + " where SNO ='" + EscapeSqlText(aSNO) + "' ";
                mDB.ExecuteNoneQueryCommand(aSql);




                // The test record is inserted only after both PRODUCT_STATUS updates, so a failure
                // in either update leaves no test row.
                mDB.ExecuteNoneQueryCommand(mSql);
                if (aIfSuccess)
                {
                    mDB.ExecuteNoneQueryCommand(mSPSql);
                }
                mDB.CommitTransaction(transactionName);
                // mLotCompleteDescription is appended to the success text. This file never assigns
                // it, so the message carries whatever the field holds at this point.
                oMsg = "投入成功！" + mLotCompleteDescription;
                return true;
            }
            catch (Exception e)
            {
                mDB.RollBackTransaction(transactionName);
                oMsg = "投入失敗！";
                if (!e.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + e.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new TCustomException(ExpAttrib);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Identical to SaveDataWithFAOrder except that it leaves HWRev untouched and its success
        /// message has no lot text appended.
        /// </summary>
        public bool SaveDataWithFAOrderWithOutVersion(string aWnID, string aSNO, bool aIfSuccess, out string oMsg)
        {
            int mTotalQty = 0, mInputQty = 0;
            bool mIfContinue = false;
            oMsg = "";

            #region dataCheck
            if (mTest_Table.Trim().Equals(""))
            {
                oMsg = "測試表格不存在,請通知檢查WSFunc表！";
                return false;
            }
            if (!aIfSuccess)
            {
                oMsg = "測試NG，請錄不良！";
                return false;
            }
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }
            if (!CheckSN12Ex(aSNO, out oMsg))
            {
                oMsg = "CheckSNOAndWS失敗！";
                return false;
            }
            // This early read of the final-assembly quantity exits before any SQL is built. The
            // transaction repeats it.
            bool flag = GetFaOrderQty(aWnID, out mTotalQty, out mInputQty, out oMsg);

            if (mInputQty + 1 > mTotalQty)
            {
                oMsg = "製令已經用完！";
                return false;
            }
            #endregion
            string mProductDB = TAttributeCollection.ProductDB;
            string aSql = " select COUNT(*) from " + mProductDB + ".." + mTest_Table + " ";
            aSql = aSql + " where SNO = '" + EscapeSqlText(aSNO) + "'";
            DataTable mTmpTable = mDB.ExecuteQueryCommand(aSql).Tables[0];
            // The count of earlier rows for this serial becomes the Rework value of the test
            // record inserted later.
            int mCount = (int)mTmpTable.Rows[0][0];

            string mLoginID = TAttributeCollection.LastLoginID;
            string mPdLine = TAttributeCollection.PdLine;

            string mSql = " insert into " + mProductDB + ".." + mTest_Table + " ";
            mSql = mSql + " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
            mSql = mSql + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess ? 1 : 0) + "," + mCount + ",'" + EscapeSqlText(mLoginID) + "' , Getdate() , " + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + EscapeSqlText(mPdLine) + "' )";

            string mSPass = aIfSuccess ? "OK" : "NG";
            string mSPSql = " exec " + mProductDB + "..sp_action_check ";
            mSPSql = mSPSql + "'" + EscapeSqlText(aSNO) + "'," + mSPass + ",'" + EscapeSqlText(TAttributeCollection.WS) + "','" + EscapeSqlText(mLoginID) + "','" + EscapeSqlText(mComputerName) + "'";


            // This name is the one committed or rolled back on every exit from the try block
            // below.
            string transactionName = "TPUB_TEST_FUNC_DLL_WithFAOrderWithOutVersion";
            mDB.StartTransaction(transactionName);
            try
            {
                flag = GetFaOrderQty(aWnID, out mTotalQty, out mInputQty, out oMsg);
                if (mInputQty + 1 > mTotalQty)
                {
                    oMsg = "製令已經用完！";
                    mDB.RollBackTransaction(transactionName);
                    return false;
                }
                if (flag)
                {
                    // A mismatch that allows continuing shows the OK/Cancel dialog. Any other
                    // check failure rolls back and returns false.
                    flag = CheckMakeOrderFa(aSNO, aWnID, out oMsg, out mIfContinue);
                    if (!flag)
                    {
                        if (mIfContinue)
                        {
                            if (MessageBox.Show(oMsg, "提示", MessageBoxButtons.OKCancel).Equals(DialogResult.Cancel))
                            {
                                oMsg = "現在制令的機型代碼和上次投入的不同,您選擇了取消繼續作業";
                                mDB.RollBackTransaction(transactionName);
                                return false;
                            }
                        }
                        else
                        {
                            mDB.RollBackTransaction(transactionName);
                            return false;
                        }
                    }
                }
                else
                {
                    mDB.RollBackTransaction(transactionName);
                    return flag;
                }
                //---//update FAOrder
                if (!mIfFaOrderExist)
                {
                    // The same close rule as the other save methods applies. For example, with
                    // TotalQty 8 and InputQty 7 the order becomes C and CloseDate is set, while
                    // with InputQty 2 it stays O.
                    string mOrderStatus = (mInputQty + 1) >= mTotalQty ? "C" : "O";
                    aSql = " update  " + mProductDB + "..FA_ORDER ";
                    aSql = aSql + " set Status ='" + mOrderStatus + "', ";
                    aSql = aSql + "  Udt = GetDate(), FAInputQty = isnull( FAInputQty, 0 ) + 1 ";
                    if (mInputQty == 0)
                        aSql = aSql + " , OpenDate = GetDate() ";
                    if ((mInputQty + 1) >= mTotalQty)
                        aSql = aSql + " , CloseDate = GetDate() ";
                    aSql = aSql + " where WnID =" + Convert.ToInt32(aWnID);
                    mDB.ExecuteNoneQueryCommand(aSql);
                }
                else
                {
                    if (!mIfFaOrderEqual)
                    {
                        // The count on the order the unit was linked to before is reversed first,
                        // and a failed reversal rolls back both changes.
                        if (!ReverseFaOrderQty(mOriginalWnID, out oMsg))
                        {
                            mDB.RollBackTransaction(transactionName);
                            return false;
                        }
                        string mOrderStatus = (mInputQty + 1) >= mTotalQty ? "C" : "O";
                        aSql = " update  " + mProductDB + "..FA_ORDER ";
                        aSql = aSql + " set Status ='" + mOrderStatus + "', ";
                        aSql = aSql + "  Udt = GetDate(), FAInputQty = isnull( FAInputQty, 0 ) + 1 ";
                        if (mInputQty == 0)
                            aSql = aSql + " , OpenDate = GetDate() ";
                        if ((mInputQty + 1) >= mTotalQty)
                            aSql = aSql + " , CloseDate = GetDate() ";
                        aSql = aSql + " where WnID =" + Convert.ToInt32(aWnID);
                        mDB.ExecuteNoneQueryCommand(aSql);
                    }
                }
                //----------//
                aSql = " update " + mProductDB + "..PRODUCT_STATUS ";
                // Only the final-assembly order link is written here, and the hardware revision
                // column is left unchanged.
                aSql = aSql + " set MakeOrderFA =" + Convert.ToInt32(aWnID);
                aSql = aSql + " where SNO ='" + EscapeSqlText(aSNO) + "' ";
                mDB.ExecuteNoneQueryCommand(aSql);
                // The test record and the action call run last, so an earlier failure rolls back
                // without leaving a test row.
                mDB.ExecuteNoneQueryCommand(mSql);
                if (aIfSuccess)
                {
                    mDB.ExecuteNoneQueryCommand(mSPSql);
                }
                mDB.CommitTransaction(transactionName);
                oMsg = "投入成功！";
                return true;
            }
            catch (Exception e)
            {
                mDB.RollBackTransaction(transactionName);
                oMsg = "投入失敗！";
                if (!e.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + e.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new TCustomException(ExpAttrib);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Finds the serial for an IMEI by matching its first 14 characters as a prefix of
        /// PSID.IMEI. With several matches the first row returned is used, since the query has no
        /// ORDER BY.
        /// </summary>
        public bool GetSNOByIMEI(string aIMEI, out string oSNO, out string oMsg)
        {
            oMsg = "";
            oSNO = "";
            try
            {
                string mProductDB = TAttributeCollection.ProductDB;
                // int.Parse throws on a non-numeric ProductID, and the catch below wraps that in a
                // TCustomException.
                int mProductID = int.Parse(TAttributeCollection.ProductID);//--//廠別
                // Substring throws ArgumentOutOfRangeException for an IMEI shorter than 14
                // characters, and that also surfaces as a TCustomException. A 15-digit input such
                // as 123456789012347 becomes 12345678901234 and is matched with LIKE
                // '12345678901234%'.
                aIMEI = aIMEI.Substring(0, 14);//--//只拿IMEI的前十四碼
                string mSql = " select isnull(sno,'') as sno from " + mProductDB + "..PSID ";
                mSql += " where IMEI like '" + EscapeSqlText(aIMEI) + "%' ";
                DataTable mTmpTable = mDB.ExecuteQueryCommand(mSql).Tables[0];

                if (!mTmpTable.Rows.Count.Equals(0))
                {
                    // isnull turns a NULL sno into an empty string, so a matching row can return
                    // true with oSNO set to "".
                    oSNO = mTmpTable.Rows[0]["sno"].ToString();
                    return true;
                }
                else
                {
                    oMsg = "沒有符合條件的記錄！";
                    return false;
                }


            }
            catch (Exception e)
            {
                // Other exceptions are rethrown as TCustomException with oMsg set first. A
                // TCustomException returns false and leaves oMsg empty.
                if (!e.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "GetSNOByIMEI failed!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSNOByIMEI failed!\n" + e.Message;
                    ExpAttrib.MethodName = "GetSNOByIMEI";
                    throw new TCustomException(ExpAttrib);
                }
                else
                    return false;
            }
        }

        #region Check IMEI Range
        /// <summary>
        /// 檢查IMEI是否在號段中
        /// </summary>
        /// <param name="aIMEI"></param>
        /// <param name="oErrMsg"></param>
        /// <returns></returns>
        public bool SAVVY_CheckIMEIRange(string aIMEI, out string oErrMsg)
        {
            oErrMsg = "";
            string mProductDB = TAttributeCollection.ProductDB;//--output database
            // This parse sits outside the try block, so a non-numeric ProductID throws
            // FormatException straight to the caller.
            int mProductID = int.Parse(TAttributeCollection.ProductID);//--產品編號

            //--//check data
            try
            {
                string mSql = " select top 1 * from " + mProductDB + "..IMEI_RANGE ";
                // BETWEEN compares text here, with rtrim dropping trailing blanks from the stored
                // bounds. Text order matches numeric order only when all values have the same
                // length; for example, '9' sorts after '10'.
                mSql = mSql + "where '" + EscapeSqlText(aIMEI) + "' between rtrim(fromimei) and rtrim(toimei) ";
                DataTable mTmpTable = mDB.ExecuteQueryCommand(mSql).Tables[0];
                if (mTmpTable.Rows.Count > 0)
                {
                    return true;
                }
                else
                {
                    oErrMsg = "IMEI:" + aIMEI + "不在號段中！";
                    return false;
                }

            }
            catch (Exception e)
            {
                // A query failure ends as a false return with oErrMsg left empty.
                ExpAttrib.Message = mProductDB + ":CheckIMEIRange failed\n" + e.Message;
                ExpAttrib.MethodName = "CheckIMEIRange";
                TCustomException TestException = new TCustomException(ExpAttrib);
                return false;
            }
        }
        /// <summary>
        /// 記錄IMEI不再號段中的所有SNO-IMEI
        /// </summary>
        /// <param name="aSNO"></param>
        /// <param name="aIMEI"></param>
        /// <param name="oMsg"></param>
        /// <returns></returns>
        public bool SAVVY_SaveIMEIRageCheckNG(string aSNO, string aIMEI, out string oMsg)
        {
            oMsg = "";
            string mProductDB;//--output database
            string mSql;//--SQL statement     
            DataTable mTmpTable = new DataTable();//--temp table               


            try
            {
                mProductDB = TAttributeCollection.ProductDB;//--output database

                //--//已經投入記錄
                mSql = " select top 1 * from " + mProductDB + "..IMEI_RANGE_CHECK_NG  ";
                // A pair that is already recorded returns true without inserting, so repeated
                // calls from this method add no second row for the same SNO and IMEI.
                mSql = mSql + " where sno='" + EscapeSqlText(aSNO) + "' and IMEI='" + EscapeSqlText(aIMEI) + "'  ";
                mTmpTable = new DataTable();
                mTmpTable = mDB.ExecuteQueryCommand(mSql).Tables[0];
                if (mTmpTable.Rows.Count > 0)
                {
                    return true;
                }

                //--//Insert record
                mSql = " insert into " + mProductDB + "..IMEI_RANGE_CHECK_NG  ";
                mSql = mSql + " (SNO,IMEI) ";
                mSql = mSql + " values(";
                mSql = mSql + "'" + EscapeSqlText(aSNO) + "'," + "'" + EscapeSqlText(aIMEI) + "') ";
                // Returns true both for a new insert and for an existing row. False means only
                // that a query failed.
                mDB.ExecuteNoneQueryCommand(mSql);
                return true;
            }
            catch (Exception e)
            {
                ExpAttrib.Message = "SaveIMEIRageCheckNG Fail!\n" + e.Message;
                ExpAttrib.MethodName = "SaveIMEIRageCheckNG";
                TCustomException TestException = new TCustomException(ExpAttrib);
                return false;
            }
        }

        #endregion
        //----------------------------------------------------
        //--check BTID
        //----------------------------------------------------
        public bool CheckBTID(string aSNO, string aBTID, out string oErrorMsg)
        {
            oErrorMsg = "";
            if (!mIf_Online)
            {
                oErrorMsg = "禁止線外操作！";
                return false;
            }
            string mErrorMsg = "";
            bool mFlag = false;
            try
            {
                // The PSID table is first checked for a BTID column, so products without one fail
                // with a message instead of an SQL error.
                mFlag = mDB.IsColumnExist(TAttributeCollection.ProductDB, "PSID", "BTID");
                if (!mFlag)
                {
                    oErrorMsg = "此機種不支持BTID！";
                    return false;
                }
                string mSql = " select sno from " + TAttributeCollection.ProductDB + "..PSID ";
                mSql = mSql + " where   sno='" + EscapeSqlText(aSNO) + "' ";
                mSql = mSql + " and  BTID='" + EscapeSqlText(aBTID) + "' ";
                DataTable mTable = mDB.ExecuteQueryCommand(mSql).Tables[0];
                // Any PSID row holding both this serial and this BTID makes the pair valid.
                if (mTable.Rows.Count > 0)
                    mFlag = true;
                else
                {
                    mFlag = false;
                    mErrorMsg = "BTID與SNO不對應！";
                }
            }
            catch (Exception e)
            {
                // Unlike the other catch blocks, a TCustomException here returns mFlag, which can
                // still hold true from the column check, and oErrorMsg stays empty.
                if (!e.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckBTID failed!\n" + e.Message;
                    ExpAttrib.MethodName = "CheckBTID";
                    throw new TCustomException(ExpAttrib);
                }
                return mFlag;
            }
            // The mismatch message is copied out only after the try block finishes normally.
            oErrorMsg = mErrorMsg;
            return mFlag;
        }

        //--//----------------------------------------------------
        //--//--//--取得拉力測試的參數
        //--//----------------------------------------------------
        public bool GetFA2_PULLING_FORCE_TEST_PARAM_RANGE(out string oUpperLimit, out string oLowerLimit, out string oMsg)
        {
            oUpperLimit = oLowerLimit = oMsg = string.Empty;
            try
            {
                string mSysFA2PullingForceParamRange = "";
                // GetSysPARAM fills the string by ref from the system parameter
                // PULLING_FORCE_PARAM_RANGE, read as "lower,upper". For example, "5,20" gives
                // lower 5 and upper 20.
                GetSysPARAM("PULLING_FORCE_PARAM_RANGE", ref mSysFA2PullingForceParamRange);
                if (string.IsNullOrEmpty(mSysFA2PullingForceParamRange))
                {
                    oMsg = "拉力測試參數未設定，請聯繫IE！";
                    return false;
                }

                string[] PullingForceParamRange = mSysFA2PullingForceParamRange.Split(',');

                // Exactly two comma-separated parts are required, so "5" and "5,10,20" are both
                // refused with the format message.
                if (!PullingForceParamRange.Length.Equals(2))
                {
                    oMsg = "拉力測試參數設定格式不正確，請聯繫IE！";
                    return false;
                }

                string mLowerLimit = TParseString.CheckNull(PullingForceParamRange[0], typeof(string)).ToString();
                string mUpperLimit = TParseString.CheckNull(PullingForceParamRange[1], typeof(string)).ToString();

                // Both parts must pass TParseString.IsNumeric before either out value is set.
                if (!TParseString.IsNumeric(mLowerLimit) || !TParseString.IsNumeric(mUpperLimit))
                {
                    oMsg = "拉力測試參數設定格式不正確，請聯繫IE！";
                    return false;
                }

                // The limits are returned as the original text, not converted to numbers.
                oUpperLimit = mUpperLimit;
                oLowerLimit = mLowerLimit;
                return true;
            }
            catch (Exception e)
            {
                if (!e.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetFA2_PULLING_FORCE_TEST_PARAM_RANGE failed!\n" + e.Message;
                    ExpAttrib.MethodName = "GetFA2_PULLING_FORCE_TEST_PARAM_RANGE";
                    throw new TCustomException(ExpAttrib);
                }
                // A TCustomException caught here returns false with a fixed message instead of
                // being rethrown.
                oMsg = "獲取壓力測試參數信息失敗！";
                return false;
            }
        }
        #endregion
    }
}
