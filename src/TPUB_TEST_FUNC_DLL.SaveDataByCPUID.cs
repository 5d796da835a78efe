/*
 * Reads and writes production-line records in the product database named by
 * TAttributeCollection.ProductDB, through the shared mDB connection. The lookups hand back results
 * in out strings and signal "not found" by returning false with a message. Unexpected exceptions
 * are wrapped in a TCustomException built from the shared ExpAttrib. SaveDataByCPUID is the main
 * flow: it resolves a CPUID to an SNO, checks the station, model image path and software version
 * inside a retry loop, and builds the SQL for the test row, the action check and the HWREV update.
 * It then runs those statements in one transaction. CheckMakeOrderSa does not return its
 * comparison result; it leaves it in the mIfSaOrderExist, mIfSaOrderEqual and mOriginalWnID
 * fields.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Data;

namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        //外部系統獲取SPCCode函數升級
        public bool GetSPCCode_2(string aMEID, out string oMEIDInfo, out string oMsg)
        {
            // Both out values start empty, so every early return leaves them defined, and
            // oMEIDInfo is filled only on success.
            oMsg = "";
            oMEIDInfo = "";
            // When mIf_Online is false, the method stops before any database access.
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            try
            {
                string vDB = TAttributeCollection.ProductDB;
                // int.Parse throws if ProductID is not an integer, and the catch below wraps that
                // exception.
                int vProductID = int.Parse(TAttributeCollection.ProductID);

                string vMEIDSql = " select * from " + vDB + "..MEID ";
                // The MEID is matched against the hex column, so the caller must pass the hex
                // form.
                vMEIDSql += " where MEID_Hex = '" + EscapeSqlText(aMEID) + "' ";

                System.Data.DataTable vDT_MEID = mDB.ExecuteQueryCommand(vMEIDSql).Tables[0];

                // Only the first matching row is used; further rows with the same MEID_Hex are
                // ignored.
                if (!vDT_MEID.Rows.Count.Equals(0))
                {
                    // Seventeen columns are joined with semicolons in a fixed order, and the last
                    // one (Lock_Code) has no trailing separator. A caller splitting on ';'
                    // therefore gets 17 fields, indexes 0 to 16, and must follow this order. A
                    // null column becomes an empty field, because DBNull.ToString() returns an
                    // empty string.
                    oMEIDInfo = vDT_MEID.Rows[0]["MEID_Dec"].ToString() + ";" +
                                vDT_MEID.Rows[0]["MEID_Hex"].ToString() + ";" +
                                vDT_MEID.Rows[0]["pESN_Dec"].ToString() + ";" +
                                vDT_MEID.Rows[0]["pESN_Hex"].ToString() + ";";
                    oMEIDInfo += vDT_MEID.Rows[0]["Key_Dec"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["Key_Hex"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["CheckSum"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["MSL"].ToString() + ";";
                    oMEIDInfo += vDT_MEID.Rows[0]["OTKSL"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["BT_Mac"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["SPC3"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["Directory_Number"].ToString() + ";";
                    oMEIDInfo += vDT_MEID.Rows[0]["MIN1"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["MIN2"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["minlock"].ToString() + ";" +
                                 vDT_MEID.Rows[0]["Brew_Feature"].ToString() + ";";
                    oMEIDInfo += vDT_MEID.Rows[0]["Lock_Code"].ToString();

                    return true;
                }
                else
                {
                    oMsg = "沒有符合條件的記錄！";
                    return false;
                }
            }
            catch (System.Exception err)
            {
                // The type is checked by its simple name, so an exception already raised as
                // TCustomException is not wrapped again; in that case the method returns false
                // with oMsg still empty.
                if (err.GetType().Name != "TCustomException")
                {
                    oMsg = "獲取SPCCode失敗!";
                    // Any other exception is logged through the shared ExpAttrib and rethrown as
                    // TCustomException, so the caller sees an exception rather than false.
                    // ExpAttrib's Message and MethodName are overwritten on every such failure.
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSPCCode_2 failed!" + "\n" + err.Message;
                    ExpAttrib.MethodName = "GetSPCCode_2";
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 獲取ColorCode
        /// </summary>
        /// <param name="aSNO">SNO編號</param>
        /// <param name="oColorCode">ColorCode</param>
        /// <param name="oMsg">返回信息</param>
        /// <returns></returns>
        public bool GetTPColorCode(string aSNO, out string oColorCode, out string oMsg)
        {
            oMsg = "";
            oColorCode = "";
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            try
            {
                string vDB = TAttributeCollection.ProductDB;
                int vProductID = int.Parse(TAttributeCollection.ProductID);
                // A null aSNO is not caught here: reading Length throws, and the catch wraps that.
                // An empty string returns false with a message.
                if (aSNO.Length == 0)
                {
                    oMsg = "SNO不能為空！";
                    return false;
                }
                string sql = "";
                int iMakeorderFa = 0;
                // isnull maps a null makeorderfa to 0, so a missing FA order and a stored 0 are
                // treated alike by the check below.
                sql = "select sno,isnull(makeorderfa,0) as makeorderfa from " + vDB + "..Product_Status with(nolock) \n";
                sql += " where sno='" + EscapeSqlText(aSNO) + "'";
                System.Data.DataTable dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    oMsg = "SNO【" + aSNO + "】無效號碼！";
                    return false;
                }
                iMakeorderFa = int.Parse(dt.Rows[0]["makeorderfa"].ToString());
                // makeorderfa holds the FA order WnID used in the next query; 0 means the SNO has
                // no FA order yet.
                if (iMakeorderFa == 0)
                {
                    oMsg = "SNO【" + aSNO + "】還沒有成制制令信息！";
                    return false;
                }

                // The FA order's ModelID links to the Model table, and that model's ColorCode is
                // the result; only the first row is read.
                sql = "select t2.ColorCode from " + vDB + "..FA_ORDER_LB t1 with(nolock) \n";
                sql += " join " + vDB + "..Model t2 with(nolock) on t2.modelid=t1.modelid \n";
                sql += " where t1.WnID=" + iMakeorderFa;
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];

                if (!dt.Rows.Count.Equals(0))
                {
                    // The code is upper-cased, so a stored "blk" comes back as "BLK".
                    oColorCode = dt.Rows[0]["ColorCode"].ToString().ToUpper();
                    return true;
                }
                else
                {
                    oMsg = "沒有找到對應成制制令的ColorCode！";
                    return false;
                }
            }
            catch (System.Exception err)
            {
                // The same wrapping rule as in GetSPCCode_2 applies: only non-TCustomException
                // errors are rethrown.
                if (err.GetType().Name != "TCustomException")
                {
                    oMsg = "獲取TPColorCode失敗";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetTPColorCode failed!" + "\n" + err.Message;
                    ExpAttrib.MethodName = "GetTPColorCode";
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// 檢查SMT制令是否和上一次相同
        /// </summary>
        /// <param name="aSNO"></param>
        /// <param name="aWnID"></param>
        /// <param name="oMsg"></param>
        /// <param name="oShowMessage"></param>
        /// <returns></returns>
        public bool CheckMakeOrderSa(string aSNO, string aWnID, out string oMsg, out bool oShowMessage)
        {
            // Unlike the other lookups, this method does not check mIf_Online before querying.
            try
            {
                oMsg = "";
                oShowMessage = false;
                // Empty strings are rejected here, but a null aSNO or aWnID passes these tests.
                if (aSNO == "") { oMsg = "SNO為空！"; return false; }
                if (aWnID == "") { oMsg = "Sa Order為空！"; return false; }
                string sSaCheckSMTOrder = "";
                bool pResult = false;
                //先判斷是否啟用SMT制令判斷功能
                GetSysPARAM("SACheckSMTOrder", ref sSaCheckSMTOrder);
                if (sSaCheckSMTOrder.Trim().Equals("1"))//啟用了
                {
                    // When CheckSMTOrder fails, its oMsg is returned as is and the MakeOrder
                    // comparison below does not run, so the mIfSaOrder fields keep their previous
                    // values.
                    pResult = CheckSMTOrder(aSNO, aWnID, out oMsg);
                    if (!pResult)
                    {
                        return false;
                    }
                }

                string vDB = TAttributeCollection.ProductDB;
                string sqlCMD = " select MakeOrder from " + vDB + "..PRODUCT_STATUS ";
                sqlCMD += " where sno='" + EscapeSqlText(aSNO) + "' ";

                System.Data.DataTable DT = new System.Data.DataTable();
                DT = mDB.ExecuteQueryCommand(sqlCMD).Tables[0];

                if (DT.Rows.Count < 1)
                {
                    oMsg = "CheckMakeOrderSa沒有符合條件的記錄！";
                    return false;
                }

                // CheckNull is applied to the column before Convert.ToInt32, and the comparison
                // below works on the resulting int.
                int makeOrder = System.Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(DT.Rows[0]["MakeOrder"], typeof(int)));
                // A MakeOrder of 0 marks the first input. Only mIfSaOrderExist is cleared;
                // mIfSaOrderEqual keeps its previous value.
                if (makeOrder == 0)//表示第一次投入
                {
                    mIfSaOrderExist = false;
                }
                else
                {
                    // The comparison is between strings, so aWnID must be written without padding.
                    // MakeOrder 512 matches "512" but not "0512" or " 512"; those go to the
                    // mismatch branch.
                    if (makeOrder.ToString() == aWnID)
                    {
                        mIfSaOrderExist = true;
                        mIfSaOrderEqual = true;
                    }
                    else
                    {
                        // On a mismatch, the stored order is kept in mOriginalWnID and the method
                        // returns false with oShowMessage true. That sets this case apart from
                        // hard failures, which return false with oShowMessage false.
                        mIfSaOrderExist = true;
                        mIfSaOrderEqual = false;
                        mOriginalWnID = makeOrder.ToString();
                        oMsg = " 現在制令的機型代碼和上次投入的不同, 確定是否繼續? ";
                        oShowMessage = true;
                        return false;
                    }
                }
                                                
                return true;
            }
            catch (Exception err)
            {
                // Non-TCustomException errors are wrapped and rethrown. A TCustomException becomes
                // a false result with a fixed message and oShowMessage false.
                if (err.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckMakeOrderSa failed!" + "\n" + err.Message;
                    ExpAttrib.MethodName = "CheckMakeOrderSa";
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
                else
                {
                    oShowMessage = false;
                    oMsg = "CheckMakeOrderSa failed!" + "\n";
                    return false;
                }
            }
        }
        /// <summary>
        /// 获取SMT线制令数量
        /// </summary>
        /// <param name="aWnID"></param>
        /// <param name="oTotalQty"></param>
        /// <param name="oPrintQty"></param>
        /// <param name="oMsg"></param>
        /// <returns></returns>
        private bool GetSaOrderQty(string aWnID, out int oTotalQty, out int oPrintQty, out string oMsg)
        {
            // Both quantities default to 0 and stay 0 on any false return.
            oMsg = "";
            oTotalQty = 0;
            oPrintQty = 0;

            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            try
            {
                string vDB = TAttributeCollection.ProductDB;
                int vProductID = int.Parse(TAttributeCollection.ProductID);
                string vSaOrderSql = " select a.WnID, a.TotalQty, a.PrintQty, a.WorkNo ";
                vSaOrderSql += " from  " + vDB + "..SA_ORDER a ";
                // aWnID is converted to an int before it goes into the SQL. A non-numeric value
                // throws FormatException, which is wrapped below. A null string converts to 0, so
                // the query looks for WnID 0.
                vSaOrderSql += " where a.WnID =" + System.Convert.ToInt32(aWnID);

                System.Data.DataTable DT_MO = mDB.ExecuteQueryCommand(vSaOrderSql).Tables[0];

                // Only the first row is read if several rows share the WnID.
                if (DT_MO.Rows.Count > 0)
                {
                    // TotalQty and PrintQty pass through CheckNull before conversion to int.
                    oTotalQty = System.Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(DT_MO.Rows[0]["TotalQty"], typeof(int)));
                    oPrintQty = System.Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(DT_MO.Rows[0]["PrintQty"], typeof(int)));

                    return true;
                }
                else
                {
                    oMsg = "沒有符合條件的記錄！";
                    return false;
                }
            }
            catch (System.Exception err)
            {
                if (err.GetType().Name != "TCustomException")
                {
                    oMsg = "獲取半制制令數量失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSaOrderQty failed!" + "\n" + err.Message;
                    ExpAttrib.MethodName = "GetSaOrderQty";
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 檢查不良代碼錄入合法性
        /// </summary>
        /// <param name="aDefectCodeID">不良代碼ID</param>
        /// <param name="oErrMsg">返回信息</param>
        /// <returns>true or false</returns>
        private bool CheckDefectCode(int aDefectCodeID, out string oErrMsg)
        {
            bool pResult;
            System.Data.DataTable pDT;
            string vSQLStr;


            try
            {
                pResult = false;
                oErrMsg = "";
                pDT = new System.Data.DataTable();

                // The table is read from the fisdb database by a fixed name, not from ProductDB,
                // so the check is the same for every product.
                vSQLStr = " select ID,Code,ChiDesc from fisdb..SMT_DefectCode ";
                vSQLStr += " where ID = " + aDefectCodeID + " ";
                pDT = mDB.ExecuteQueryCommand(vSQLStr).Tables[0];

                // Existence of the ID is the only test. No row gives false with the ID in oErrMsg;
                // any row gives true.
                if (pDT.Rows.Count.Equals(0))
                {
                    oErrMsg = " " + aDefectCodeID + ":在FIS中不存在 ";
                    pResult = false;
                    return pResult;
                }
                pResult = true;
                return pResult;

            }
            catch (System.Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// 判斷是否為數字型
        /// </summary>
        /// <param name="aItemValue"></param>
        /// <returns></returns>
        private bool IsNumeric(string aItemValue)
        {
            try
            {
                // Convert.ToInt32 decides the result. "12" and " -7 " give true; "1.5", "" and
                // "99999999999" (overflow) give false. A null string converts to 0 and gives true.
                System.Convert.ToInt32(aItemValue);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 不良位置
        /// </summary>
        /// <param name="aDefPos"></param>
        /// <param name="oErrMsg"></param>
        /// <returns></returns>
        private bool CheckDefPos(string aDefPos, out string oErrMsg)
        {
            bool pResult;
            string vAreaNO;

            try
            {
                pResult = false;
                vAreaNO = "";
                oErrMsg = "";
                try
                {
                    // Split always returns at least one element, so this step only fails when
                    // aDefPos is null, which throws and is reported as a format error.
                    aDefPos.Split('_').GetValue(0).ToString();
                }
                catch (System.Exception)
                {
                    oErrMsg = "輸入的不良點位:" + aDefPos + "格式有誤";
                    return false;
                }
                try
                {
                    // A part after the first underscore must exist: "U12_3" gives "3", while "U12"
                    // has no second element and is rejected.
                    vAreaNO = aDefPos.Split('_').GetValue(1).ToString();
                }
                catch (System.Exception)
                {
                    oErrMsg = "輸入的不良點位:" + aDefPos + "格式有誤";
                    return false;
                }
                // Only the second segment is tested: "U12_3" and "U12_3_X" pass, and "U12_A"
                // fails. The text before the underscore is not checked.
                pResult = IsNumeric(vAreaNO);
                if (!pResult)
                {
                    oErrMsg = "輸入的不良點位:" + aDefPos + "格式有誤";
                    return false;
                }
                pResult = true;
                return pResult;

            }
            catch (System.Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// The method returns true after the test row, action check and HWREV update are committed.
        /// At the g_WS_PADownLoad_FAC station, it returns true once its test row is written or
        /// skipped. Every other outcome returns false with a reason in oMsg, including exceptions.
        /// </summary>
        public bool SaveDataByCPUID(string aCPUID, bool aPass, out string oMsg)
        {
            oMsg = "";
            // The method name, read by reflection, tags every log row written through
            // SavaPUBDLL_LOG.
            string vPUBDLL_FunctionName = MethodBase.GetCurrentMethod().Name; //获取方法名
            try
            {
                BaseTools.Log.TLog.LogOut("SaveDataByCPUID Begin!");

                try
                {
                    // On each call, a new connection and exception attribute replace the shared
                    // mDB and ExpAttrib. If either constructor throws, the empty catch keeps the
                    // previous objects, and everything after this uses whatever mDB then holds.
                    mDB = new BaseTools.DBControl.TDBTOOLS(new BaseTools.DBControl.TProperty(), true, Assembly.GetExecutingAssembly().GetName().Name);
                    ExpAttrib = new BaseTools.Log.TCustomExceptionAttribute();
                }
                catch { }

                // A failed download (aPass false) returns before any query, so nothing is written
                // for it.
                if (!aPass)
                {
                    oMsg = "小米PADownLoad失敗!!";
                    return false;
                }

                // When mLogFlag is set, the start and the successful end of the call are logged
                // together with the CPUID.
                if (mLogFlag) { SavaPUBDLL_LOG("", "", "", "", vPUBDLL_FunctionName, "Begin " + vPUBDLL_FunctionName + ",CPUID:" + aCPUID); }

                string SQLCMD1 = "";        //過站語句
                string SQLCMD2 = "";        //改版號語句
                string DownSql = "";        //PA過站
                string DownSql1 = "";       //PA過站
                string sSNO = "";
                bool Result = true;
                // This counts the passes of the loop below that ended in an exception; it drives
                // the retry limit.
                int iReloadCount = 0;


                DataTable table;
                // The loop repeats only when an exception is thrown inside it. Each validation
                // failure returns at once. Success leaves through the break at the end, with the
                // insert, second insert, action-check and update strings built but nothing written
                // yet.
                while (true)
                {
                    try
                    {
                        // At the parts station, the CPUID is looked up in PARTS_PA_INPUT.
                        // Elsewhere it is looked up in PSID, where only rows with a null PSID
                        // count, so a CPUID that already has a PSID is reported as not existing.
                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                        {
                            SQLCMD1 = " select SNO,CPUID from " + TAttributeCollection.ProductDB + "..PARTS_PA_INPUT ";
                            SQLCMD1 = SQLCMD1 + " where CPUID ='" + EscapeSqlText(aCPUID) + "'  ";
                        }
                        else
                        {
                            SQLCMD1 = " select SNO,CPUID from " + TAttributeCollection.ProductDB + "..PSID ";
                            SQLCMD1 = SQLCMD1 + " where CPUID ='" + EscapeSqlText(aCPUID) + "'  ";
                            SQLCMD1 += " and PSID is NULL ";
                        }

                        table = mDB.ExecuteQueryCommand(SQLCMD1).Tables[0];
                        if (table.Rows.Count < 1)
                        {
                            oMsg = "CPUID不存在(" + aCPUID + ")";
                            SavaPUBDLL_LOG("", "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }
                        else
                        {
                            // Only the first row's SNO is used when several rows match the CPUID.
                            sSNO = table.Rows[0]["SNO"].ToString();
                        }

                        // Station 6N needs no test table: without one it writes no test row and
                        // returns before the insert below.
                        if (mTest_Table.Trim().Equals("") && !(TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC))
                        {
                            oMsg = "測試表格不存在,請通知檢查WSFunc表！";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }

                        if (!Result)
                        {
                            oMsg = "測試NG，請錄不良！";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }
                        if (!mIf_Online)
                        {
                            oMsg = "禁止線外操作！";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }
                        // CheckSN12Ex runs at every station because it is the left operand. At the
                        // FAC station its failure is ignored; elsewhere its own message is
                        // replaced by a fixed one.
                        if (!CheckSN12Ex(sSNO, out oMsg) && !(TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC))
                        {
                            oMsg = "CheckSNOAndWS失敗！";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }

                        // The model comes from the pack MO that the SNO's input row points to. The
                        // parts station joins PARTS_PA_INPUT instead of PA_INPUT.
                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                        {
                            SQLCMD1 = " Select a.ModelID from  " + TAttributeCollection.ProductDB + "..PACK_MO_LB a with(nolock) ";
                            SQLCMD1 = SQLCMD1 + " join  " + TAttributeCollection.ProductDB + "..PARTS_PA_INPUT b  ";
                            SQLCMD1 += " on a.PackMO = b.PackMO ";
                            SQLCMD1 = SQLCMD1 + " Where b.SNO = '" + EscapeSqlText(sSNO) + "' ";
                        }
                        else
                        {
                            SQLCMD1 = " Select a.ModelID from  " + TAttributeCollection.ProductDB + "..PACK_MO_LB a with(nolock) ";
                            SQLCMD1 = SQLCMD1 + " join  " + TAttributeCollection.ProductDB + "..PA_INPUT b  ";
                            SQLCMD1 += " on a.PackMO = b.PackMO ";
                            SQLCMD1 = SQLCMD1 + " Where b.SNO = '" + EscapeSqlText(sSNO) + "' ";
                        }

                        table = mDB.ExecuteQueryCommand(SQLCMD1).Tables[0];
                        string ModelID = "";
                        // With no matching pack MO, ModelID stays empty and the procedure call
                        // below is made with an empty model ID.
                        if (table.Rows.Count > 0)
                        {
                            ModelID = table.Rows[0]["ModelID"].ToString();
                        }

                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                        {
                            // The stored procedure returns an expanded field of the model row:
                            // ImagePathFAC at the FAC station and ImagePath elsewhere. The value
                            // is read back from the column named Filedvalue.
                            SQLCMD1 = " exec " + TAttributeCollection.ProductDB + "..SPmyd_GetExpandFieldValue 'model','ImagePathFAC','modelid','" + EscapeSqlText(ModelID) + "' ";
                        }
                        else
                        {
                            SQLCMD1 = " exec " + TAttributeCollection.ProductDB + "..SPmyd_GetExpandFieldValue 'model','ImagePath','modelid','" + EscapeSqlText(ModelID) + "' ";
                        }
                        table = mDB.ExecuteQueryCommand(SQLCMD1).Tables[0];
                        if (table.Rows.Count > 0)
                        {
                            // mImagePath is a shared field and keeps the trimmed value, so a path
                            // of only spaces is caught by the empty check below.
                            mImagePath = table.Rows[0]["Filedvalue"].ToString().Trim();
                        }
                        else
                        {
                            oMsg = "ImagePath沒有設定";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }
                        if (mImagePath == "")
                        {
                            oMsg = "ImagePath沒有設定";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }
                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                        {
                            if (mLogFlag) { SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "DownLoad 工廠端版本:" + mImagePath); }
                        }

                        BaseTools.Log.TLog.LogOut("CPU:" + aCPUID + ",ImagePath:" + mImagePath);
                        if (mLogFlag) { SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "CPU:" + aCPUID + ",ImagePath:" + mImagePath); }
                        // Only the last backslash-separated segment is kept as the version name:
                        // "D:\img\V1.02" gives "V1.02", and a path with no backslash is used
                        // whole.
                        string ImagePath2 = mImagePath.Split('\\').GetValue(mImagePath.Split('\\').Length - 1).ToString();


                        //检查软件版本
                        SQLCMD2 = " Select RevNo from " + TAttributeCollection.ProductDB + "..HWREV  ";
                        SQLCMD2 = SQLCMD2 + " where RevNo = '" + EscapeSqlText(ImagePath2) + "' ";
                        table = mDB.ExecuteQueryCommand(SQLCMD2).Tables[0];
                        // The version must exist in HWREV, except at the FAC station, where a
                        // missing version is allowed.
                        if (table.Rows.Count == 0 && !(TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC))
                        {
                            oMsg = "軟件版本不存在";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }

                        string HWREV = "";
                        // HWREV is read only away from the FAC station, because there the lookup
                        // may return no rows. The FAC path returns before HWREV is used.
                        if (!(TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC))
                        {
                            HWREV = table.Rows[0]["RevNo"].ToString().Trim();
                        }


                        string sDB = TAttributeCollection.ProductDB;
                        string vSQL = "";
                        string ErrorFlag;

                        if (mTest_Table.Trim().Equals("") && TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                        {
                            return true;
                        }
                        // The number of earlier rows for this SNO becomes the Rework value of the
                        // new row: the first test gets 0, the third gets 2.
                        vSQL = " select COUNT(*) from " + sDB + ".." + mTest_Table + " ";
                        vSQL = vSQL + " where SNO = '" + EscapeSqlText(sSNO) + "'";
                        DataTable DT_Test = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                        int itimes = (int)DT_Test.Rows[0][0];
                        string pc_name = this.mComputerName;
                        string login_id = TAttributeCollection.LastLoginID;
                        string pdline = TAttributeCollection.PdLine;

                        SQLCMD1 = " insert into " + sDB + ".." + mTest_Table + " ";
                        SQLCMD1 += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
                        // Pass is written as 1 or 0 from Result, and Cdt takes the server time
                        // through Getdate(). ImplementID goes through Convert.ToInt32, which
                        // throws on non-numeric text; that exception sends control to the retry
                        // catch.
                        SQLCMD1 = SQLCMD1 + "values('" + EscapeSqlText(sSNO) + "'," + (Result ? 1 : 0) + "," + itimes + ",'" + EscapeSqlText(login_id) + "' , Getdate() , " + System.Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + EscapeSqlText(pdline) + "' )";

                        // The FAC station writes its test row at once, outside the transaction
                        // below. It then returns true without the action check or the HWREV
                        // update.
                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                        {
                            mDB.ExecuteNoneQueryCommand(SQLCMD1);
                            return true;
                        }

                        // The parts station also writes a row to a second table, named after the
                        // test table with "_2" appended. That row's Rework count is taken from the
                        // second table alone.
                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                        {
                            string table2 = mTest_Table + "_2";

                            vSQL = " select COUNT(*) from " + sDB + ".." + table2 + " ";
                            vSQL = vSQL + " where SNO = '" + EscapeSqlText(sSNO) + "'";
                            DT_Test = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                            itimes = (int)DT_Test.Rows[0][0];

                            DownSql1 = " insert into " + sDB + ".." + table2 + " ";
                            DownSql1 += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
                            DownSql1 = DownSql1 + "values('" + EscapeSqlText(sSNO) + "'," + (Result ? 1 : 0) + "," + itimes + ",'" + EscapeSqlText(login_id) + "' , Getdate() , " + System.Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + EscapeSqlText(pdline) + "' )";
                        }

                        // ErrorFlag goes into the procedure call unquoted, as the bare word OK or
                        // NG.
                        ErrorFlag = Result ?  "OK" : "NG";

                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                        {
                            // The parts station calls PARTS_SP_Action_Check and the other stations
                            // call sp_action_check. Both take the SNO, flag, station, login ID and
                            // computer name in that order.
                            DownSql = " exec " + sDB + "..PARTS_SP_Action_Check ";
                            DownSql = DownSql + "'" + EscapeSqlText(sSNO) + "'," + ErrorFlag + ",'" + EscapeSqlText(TAttributeCollection.WS) + "','" + EscapeSqlText(login_id) + "','" + EscapeSqlText(pc_name) + "'";
                        }
                        else
                        {
                            DownSql = " exec " + sDB + "..sp_action_check ";
                            DownSql = DownSql + "'" + EscapeSqlText(sSNO) + "'," + ErrorFlag + ",'" + EscapeSqlText(TAttributeCollection.WS) + "','" + EscapeSqlText(login_id) + "','" + EscapeSqlText(pc_name) + "'";
                        }

                        // HWREV is written to the SNO's status row: PARTS_Product_Status at the
                        // parts station and Product_Status elsewhere.
                        if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                        {
                            SQLCMD2 = " update " + TAttributeCollection.ProductDB + "..PARTS_Product_Status set HWREV = '" + EscapeSqlText(HWREV) + "' Where SNO = '" + EscapeSqlText(sSNO) + "' ";
                        }
                        else
                        {
                            SQLCMD2 = " update " + TAttributeCollection.ProductDB + "..Product_Status set HWREV = '" + EscapeSqlText(HWREV) + "' Where SNO = '" + EscapeSqlText(sSNO) + "' ";
                        }
                        break;//跳出while循环
                    }
                    catch
                    {
                        // Each exception counts as one failed pass. After the first, second and
                        // third, the loop logs and retries; the fourth returns false, so the
                        // lookups run at most four times. sSNO is still empty in these log lines
                        // if the failure came before it was read.
                        iReloadCount++;
                        if (iReloadCount < 4)
                        {
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "第" + iReloadCount.ToString() + "次保存失敗，重試!");
                        }
                        else
                        {
                            oMsg = "投入失敗！";
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, oMsg);
                            return false;
                        }
                    }
                }

                //写数据库
                if (mLogFlag) { SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "StartTransaction..."); }
                // The writes run in order under one named transaction: the test row, the parts
                // station's second row, the action check only when Result is true, then the HWREV
                // update. A failure in any of them rolls back all of them.
                mDB.StartTransaction("TPUB_TEST_FUNC_DLL_MI");
                try
                {
                    mDB.ExecuteNoneQueryCommand(SQLCMD1);
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                    {
                        mDB.ExecuteNoneQueryCommand(DownSql1);
                    }
                    if (Result)
                    {
                        mDB.ExecuteNoneQueryCommand(DownSql);
                    }
                    mDB.ExecuteNoneQueryCommand(SQLCMD2);
                    mDB.CommitTransaction("TPUB_TEST_FUNC_DLL_MI");
                    oMsg = "投入成功！";
                    BaseTools.Log.TLog.LogOut("SaveDataByCPUID OK!");

                    //生成SNo信息的暂存TXT档案；數據已提交，失敗只記錄
                    if (TAttributeCollection.WS.ToUpper() == "6U")
                    {
                        try
                        {
                            m_pub_data.CreateSNOTxtFile(sSNO);
                            if (mLogFlag) { SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "CreateSNOTxtFile!"); }
                        }
                        catch (System.Exception ex)
                        {
                            SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "CreateSNOTxtFile失敗！" + ex.Message);
                        }
                    }

                    if (mLogFlag) { SavaPUBDLL_LOG(sSNO, "", "", "", vPUBDLL_FunctionName, "End " + vPUBDLL_FunctionName + ", SaveDataByCPUID OK, CPUID:" + aCPUID); }
                    return true;
                }
                catch (System.Exception err)
                {
                    // Rollback runs first, so the named transaction is closed before oMsg is set
                    // and the exception is handled.
                    mDB.RollBackTransaction("TPUB_TEST_FUNC_DLL_MI");
                    oMsg = "投入失敗！";
                    if (err.GetType().Name != "TCustomException")
                    {
                        ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL_MI failed!" + "\n" + err.Message;
                        ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL_MI";
                        // This TCustomException is thrown inside the outer try, so the outer catch
                        // takes it. The caller then receives false with a generic message instead
                        // of the exception.
                        throw new BaseTools.Log.TCustomException(ExpAttrib);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception that reaches this point, including the rethrow above and a failure
                // of StartTransaction, gives false with the method name in oMsg.
                oMsg = vPUBDLL_FunctionName + " 出現異常!";
                return false;
            }
        }

    }
}
