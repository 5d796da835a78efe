/*
 * Looks up and validates product serial numbers (SNO) in the product database and allocates
 * numbers for them. Queries are built as text from TAttributeCollection.ProductDB (or fisdb), with
 * caller-supplied strings passed through EscapeSqlText. They run through the shared mDB and are
 * read from Tables[0]. CheckInputSNO and CheckReadSNO chain the private checks (station,
 * blacklist, inner SNO) and stop at the first step that fails, leaving its message in oErrorMsg.
 * The public lookups and allocators map between SNO, BTID, CustomerSN, EISN and MAC, and some
 * store results in instance fields such as mSNO, mOrderID, mWriteType and mIfWriteNumber. Other
 * errors go into the shared ExpAttrib and are thrown as TCustomException, while the public methods
 * turn an exception of that type name into a false result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;

using BaseTools.ParseString;
using BaseTools.DBControl;

using BaseTools.Log;

using Print_Connect;
using System.Windows.Forms;
using System.Data.Sql;

namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        #region "EOL測試相關函數"


        #region "私有函數"

        /// <summary>
        /// 轉義SQL字串常量中的單引號
        /// </summary>
        private static string EscapeSqlText(string aValue)
        {
            // Doubles each single quote so the value can sit inside a '...' literal in the
            // concatenated SQL, e.g. a'b becomes a''b. A null comes back as null, which string
            // concatenation then renders as empty text.
            return aValue == null ? null : aValue.Replace("'", "''");
        }

        //入站SNO為空或入站的SNO在SNO主檔不存在時返回True。
        bool CheckSNOIsNullOrNotExist(String aSNO, out string oErrorMsg)
        {
            // Returns true for an empty SNO or one with no Product_Status row, false when a row
            // exists. Only the empty string takes the early return; a null aSNO goes on to the
            // query, where EscapeSqlText returns null and the concatenation yields sno=''.
            oErrorMsg = "";
            String vSqlCmdStr = "";

            try
            {

                if (aSNO == "")
                {
                    return true;
                }

                vSqlCmdStr = "select 1 from " + TAttributeCollection.ProductDB + "..Product_Status ";

                vSqlCmdStr += " where sno='" + EscapeSqlText(aSNO) + "'";

                // Any matching row means the SNO exists, so the answer is false; zero rows give
                // true.
                System.Data.DataTable vDataTableResult = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];

                if (vDataTableResult.Rows.Count > 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception exp)
            {
                // oErrorMsg is written before throwing, but the exception still propagates, so
                // callers get a TCustomException carrying the product ID and method name rather
                // than a true/false answer.
                oErrorMsg = "CheckSNOIsNullOrNotExist異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckSNOIsNullOrNotExist failed\n" + exp.Message;
                ExpAttrib.MethodName = "CheckSNOIsNullOrNotExist";
                throw new TCustomException(ExpAttrib);

            }
        }

        //产线输入SNO记录
        bool CheckInputSNO(string aSNO,string aFACID, out string oErrorMsg)
        {
            // Runs three gates in order and stops at the first failure: the station check through
            // CheckSnoWS, a blacklist check, then CheckInnerSNO. oErrorMsg carries the message of
            // the step that failed.
            oErrorMsg = "";

            if (!CheckSnoWS(aSNO, aFACID, out oErrorMsg))
            {
                return false;
            }

            //成都的卡大包这里黑名单检查会超时
            //华南和北京大包检查黑名单改调一个接口
            int vProductID = Convert.ToInt32(TAttributeCollection.ProductID);
            // Products whose ID equals TConst.PRODUCT_PF001 or PRODUCT_PF002 go through the
            // BlackListSNO_WS procedure, and every other product goes through BlackListSNO.
            // Convert.ToInt32 throws if ProductID is not numeric, and nothing in this method
            // catches that.
            if (vProductID == TConst.PRODUCT_PF001 || vProductID == TConst.PRODUCT_PF002)
            {
                if (!ChkBlackList_WS(aSNO, out oErrorMsg)) //成都
                {
                    return false;
                }
            }
            else
            {
                if (!CheckBlackList(aSNO, out oErrorMsg)) //其他
                {
                    return false;
                }
            }

            // Unlike CheckReadSNO, this runs CheckInnerSNO for every factory. Only factory "1"
            // also records the rejected SNO through SavePANEL_MB_UNCOMBINE before returning false.
            if (!CheckInnerSNO(aSNO, aFACID, out oErrorMsg))
            {
                //当产线输入SNO结果为fail，
                //用于大包数量出货统计报表程序
                //只记录大陆工厂，且输入SNO的工段PanelSNO=1  保存制令和允收款号
                //思路 ：从线上查到制令用制令取得允收款号和制令产品名
                if (aFACID == "1")
                {
                    SavePANEL_MB_UNCOMBINE(aSNO);
                }

                return false;
            }

            return true;
        }

        //客制需求可读SNO信息
        bool CheckReadSNO(string aSNO, string aFACID, out string oErrorMsg)
        {
            // Uses the same station and blacklist gates as CheckInputSNO. The CheckInnerSNO gate
            // and the SavePANEL_MB_UNCOMBINE record apply only when aFACID is "1"; for other
            // factories, passing the first two gates returns true.
            oErrorMsg = "";
            if (!CheckSnoWS(aSNO, aFACID, out oErrorMsg))
            {
                return false;
            }

            int vProductID = Convert.ToInt32(TAttributeCollection.ProductID);
            if (vProductID == TConst.PRODUCT_PF001 || vProductID == TConst.PRODUCT_PF002)
            {
                if (!ChkBlackList_WS(aSNO, out oErrorMsg)) //成都
                {
                    return false;
                }
            }
            else
            {
                if (!CheckBlackList(aSNO, out oErrorMsg)) //其他
                {
                    return false;
                }
            }

            //进站檢查
            if (aFACID == "1")
            {
                if (!CheckInnerSNO(aSNO, aFACID, out oErrorMsg)) //检查SNO是否已交制令完成
                {
                    //当产线输入SNO结果为fail，
                    //用于大包数量出货统计报表程序
                    //只记录大陆工厂，且输入SNO的工段PanelSNO=1  保存制令和允收款号
                    //思路 ：从线上查到制令用制令取得允收款号和制令产品名
                    SavePANEL_MB_UNCOMBINE(aSNO);

                    return false;
                }
            }

            return true;
            
        }


        /// <summary>
        /// Returns the SNO_LINK rows whose SNO equals the trimmed input, selecting only the SNO
        /// column, so an empty table means no link row. A null input makes Trim throw, and the
        /// catch wraps that into TCustomException.
        /// </summary>
        DataTable GetSNOBurnLog(String aInputSNO)
        {

            String vSqlCmdStr = "";

            DataTable vDataTable = new DataTable();
            try
            {
                vSqlCmdStr = " select SNO from " + TAttributeCollection.ProductDB + "..SNO_LINK ";
                // Only the input is trimmed; stored SNO values are compared as they are, so stored
                // trailing spaces decide a match according to the server's string comparison.
                vSqlCmdStr += " where SNO = '" + EscapeSqlText(aInputSNO.Trim()) + "' ";

                vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];

                return vDataTable;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSNOBurnLog failed\n" + exp.Message;
                ExpAttrib.MethodName = "GetSNOBurnLog";
                throw new TCustomException(ExpAttrib);

            }
        }

        /// <summary>
        ///  根据序列号SNO检查其是否有做过维修
        /// </summary>
        /// <param name="aSNO">产品序列号</param>
        /// <returns>true，已经做过维修，false，没做过维修</returns>
        private bool CheckSNOIfEnterRepair(string aSNO)
        {
            // SA_REPAIR is checked first, and a hit returns true without querying FA_REPAIR. False
            // is returned only when neither table has a row for the SNO.
            bool vResult = false;
            String vSqlCmdStr = "";

            try
            {
                vSqlCmdStr = "select 1 from " + TAttributeCollection.ProductDB + "..SA_REPAIR ";
                vSqlCmdStr += " where sno='" + EscapeSqlText(aSNO) + "'";

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    vResult = true;
                    return vResult;
                }

                vSqlCmdStr = "select 1 from " + TAttributeCollection.ProductDB + "..FA_REPAIR ";
                vSqlCmdStr += " where sno='" + EscapeSqlText(aSNO) + "'";

                vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    vResult = true;
                    return vResult;
                }

                return vResult;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckSNOIfEnterRepair failed\n" + exp.Message;
                ExpAttrib.MethodName = "CheckSNOIfEnterRepair";
                throw new TCustomException(ExpAttrib);
            }
        }

         
        /// <summary>
        /// check SNO int FIS and WS
        /// </summary>
        /// <param name="aSNO">SNO</param>
        /// <returns></returns>
        bool CheckSnoWS(string aSNO, string aFACID, out string oErrorMsg)
        {
            // Calls SPxnx_Check_Ws with the SNO, a station code and the product ID. The first
            // column of the first row is a result code: "0" passes, and anything else fails with
            // the second column as the message. vIfFAFail marks a failure reported by the
            // procedure, as opposed to an empty result set.
            oErrorMsg = "";
            bool vIfFAFail = false;
            bool vResult = false;
            String vSqlCmdStr = "";
            System.Data.DataTable vDataTable;
            try
            {
                // Factory "1" is always checked against station "02"; other factories use the
                // configured TAttributeCollection.WS.
                if (aFACID == "1")
                {
                    vSqlCmdStr = "exec " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws '" + EscapeSqlText(aSNO) + "','02'," + TAttributeCollection.ProductID;
                }
                else
                {
                    vSqlCmdStr = "exec " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws '" + EscapeSqlText(aSNO) + "','" + TAttributeCollection.WS + "'," + TAttributeCollection.ProductID;
                }
                vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    // Columns are read by position here, while the retry below reads them by the
                    // names msg1 and msg2, so the procedure's result must satisfy both forms.
                    if (BaseTools.ParseString.TParseString.CheckNull(vDataTable.Rows[0][0], typeof(String)).ToString() != "0")
                    {
                        vIfFAFail = true;
                        // The message is prefixed with the SNO and a colon, e.g. SNO X with reason
                        // R gives "X:R".
                        oErrorMsg = aSNO + ":" + BaseTools.ParseString.TParseString.CheckNull(vDataTable.Rows[0][1], typeof(String)).ToString();
                        vResult = false;
                    }
                    else
                    {
                        vResult = true;
                        vIfFAFail = false;
                    }

                }
                else
                {
                    // No rows counts as a failure of the check itself, not as a failed result, so
                    // vIfFAFail stays false and the retry below is skipped.
                    vResult = false;
                    oErrorMsg = "檢查SNO出錯(SPxnx_Check_Ws)";
                    vIfFAFail = false;
                }
                
                // A passing first call skips the retry entirely and returns true here.
                if (!vResult)
                {
                    //如果是FA Fail，查一下最近一次成功記錄的WS，並用此WS檢查
                    if (vIfFAFail && aFACID == "1")
                    {
                        // oErrorMsg enters this call by ref still holding the first failure text.
                        // After it, any non-empty text ends the check with false, so the retry
                        // only runs if the call leaves it empty.
                        string vNewWS = SQL_FAI_RetriveStepInfo02OKWS(TAttributeCollection.ProductID, "02", ref oErrorMsg);
                        if (oErrorMsg.Length != 0)
                        {
                            return false;
                        }

                        vSqlCmdStr = "exec " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws '" + EscapeSqlText(aSNO) + "','" + vNewWS + "'," + TAttributeCollection.ProductID;

                        vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                        // An empty result on the retry gets its own generic message, distinct from
                        // the first call's.
                        if (vDataTable.Rows.Count <= 0)
                        {
                            vResult = false;
                            oErrorMsg = "CheckSNOAndWS失敗！";
                        }
                        else
                        {
                            // A "0" in msg1 turns the overall result to true; otherwise msg2
                            // becomes the message, without the SNO prefix the first call adds.
                            if (vDataTable.Rows[0]["msg1"].ToString() == "0")
                            {
                                vResult = true;
                            }
                            else
                            {
                                vResult = false;
                                oErrorMsg = vDataTable.Rows[0]["msg2"].ToString();
                            }
                        }
                    }

                }

                return vResult;
            }
            catch (Exception exp)
            {
                oErrorMsg = "CheckSnoWS異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckSnoWS failed\n" + exp.Message;
                ExpAttrib.MethodName = "CheckSnoWS";
                throw new TCustomException(ExpAttrib);
            }
        }

        //check BlackList and write EventLog
        //切換檢查黑名單表至CPN服務器
        /// <summary>
        /// 查黑名單SNO
        /// </summary>
        /// <param name="aSNO">産品SNO</param>
        /// <returns>false-黑名單，輸出錯誤信息</returns>
        bool CheckBlackList(String aSNO, out String oErrorMsg)
        {
            // Runs the BlackListSNO procedure. An empty result is reported as a check error, while
            // a non-"0" first column marks the SNO as blacklisted, with the second column as the
            // reason.
            oErrorMsg = "";
            String vSqlCmdStr = "";

            try
            {
                vSqlCmdStr = "exec " + TAttributeCollection.ProductDB + "..BlackListSNO '" + EscapeSqlText(aSNO) + "'";

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                if (vDataTable.Rows.Count <= 0)
                {
                    oErrorMsg = "檢查SNO出錯(BlackListSNO)";
                    return false;
                }

                // Both a blacklist hit and an empty result return false; only the hit writes an
                // event log entry.
                if (BaseTools.ParseString.TParseString.CheckNull(vDataTable.Rows[0][0], typeof(String)).ToString() != "0")
                {

                    oErrorMsg = aSNO + ":" + BaseTools.ParseString.TParseString.CheckNull(vDataTable.Rows[0][1], typeof(String)).ToString();

                    //SET EventLog
                    mEventLog.Event = "CheckBlackList";
                    // Only Event and Comment of the shared mEventLog are set before SaveEventLog,
                    // so its other fields keep whatever earlier code left in them.
                    mEventLog.Comment = oErrorMsg;
                    SaveEventLog(mEventLog);

                    return false;
                }

                return true;
            }
            catch (Exception exp)
            {
                oErrorMsg = "CheckBlackList異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckBlackList failed\n" + exp.Message;
                ExpAttrib.MethodName = "CheckBlackList";
                throw new TCustomException(ExpAttrib);
            }
        }




        /// <summary>
        /// 查黑名單SNO
        /// </summary>
        /// <param name="aSNO">産品SNO</param>
        /// <returns>false-黑名單，輸出錯誤信息</returns>
        bool ChkBlackList_WS(String aSNO, out String oErrorMsg)
        {
            // Same contract as CheckBlackList, but calls BlackListSNO_WS and logs under that
            // procedure's name. CheckInputSNO and CheckReadSNO choose it for the two TConst PF
            // products.
            oErrorMsg = "";
            String vSqlCmdStr = "";

            try
            {

                vSqlCmdStr = "exec " + TAttributeCollection.ProductDB + "..BlackListSNO_WS  '" + EscapeSqlText(aSNO) + "'";

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                // An empty result is a failure with a check-error message and no event log entry.
                if (vDataTable.Rows.Count <= 0)
                {
                    oErrorMsg = "檢查SNO出錯(BlackListSNO_WS)";
                    return false;
                }

                if (BaseTools.ParseString.TParseString.CheckNull(vDataTable.Rows[0][0], typeof(String)).ToString() != "0")
                {

                    oErrorMsg = aSNO + ":" + BaseTools.ParseString.TParseString.CheckNull(vDataTable.Rows[0][1], typeof(String)).ToString();

                    //SET EventLog
                    mEventLog.Event = "BlackListSNO_WS";
                    mEventLog.Comment = oErrorMsg;
                    SaveEventLog(mEventLog);

                    return false;
                }

                return true;
            }
            catch (Exception exp)
            {
                oErrorMsg = "ChkBlackList_WS異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":ChkBlackList_WS failed\n" + exp.Message;
                ExpAttrib.MethodName = "ChkBlackList_WS";
                throw new TCustomException(ExpAttrib);
            }
        }






        #endregion



        #region "對外函數"

        /// <summary>
        /// 獲取對應BTID的SNO
        /// </summary>
        /// <param name="aBTID"></param>
        /// <param name="oSNO"></param>
        /// <param name="oErrorMsg"></param>
        /// <returns></returns>
        public Boolean GETSNOByBTID(String aBTID, out String oSNO, out String oErrorMsg)
        {
            // Looks up the SNO whose PSID row has the given BTID; out values start empty so every
            // return leaves them defined.
            oErrorMsg = "";
            oSNO = "";
            bool vResult = false;
            try
            {
                // Some products' PSID table may lack a BTID column, so its presence is checked
                // first. A missing column is reported as unsupported instead of letting the query
                // fail.
                vResult = mDB.IsColumnExist(TAttributeCollection.ProductDB, "PSID", "BTID");
                if (!vResult)
                {
                    oErrorMsg = "此機種不支持BTID！";
                    return false;
                }

                // with(nolock) reads without taking shared locks, so uncommitted rows can be seen.
                // When several rows carry the same BTID, the first returned row is used.
                String vSqlCmdPSIDStr = " select sno from " + TAttributeCollection.ProductDB + "..PSID  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where BTID='" + EscapeSqlText(aBTID) + "' ";

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    vResult = true;

                    oSNO = vDataTable.Rows[0]["SNO"].ToString();
                }
                else
                {
                    vResult = false;
                    oErrorMsg = "此BTID(" + aBTID + ")不存在！";
                }
                return vResult;
            }
            catch (Exception exp) when (exp.GetType().Name == "TCustomException")
            {
                // The filter compares only the type name, so any exception class named
                // TCustomException lands here and becomes false with its message. All other
                // exceptions are wrapped and rethrown below.
                oErrorMsg = exp.Message;
                return false;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GETSNOByBTID failed!\n" + exp.Message;
                ExpAttrib.MethodName = "GETSNOByBTID";
                throw new TCustomException(ExpAttrib);
            }
        }

        /// <summary>
        /// 依CustomerSN查對應的SNO
        /// </summary>
        /// <param name="aCustomerSN"></param>
        /// <param name="oSNO"></param>
        /// <param name="oErrorMsg"></param>
        /// <returns></returns>
        public Boolean GetSNOByCustomerSN(String aCustomerSN, out String oSNO, out String oErrorMsg)
        {
            oErrorMsg = "";
            oSNO = "";
            bool vResult = false;
            try
            {
                // Same column check and lookup as GETSNOByBTID, but keyed on CustomerSN.
                vResult = mDB.IsColumnExist(TAttributeCollection.ProductDB, "PSID", "CustomerSN");
                if (!vResult)
                {
                    oErrorMsg = "此機種不支持CustomerSN！";
                    return false;
                }

                String vSqlCmdPSIDStr = " select sno from " + TAttributeCollection.ProductDB + "..PSID  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where CustomerSN='" + EscapeSqlText(aCustomerSN) + "' ";

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    vResult = true;

                    oSNO = vDataTable.Rows[0]["SNO"].ToString();
                    // This lookup also stores the found SNO in the instance field mSNO; the BTID
                    // and EISN lookups leave that field unchanged.
                    mSNO = oSNO;
                }
                else
                {
                    vResult = false;
                    oErrorMsg = "此CustomerSN(" + aCustomerSN + ")不存在！";
                }
                return vResult;
            }
            catch (Exception exp)when (exp.GetType().Name == "TCustomException")
            {
                oErrorMsg = exp.Message;
                return false;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSNOByCustomerSN failed!\n" + exp.Message;
                ExpAttrib.MethodName = "GetSNOByCustomerSN";
                throw new TCustomException(ExpAttrib);
            }
        }
        
        /// <summary>
        /// Maps an EISN to its SNO and MAC from PSID, after confirming the product's PSID has an
        /// EISN column. When several rows match, both values come from the first row, so they
        /// always belong together.
        /// </summary>
        public Boolean GetSnoMacByEISN(String aEISN, out String oSNO,out String oMAC, out String oErrorMsg)
        {
            oErrorMsg = "";
            oSNO ="";
            oMAC = "";
            bool vResult = false;
            try
            {
                vResult = mDB.IsColumnExist(TAttributeCollection.ProductDB,"PSID", "EISN");
                if (!vResult)
                {
                    oErrorMsg = "此機種不支持EISN！";
                    return false;
                }

                String vSqlCmdPSIDStr = " select sno,mac from " + TAttributeCollection.ProductDB + "..PSID  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where EISN='" + EscapeSqlText(aEISN) + "' ";

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    oSNO = vDataTable.Rows[0]["SNO"].ToString();
                    oMAC = vDataTable.Rows[0]["MAC"].ToString();
                    vResult = true;
                }
                else
                {
                    oErrorMsg = "此EISN(" + aEISN + ")不存在！";
                    vResult = false;
                }
                return vResult;
            }
            catch (Exception exp)when (exp.GetType().Name == "TCustomException")
            {
                oErrorMsg = exp.Message;
                return false;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSnoMacByEISN failed!\n" + exp.Message;
                ExpAttrib.MethodName = "GetSnoMacByEISN";
                throw new TCustomException(ExpAttrib);
            }
        }

        /// <summary>
        /// 获取SNO对应的CustomerSN
        /// </summary>
        /// <param name="aSNO">输入产品SNO</param>
        /// <param name="oCustomerSN">返回CustomerSN</param>
        /// <param name="oErrorMsg">返回錯誤信息</param>
        /// <returns></returns>
        public Boolean GetCustomerSNBySNO(String aSNO,out String oCustomerSN, out String oErrorMsg)
        {
            // Makes two queries: the SNO must first exist in Product_status, then its PSID row
            // supplies CustomerSN. The three false cases each get their own message: no product
            // row, no PSID row, or a blank CustomerSN.
            oErrorMsg = "";
            oCustomerSN = "";

            bool vResult = false;
            string vSqlCmdPSIDStr;

            try
            {
                vSqlCmdPSIDStr = " select sno from " + TAttributeCollection.ProductDB + "..Product_status  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where SNO='" + EscapeSqlText(aSNO) + "' ";
                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count == 0)
                {
                    vResult = false;
                    oErrorMsg = "此SNO(" + aSNO + ")不存在！";
                    return vResult;
                }


                vSqlCmdPSIDStr = " select sno,CustomerSN from " + TAttributeCollection.ProductDB + "..PSID  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where SNO='" + EscapeSqlText(aSNO) + "' ";
                vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    // oCustomerSN keeps the value read even when it is blank, so a false result
                    // can come with whitespace in the out value.
                    oCustomerSN = vDataTable.Rows[0]["CustomerSN"].ToString();
                    if (oCustomerSN.Trim() =="")
                    {
                        vResult = false;
                        oErrorMsg = "此SNO(" + aSNO + ")對應的CustomerSN為空！";
                    }
                    else
                    {
                        vResult = true;
                    }
                }
                else
                {
                    vResult = false;
                    oErrorMsg = "此SNO(" + aSNO + ")未對應CustomerSN！";
                }
                return vResult;
            }
            catch (Exception exp)when (exp.GetType().Name == "TCustomException")
            {
                // Every statement that can throw runs before any message or true result is set, so
                // this path returns false with an empty oErrorMsg.
                return vResult;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetCustomerSNBySNO failed!\n" + exp.Message;
                ExpAttrib.MethodName = "GetCustomerSNBySNO";
                throw new TCustomException(ExpAttrib);
            }
        }

        /// <summary>
        /// 查詢產品對應的BTID
        /// </summary>
        /// <date>2023/02/11</date>
        public Boolean GetBTIDBySNO(String aSNO, out String oBTID, out String oErrorMsg)
        {
            // Mirrors GetCustomerSNBySNO with the BTID column: the SNO must exist in
            // Product_status, have a PSID row, and carry a non-blank BTID.
            oErrorMsg = "";
            oBTID = "";

            bool vResult = false;
            string vSqlCmdPSIDStr;

            try
            {
                vSqlCmdPSIDStr = " select sno from " + TAttributeCollection.ProductDB + "..Product_status  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where SNO='" + EscapeSqlText(aSNO) + "' ";
                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count == 0)
                {
                    vResult = false;
                    oErrorMsg = "此SNO(" + aSNO + ")不存在！";
                    return vResult;
                }


                vSqlCmdPSIDStr = " select sno,BTID from " + TAttributeCollection.ProductDB + "..PSID  with(nolock)  ";
                vSqlCmdPSIDStr = vSqlCmdPSIDStr + " where SNO='" + EscapeSqlText(aSNO) + "' ";
                vDataTable = mDB.ExecuteQueryCommand(vSqlCmdPSIDStr).Tables[0];
                if (vDataTable.Rows.Count > 0)
                {
                    oBTID = vDataTable.Rows[0]["BTID"].ToString();
                    if (oBTID.Trim() == "")
                    {
                        vResult = false;
                        oErrorMsg = "此SNO(" + aSNO + ")對應的BTID為空！";
                    }
                    else
                    {
                        vResult = true;
                    }
                }
                else
                {
                    vResult = false;
                    oErrorMsg = "此SNO(" + aSNO + ")未對應BTID！";
                }
                return vResult;
            }
            catch (Exception exp) when (exp.GetType().Name == "TCustomException")
            {
                // As in GetCustomerSNBySNO, this returns false with oErrorMsg still empty.
                return vResult;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetBTIDBySNO failed!\n" + exp.Message;
                ExpAttrib.MethodName = "GetBTIDBySNO";
                throw new TCustomException(ExpAttrib);
            }

        }

        /// <summary>
        /// 檢查登錄時是否需要燒錄功能
        /// </summary>
        /// <param name="oWriteType">號碼類型</param>
        /// <param name="oInterFaceName">Interface名稱</param>
        /// <param name="oMsg">返回消息</param>
        /// <returns>結果判斷</returns>
        /// 1.配置主檔RANGE_PRODUCT內是否存在
        /// 2.PRODUCT_CONFIG內是否設定
        public Boolean IfWriteNumber(out String oWriteType, out String oInterFaceName, out String oMsg)
        {
            // mWriteType and mIfWriteNumber are cleared on entry. A call that finds nothing, or
            // throws, therefore leaves them empty and false rather than holding an earlier result.
            oMsg = "";
            mWriteType = "";
            oWriteType = "";
            oInterFaceName = "";
            mIfWriteNumber = false;
            string vSqlCmdStr = "";
            string vMsg = "";


            Boolean vResult = false;


            try
            {
                // A PRODUCT_CONFIG row for this product with ConfigType Config_PE_WriteNum selects
                // the interface path in the else branch. Without such a row, the range setup from
                // RANGE_PRODUCT is used. int.Parse throws on a non-numeric ProductID, which the
                // general catch wraps.
                vSqlCmdStr = " select * from  fisdb..PRODUCT_CONFIG where ProductID=" + int.Parse(TAttributeCollection.ProductID) + " and ConfigType=" + TConst.Config_PE_WriteNum; //配置表，線上有配置的话，以配置表為准

                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                if (vDataTable.Rows.Count < 1)
                {
                    vSqlCmdStr = string.Concat(" select t2.RangeName,t1.Interface_Write from fisdb..RANGE_PRODUCT t1  "
                       , " join fisdb..RANGE_BASIC t2 on t1.RangeID =t2.RangeID "
                       , " join fisdb..PROCESS_INFO t3 on t3.ProcessID = t1.StageID  ");
                    vSqlCmdStr = vSqlCmdStr + " where t1.ProductID = " + Convert.ToInt32(TAttributeCollection.ProductID) + " ";
                    // Only range rows at stage 4 are read, and PROCESS_INFO is inner-joined on the
                    // stage, so a stage without a PROCESS_INFO row yields no result.
                    vSqlCmdStr = vSqlCmdStr + " and t1.StageID=" + 4;


                    vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                    if (vDataTable.Rows.Count < 1)
                    {
                        vResult = false;
                        vMsg = "不需要燒號！";
                    }
                    else
                    {
                        // Each row appends its range name and write interface with a trailing ';',
                        // so rows A and B give oWriteType "A;B;". The two outputs keep matching
                        // order, so the nth entries belong together.
                        for (int k = vDataTable.Rows.Count, i = 0; i < k; i++)
                        {
                            oWriteType += TParseString.CheckNull(vDataTable.Rows[i]["RangeName"], typeof(string)).ToString() + ";";
                            oInterFaceName += TParseString.CheckNull(vDataTable.Rows[i]["Interface_Write"], typeof(string)).ToString() + ";";
                        }

                        mWriteType = oWriteType;
                        vResult = mIfWriteNumber = true;
                    }
                }
                else
                {
                    // The interface path filters by product and the configured WS. It keeps only
                    // interface types whose ID also appears as a RANGEID in RANGE_BASIC.
                    vSqlCmdStr = string.Concat(" select t2.InterfaceName,t3.InterfaceTypeName  from FISDB..INTERFACE_PRODUCT t1 "
                        , " join FISDB..INTERFACE_BASIC t2 on t1.InterfaceID = t2.InterfaceID "
                        , " join FISDB..INTERFACE_TYPE t3 on t3.InterfaceTypeID=t2.InterfaceTypeID ");

                    vSqlCmdStr = string.Concat(vSqlCmdStr, " where t1.ProductID=", Convert.ToInt32(TAttributeCollection.ProductID));
                    vSqlCmdStr = vSqlCmdStr + " and t1.WS='" + TAttributeCollection.WS + "' \n";
                    vSqlCmdStr = vSqlCmdStr + @" and  t3.InterfaceTypeID in ( select RANGEID from fisdb..RANGE_BASIC ) ";

                    vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                    if (vDataTable.Rows.Count < 1)
                    {
                        vResult = false;
                        vMsg = "不需要燒號！";
                    }
                    else
                    {
                        for (int k = vDataTable.Rows.Count, i = 0; i < k; i++)
                        {
                            // Uses the same ';'-terminated joining as the range path, with the
                            // interface type name as the write type and the interface name as the
                            // interface.
                            oWriteType += TParseString.CheckNull(vDataTable.Rows[i]["InterfaceTypeName"], typeof(string)).ToString() + ";";
                            oInterFaceName += TParseString.CheckNull(vDataTable.Rows[i]["InterfaceName"], typeof(string)).ToString() + ";";
                        }

                        mWriteType = oWriteType;
                        vResult = mIfWriteNumber = true;
                    }
                }
            }
            catch (Exception exp) when (exp.GetType().Name == "TCustomException")
            {
                // oMsg is assigned only after the try completes, so this early return gives false
                // with an empty oMsg.
                return vResult;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":IfWriteNumber failed!\n" + exp.Message;
                ExpAttrib.MethodName = "IfWriteNumber";
                throw new TCustomException(ExpAttrib);
            }

            // Both branches end here. vMsg holds the no-write text only when the chosen query
            // returned no rows; otherwise oMsg stays empty.
            oMsg = vMsg;
            return vResult;
        }


        /// <summary>
        /// 分配CustomerSN
        /// </summary>
        /// <date>2020/05/25</date>
        public bool AllocateTorvaNiaCustomerSN(String aSNO, out String oCSN, out String oCSNDetail,out String oMsg)
        {
            // Follows the SNO to its SA order (MakeOrder in Product_status), then to the order's
            // model in SA_ORDER_LB. It then hands server, product, SNO, model and order to
            // AllocatePosSelneliaCustomerSN2.
            oMsg = "";
            oCSN = "";
            oCSNDetail = "";
            try
            {
                if (aSNO == "")
                {
                    oMsg = "SNO為空！";
                    return false;
                }

                string vSqlCmdStr = " select * from  " + TAttributeCollection.ProductDB + "..Product_status with(nolock) ";
                vSqlCmdStr = vSqlCmdStr + " where SNO = '" + EscapeSqlText(aSNO) + "' ";

                System.Data.DataTable vDataTablePdStatus = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                // A missing Product_status row is reported with the same text as an empty SNO.
                if (vDataTablePdStatus.Rows.Count == 0)
                {
                    oMsg = "SNO為空！";
                    return false;
                }

                // The order ID is trimmed here and used trimmed both for the SA_ORDER_LB lookup
                // and for the int.Parse below.
                string vSAOrderID = vDataTablePdStatus.Rows[0]["MakeOrder"].ToString().Trim();
                if (vSAOrderID.Trim() == "")
                {
                    oMsg = "SA 制令為空！";
                    return false;
                }

                vSqlCmdStr = " select * from  " + TAttributeCollection.ProductDB + "..SA_ORDER_LB with(nolock) ";
                vSqlCmdStr = vSqlCmdStr + " where WnID = '" + EscapeSqlText(vSAOrderID) + "' ";
                System.Data.DataTable vDataTable = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                if (vDataTable.Rows.Count == 0)
                {
                    oMsg = "選擇的SA制令不存在,請重新選擇制令!";
                    return false;
                }

                string vSANo = vDataTable.Rows[0]["WorkNo"].ToString().Trim();
                string vModelID = vDataTable.Rows[0]["ModelID"].ToString().Trim();

                string vAllocatedCSN = "";
                string outputCustomerIdCode = "", outputProductIDCode = "", outputSiteCode = "";
                string outputYearCode = "", outputWeekCode = "";
                AllocateNumberN.TAllocateNumber vAllocateNumber = new AllocateNumberN.TAllocateNumber();
                // Besides the allocated number, the allocator returns five code parts through out
                // parameters. They are joined below as oCSNDetail.
                Boolean vResult = vAllocateNumber.AllocatePosSelneliaCustomerSN2(TAttributeCollection.Server,
                                                                                TAttributeCollection.ProductID,
                                                                               aSNO,
                                                                               vModelID.ToString(),
                                                                               vSAOrderID,
                                                                              out vAllocatedCSN,
                                                                              out  outputCustomerIdCode,
                                                                              out outputProductIDCode,
                                                                              out outputSiteCode,
                                                                              out outputYearCode,
                                                                              out outputWeekCode,
                                                                              out oMsg);

                // A true result with an empty number still counts as failure. Any message the
                // allocator wrote is appended after the retry prompt.
                if (!vResult || vAllocatedCSN == "")
                {
                    oMsg = "分配CustomerSN失敗,請重試!" + oMsg;
                    return false;
                }

                oCSN = vAllocatedCSN;
                // The parts are joined with commas in the order customer, product, site, year,
                // week, e.g. C,P,S,Y,W.
                oCSNDetail = outputCustomerIdCode + "," + outputProductIDCode + "," + outputSiteCode + "," + outputYearCode + "," + outputWeekCode;

                // mOrderID is set only after a successful allocation. int.Parse throws on a
                // non-numeric order ID, and the general catch wraps that even though oCSN has
                // already been filled.
                mOrderID = int.Parse(vSAOrderID);

                return true;

            }
            catch (Exception exp) when (exp.GetType().Name == "TCustomException")
            {

            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":SA" + " " + " AllocatePosSelneliaCustomerSN failed!\n" + exp.Message;
                ExpAttrib.MethodName = "AllocatePosSelneliaCustomerSN";
                throw new TCustomException(ExpAttrib);
            }
            // Reached only from the empty TCustomException catch above, returning false with oMsg
            // as it was at the throw.
            return false;
        }

        /// <summary>
        /// 分配BTID,加1轉BTID,按成制制令傳入
        /// </summary>
        /// <param name="aSNO">產品SNO</param>
        /// <param name="oAllocatedBTID">分配到的BTID</param>
        /// <param name="oMsg">回傳消息</param>
        /// <returns></returns>
        public bool AllocateBTID_NotNeedFAOrder(String aSNO, out String oAllocatedBTID, out String oMsg)
        {
            // The BTID is allocated against the FA order stored in MakeOrderFA, passed as "FA"
            // followed by the order ID, together with the login ID, product and production line
            // from TAttributeCollection.
            oMsg = "";
            oAllocatedBTID = "";

            string vSNO = "";
            String vFAOrderID = "";
            try
            {
                vSNO = aSNO;  //BOX包输入 产品序列号；SA是BOX包的输入；FA是大包输入= BOX包输入
                if (vSNO == "")
                {
                    oMsg = "SNO為空！";
                    return false;
                }

                string vSqlCmdStr = " select * from " + TAttributeCollection.ProductDB + "..Product_Status  ";

                vSqlCmdStr = vSqlCmdStr + " where sno='" + EscapeSqlText(vSNO) + "' ";
                System.Data.DataTable vDataTable = new System.Data.DataTable();

               vDataTable  = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];

                //取成制制令
                if (vDataTable.Rows.Count > 0)
                {
                    // The FA order must be non-empty. A missing Product_status row and an empty FA
                    // order are reported separately.
                    if (TParseString.CheckNull(vDataTable.Rows[0]["MakeOrderFA"], typeof(string)).ToString() != "")
                    {
                        vFAOrderID = TParseString.CheckNull(vDataTable.Rows[0]["MakeOrderFA"], typeof(string)).ToString();
                    }
                    else
                    {
                        oMsg = "SNO成制制令為空";
                        return false;                       
                    }
                }
                else
                {
                    oMsg = "SNOSNO不存在！";
                    return false;
                }

                String vBTID = "";
                AllocateNumberN.TAllocateNumber vAllocateNumber = new AllocateNumberN.TAllocateNumber();
                Boolean vResult = vAllocateNumber.AllocateBTID(TAttributeCollection.Server,
                            "FA" + vFAOrderID, 
                            TAttributeCollection.LastLoginID,
                            TAttributeCollection.ProductID,
                            TAttributeCollection.PdLine,
                            aSNO,
                            1,
                            ref vBTID,
                            ref oMsg
                            );
               
                // On failure, oMsg keeps whatever the allocator wrote through ref, with no text
                // added here.
                if (!vResult || vBTID == "")
                {                 
                    return false;
                }

                oAllocatedBTID = vBTID;
                return true;

            }
            catch (Exception exp) when (exp.GetType().Name == "TCustomException")
            {

            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":AllocateBTID_NotNeedFAOrder failed!\n" + exp.Message;
                ExpAttrib.MethodName = "AllocateBTID_NotNeedFAOrder";
                throw new TCustomException(ExpAttrib);
            }
            // As in AllocateTorvaNiaCustomerSN, only the TCustomException catch reaches this false
            // return.
            return false;
        }




        /// <summary>
        /// 分配Mac
        /// </summary> 
        /// <param name="aSNO">產品SNO</param>
        /// <param name="oAllocatedMAC">分配到MAC</param>
        /// <param name="oMsg">回傳消息</param>
        /// <returns>true-成功，false-失敗</returns>
        /// 制令的來源為成制制令
        public bool AllocateMAC_NotNeedFAOrder(String aSNO, out String oAllocatedMAC, out String oMsg)
        {
            // Unlike the BTID allocator, this also confirms the FA order exists in FA_ORDER and
            // uses its WorkNo to choose the interface type passed to AllocateMAC.
            String vFAOrderID = "";
            String vOrderNo = "";
            oAllocatedMAC = "";
            oMsg = "";
            try
            {
                if (aSNO == "")
                {
                    oMsg = "SNO為空！";
                    return false;
                }

                string vSqlCmdStr = "select * from " + TAttributeCollection.ProductDB + "..PRODUCT_STATUS where SNO = '" + EscapeSqlText(aSNO) + "' ";

                System.Data.DataTable vDataTablePdStatus = new DataTable();
                vDataTablePdStatus = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];

                // MakeOrderFA
                if (!vDataTablePdStatus.Rows.Count.Equals(0))
                {
                    // ToString on a database null gives an empty string, so the Trim check below
                    // rejects both null and blank orders.
                    vFAOrderID = vDataTablePdStatus.Rows[0]["MakeOrderFA"].ToString();

                    if (vFAOrderID.Trim() == "")
                    {
                        oMsg = "輸入的SNO沒有成制制令,未投過成制制令的機器不能進行此操作!";
                        return false;
                    }

                    vSqlCmdStr = " select * from " + TAttributeCollection.ProductDB + "..FA_ORDER with(nolock) ";
                    vSqlCmdStr = vSqlCmdStr + " where WnID = '" + EscapeSqlText(vFAOrderID) + "' ";

                    System.Data.DataTable vDataTableFAOrder = mDB.ExecuteQueryCommand(vSqlCmdStr).Tables[0];
                    if (!vDataTableFAOrder.Rows.Count.Equals(0))
                    {
                        // WorkNo is taken from the first FA_ORDER row matching the WnID.
                        vOrderNo = vDataTableFAOrder.Rows[0]["WorkNo"].ToString();

                        int vInterfaceType = 0;
                        // The last two characters of WorkNo choose the interface type: "PT" gives
                        // 0 and anything else gives 1. A WorkNo shorter than two characters makes
                        // Substring throw, which the general catch wraps.
                        string vOrderSuffix = vOrderNo.Substring(vOrderNo.Length - 2, 2);
                        if (vOrderSuffix == "PT")
                        {
                            vInterfaceType = 0;
                        }
                        else
                        {
                            vInterfaceType = 1;
                        }

                        string vMAC = "";
                        AllocateNumberN.TAllocateNumber vAllocateNumber = new AllocateNumberN.TAllocateNumber();
                        // The order is passed as "FA" plus the FA order ID, the same key form
                        // AllocateBTID_NotNeedFAOrder uses.
                        Boolean vResult = vAllocateNumber.AllocateMAC(TAttributeCollection.Server,
                                                                        TAttributeCollection.LastLoginID,
                                                                       TAttributeCollection.ProductID,
                                                                       TAttributeCollection.PdLine,
                                                                       aSNO,
                                                                       "FA" + vFAOrderID,
                                                                       vInterfaceType,
                                                                      ref vMAC,
                                                                      ref oMsg);
                        if (!vResult || vMAC == "")
                        {
                            // This replaces any message the allocator wrote through ref, so the
                            // caller sees only the generic retry text.
                            oMsg = "分配MAC失敗,請重試!";
                            return false;
                        }
                        else
                        {
                            oAllocatedMAC = vMAC;
                            return true;
                        }
                    }
                    else
                    {
                        oMsg = "輸入的SNO成制制令無法找到!";
                        return false;
                    }
                }
                else
                {
                    oMsg = "輸入的SNO無法查詢到相關信息!";
                    return false;
                }
            }
            catch (Exception exp) when (exp.GetType().Name == "TCustomException")
            {
                // Unlike the other two allocators, this catch returns false directly; oMsg keeps
                // any text set before the throw.
                return false;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":AllocateMAC_NotNeedFAOrder failed!\n" + exp.Message;
                ExpAttrib.MethodName = "AllocateMAC_NotNeedFAOrder";
                throw new TCustomException(ExpAttrib);
            }
        }



        /// <summary>
        /// 取得年月日資訊--CustomerSN需要的轉換
        /// </summary>
        /// <param name="aCurrentTime"></param>
        /// <param name="oYYYYMMDD"></param>
        private void GetYYYYMMDD(String aCurrentTime, ref String oYYYYMMDD)
        {
            // Expects a date-time text with the date before the first space, its parts split by
            // '/' as year, month, day. Fewer than three parts makes GetValue throw.
            String vMM, vYYYY; String vDD = "";

            //獲取系統時間的日期部分
            aCurrentTime = aCurrentTime.Split(' ').GetValue(0).ToString().Trim();
            vYYYY = aCurrentTime.Split('/').GetValue(0).ToString().Trim();
            vMM = aCurrentTime.Split('/').GetValue(1).ToString();
            // Pads to two digits by prefixing "00" and keeping the last two characters: month 3
            // becomes "003", then "03", and month 12 becomes "0012", then "12".
            vMM = "00" + vMM.Trim();
            vMM = vMM.Substring(vMM.Length - 2);

            vDD = aCurrentTime.Split('/').GetValue(2).ToString();
            vDD = "00" + vDD.Trim();
            vDD = vDD.Substring(vDD.Length - 2);

            // The year is kept as written and not padded, so the output is the year text followed
            // by four digits, e.g. year Y, month 3, day 15 gives Y + "0315".
            oYYYYMMDD = vYYYY + vMM + vDD;
        }


        /// <summary>
        /// 映射磁碟驅動器
        /// </summary>
        /// <param name="to_Directory"></param>
        /// <param name="str_UserName"></param>
        /// <param name="str_Password"></param>
        private static void OpenDirectory(string to_Directory, string str_UserName, string str_Password)
        {
            // Runs net.exe twice, hidden and in order. First, use * /del /y drops every existing
            // network connection without a prompt. Then use maps to_Directory with the given user
            // and the password wrapped in double quotes.
            try
            {
                string vNetUse = "use * /del /y";
                string vNet = "use " + to_Directory + " /user:" + str_UserName + " " + '"' + str_Password + '"';  //映射驅動器
                string[] vNetArguments = new string[] { vNetUse, vNet };
                foreach (string vNetArgument in vNetArguments)
                {
                    Process vProcess = new Process();
                    vProcess.StartInfo.RedirectStandardOutput = true;
                    vProcess.StartInfo.UseShellExecute = false;
                    vProcess.StartInfo.CreateNoWindow = true;  //不顯示dos命令窗
                    vProcess.StartInfo.FileName = "net.exe";
                    vProcess.StartInfo.Arguments = vNetArgument;
                    vProcess.Start();

                    // Standard output is drained before WaitForExit so a full output pipe cannot
                    // block net.exe and stall the wait. The exit code is not read, so a failed
                    // deletion or mapping is not reported.
                    vProcess.StandardOutput.ReadToEnd();
                    vProcess.WaitForExit();
                    vProcess.Close();
                    vProcess.Dispose();
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion

        #endregion
    }
}
