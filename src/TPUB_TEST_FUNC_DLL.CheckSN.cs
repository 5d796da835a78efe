/*
 * Checks whether a scanned serial may be worked at the current station, and looks up related
 * production data for it. CheckSN12Ex is the public entry point: it turns the input into an SNO,
 * runs a chain of private checks (fixture lock, FAC_ID, online mode, panel binding, station
 * routing, order group, OQC sampling) and stores the accepted serial in mSNO and mFACID. Other
 * members read the same instance state, such as mSNO, mFACID, mFA3OrderID, mIf_Online and the
 * TAttributeCollection settings. Each query is built as a string, with serial values passed
 * through EscapeSqlText, and run through mDB. Expected rejections return false with a message in
 * an out string. Unexpected errors are copied into ExpAttrib and rethrown as TCustomException.
 */
using System;
using BaseTools;
using BaseTools.Log;
using System.Windows.Forms;
using BaseTools.DBControl;
using System.Data;
using BaseTools.FileOperation;

namespace PUB_TEST_FUNC_DLL
{
    ////////////////////////////////////////////////////////////////////////////
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        #region
        /// <summary>
        /// Reads the FAC_ID recorded for the serial in SMT_SNO_PRINT and returns it in oFACID. It
        /// returns false only for an empty serial. A serial with no print record still passes, with
        /// oFACID left at "0". Any database error is rethrown as TCustomException and never comes
        /// back as false.
        /// </summary>
        private bool CheckSNOFAC(string aSNO, out string oFACID, out string oErrorMsg)
        {
            oErrorMsg = "";
            string sql = "";
            // "0" is the default that callers treat as an ordinary serial; only "1" switches on
            // the panel-related checks in CheckSN12Ex and CheckSNOAndWS.
            oFACID = "0";
            try
            {
                //检查aSNO
                if (aSNO == "")
                {
                    oErrorMsg = "SNO:為空！";
                    return false;
                }
                //FAC_ID
                sql = "select FAC_ID from " + TAttributeCollection.ProductDB + "..SMT_SNO_PRINT ";
                sql = sql + " where sno='" + EscapeSqlText(aSNO) + "'";
                DataTable dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                // With no print row the default "0" stands, so an unprinted serial is not rejected
                // here.
                if (dt.Rows.Count == 0)
                {
                    return true;
                }
                oFACID = dt.Rows[0]["FAC_ID"].ToString();
                // A blank value, including a NULL column, which ToString turns into "", becomes
                // "0". Any non-blank value is kept exactly as read, without trimming.
                oFACID = oFACID.Trim() == "" ? "0" : dt.Rows[0]["FAC_ID"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                oErrorMsg = "CheckSNOFAC異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckSNOFAC failed\n" + ex.Message;
                ExpAttrib.MethodName = "CheckSNOFAC";
                throw (new TCustomException(ExpAttrib));
            }
        }

        /// <summary>
        /// 取半制制令群組
        /// </summary>
        /// <parameter name="aSNO">SNO號碼</parameter>
        /// <parameter name="oFaGroupID">群組</parameter>
        /// <returns>成功或失敗</returns>
        private bool GetFAOrderGroup(string aSNO, ref string oFaGroupID)
        {
            // Finds the model group for the serial, first through its FA order
            // (PRODUCT_STATUS.MakeOrderFA to FA_ORDER) and, if that join gives no row, through its
            // SA order (MakeOrder to SA_ORDER). oFaGroupID is a ref parameter and is left
            // unchanged when neither lookup finds a row, so the caller's starting value (an empty
            // string in CheckSN12Ex) is what gets compared then.
            try
            {
                bool Flag2 = false;
                DataTable dt = new DataTable();
                string sql;
                sql = " select p.MakeOrderFA, m.ModelID, d.GroupID \n";
                sql = sql + " from " + TAttributeCollection.ProductDB + "..PRODUCT_STATUS p \n";
                sql = sql + " inner join " + TAttributeCollection.ProductDB + "..FA_ORDER m with(nolock) on (m.WnID = p.MakeOrderFA) \n";
                sql = sql + " left outer join " + TAttributeCollection.ProductDB + "..MODEL d with(nolock) on (m.ModelID = d.ModelID) \n";
                sql = sql + " where p.SNO = '" + EscapeSqlText(aSNO) + "' ";
                // MODEL is left-joined, so a row can exist with a NULL GroupID, which yields an
                // empty group string instead of falling through to the SA lookup.
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    oFaGroupID = dt.Rows[0]["GroupID"].ToString().Trim();
                }
                else
                {
                    sql = " select p.MakeOrder, m.ModelID, d.GroupID ";
                    sql = sql + " from " + TAttributeCollection.ProductDB + "..PRODUCT_STATUS p \n";
                    sql = sql + " inner join " + TAttributeCollection.ProductDB + "..SA_ORDER m with(nolock) on (m.WnID = p.MakeOrder) \n";
                    sql = sql + " left outer join " + TAttributeCollection.ProductDB + "..MODEL d with(nolock) on (m.ModelID = d.ModelID) \n";
                    sql = sql + " where p.SNO = '" + EscapeSqlText(aSNO) + "' ";
                    dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                    if (!dt.Rows.Count.Equals(0))
                    {
                        oFaGroupID = dt.Rows[0]["GroupID"].ToString().Trim();
                    }
                }
                // True is returned whenever no exception occurs, even if no group was found, so
                // callers must judge the result by the group value, not by the return value.
                Flag2 = true;
                return (Flag2);
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = "GetFAOrderGroup失敗!\n" + ex.Message;
                ExpAttrib.MethodName = "GetFAOrderGroup";
                throw (new TCustomException(ExpAttrib));
            }
        }

