/*
 * Records test outcomes and assembly orders for a serial number (SNO) in the product database
 * named by TAttributeCollection.ProductDB, building each SQL statement as text and running it
 * through the shared mDB connection. NG results go to smt2_test, or to DEFECT plus SA_REPAIR or
 * FA_REPAIR, each with a rework number worked out from rows already stored, and every result path
 * also appends a row to the table named by mTest_Table. SaveSaOrder checks the order quantity
 * first, then in one transaction moves SA_ORDER print counts up or back and points PRODUCT_STATUS
 * at the order. Multi-step writes use named transactions on mDB that are rolled back when a step
 * fails, and the lookup helpers wrap unexpected exceptions in TCustomException built from the
 * shared ExpAttrib.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Reflection;
using System.Linq;
using BaseTools;
using BaseTools.DBControl;
using BaseTools.Log;
using BaseTools.ParseString;

namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        //保存NG結果
        public bool SaveNGResult(string aSNO, int aSaveFlag, string aDefectCodeIDList, string aDefPos
                                , int aTestTypeID, out string oErrorMsg)
        {
            // Returns true on success. A rejected defect code or position, a missing defect list
            // or a failed statement returns false with oErrorMsg set.
            bool vResult = false;
            oErrorMsg = "";
            int vRework = 0;
            string vSQLStr = "";
            DataTable vDataTable = new DataTable();

            try
            {
                // aSaveFlag 0 takes the pass path, which writes only the test-table row and uses
                // no transaction; any other value takes the NG path.
                if (aSaveFlag.Equals(0))
                {//處理OK
                    string vProductDB = TAttributeCollection.ProductDB;

                    // The test-table Rework is the number of rows this SNO already has there, so
                    // an SNO with 2 earlier rows gets Rework 2 on this insert.
                    vSQLStr = " select COUNT(*) from " + vProductDB + ".." + mTest_Table + " ";
                    vSQLStr = vSQLStr + " where SNO = '" + EscapeSqlText(aSNO) + "'";
                    // COUNT(*) returns exactly one row, so Rows[0][0] holds the count and is read
                    // as an int.
                    DataTable vTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                    int vTestRework = (int)vTable.Rows[0][0];

                    string vLoginID = TAttributeCollection.LastLoginID;
                    string vPdLine = TAttributeCollection.PdLine;

                    vSQLStr = " insert into " + vProductDB + ".." + mTest_Table + " ";
                    vSQLStr += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
                    vSQLStr += "values('" + EscapeSqlText(aSNO) + "',  '0' ," + vTestRework + ",'" + vLoginID + "' , Getdate() , "
                             + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + vPdLine + "' )";
                    mDB.ExecuteNoneQueryCommand(vSQLStr);
                }
                else
                {//處理NG
                    string[] vDefectCodeList;
                    string[] vDefectPosList;

                    string vProductDB = TAttributeCollection.ProductDB;
                    string vLoginID = TAttributeCollection.LastLoginID;
                    string vPdLine = TAttributeCollection.PdLine;

                    // Both lists are read as ';'-terminated, because the loops stop one short of
                    // the split length. "12;34;" yields codes 12 and 34 and skips the empty piece
                    // after the last ';', while a value with no trailing ';', such as "12", yields
                    // no codes.
                    vDefectCodeList = aDefectCodeIDList.Split(';');
                    for (int i = 0; i < vDefectCodeList.Length - 1; i++)
                    {
                        // Every code is checked with CheckDefectCode before anything is written,
                        // and the first rejected code returns false with the message that check
                        // set. A code that is not an integer throws and ends in the outer catch.
                        vResult = CheckDefectCode(Convert.ToInt32(vDefectCodeList[i].ToString()), out oErrorMsg);
                        if (!vResult) return vResult;
                    }

                    // Positions are checked the same way with CheckDefPos. They are paired with
                    // codes by index, so the position list needs at least as many entries as the
                    // code list, or the insert loop throws.
                    vDefectPosList = aDefPos.Split(';');
                    for (int i = 0; i < vDefectPosList.Length - 1; i++)
                    {
                        vResult = CheckDefPos(vDefectPosList[i].ToString(), out oErrorMsg);
                        if (!vResult) return vResult;
                    }

                    // An NG result must carry at least one defect code. An empty list or an
                    // unterminated single code gives a count of 0, and the method returns false
                    // without writing anything.
                    var vDefectCount = vDefectCodeList.Length - 1;
                    if (!vDefectCount.Equals(0))
                    {
                        // The smt2_test rows and the test-table row are written under the
                        // transaction named "SaveNGResult" and are committed only after all of
                        // them succeed.
                        mDB.StartTransaction("SaveNGResult");

                        for (int i = 0; i < vDefectCodeList.Length - 1; i++)
                        {
                            // Rework for each defect is one more than the highest rework already
                            // stored for this SNO and DefectID, or 0 when none exists. With
                            // reworks 0 and 1 stored, the next row gets 2, and each defect code is
                            // numbered on its own.
                            vSQLStr = "select isnull(max(rework) + 1,0) as nRework from " + vProductDB + "..smt2_test  ";
                            vSQLStr = vSQLStr
                                    + " where SNO = '" + EscapeSqlText(aSNO) + "'"
                                    + " and DefectID = " + Convert.ToInt32(vDefectCodeList[i].ToString())
                                    + " ";

                            try
                            {
                                vDataTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                            }
                            catch (Exception)
                            {
                                // A failed lookup rolls back every row written so far in this call
                                // and returns a message that names the failing step.
                                mDB.RollBackTransaction("SaveNGResult");
                                oErrorMsg = "Select smt2_test出錯!";
                                return false;
                            }

                            var vCnt = vDataTable.Rows.Count;
                            if (!vCnt.Equals(0))
                            {
                                vRework = Convert.ToInt32(vDataTable.Rows[0]["nRework"].ToString());

                                vLoginID = TAttributeCollection.LastLoginID;
                                vPdLine = TAttributeCollection.PdLine;
                            }

                            // Each defect row is stored with pass 0, the position at the same
                            // index, the current time, the login, the line and aTestTypeID.
                            vSQLStr = " insert into " + vProductDB + "..smt2_test(pass,Rework,SNO,DefectID,DefPos,Cdt,LoginID,PdLine,TestTypeID) ";
                            vSQLStr = vSQLStr
                                    + " values(0,"
                                    + vRework + ",'"
                                    + EscapeSqlText(aSNO) + "',"
                                    + Convert.ToInt32(vDefectCodeList[i].ToString()) + ",'"
                                    + EscapeSqlText(vDefectPosList[i].ToString()) + "',"
                                    + "getdate(),'" + vLoginID + "','" + vPdLine + "',"
                                    + aTestTypeID
                                    + " ) ";
                            try
                            {
                                mDB.ExecuteNoneQueryCommand(vSQLStr);
                            }
                            catch (Exception)
                            {
                                // A failed insert undoes the earlier defect rows of this call as
                                // well.
                                mDB.RollBackTransaction("SaveNGResult");
                                oErrorMsg = "Insert into smt2_test出錯!";
                                return false;
                            }
                        }

                        //保存測試表
                        vSQLStr = " select COUNT(*) from " + vProductDB + ".." + mTest_Table + " ";
                        // As on the pass path, Rework here is the count of test-table rows already
                        // stored for the SNO, taken after the smt2_test inserts and inside the
                        // same transaction.
                        vSQLStr = vSQLStr + " where SNO = '" + EscapeSqlText(aSNO) + "'";
                        DataTable vTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                        int vTestRework = (int)vTable.Rows[0][0];

                        vSQLStr = " insert into " + vProductDB + ".." + mTest_Table + " ";
                        vSQLStr += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
                        vSQLStr += "values('" + EscapeSqlText(aSNO) + "', ' 0 ' ," + vTestRework + ",'" + vLoginID + "' , Getdate() , "
                                                 + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + vPdLine + "' )";
                        mDB.ExecuteNoneQueryCommand(vSQLStr);

                        // The commit comes only after every defect row and the test-table row have
                        // been written.
                        mDB.CommitTransaction("SaveNGResult");
                    }
                    else
                    {
                        oErrorMsg = " NG的SNO必須輸入不良代碼! ";
                        return false;
                    }
                }
                vResult = true;
                return vResult;
            }
            catch (Exception)
            {
                // Any exception not caught by a step lands here, including a non-numeric defect
                // code or a short position list. It calls rollback on the named transaction and
                // returns a generic failure message.
                mDB.RollBackTransaction("SaveNGResult");
                oErrorMsg = "保存NG測試結果異常出錯!";
                return false;
            }
        }

        /// <summary>
        /// Records an NG result at the current station (TAttributeCollection.WS) in the transaction
        /// "SaveNGResult2". It runs the caller's aSql, adds a DEFECT row and clears TestFlag in
        /// DEFECT_RETEST_RATE, adds a repair row and a test-table row unless this is a retry, and
        /// then calls sp_action_check with result "NG". A failing step rolls back and returns false
        /// with a message that names the step.
        /// </summary>
        private bool SaveNGResult2(string aSNO, string aSql, string aIACDefectCode, string aDefectDescription, out string oErrorMsg)
        {
            bool vResult = false;
            oErrorMsg = "";
            string vSQLStr = "";
            int vRework = 0;
            int vErrCnt = 0;
            DataTable vDataTable = new DataTable();

            try
            {
                bool isRetry = false;
                // When Auto_WS_Flag is set, the stored procedure SP_GET_WSRetryAttempt reports
                // through its OUTPUT parameter whether this SNO is on a retry at this station for
                // the line's workflow. Only a returned value of exactly 1 counts as a retry, and
                // without the flag isRetry stays false.
                if (m_pub_data.Auto_WS_Flag)
                {
                    vSQLStr = "DECLARE @RetryAttempt int;\n" +
                                "EXEC " + TAttributeCollection.ProductDB + ".[dbo].[SP_GET_WSRetryAttempt] @SNO='" + EscapeSqlText(aSNO) + "', @templateid=" + m_pub_data.Production_Line_Info.WorkflowID + ", @WS='" + TAttributeCollection.WS + "', @RetryAttempt=@RetryAttempt OUTPUT;\n" +
                                "SELECT @RetryAttempt;\n";
                    // The batch declares the output variable, runs the procedure and selects the
                    // variable, so the result arrives as the first column of the first row.
                    DataTable vDT_WSRetryAttempt = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                    if (vDT_WSRetryAttempt.Rows.Count > 0)
                    {
                        int RetryAttempt = int.Parse(TParseString.CheckNull(vDT_WSRetryAttempt.Rows[0][0], typeof(Int32)).ToString());
                        isRetry = (RetryAttempt == 1);
                    }
                }

                // DEFECT Rework is the number of DEFECT rows already stored for this SNO at this
                // station. It is counted before the transaction starts.
                vSQLStr = " select COUNT(*) from " + TAttributeCollection.ProductDB + "..DEFECT " +
                            " where SNO = '" + EscapeSqlText(aSNO) + "' and WS = '" + TAttributeCollection.WS + "' ";
                DataTable vTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                int vDefectRework = (int)vTable.Rows[0][0];

                string vLoginID = TAttributeCollection.LastLoginID;
                string vPdLine = TAttributeCollection.PdLine;

                // The defect description passes through TParseString.ManageSingleQuotes, while the
                // SNO and defect code pass through EscapeSqlText.
                vSQLStr = " insert into " + TAttributeCollection.ProductDB + "..DEFECT " +
                          " ( SNO, WS , Rework ,DefectCode,DefectDescription,CDT, LoginID, ImplementID ,PdLine ) " +
                          "values('" + EscapeSqlText(aSNO) + "','" + TAttributeCollection.WS + "'," + vDefectRework +
                          " , '" + EscapeSqlText(aIACDefectCode) + "', '" + TParseString.ManageSingleQuotes(aDefectDescription) + "' , Getdate() , '" +
                          vLoginID + "' , " + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + vPdLine + "' )";

                mDB.StartTransaction("SaveNGResult2");

                try
                {
                    // aSql runs exactly as given and first in the transaction, so a failure in it
                    // stops the DEFECT insert and every later step.
                    mDB.ExecuteNoneQueryCommand(aSql);
                }
                catch (Exception)
                {
                    mDB.RollBackTransaction("SaveNGResult2");
                    oErrorMsg = "Insert into defect_retest_rate 出錯!";
                    return false;
                }

                try
                {
                    mDB.ExecuteNoneQueryCommand(vSQLStr);
                }
                catch (Exception)
                {
                    mDB.RollBackTransaction("SaveNGResult2");
                    oErrorMsg = "Insert into Defect 出錯!";
                    return false;
                }

                //更新defect_retest_rate
                vSQLStr = " Update  " + TAttributeCollection.ProductDB + "..DEFECT_RETEST_RATE  ";
                // TestFlag is set to 0 on every DEFECT_RETEST_RATE row that matches this SNO and
                // station.
                vSQLStr = vSQLStr + " set TestFlag = 0 ";
                vSQLStr = vSQLStr + " where sno = '" + EscapeSqlText(aSNO) + "' ";
                vSQLStr = vSQLStr + " and WS = '" + TAttributeCollection.WS + "' ";

                try
                {
                    mDB.ExecuteNoneQueryCommand(vSQLStr);
                }
                catch (Exception)
                {
                    mDB.RollBackTransaction("SaveNGResult2");
                    oErrorMsg = "Update DEFECT_RETEST_RATE 出錯!";
                    return false;
                }

                // On a retry the repair-table and test-table inserts are skipped, and only the
                // DEFECT, DEFECT_RETEST_RATE and sp_action_check steps run.
                if (!isRetry)
                {
                    vSQLStr = "";
                    // mProcessID picks the repair table. "2" uses SA_REPAIR with column Defect,
                    // and "3", "4" and "5" use FA_REPAIR with column DefectCode.
                    switch (mProcessID)
                    {
                        case "2":
                            vSQLStr = " select Count(1) as ErrCnt from " + TAttributeCollection.ProductDB + "..SA_REPAIR "
                            + " where SNO = '" + EscapeSqlText(aSNO) + "' and Defect = '" + EscapeSqlText(aIACDefectCode) + "' ";
                            break;
                        case "3":
                        case "4":
                        case "5":
                            vSQLStr = " select Count(1) as ErrCnt from " + TAttributeCollection.ProductDB + "..FA_REPAIR "
                            + " where SNO = '" + EscapeSqlText(aSNO) + "' and DefectCode = '" + EscapeSqlText(aIACDefectCode) + "' ";
                            break;
                    }

                    try
                    {
                        vDataTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                    }
                    catch (Exception)
                    {
                        mDB.RollBackTransaction("SaveNGResult2");
                        oErrorMsg = "Select REPAIR表出錯!";
                        return false;
                    }

                    // Count(1) returns a single row, so ErrCnt becomes the number of earlier
                    // repair rows for this SNO and defect code plus one. With 2 earlier rows the
                    // new row gets ErrCnt 3.
                    var vCnt = vDataTable.Rows.Count;
                    if (!vCnt.Equals(0))
                    {
                        vErrCnt = Convert.ToInt32(vDataTable.Rows[0]["ErrCnt"].ToString());
                        vErrCnt++;
                    }

                    switch (mProcessID)
                    {
                        case "2":
                            // Repair Rework is one above the highest rework for the SNO in that
                            // repair table, whatever the defect code, or 0 when none exists.
                            vSQLStr = " select isnull(max(rework) + 1,0) as nRework from " + TAttributeCollection.ProductDB + "..SA_REPAIR " +
                                      " where SNO = '" + EscapeSqlText(aSNO) + "' ";
                            break;
                        case "3":
                        case "4":
                        case "5":
                            vSQLStr = " select isnull(max(rework) + 1,0) as nRework from " + TAttributeCollection.ProductDB + "..FA_REPAIR " +
                                      " where SNO = '" + EscapeSqlText(aSNO) + "' ";
                            break;
                    }

                    try
                    {
                        vDataTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                    }
                    catch (Exception)
                    {
                        mDB.RollBackTransaction("SaveNGResult2");
                        oErrorMsg = "Select REPAIR表 出錯!";
                        return false;
                    }

                    // The aggregate query returns one row, so nRework is read on every pass
                    // through here.
                    var cnt = vDataTable.Rows.Count;

                    if (!cnt.Equals(0))
                    {
                        vRework = Convert.ToInt32(vDataTable.Rows[0]["nRework"].ToString());
                    }
                    switch (mProcessID)
                    {
                        case "2":
                            // The repair row records the tester login, line, station, current time
                            // and a fixed remark, alongside the ErrCnt and Rework worked out
                            // above.
                            vSQLStr = " insert into " + TAttributeCollection.ProductDB + "..SA_REPAIR(Sno, Rework, Defect, ErrCnt, Tester, PdLine, Ws, Cdt, Remark ) " +
                                      " values('" + EscapeSqlText(aSNO) + "'," + vRework + ", '" + EscapeSqlText(aIACDefectCode) + "' , "
                                       + vErrCnt + " ,'" + TAttributeCollection.LastLoginID
                                       + "','" + TAttributeCollection.PdLine + "','"
                                       + TAttributeCollection.WS + "',getdate(), '測試NG自動入不良') ";
                            break;
                        case "3":
                        case "4":
                        case "5":
                            vSQLStr = " insert into " + TAttributeCollection.ProductDB + "..FA_REPAIR( Sno, Rework, DefectCode, ErrCnt, Tester, PdLine, Ws, Cdt, Remark ) " +
                                      " values('" + EscapeSqlText(aSNO) + "'," + vRework + ", '" + EscapeSqlText(aIACDefectCode) + "' , "
                                       + vErrCnt + " ,'" + TAttributeCollection.LastLoginID
                                       + "','" + TAttributeCollection.PdLine + "','"
                                       + TAttributeCollection.WS + "',getdate(), '測試NG自動入不良') ";
                            break;
                    }

                    try
                    {
                        mDB.ExecuteNoneQueryCommand(vSQLStr);
                    }
                    catch (Exception)
                    {
                        mDB.RollBackTransaction("SaveNGResult2");
                        oErrorMsg = "Insert into REPAIR表出錯!";
                        return false;
                    }

                    //保存測試表
                    vSQLStr = " insert into " + TAttributeCollection.ProductDB + ".." + mTest_Table + " ";
                    vSQLStr += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) \n";
                    // This test-table row takes Rework as one above the SNO's current maximum
                    // Rework, or 0 when there is none, computed inside the INSERT ... SELECT. An
                    // aggregate without GROUP BY yields one row even over no rows, so a row is
                    // inserted either way.
                    vSQLStr += "       select '" + EscapeSqlText(aSNO) + "',0,isnull(max(Rework)+1,0),'"
                                                 + TAttributeCollection.LastLoginID + "' , Getdate() , "
                                                 + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + TAttributeCollection.PdLine + "' \n";
                    vSQLStr += "       from " + TAttributeCollection.ProductDB + ".." + mTest_Table + " \n";
                    vSQLStr += "       where SNO='" + EscapeSqlText(aSNO) + "'";
                    try
                    {
                        mDB.ExecuteNoneQueryCommand(vSQLStr);
                    }
                    catch (Exception)
                    {
                        mDB.RollBackTransaction("SaveNGResult2");
                        oErrorMsg = "保存" + mTest_Table + "表記錄出錯!";
                        return false;
                    }
                }

                //執行測試後處理
                string vTestResult = "NG";
                // sp_action_check runs on both the retry and non-retry paths with the SNO, the
                // fixed result "NG", the station, the login and mComputerName. It runs inside the
                // transaction, so its failure rolls back everything before it.
                vSQLStr = " exec " + TAttributeCollection.ProductDB + "..sp_action_check "
                        + "'" + EscapeSqlText(aSNO) + "','" + vTestResult + "','" + TAttributeCollection.WS + "','"
                        + TAttributeCollection.LastLoginID + "','" + mComputerName + "'";

                try
                {
                    mDB.ExecuteNoneQueryCommand(vSQLStr);
                }
                catch (Exception)
                {
                    mDB.RollBackTransaction("SaveNGResult2");
                    oErrorMsg = "exec sp_action_check出錯!";
                    return false;
                }

                // The commit comes only after sp_action_check succeeds.
                mDB.CommitTransaction("SaveNGResult2");
                vResult = true;
                return vResult;
            }
            catch (Exception)
            {
                // Exceptions not caught by a step end here, including those from the retry lookup
                // and the DEFECT count. They lead to a rollback call and a generic message.
                mDB.RollBackTransaction("SaveNGResult2");
                oErrorMsg = "保存NG測試結果異常出錯!";
                return false;
            }
        }

        //保存SA制令
        public bool SaveSaOrder(string aWnID, string aSNO, out string oMsg)
        {
            // Binds unit aSNO to SA order aWnID. It rejects off-line use, blank arguments and a
            // used-up order, then in the "SaveSaOrder" transaction updates SA_ORDER as
            // mIfSaOrderExist and mIfSaOrderEqual direct and sets PRODUCT_STATUS.MakeOrder. Every
            // rejection or failure returns false with oMsg.
            oMsg = "";
            int vQty = 0;
            int vPrintQty = 0;

            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            if (aWnID.Trim().Equals("")) {
                oMsg = "WnID為空！";
                return false;
            }
            if (aSNO.Trim().Equals(""))
            {
                oMsg = "SNO為空！";
                return false;
            }

            // GetSaOrderQty supplies the order's planned quantity and how many units have been
            // printed against it. A false result and its message are passed straight back.
            bool vCheckResult = GetSaOrderQty(aWnID, out vQty, out vPrintQty, out oMsg);

            if (!vCheckResult) return vCheckResult;

            // The order must have room for one more unit. With Qty 10, PrintQty 9 is accepted and
            // PrintQty 10 is refused.
            if (vPrintQty + 1 > vQty)
            {
                oMsg = "製令已經用完！";
                return false;
            }

            // The transaction starts only after validation, so the rejections above leave nothing
            // to roll back.
            mDB.StartTransaction("SaveSaOrder");

            try
            {
                var vProductDB = TAttributeCollection.ProductDB;
                int.Parse(TAttributeCollection.ProductID);

                //更新Sa制令狀態
                string vSQLStr;
                // When the unit has no current SA order, this order's PrintQty goes up by one in
                // SQL. Status becomes "C" with CloseDate when this unit fills the order, otherwise
                // "O", and OpenDate is set for the first unit. Qty 5 with PrintQty 4 gives "C" and
                // CloseDate, while Qty 5 with PrintQty 0 gives "O" and OpenDate.
                if (!mIfSaOrderExist) {
                    vSQLStr = " update  " + vProductDB + "..SA_ORDER ";
                    vSQLStr = vSQLStr + " set Status ='" + (vPrintQty + 1 >= vQty ? "C" : "O") + "', ";
                    vSQLStr = vSQLStr + "  Udt = GetDate(), PrintQty = isnull( PrintQty, 0 ) + 1 ";
                    if (vPrintQty.Equals(0))
                    {
                        vSQLStr = vSQLStr + " , OpenDate = GetDate() ";
                    }
                    if ((vPrintQty + 1 >= vQty))
                    {
                        vSQLStr = vSQLStr + " , CloseDate = GetDate() ";
                    }
                    vSQLStr = vSQLStr + " where WnID ="+ Convert.ToInt32(aWnID);

                    mDB.ExecuteNoneQueryCommand(vSQLStr);
                }else if (!mIfSaOrderEqual) {
                    //先將原正常投入的Sa Order數量RollBack過來
                    if (!ReverseSaOrderQty(mOriginalWnID, out oMsg))
                    {
                        // A failed reversal of the previous order rolls back and returns its
                        // message before the new order is touched.
                        mDB.RollBackTransaction("SaveSaOrder");
                        return false;
                    }
                    // After one unit is returned to mOriginalWnID, the new order is counted up
                    // with the same status and date rules. When the existing order equals this
                    // one, SA_ORDER is left unchanged.
                    string vSQLStr1 = " update  " + vProductDB + "..SA_ORDER ";
                    vSQLStr1 = vSQLStr1 + " set Status ='" + (vPrintQty + 1 >= vQty ? "C" : "O") + "', ";
                    vSQLStr1 = vSQLStr1 + "  Udt = GetDate(), PrintQty = isnull( PrintQty, 0 ) + 1 ";
                    if (vPrintQty.Equals(0))
                    {
                        vSQLStr1 = vSQLStr1 + " , OpenDate = GetDate() ";
                    }
                    if ((vPrintQty + 1 >= vQty))
                    {
                        vSQLStr1 = vSQLStr1 + " , CloseDate = GetDate() ";
                    }
                    vSQLStr1 = vSQLStr1 + " where WnID =" + Convert.ToInt32(aWnID);

                    mDB.ExecuteNoneQueryCommand(vSQLStr1);
                }

                //更新 product_status 中對應產品當前Sa Order
                string vSQLStr2 = " update " + vProductDB + "..PRODUCT_STATUS ";
                // PRODUCT_STATUS.MakeOrder is set to aWnID on all three SA_ORDER paths, including
                // the unchanged one.
                vSQLStr2 = vSQLStr2 + " set MakeOrder =" + Convert.ToInt32(aWnID);
                vSQLStr2 = vSQLStr2 + " where SNO ='" + EscapeSqlText(aSNO) + "' ";

                mDB.ExecuteNoneQueryCommand(vSQLStr2);
                
                mDB.CommitTransaction("SaveSaOrder");
                return true;
            }
            catch (Exception ex)
            {
                // The rollback undoes any SA_ORDER and PRODUCT_STATUS changes. For an exception
                // other than TCustomException, oMsg is set and a TCustomException is constructed
                // from ExpAttrib; otherwise oMsg keeps its earlier value, and false is returned in
                // both cases.
                mDB.RollBackTransaction("SaveSaOrder");
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "保存Sa製令信息失敗！";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":SaveSaOrder failed!" + "\n" + ex.Message;
                    ExpAttrib.MethodName = "SaveSaOrder";
                    new TCustomException(ExpAttrib);
                }
                return false;
            }
        }

        //反沖Sa制令數量
        private bool ReverseSaOrderQty(string aWnID, out string oMsg)
        {
            // Takes one unit back from SA order aWnID by lowering PrintQty by one in SQL and
            // recomputing the status. It starts no transaction of its own and runs inside whatever
            // transaction mDB holds, as SaveSaOrder's does.
            try
            {
                oMsg = "";
                var vQty = 0;
                var vPrintQty = 0;

                // Both "" and "0" are treated as no order.
                if (aWnID.Equals("") || aWnID.Equals("0")) {
                    oMsg = " SaOrder 為空！";
                    return false;
                }

                var vCheckResult = GetSaOrderQty(aWnID, out vQty, out vPrintQty, out oMsg);

                if (!vCheckResult) return vCheckResult;

                var vProductDB = TAttributeCollection.ProductDB;

                //更新Sa制令狀態  
                var vSQLStr = " update  " + vProductDB + "..SA_ORDER ";
                // Status is "C" only if PrintQty after the decrement would still be at least Qty,
                // otherwise "O". With Qty 5 and PrintQty 5 the new count is 4 and the status "O".
                // OpenDate is set when the PrintQty read was 0, and CloseDate when the order stays
                // full.
                vSQLStr = vSQLStr + " set Status ='" + (vPrintQty - 1 >= vQty ? "C" : "O") + "', ";
                vSQLStr = vSQLStr + "  Udt = GetDate(), PrintQty = isnull( PrintQty, 0 ) - 1 ";
                if (vPrintQty.Equals(0))
                {
                    vSQLStr = vSQLStr + " , OpenDate = GetDate() ";
                }
                if ((vPrintQty - 1 >= vQty))
                {
                    vSQLStr = vSQLStr + " , CloseDate = GetDate() ";
                }
                vSQLStr = vSQLStr + " where WnID =" + Convert.ToInt32(aWnID);

                mDB.ExecuteNoneQueryCommand(vSQLStr);
                return true;
            }
            catch (Exception ex)
            {
                // Other exceptions are rethrown as TCustomException carrying this method's name. A
                // TCustomException is turned into a false return with a short message.
                if (!ex.GetType().Name.Equals("TCustomException")) {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":ReverseSaOrderQty failed!" + "\n" + ex.Message;
                    ExpAttrib.MethodName = "ReverseSaOrderQty";
                    throw new TCustomException(ExpAttrib);
                }
                oMsg = "ReverseSaOrderQty failed!" + "\n";
                return false;
            }
        }

        //獲取ModelName
        private bool GetModelNameAndGroupID(string aOrderID, string aOrderType, ref string oModelName, ref string oGroupID, ref string oMsg)
        {
            // Looks up the model name and GroupID for order aOrderID in the order table chosen by
            // aOrderType ("SMT", "SA" or "FA"), joined to model on modelid. Only oModelName and
            // oMsg are cleared at entry, so oGroupID keeps the caller's value unless a row is
            // found.
            oMsg = "";
            oModelName = "";
            string vSQLStr = "";
            DataTable vDataTable = new DataTable();
            try
            {
                string vProductDB = TAttributeCollection.ProductDB;

                if (aOrderType.Equals("SMT"))
                {
                    vSQLStr = " select * from " + vProductDB + "..model  a  with(nolock) ";
                    vSQLStr = vSQLStr + " join " + vProductDB + "..SMT_ORDER b with(nolock) on a.modelid = b.modelid ";
                    // aOrderID is converted to a 64-bit integer, so a non-numeric ID throws and is
                    // handled in the catch below.
                    vSQLStr = vSQLStr + " where b.wnid = " + Convert.ToInt64(aOrderID) + " ";
                }
                else if (aOrderType.Equals("SA"))
                {
                    vSQLStr = " select * from " + vProductDB + "..model  a with(nolock) ";
                    vSQLStr = vSQLStr + " join " + vProductDB + "..sa_order b with(nolock) on a.modelid = b.modelid ";
                    vSQLStr = vSQLStr + " where b.wnid = " + Convert.ToInt64(aOrderID) + " ";
                }
                else if (aOrderType.Equals("FA"))
                {
                    vSQLStr = " select * from " + vProductDB + "..model  a with(nolock) ";
                    vSQLStr = vSQLStr + " join " + vProductDB + "..Fa_order b with(nolock)  on a.modelid = b.modelid ";
                    vSQLStr = vSQLStr + " where b.wnid = " + Convert.ToInt64(aOrderID) + " ";
                }

                vDataTable = new DataTable();
                vDataTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];

                // Only the first matching row is read. When no row matches, the method returns
                // false with a message.
                if (!vDataTable.Rows.Count.Equals(0))
                {
                    oModelName = vDataTable.Rows[0]["ModelName"].ToString();
                    oGroupID = vDataTable.Rows[0]["GroupID"].ToString();
                    return true;
                }
                else
                {
                    oMsg = "CheckSMTOrder沒有符合條件的記錄！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are rethrown as TCustomException. An incoming
                // TCustomException is swallowed, and the method falls through to return false.
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "獲取ModelName失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetModelName failed!" + "\n" + ex.Message;
                    ExpAttrib.MethodName = "GetModelName";
                    throw new TCustomException(ExpAttrib);
                }
            }
            return false;
        }

        //檢查Sa製令與SMT製令機型是否相同
        public bool CheckSMTOrder(string aSNO, string aSAWnID, out string oMsg)
        {
            // Checks that the board with this SNO was made under an SMT order whose model group
            // equals that of SA order aSAWnID. The SMT order comes from the panel the SNO belongs
            // to, found through SMT_PANELNO_SNO and product_status, and both groups come from
            // GetModelNameAndGroupID.
            try
            {
                oMsg = "";
                var vSMTModelName = "";
                var vSAModelName = "";
                var vSMTGroupID = "";
                string vSASettingGroupID = "";

                // These are exact empty-string checks, so whitespace-only values pass them.
                if (aSNO.Equals(""))
                {
                    oMsg = "SNO為空！";
                    return false;
                }
                if (aSAWnID.Equals(""))
                {
                    oMsg = "Sa Order為空！";
                    return false;
                }

                string vProductDB = TAttributeCollection.ProductDB;

                string vSQLStr = " select a.* from " + vProductDB + "..SMT_PANELNO a ";
                vSQLStr = vSQLStr + " join " + vProductDB + "..SMT_PANELNO_SNO b on a.PANELNO = b.PANELNO ";
                vSQLStr = vSQLStr + " join " + vProductDB + "..product_status c on b.sno = c.sno ";
                vSQLStr = vSQLStr + " where c.sno = '" + EscapeSqlText(aSNO) + "'  ";

                DataTable vDataTable = new DataTable();
                vDataTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];
                if (vDataTable.Rows.Count.Equals(0)) {
                    oMsg = "沒有符合條件的SMT制令！";
                    return false;
                }
                // The first panel row must carry a non-blank OrderID, which is then trimmed and
                // passed on as the SMT order ID.
                if (vDataTable.Rows[0]["OrderID"].ToString().Trim().Equals(""))
                {
                    oMsg = "沒有符合條件的SMT制令！";
                    return false;
                }

                string vOrderID = vDataTable.Rows[0]["OrderID"].ToString().Trim();

                bool vCheckResult = GetModelNameAndGroupID(vOrderID, "SMT", ref vSMTModelName, ref vSMTGroupID, ref  oMsg);
                if (!vCheckResult)
                {
                    return false;
                }
                // The SA lookup shares oMsg, so on failure the message is the one
                // GetModelNameAndGroupID set.
                vCheckResult = GetModelNameAndGroupID(aSAWnID, "SA", ref vSAModelName, ref vSASettingGroupID, ref  oMsg);
                if (!vCheckResult)
                {
                    return false;
                }

                // Groups are compared after trimming and with case-sensitive equality, so " G1"
                // matches "G1" but "g1" does not.
                if (!vSMTGroupID.Trim().Equals(vSASettingGroupID.Trim()))
                {
                    oMsg = "SMT Group:"
                        + vSMTGroupID
                        + ", SA Group: "
                        + vSASettingGroupID
                        + " , 機板不屬於該機型12碼,請檢查是否投錯機型12碼或聯繫IE處理!";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are rethrown as TCustomException with this method's name.
                // A TCustomException becomes a false return.
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckSMTOrder failed!" + "\n" + ex.Message;
                    ExpAttrib.MethodName = "CheckSMTOrder";
                    throw new TCustomException(ExpAttrib);
                }
                oMsg = "CheckSMTOrder failed!" + "\n";
                return false;
            }
        }
        
        //獲取參數表SysPARAM
        private void GetSysPARAM(string aKeyWord,ref string oKeyValue)
        {
            // Reads KeyValue from the first SysParam row whose KeyWord equals aKeyWord. oKeyValue
            // is cleared first, so a missing key, or a TCustomException caught here, leaves it as
            // "". Other exceptions are wrapped and rethrown.
            oKeyValue = "";
            try
            {
                string vProductDB = TAttributeCollection.ProductDB;
                string vSQLStr = "";

                vSQLStr = " select * from " + vProductDB + "..SysParam  ";
                vSQLStr = vSQLStr + " where KeyWord = '" + EscapeSqlText(aKeyWord) + "' ";

                DataTable vDataTable = new DataTable();
                vDataTable = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];

                if (!vDataTable.Rows.Count.Equals(0))
                {
                    oKeyValue = vDataTable.Rows[0]["KeyValue"].ToString();
                }
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSysPARAM failed!" + "\n" + ex.Message;
                    ExpAttrib.MethodName = "GetSysPARAM";
                    throw new TCustomException(ExpAttrib);
                }
            }
        }

        //DLL調用存log
        public void SavaPUBDLL_LOG(string aSNO, string aTestResult, string aWnID, string aRevNo, string aFunctionName,string aRemark)
        {
            // Writes one row per call to PUBDLL_LOG in the FIS_LOG database, a fixed name rather
            // than ProductDB. The row is tagged with product, station, line, login, mIP and
            // mComputerName.
            try
            {
                //函數名字加入dll的名稱
                string vDLLName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                // aFunctionName becomes "<assembly name>-V<assembly version>-<aFunctionName>",
                // using the assembly that is running this code.
                string vDLLVersion = "V" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                aFunctionName = vDLLName + "-" + vDLLVersion + "-" + aFunctionName;

                // RevNo and Remark pass through TParseString.ManageSingleQuotes, and the other
                // caller values pass through EscapeSqlText.
                string vSQLStr = " insert into FIS_LOG..PUBDLL_LOG(SNO," +
                                 "ProductID,WS,TestResult,WnID,RevNo,Pdline,LoginID,IP,ComputerName,FunctionName,Remark)"
                                 +" values('" + EscapeSqlText(aSNO) +
                                 "','" + TAttributeCollection.ProductID +
                                 "','" + TAttributeCollection.WS +
                                 "','" + EscapeSqlText(aTestResult) +
                                 "','" + EscapeSqlText(aWnID) +
                                 "','" + TParseString.ManageSingleQuotes(aRevNo) +
                                 "','" + TAttributeCollection.PdLine +
                                 "','" + TAttributeCollection.LastLoginID +
                                 "','" + mIP +
                                 "' , '" + mComputerName +
                                 "','" + EscapeSqlText(aFunctionName) +
                                 "','" + TParseString.ManageSingleQuotes(aRemark) +
                                 "') ";

                mDB.ExecuteNoneQueryCommand(vSQLStr);
            }
            catch (Exception ex)
            {
                // A failure is rethrown as TCustomException with MethodName set to the class name
                // instead of this method's name.
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID+":SavaPUBDLL_LOG failed!" + "\n" + ex.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new TCustomException(ExpAttrib);
                }
            }
        }
    }
}