        /// <summary>
        /// 保存拆pannel記錄
        /// </summary>
        private void SavePANEL_MB_UNCOMBINE(string aSNO)
        {
            // Records a motherboard serial in FIS_LOG..PANEL_MB_UNCOMBINE with Flag '0'. It first
            // checks for an existing row, so repeated failures for the same serial leave a single
            // record.
            string sql = "";
            try
            {
                string sql2 = " select 1 from FIS_LOG..PANEL_MB_UNCOMBINE ";
                sql2 = sql2 + " Where MBSn = '" + EscapeSqlText(aSNO) + "' ";
                DataTable dt = mDB.ExecuteQueryCommand(sql2).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    sql = "insert into FIS_LOG..PANEL_MB_UNCOMBINE(MBSn, Flag) ";
                    sql = sql + " values(";
                    sql = sql + " '" + EscapeSqlText(aSNO) + "' ";
                    sql = sql + ",'0' ";
                    sql = sql + ")";
                    mDB.ExecuteNoneQueryCommand(sql);
                }
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":SavePANEL_MB_UNCOMBINE failed\n" + ex.Message;
                ExpAttrib.MethodName = "SavePANEL_MB_UNCOMBINE";
                throw (new TCustomException(ExpAttrib));
            }
        }
        #endregion

        #region 检查SN
        public bool CheckSN12Ex(string aSNO, out string oErrorMsg)
        {
            oErrorMsg = "";
            //获取调用方法名，放到LOG中
            string methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;

            // The outer try only catches errors from the steps before the online check. Errors
            // from the inner try further down are turned into a false result there and never reach
            // this level.
            try
            {
                string vFSN;
                // Begin and End trace lines depend on mLogFlag. Every rejection below is logged
                // through SavaPUBDLL_LOG whatever the flag is.
                if (mLogFlag)
                {
                    SavaPUBDLL_LOG(aSNO, "", "", "", methodName, "Begin " + methodName + ", aSNO:" + aSNO);
                }

                bool Flag2 = false;

                // mSNO is cleared first, so it holds a serial only after the FAC_ID step has
                // accepted it. Each rejection path clears it again.
                mSNO = "";
                // For the two PTB products the scanned value is a customer serial. It is mapped to
                // the internal SNO through PSID, and an unknown customer serial is rejected here.
                if (TAttributeCollection.ProductID == TConst.g_PRODUCT_PL520_PTB.ToString() || TAttributeCollection.ProductID == TConst.g_PRODUCT_PL_PTB.ToString())
                {
                    string sql2 = " select SNO,CustomerSN From " + TAttributeCollection.ProductDB + "..PSID ";
                    sql2 = sql2 + " where CustomerSN='" + EscapeSqlText(aSNO) + "' ";
                    DataTable dtTemp = mDB.ExecuteQueryCommand(sql2).Tables[0];
                    if (dtTemp.Rows.Count == 0)
                    {
                        oErrorMsg = "CheckSNOAndWS失敗！輸入的SNO(" + aSNO + ")不存在";
                        SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                        mSNO = "";
                        return false;
                    }
                    else
                    {
                        aSNO = dtTemp.Rows[0]["SNO"].ToString();
                    }
                }
                // With Auto_WS_Flag set, the input may be either an SNO or an FSN. ConvertToSNO
                // replaces it with the upper-cased SNO, so every later check uses that SNO. vFSN
                // is received but not used further here.
                if (m_pub_data.Auto_WS_Flag)
                {
                    string vInSNO = "";
                    if (!ConvertToSNO(aSNO, out vInSNO, out vFSN, out oErrorMsg))
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                        mSNO = "";
                        return false;
                    }
                    SavaPUBDLL_LOG(aSNO, "", "", "", methodName, "ConvertToSNO: " + aSNO + "->" + vInSNO);
                    aSNO = vInSNO;
                }
                // Only the WELRANIX customer has an extra check here. All other customers go
                // straight to the FAC_ID step.
                switch (m_CustomerID)
                {
                    case TConst.g_CUSTOMER_WELRANIX:
                        
                        // At station 4D, the newest IMPLEMENT_LOCK_LOG row (highest ID) for this
                        // product, station and fixture decides. LockFlag "1" blocks work; a
                        // missing row or any other flag lets the serial pass.
                        if(TAttributeCollection.WS=="4D")
                        {
                            sql = "select top 1 LockFlag from FIS_LOG.dbo.IMPLEMENT_LOCK_LOG with(nolock) \n";
                            sql = sql + " where ProductID=" + TAttributeCollection.ProductID;
                            sql = sql + " and WS='4D' ";
                            sql = sql + " and ImplementName='" + TAttributeCollection.ImplementName + "'";
                            sql = sql + " order by ID desc";
                            DataTable dtT = mDB.ExecuteQueryCommand(sql).Tables[0];
                            if (dtT.Rows.Count>0 && dtT.Rows[0]["LockFlag"].ToString() =="1")
                            {
                                oErrorMsg = "當前治具【" + TAttributeCollection.ImplementName + "】不良率超標，禁止作業！請找專技確認！";

                                SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                                mSNO = "";
                                return false;
                            }
                        }

                        break;
                }
                string vFACID = "0";
                // CheckSNOFAC fails only for an empty serial and throws on database errors; the
                // thrown TCustomException is caught by the outer catch below and turned into
                // false.
                if (!CheckSNOFAC(aSNO, out vFACID, out oErrorMsg))
                {
                    SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                    mSNO = "";
                    return false;
                }
                // mFACID and mSNO are set before the online check, so other members reading them
                // see this serial as soon as the FAC_ID is known.
                mFACID = vFACID;
                mSNO = aSNO;

                if (!mIf_Online)
                {
                    oErrorMsg = "禁止線外操作！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                    mSNO = "";
                    return false;
                }
                // Everything from here on runs in an inner try. Any exception, including a
                // TCustomException thrown by a helper, is turned into false. The exception text is
                // used as oErrorMsg only when no message was set earlier, and nothing is rethrown.
                try
                {
                    // A FAC_ID of "1" marks a serial that must already be bound to a panel in
                    // SMT_PANELNO_SNO. If it is not, the serial is also written to the un-combine
                    // log before being rejected.
                    if (vFACID == "1")
                    {
                        if (!CheckInnerSNO(aSNO, vFACID, out oErrorMsg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                            SavePANEL_MB_UNCOMBINE(aSNO);
                            mSNO = "";
                            return false;
                        }
                    }
                    // CheckSNOAndWS asks the station-check stored procedure whether the serial may
                    // enter station TAttributeCollection.WS. On failure its message is passed back
                    // unchanged.
                    Flag2 = CheckSNOAndWS(aSNO, vFACID, TAttributeCollection.WS, TAttributeCollection.ProductID, out oErrorMsg);
                    if (!Flag2)
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                        return Flag2;
                    }

                    // When the FA3 stage-flow key is "1", the operator must first have chosen an
                    // order. Its selection is read from SelectWnIDFile.INI under the startup
                    // folder, section SelectWnID, key WnID.
                    if (mKeyValue_Import_FA3_StageFlow == "1")
                    {
                        TFile mFile = new TFile();
                        string mOrderGroup = mFile.ReadIniFile("SelectWnID", "WnID", Application.StartupPath + "\\" + "SelectWnIDFile.INI");

                        if (mOrderGroup.Trim() == "")
                        {
                            oErrorMsg = "未選擇制令！";
                            SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                            mSNO = "";
                            return false;
                        }
                        // The INI value is "WnID,Group". For example "1234,G01" sets mFA3OrderID
                        // to 1234 and the chosen group to "G01". A value without a comma or with a
                        // non-numeric WnID throws, and the inner catch turns that into false.
                        string mSelectWnID = mOrderGroup.Split(',').GetValue(0).ToString();
                        mFA3OrderID = Convert.ToInt32(mSelectWnID);
                        string mSelectOrderGroup = mOrderGroup.Split(',').GetValue(1).ToString();
                        string mSNOOrderGroup = "";
                        Flag2 = GetFAOrderGroup(aSNO, ref mSNOOrderGroup); //取半制制令ID
                        // The group of the serial's own FA or SA order must match the chosen group
                        // exactly, case and spacing included (GetFAOrderGroup trims its value, the
                        // INI part is not trimmed). If the serial has no order group, the empty
                        // string is compared.
                        if (!mSelectOrderGroup.Equals(mSNOOrderGroup))
                        {
                            oErrorMsg = "群組不符合，禁止投入: FA2制令群組(" + mSNOOrderGroup +
                                        ")，本站所選制令群組(" + mSelectOrderGroup + ") ";
                            SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                            mSNO = "";
                            return false;
                        }
                    }

                    // OQC partial-test gate: only the lot most recently created (CDT descending)
                    // that contains the serial counts. A serial in no lot passes, CheckResult "1"
                    // passes, and any other value fails.
                    if(mCheckOQC_FA_PARTIAL_TEST)
                    {
                        string str_sql = "select  M.CheckResult  from " + TAttributeCollection.ProductDB + "..PRODUCT_LOTNUM  M, " + TAttributeCollection.ProductDB + "..LOTNUM_SNO C ";
                        str_sql = str_sql + " where M.LotNum=C.LotNum and C.SNO='" + EscapeSqlText(aSNO) + "' Order by  M.CDT DESC ";
                        DataTable dt = mDB.ExecuteQueryCommand(str_sql).Tables[0];
                        if (dt.Rows.Count == 0)
                        {
                            Flag2 = true;
                        }
                        else
                        {
                            if(dt.Rows[0]["CheckResult"].ToString() == "1")
                            {
                                Flag2 = true;
                            }
                            else
                            {
                                // This failure does not return at once. Flag2 stays false, the End
                                // log line may still be written, and false is returned at the end
                                // with mSNO still set.
                                Flag2 = false; 
                                oErrorMsg =" SNO:" + aSNO +",未過OQC_FA抽檢,請聯繫OQC或者IE ";
                                SavaPUBDLL_LOG(aSNO, "", "", "", methodName, oErrorMsg);
                            }
                        }
                    }

                    if (mLogFlag)
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", methodName, "End " + methodName + ", aSNO:" + aSNO + ", OK!");
                    }

                    return Flag2;
                }
                catch (Exception ex)
                {
                    // A message from an earlier step is kept, so the user sees the business reason
                    // and not the exception text.
                    if (oErrorMsg == "")
                    {
                        oErrorMsg = methodName + "失敗！" + ex.Message;
                    }
                    mSNO = "";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The type is matched by simple name. Any other exception is copied into ExpAttrib
                // and rethrown as TCustomException, while a TCustomException from a helper ends as
                // false. This pattern repeats in the public methods below.
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + methodName + " failed!\n" + ex.Message;
                    ExpAttrib.MethodName = methodName;
                    throw (new TCustomException(ExpAttrib));
                }
                mSNO = "";
                return false;
            }
        }

        /// <summary>
        /// Looks up the serial in PSID as an FSN and as an SNO in one UNION ALL query, so either
        /// kind of label resolves to the same record. Whichever row comes first is used, and both
        /// values are returned upper-cased.
        /// </summary>
        private bool ConvertToSNO(string sInput, out string oSNO, out string oFSN, out string oErrorMsg)
        {
            oErrorMsg = "";
            oSNO = "";
            oFSN = "";
            //获取调用方法名
            string methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;
            try
            {
                //自动识别输入的是SNO还是FSN，都换成SNO
                string str_Sql = "";
                str_Sql = "select sno,fsn from " + TAttributeCollection.ProductDB + "..PSID with(nolock) \n ";
                str_Sql = str_Sql + " where FSN='" + EscapeSqlText(sInput) + "' \n ";
                str_Sql = str_Sql + " union all \n ";
                str_Sql = str_Sql + " select sno,fsn from " + TAttributeCollection.ProductDB + "..PSID with(nolock) \n ";
                str_Sql = str_Sql + " where SNO='" + EscapeSqlText(sInput) + "' \n ";
                DataTable dt = mDB.ExecuteQueryCommand(str_Sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    oSNO = dt.Rows[0]["SNO"].ToString().ToUpper();
                    oFSN = dt.Rows[0]["FSN"].ToString().ToUpper();
                    return true;
                }
                else
                {
                    // No matching PSID row means the input is neither a known SNO nor a known FSN.
                    // This is reported as a normal failure, not an exception.
                    oErrorMsg = "無法查詢對應的SNO和FSN！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + methodName + " failed!\n" + ex.Message;
                    ExpAttrib.MethodName = methodName;
                    throw (new TCustomException(ExpAttrib));
                }
                return false;

            }
        }
        /// <summary>
        /// 区分大小板
        /// </summary>
        /// <parameter name="aSNO">输入的主板sn</parameter>
        /// <parameter name="aFACID">输入的主板FACID</parameter>
        /// <parameter name="oErrorMsg">返回的错误消息</parameter>
        /// <returns>返回正确与否</returns>
        private bool CheckInnerSNO(string aSNO, string aFACID, out string oErrorMsg)
        {
            // Passes only if the serial has a row in SMT_PANELNO_SNO. The message depends on
            // aFACID: "1" reports a missing panel binding, any other value reports a serial not
            // from the factory. Its only caller here passes "1".
            oErrorMsg = "";

            string sql = "";

            try
            {
                sql = "select 1 from " + TAttributeCollection.ProductDB + "..SMT_PANELNO_SNO ";
                sql = sql + " where sno='" + EscapeSqlText(aSNO) + "' ";
                DataTable dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (dt.Rows.Count <= 0)
                {
                    if (aFACID == "1")
                    {
                        oErrorMsg = aSNO + ": 未做拼板SMT結合動作";
                    }
                    else
                    {
                        oErrorMsg = aSNO + ": 不是廠內SNO";
                    }
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                oErrorMsg = "CheckInnerSNO異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckInnerSNO failed\n" + ex.Message;
                ExpAttrib.MethodName = "CheckInnerSNO";
                throw (new TCustomException(ExpAttrib));
            }
        }
        /// <summary>
        /// 得到工段详细信息的sql语句(02的OKWS)
        /// </summary>
        /// <parameter name="aProductID">机种代码</parameter>
        /// <parameter name="aWS_ID">工段代码</parameter>
        /// <parameter name="oErrMsg">错误信息</parameter>
        /// <returns>返回工段详细信息sql语句</returns>
        private string SQL_FAI_RetriveStepInfo02OKWS(string aProductID, string aWS_ID, ref string oErrMsg)
        {
            // Returns the OKWS value of the product's template for station aWS_ID, joining
            // fisdb..product and fisdb..template, despite the SQL in the name. If no template row
            // exists it returns "" and sets oErrMsg. aProductID is placed into the query unquoted,
            // so it must be numeric text.
            try
            {
                oErrMsg = "";
                string sql = "";
                sql = " select b.OKWS \n";
                sql = sql + " from fisdb..product a with(nolock) \n";
                sql = sql + " join fisdb..template b with(nolock) on b.TemplateID = a.TemplateID \n";
                sql = sql + " where a.productid = " + aProductID + " and b.WS = '" + aWS_ID + "' ";

                DataTable dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    oErrMsg = aWS_ID + "站的OK站未設定,請聯繫IE!";
                    return "";
                }
                return dt.Rows[0]["OKWS"].ToString();
            }
            catch (Exception ex)
            {
                oErrMsg = "SQL_FAI_RetriveStepInfo02OKWS異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":SQL_FAI_RetriveStepInfo02OKWS failed\n" + ex.Message;
                ExpAttrib.MethodName = "SQL_FAI_RetriveStepInfo02OKWS";
                throw (new TCustomException(ExpAttrib));
            }
        }
        /// <summary>
        /// 检查序号是否能过站
        /// </summary>
        /// <parameter name="aSNO">输入的序号</parameter>
        /// <parameter name="aFACID">序号的FAC_ID</parameter>
        /// <parameter name="aWS">工段ID</parameter>
        /// <parameter name="aProductID">机种ID</parameter>
        /// <parameter name="oErrorMsg">返回的错误消息</parameter>
        /// <returns>返回正确与否</returns>
        private bool CheckSNOAndWS(string aSNO, string aFACID, string aWS, string aProductID, out string oErrorMsg)
        {
            // Picks one of two stored procedures and the station code to pass, runs it, and reads
            // its first row: msg1 "0" means the serial may enter, anything else fails with msg2 as
            // the message. The queries built before the try are not covered by its catch, so their
            // errors reach the caller unwrapped.
            bool lret = false;
            string WS = "";
            string OKWS = "";
            oErrorMsg = "";
            string strSql = "";
            // Only FAC_ID "1" serials look at their current station in Product_status. Others go
            // straight to the procedure choice based on the running station.
            if (aFACID == "1")
            {
                string sql1 = " select WS from " + TAttributeCollection.ProductDB + "..Product_status where SNO='" + EscapeSqlText(aSNO) + "' ";
                strSql = sql1;
                DataTable mTable1 = mDB.ExecuteQueryCommand(sql1).Tables[0];
                if (mTable1.Rows.Count == 0)
                {
                    oErrorMsg = "此SNO(" + aSNO + ")不存在！";
                    return false;
                }
                WS = mTable1.Rows[0]["WS"].ToString();
                // For a serial still at station 02, the template's OK station for 02 is looked up.
                // If the running station equals that OK station (case-insensitive), the procedure
                // is asked about station '02' instead of aWS. For example, with OKWS "03" and aWS
                // "03" the call passes '02'; any other aWS is passed as is.
                if (WS == "02")
                {
                    //找站別02的OK站
                    OKWS = SQL_FAI_RetriveStepInfo02OKWS(TAttributeCollection.ProductID, "02", ref oErrorMsg);
                    if (aWS.ToUpper() == OKWS.ToUpper())
                    {
                        strSql = "exec " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws '" + EscapeSqlText(aSNO) + "','02'," + TAttributeCollection.ProductID;
                    }
                    else
                    {
                        strSql = " exec  " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws " + " '" + EscapeSqlText(aSNO) + "','" + aWS + "'," + int.Parse(aProductID);
                    }
                }
                else if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                {
                    // The parts-download station uses PARTS_SP_Check_Ws. The product ID goes
                    // through int.Parse, so non-numeric text throws FormatException before any
                    // query runs.
                    strSql = " exec  " + TAttributeCollection.ProductDB + "..PARTS_SP_Check_Ws " + " '" + EscapeSqlText(aSNO) + "','" + aWS + "'," + int.Parse(aProductID);
                }
                else
                {
                    strSql = " exec  " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws " + " '" + EscapeSqlText(aSNO) + "','" + aWS + "'," + int.Parse(aProductID);
                }
            }
            else
            {
                if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                {
                    strSql = " exec  " + TAttributeCollection.ProductDB + "..PARTS_SP_Check_Ws " + " '" + EscapeSqlText(aSNO) + "','" + aWS + "'," + int.Parse(aProductID);
                }
                else
                {
                    strSql = " exec  " + TAttributeCollection.ProductDB + "..SPxnx_Check_Ws " + " '" + EscapeSqlText(aSNO) + "','" + aWS + "'," + int.Parse(aProductID);
                }
            }
            try
            {
                DataTable dt = mDB.ExecuteQueryCommand(strSql).Tables[0];
                // An empty result is treated as a failure with a generic message, not as a pass.
                if (dt.Rows.Count <= 0)
                {
                    lret = false;
                    oErrorMsg = "CheckSNOAndWS失敗！";
                }
                else if (dt.Rows[0]["msg1"].ToString() == "0")
                {
                    lret = true;
                }
                else
                {
                    lret = false;
                    oErrorMsg = dt.Rows[0]["msg2"].ToString();
                }

                return lret;
            }
            catch (Exception ex)
            {
                oErrorMsg = "CheckSNOAndWS失敗！";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckSNOAndWS failed\n" + ex.Message;
                ExpAttrib.MethodName = "CheckSNOAndWS";
                throw (new TCustomException(ExpAttrib));
            }
        }
        #endregion
        /// <summary>
        /// Returns the product database, server and station from TAttributeCollection, failing if
        /// any of them is empty. On success oMsg is not empty: it carries "ImplementID:" followed
        /// by the fixture name.
        /// </summary>
        public bool GetParamInfoForPE(out string oProductDB, out string oWSID, out string oServerName, out string oMsg)
        {
            oProductDB = TAttributeCollection.ProductDB;
            oServerName = TAttributeCollection.Server;
            oWSID = TAttributeCollection.WS;
            oMsg = "";

            if (oProductDB == "" || oServerName == "" || oWSID == "")
            {
                oMsg = "獲取參數失敗！";
                return false;
            }

            oMsg = "ImplementID:" + TAttributeCollection.ImplementName;

            return true;
        }

        /// <summary>
        /// 获取产线编号
        /// </summary>
        /// <parameter name="oPdline">返回产线编号</parameter>
        /// <parameter name="oMsg">错误信息</parameter>
        /// <returns>成功或失败，如果有错误信息,则返回oMsg</returns>
        public bool GetParamInfoForPE2(out string oPdline, out string oMsg)
        {
            // Returns the production line from TAttributeCollection and fails only when it is the
            // empty string.
            oPdline = TAttributeCollection.PdLine;
            oMsg = "";

            if (oPdline == "")
            {
                oMsg = "獲取參數失敗！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取半制令号
        /// </summary>
        /// <param name="oSaOrder">半制令号信息</param>
        /// <param name="oMsg">输出信息</param>
        /// <returns>成功或失败，如果有错误信息,则返回oMsg</returns>
        public bool GetSaOrder(out string oSaOrder, out string oMsg)
        {
            // Lists the open SA orders for the current product. It is refused when not online, and
            // an empty list is reported as a failure.
            oMsg = "";
            string oWO = "";
            oSaOrder = oWO;
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            string mDBName;
            int mProductID;
            string sql;
            DataTable dt;
            int i;
            int mCount;
            try
            {
                mDBName = TAttributeCollection.ProductDB;
                // int.Parse throws if ProductID is not numeric. That error is caught below and
                // rethrown as TCustomException.
                mProductID = int.Parse(TAttributeCollection.ProductID);

                sql = " select o.WnID, o.WorkNo, ( o.TotalQty - o.PrintQty ) as AlterQty, ";
                sql = sql + " m.ModelName, m.GroupID, m.ConfigCode, m.Description, ";
                sql = sql + " o.TotalQty, o.PrintQty from  " + mDBName + "..SA_ORDER o ";
                sql = sql + " inner join  " + mDBName + "..MODEL m with(nolock) on (o.ModelID = m.ModelID and o.ProductID = m.ProductID) ";
                // Open means: model not deleted (0 or NULL), remaining quantity TotalQty -
                // PrintQty above zero, status not 'C', and a WorkNo whose last two characters are
                // 'P' or 'L' followed by 'T' (SQL Server LIKE character class). Rows are sorted by
                // WorkNo.
                sql = sql + "  where (m.deleted=0 or m.deleted is null) and o.ProductID =" + mProductID;
                sql = sql + " and ( o.TotalQty - o.PrintQty ) > 0 ";
                sql = sql + " and o.Status<>'C'  ";
                sql = sql + " and o.WorkNo like '%[PL]T' ";
                sql = sql + " order by o.WorkNo  ";

                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                mCount = dt.Rows.Count;

                if (mCount > 0)
                {
                    // Each order adds "WnID,WorkNo,TotalQty,AlterQty,ModelName,Description;". For
                    // example WnID 7, WorkNo "A01PT", TotalQty 100 and PrintQty 40 give
                    // "7,A01PT,100,60,<model>,<description>;". GroupID and ConfigCode are selected
                    // but not written out.
                    for (i = 0; i < mCount; i++)
                    {
                        oSaOrder = oSaOrder + dt.Rows[i]["WnID"].ToString() + ",";
                        oSaOrder = oSaOrder + dt.Rows[i]["WorkNo"].ToString() + ",";
                        oSaOrder = oSaOrder + dt.Rows[i]["TotalQty"].ToString() + ",";
                        oSaOrder = oSaOrder + dt.Rows[i]["AlterQty"].ToString() + ",";
                        oSaOrder = oSaOrder + dt.Rows[i]["ModelName"].ToString() + ",";
                        oSaOrder = oSaOrder + dt.Rows[i]["Description"].ToString() + ";";
                    }

                    return true;
                }

                oMsg = "沒有符合條件的記錄！";
                return false;
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "獲取半制制令失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSaOrder failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "GetSaOrder";
                    throw (new TCustomException(ExpAttrib));
                }
                return false;
            }
        }
        #region 获取A_KEY
        /// <summary>
        /// 获取A_KEY
        /// </summary>
        public bool GetAKey(string aSNO, out string oAKey, out string oMsg)
        {
            // Gets A_KEY from the MEID table by joining its MEID_HEX to the serial's PSID.MEID.
            // Only the first matching row is used, and no match gives false with a message.
            oMsg = "";
            oAKey = "";
            string mDBName;
            int mProductID;
            string sql;
            DataTable dt;

            try
            {
                mDBName = TAttributeCollection.ProductDB;
                mProductID = int.Parse(TAttributeCollection.ProductID);

                sql = " select a.A_KEY from " + mDBName + "..MEID a ";
                sql = sql + " join " + mDBName + "..psid b ";
                sql = sql + " on a.MEID_HEX = b.MEID ";
                sql = sql + " where b.SNO = '" + EscapeSqlText(aSNO) + "' ";
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    oAKey = dt.Rows[0]["A_KEY"].ToString();
                    return true;
                }

                oMsg = "沒有符合條件的記錄！";
                return false;
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "獲取SPCCode失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetAKey failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "GetAKey";
                    throw (new TCustomException(ExpAttrib));
                }
                return false;
            }
        }
        #endregion
        #region
        public bool GetSNOByInput(string aInput, out string oSNO, out string oMsg)
        {
            // Turns a scanned label into an SNO. The SPxnx_Check_Input procedure returns a type
            // code in its first column, and that code selects which PSID column (CustomerSN, IMEI
            // or CATCustomerSN) is matched against the trimmed input.
            oMsg = "";
            oSNO = "";
            string mDBName;
            int mProductID;
            String vInputType;
            DataTable dt;
            string sql;

            try
            {
                mDBName = TAttributeCollection.ProductDB;
                mProductID = int.Parse(TAttributeCollection.ProductID);

                vInputType = "";
                sql = " exec " + mDBName + "..SPxnx_Check_Input '" + EscapeSqlText(aInput.Trim()) + "' ";
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    vInputType = dt.Rows[0][0].ToString().Trim();
                }
                // A missing result or code "0" means the procedure did not recognise the label. A
                // non-numeric code makes Convert.ToInt32 throw, which is rethrown below as
                // TCustomException.
                if (vInputType.Equals("") || vInputType.Equals("0"))
                {
                    oMsg = "刷入的標籤無效!";
                    return false;
                }
                else if (Convert.ToInt32(vInputType).Equals(TConst.TYPE_CUSTOMERSN))
                {
                    sql = " select SNO from " + mDBName + "..PSID where CustomerSN = '" + EscapeSqlText(aInput.Trim()) + "' ";
                }
                else if (Convert.ToInt32(vInputType).Equals(TConst.TYPE_IMEI))
                {
                    sql = " select SNO from " + mDBName + "..PSID where IMEI = '" + EscapeSqlText(aInput.Trim()) + "' ";
                }
                else if (Convert.ToInt32(vInputType).Equals(TConst.TYPE_CATCustomerSN))
                {
                    sql = " select SNO from " + mDBName + "..PSID where CATCustomerSN = '" + EscapeSqlText(aInput.Trim()) + "' ";
                }
                else
                {
                    oMsg = "刷入的標籤無效!";
                    return false;
                }
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (dt.Rows.Count.Equals(0))
                {
                    oMsg = "刷入的標籤無效或不存在!";
                    return false;
                }
                oSNO = dt.Rows[0]["SNO"].ToString();
                // A PSID row whose SNO is blank is rejected, so a true result always comes with a
                // non-blank oSNO.
                if (oSNO.Trim() == "")
                {
                    oMsg = "刷入的標籤對應SNO為空!";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "獲取SPCCode失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSNOByInput failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "GetSNOByInput";
                    throw (new TCustomException(ExpAttrib));
                }
                return false;
            }
        }
        #endregion
        #region
        public bool GetCurrentWS(string aSNO, out string oWSCode, out string oWSName, out string oWSDescription, out string oMsg)
        {
            oMsg = "";
            oWSCode = "";
            oWSName = "";
            oWSDescription = "";
            string mDBName;
            int mProductID;
            string sql;
            DataTable dt;

            try
            {
                // Reads the serial's current station from PRODUCT_STATUS with its FunctionName and
                // Description from FISDB..Wsfunc. The inner join means a station code missing from
                // Wsfunc gives no row and a false result, just like an unknown serial.
                mDBName = TAttributeCollection.ProductDB;
                mProductID = int.Parse(TAttributeCollection.ProductID);

                sql = " select a.WS,b.FunctionName,b.Description from " + mDBName + "..PRODUCT_STATUS a ";
                sql = sql + " join FISDB..Wsfunc b ";
                sql = sql + " on a.WS = b.WS ";
                sql = sql + " where a.SNO = '" + EscapeSqlText(aSNO) + "' ";

                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    oWSCode = dt.Rows[0]["WS"].ToString();
                    oWSName = dt.Rows[0]["FunctionName"].ToString();
                    oWSDescription = dt.Rows[0]["Description"].ToString(); 
                    return true;
                }

                oMsg = "沒有符合條件的記錄！";
                return false;
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "獲取SPCCode失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetCurrentWS failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "GetCurrentWS";
                    throw (new TCustomException(ExpAttrib));
                }
                return false;
            }
        }
        #endregion
        #region 获取SPCCode
        /// <summary>
        /// 获取SPCCode
        /// </summary>
        public bool GetSPCCode(string aSNO, out string oSPCCode, out string oMsg)
        {
            // Refused when not online. Otherwise it returns the MSL column of the MEID row whose
            // BT_mac equals the serial's PSID.BTID, as the SPC code.
            oMsg = "";
            oSPCCode = "";

            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            string mDBName;
            int mProductID;
            string sql;
            DataTable dt;

            try
            {
                mDBName = TAttributeCollection.ProductDB;
                mProductID = int.Parse(TAttributeCollection.ProductID);

                sql = " select a.MSL from " + mDBName + "..MEID a ";
                sql = sql + " join " + mDBName + "..psid b ";
                sql = sql + " on a.BT_mac = b.BTID ";
                sql = sql + " where b.SNO = '" + EscapeSqlText(aSNO) + "' ";
                // Only the first matching row is used. No match returns false with a message, not
                // an exception.
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    oSPCCode = dt.Rows[0]["MSL"].ToString();
                    return true;
                }

                oMsg = "沒有符合條件的記錄！";
                return false;
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Name.Equals("TCustomException"))
                {
                    oMsg = "獲取SPCCode失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSPCCode failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "GetSPCCode";
                    throw (new TCustomException(ExpAttrib));
                }
                return false;
            }
        }
        #endregion
    }
}
