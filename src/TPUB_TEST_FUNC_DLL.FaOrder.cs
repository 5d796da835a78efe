/*
 * Runs shop-floor checks for a unit and records which FA work order it was put into. The check
 * methods (CPUID, IMEI, MAC, user permission) each look up rows in the product database named by
 * TAttributeCollection.ProductDB and report through a bool result plus a message out parameter.
 * CheckMakeOrderFa leaves mIfFaOrderExist, mIfFaOrderEqual and mOriginalWnID set, and SaveFaInput
 * reads them, so CheckMakeOrderFa must run for the same SNO before SaveFaInput. SaveFaInput checks
 * capacity through GetFaOrderQty and CheckIfSaFaOrder, then updates FA_ORDER and PRODUCT_STATUS in
 * one transaction, calling ReverseFaOrderQty when the order changes. Most methods wrap unexpected
 * exceptions in a TCustomException built on the shared ExpAttrib.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection; 
using BaseTools;
using BaseTools.DBControl;
using BaseTools.Log;
using BaseTools.ParseString;

namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        //	檢驗CPUID是否在數據庫中存在，根據條件判別一個號碼屬於那一個客戶 ,並檢測CPUID是否重複
        public bool CheckCPUID(string CPUIDList, out string ImagePath, out string oMsg)
        {
            // Checks each comma-separated CPUID in turn and stops at the first failure, with oMsg
            // set and the failure logged. Each CPUID must match exactly one unit, pass the station
            // checks and resolve to a non-blank image path that is the same for every item. On
            // success ImagePath is that path. Every exception is caught here and reported as a
            // generic failure rather than thrown.
            oMsg = "";
            ImagePath = "";

            // Starts empty so the first item fixes the path that later items are compared with.
            string PrevImagePath = "";

            String sMethodName = MethodInfo.GetCurrentMethod().Name;

            // With mIf_Online false, nothing is queried or logged.
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }
            TLog.LogOut("Begin CheckCPUID !");

            if (mLogFlag)
            {
                SavaPUBDLL_LOG("", "", "", "", sMethodName, "Begin " + sMethodName + ",CPUID List:" + CPUIDList);
            }

            try
            {
                bool lbResult = false;
                string lsSql = "", lsSno = "", sModelID = "";
                DataTable ldtbResult = null;

                // At station 6U this runs once, before any CPUID is checked.
                if (TAttributeCollection.WS.ToUpper() == "6U") //QC only can print first one label.
                {
                    m_pub_data.DeleteAllFiles();

                    if (mLogFlag)
                    {
                        SavaPUBDLL_LOG("", "", "", "", sMethodName, "DeleteAllFiles!");
                    }
                }


                // Split is called again on every pass; the query uses the trimmed item but the
                // messages use the untrimmed one. An empty list still gives one empty item, so the
                // loop always runs at least once.
                for (int i = 0; i < CPUIDList.Split(',').Length; i++)
                {
                    string CPUID = CPUIDList.Split(',').GetValue(i).ToString().Trim();
                    // The parts download station looks in PARTS_PA_INPUT. Every other station
                    // looks in PSID and only matches rows whose PSID is still NULL.
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                    {
                        lsSql = " select SNO,CPUID from " + TAttributeCollection.ProductDB + "..PARTS_PA_INPUT ";
                        lsSql = lsSql + " where CPUID ='" + EscapeSqlText(CPUID) + "'  ";
                    }
                    else
                    {
                        lsSql = " select SNO,CPUID from " + TAttributeCollection.ProductDB + "..PSID ";
                        lsSql = lsSql + " where CPUID ='" + EscapeSqlText(CPUID) + "'  ";
                        lsSql = lsSql + " and PSID is NULL ";
                    }
                    ldtbResult = mDB.ExecuteQueryCommand(lsSql).Tables[0];

                    // Zero rows fails, and more than one row also fails. For example, two rows
                    // with SNO S1 and S2 give the message suffix "-(S1,S2)".
                    if (ldtbResult.Rows.Count < 1)
                    {
                        oMsg = "CPUID不存在(" + CPUIDList.Split(',').GetValue(i).ToString() + ")";
                        SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                        return false;
                    }
                    if (ldtbResult.Rows.Count > 1)
                    {
                        string lsResult = "";
                        for (int j = 0; j < ldtbResult.Rows.Count; j++)
                        {
                            // The last SNO gets no trailing comma, so the list reads "S1,S2"
                            // rather than "S1,S2,".
                            if (j == ldtbResult.Rows.Count - 1)
                            {
                                lsResult = lsResult + ldtbResult.Rows[j]["SNO"].ToString();
                            }
                            else
                            {
                                lsResult = lsResult + ldtbResult.Rows[j]["SNO"].ToString() + ",";
                            }
                        }
                        oMsg = "CPUID重號(" + CPUIDList.Split(',').GetValue(i).ToString() + ")-(" + lsResult + ")";
                        SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                        return false;
                    }
                    // Exactly one row remains here, so its SNO is the unit for this CPUID.
                    lsSno = ldtbResult.Rows[0]["SNO"].ToString();

                    // At the FAC download station, the unit's current station must not be later in
                    // the template route than 6L. For example, if 6L has ListIndex 5 and the
                    // unit's station has 7, then 7 > 5 fails. With no 6L row the limit is 0, so
                    // any positive current index fails.
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                    {
                        lsSql = "select ws,ListIndex from fisdb..template where templateid=" + TAttributeCollection.ProductID + " and ws in('6L')   ";
                        DataTable dt1_temp = mDB.ExecuteQueryCommand(lsSql).Tables[0];
                        int iDownLoadIndex = (dt1_temp.Rows.Count > 0) ? System.Convert.ToInt32(dt1_temp.Rows[0]["ListIndex"].ToString().Trim()) : 0;//先過Firmware，后过putpcba

                        lsSql = " select ws,ListIndex from fisdb..template where templateid=" + TAttributeCollection.ProductID
                                + " and ws in( select WS from " + TAttributeCollection.ProductDB + "..PRODUCT_STATUS Where SNO = '" + EscapeSqlText(lsSno) + "' )   ";
                        DataTable dt2_temp = mDB.ExecuteQueryCommand(lsSql).Tables[0];
                        // The first row is taken when several of the unit's stations are in the
                        // template; the query sets no order.
                        int iCurrentIndex = (dt2_temp.Rows.Count > 0) ? System.Convert.ToInt32(dt2_temp.Rows[0]["ListIndex"].ToString().Trim()) : 0;
                        if (iCurrentIndex > iDownLoadIndex)
                        {
                            oMsg = "CheckCPUID失敗！(" + CPUIDList.Split(',').GetValue(i).ToString() + "),該機器必須要重流到DownLoad站之前";
                            SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                            return false;
                        }
                    }

                    // CheckSN12Ex still runs at the FAC station and may write oMsg, but its result
                    // is replaced by true there.
                    lbResult = CheckSN12Ex(lsSno, out oMsg);
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                    {
                        lbResult = true;
                    }
                    if (!lbResult)
                    {
                        oMsg = "CPUID:" + CPUIDList.Split(',').GetValue(i).ToString() + ",CheckSNOAndWS 失敗！" + oMsg;
                        SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                        return false;
                    }

                    // The model is looked up through the same input table family that matched the
                    // CPUID, PARTS_PA_INPUT or PA_INPUT.
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                    {
                        lsSql = " Select a.ModelID from  " + TAttributeCollection.ProductDB + "..PACK_MO a with(nolock) ";
                        lsSql = lsSql + " join  " + TAttributeCollection.ProductDB + "..PARTS_PA_INPUT b  ";
                        lsSql = lsSql + " on a.PackMO = b.PackMO ";
                        lsSql = lsSql + " Where b.SNO = '" + EscapeSqlText(lsSno) + "' ";
                    }
                    else
                    {
                        lsSql = " Select a.ModelID from  " + TAttributeCollection.ProductDB + "..PACK_MO a with(nolock) ";
                        lsSql = lsSql + " join  " + TAttributeCollection.ProductDB + "..PA_INPUT b  ";
                        lsSql = lsSql + " on a.PackMO = b.PackMO ";
                        lsSql = lsSql + " Where b.SNO = '" + EscapeSqlText(lsSno) + "' ";
                    }

                    ldtbResult = mDB.ExecuteQueryCommand(lsSql).Tables[0];

                    // When no PACK_MO row joins, sModelID is "" for this item.
                    sModelID = "";
                    if (ldtbResult.Rows.Count > 0)
                    {
                        sModelID = ldtbResult.Rows[0]["ModelID"].ToString();
                    }

                    // The FAC station reads the ImagePathFAC field of the model, every other
                    // station reads ImagePath. A missing model passes ModelID "".
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PADownLoad_FAC)
                        lsSql = " exec " + TAttributeCollection.ProductDB + "..SPmyd_GetExpandFieldValue 'model','ImagePathFAC','modelid','" + EscapeSqlText(sModelID) + "' ";
                    else
                        lsSql = " exec " + TAttributeCollection.ProductDB + "..SPmyd_GetExpandFieldValue 'model','ImagePath','modelid','" + EscapeSqlText(sModelID) + "' ";

                    ldtbResult = mDB.ExecuteQueryCommand(lsSql).Tables[0];

                    // Only the first row's Filedvalue column is used. A blank value fails just
                    // like a missing row.
                    if (ldtbResult.Rows.Count > 0)
                    {
                        ImagePath = ldtbResult.Rows[0]["Filedvalue"].ToString().Trim();

                        if ("" == ImagePath)
                        {
                            oMsg = "設置的版本路徑不一致,請聯繫PE檢查!";
                            SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                            return false;
                        }

                        // This is assigned before the comparison below, so after a mismatch
                        // mImagePath already holds the new, differing path.
                        this.mImagePath = ImagePath;

                        // PrevImagePath holds the previous item's path, so every item in the list
                        // must resolve to the same image path. For "A,B", A giving P1 and B giving
                        // P2 fails on B.
                        if (PrevImagePath != "")
                        {
                            if (ImagePath != PrevImagePath)
                            {
                                oMsg = "設置的版本路徑不一致,請聯繫PE檢查!";
                                SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                                return false;
                            }
                        }
                        PrevImagePath = ImagePath;
                    }
                    else
                    {
                        oMsg = "ImagePath沒有設定";
                        SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                        return false;
                    }
                }//for
                if (ImagePath == "")
                {
                    oMsg = "ImagePath沒有設定";
                    SavaPUBDLL_LOG("", "", "", "", sMethodName, oMsg);
                    return false;
                }

                TLog.LogOut("CheckCPUID OK!");

                if (mLogFlag)
                {
                    SavaPUBDLL_LOG("", "", "", "", sMethodName, "End " + sMethodName + ", CheckCPUID OK ,CPUID List:" + CPUIDList);
                }

                return true;
            }
            catch
            {
                // The method name goes into the message, but the exception itself is discarded.
                oMsg = sMethodName + " 出現異常!";
                return false;
            }
        }


        //	檢驗一個IMEI是否在數據庫中存在
        public bool CheckIMEI(string aSNO, string aIMEI, string aIMEI2, out string oErrorMsg)
        {
            // Returns true only when PSID has a row for the SNO whose IMEI columns match the given
            // values. A count of zero falls through to the mismatch message at the end.
            oErrorMsg = "";

            #region

            if (!mIf_Online)
            {
                oErrorMsg = "禁止線外操作！";
                return false;
            }

            try
            {
                bool bResult = false;
                // A product database without an IMEI column in PSID is refused before any query is
                // built.
                bResult = mDB.IsColumnExist(TAttributeCollection.ProductDB, "PSID", "IMEI");
                if (!bResult)
                {
                    oErrorMsg = "此機種不支持IMEI！";
                    return false;
                }

                string sql = "";

                DataSet ds;
                DataTable dt;
                // Three query shapes are possible. With IMEI2 empty, only IMEI is matched. With
                // both values given, both are matched. With only IMEI2 given, only IMEI2 is
                // matched.
                if (aIMEI2 == "")
                {
                    sql = " select count(sno) from " + TAttributeCollection.ProductDB + "..PSID ";
                    sql += " where sno ='" + EscapeSqlText(aSNO) + "' and IMEI='" + EscapeSqlText(aIMEI) + "' ";
                }
                else
                {
                    if (aIMEI != "" && aIMEI2 != "")
                    {
                        // IMEI2 is checked for existence only on the branch that matches both
                        // columns.
                        bResult = mDB.IsColumnExist(TAttributeCollection.ProductDB, "PSID", "IMEI2");
                        if (!bResult)
                        {
                            oErrorMsg = "此機種不支持IMEI！";
                            return false;
                        }

                        sql = " select count(sno) from " + TAttributeCollection.ProductDB + "..PSID ";
                        sql += " where sno ='" + EscapeSqlText(aSNO) + "' and IMEI='" + EscapeSqlText(aIMEI) + "' and IMEI2='" + EscapeSqlText(aIMEI2) + "' ";
                    }
                    else
                    {
                        // Reached when aIMEI is empty and aIMEI2 is not, so aIMEI is ignored.
                        sql = " select count(sno) from " + TAttributeCollection.ProductDB + "..PSID ";
                        sql += " where sno ='" + EscapeSqlText(aSNO) + "'  and IMEI2='" + EscapeSqlText(aIMEI2) + "' ";
                    }
                }

                // The same SQL runs a second time below to get the table; this first run only
                // checks that a result table came back.
                ds = mDB.ExecuteQueryCommand(sql);
                if (ds.Tables.Count < 1)
                {
                    oErrorMsg = "獲取半制制令數量失敗!";
                    return false;
                }
                dt = mDB.ExecuteQueryCommand(sql).Tables[0];

                // count(sno) returns one row, so cell [0][0] is the number of matching rows, read
                // through CheckNull as an Int32.
                if (System.Convert.ToInt32(TParseString.CheckNull(dt.Rows[0][0], typeof(System.Int32))) > 0)
                {
                    return true;
                }
            }
            catch
            {
                oErrorMsg = "CheckIMEI失敗！";
                return false;
            }
            oErrorMsg = "SNO與IMEI不匹配！";
            return false;

            #endregion
        }


        //	檢驗機身權限
        public bool CheckLimit(out string oErrorMsg)
        {
            // Two permission checks must both give 1. The first is the login's own value from
            // GetLimit; the second is the value for key "WD25" from CheckLimit.
            oErrorMsg = "";

            int iLimit = 0;

            if (!mIf_Online)
            {
                oErrorMsg = "禁止線外操作！";
                return false;
            }

            try
            {
                bool isPass = false;
                // The server name is set on the static gServerName before the TLimit instance is
                // created.
                Limit6N.TLimit.gServerName = TAttributeCollection.Server;
                Limit6N.TLimit limit = new Limit6N.TLimit();
                limit.GetLimit(TAttributeCollection.LastLoginID, ref iLimit);
                // A value of 99 gives the system-error message. Any other value except 1 gives the
                // no-permission message.
                if (iLimit.Equals(99))
                {
                    oErrorMsg = "系統錯誤(檢查用戶權限)";
                    return isPass;
                }
                if (!iLimit.Equals(1))
                {
                    oErrorMsg = "沒有權限(檢查用戶權限)";
                    return isPass;
                }
                // iLimit is reused, so its value now comes only from this second call.
                limit.CheckLimit("WD25", ref iLimit);
                if (iLimit.Equals(1))
                {
                    isPass = true;
                    return isPass;
                }
                else
                {
                    oErrorMsg = "沒有權限(檢查用戶權限)";
                    return isPass;
                }
            }
            catch
            {
                oErrorMsg = "CheckMAC失敗！";
                return false;
            }

        }

        //	檢驗一個MAC是否存在
        public bool CheckMAC(string aSNO, string aMAC, out string oErrorMsg)
        {

            // Compares the MAC stored in PSID for the SNO with the input. A missing row, an empty
            // stored value or a difference each fail with their own message.
            oErrorMsg = "";

            #region
            if (!mIf_Online)
            {
                oErrorMsg = "禁止線外操作！";
                return false;
            }

            try
            {
                bool bResult = false;
                // Without a MAC column in PSID the method fails before querying.
                bResult = mDB.IsColumnExist(TAttributeCollection.ProductDB, "PSID", "MAC");
                if (!bResult)
                {
                    oErrorMsg = "SNO與MAC不匹配！";
                    return false;
                }

                string sql = "";
                // Only the first PSID row for the SNO is used.
                sql = " select MAC from " + TAttributeCollection.ProductDB + "..PSID ";
                sql = sql + " where sno ='" + EscapeSqlText(aSNO) + "'  ";
                DataTable dt = mDB.ExecuteQueryCommand(sql).Tables[0];

                if (dt.Rows.Count < 1)
                {
                    oErrorMsg = "SNO對應的燒號信息（PSID表記錄）不存在！";
                    return false;
                }

                string sDBMAC = "";

                sDBMAC = TParseString.CheckNull(dt.Rows[0][0], typeof(System.String)).ToString();

                if (sDBMAC.Equals(string.Empty))
                {
                    oErrorMsg = "MAC信息不存在！";
                    return false;
                }
                // Only the input is trimmed, and the comparison is exact and case-sensitive. For
                // example, input " 00AA " matches a stored "00AA", but "00aa" does not.
                if (sDBMAC.Equals(aMAC.Trim()))
                {
                    return true;
                }
                else
                {
                    oErrorMsg = "MAC比對不一致! 輸入：" + aMAC + " 系統中:" + sDBMAC;
                    return false;
                }
            }
            catch
            {
                oErrorMsg = "CheckMAC失敗！";
                return false;
            }

            #endregion
        }

        //	返回可用的FA制令 可能有多個
        public bool GetFaOrder(out string oFaOrder, out string oMsg)
        {
            // Lists every open FA order of the current product that still has quantity left.
            // oFaOrder stays "" when nothing matches.
            oMsg = "";
            string sFaOrder = "";
            oFaOrder = sFaOrder;
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            string vProductDB;
            int iProductID;
            string strSql;
            DataTable dt;
            int iRow, i;
            try
            {
                vProductDB = TAttributeCollection.ProductDB;
                // A non-numeric ProductID throws here; the catch below wraps it and rethrows.
                iProductID = System.Int32.Parse(TAttributeCollection.ProductID);

                // AlterQty is the remaining quantity, TotalQty minus FaInputQty.
                strSql = " select o.WnID, o.WorkNo, ( o.TotalQty - o.FaInputQty ) as AlterQty, ";
                strSql = strSql + " m.ModelName, m.GroupID, m.ConfigCode, m.Description, ";
                strSql = strSql + " o.TotalQty, o.FaInputQty from  " + vProductDB + "..FA_ORDER o ";
                strSql = strSql + " inner join  " + vProductDB + "..MODEL m with(nolock) on (o.ModelID = m.ModelID and o.ProductID = m.ProductID) ";
                strSql = strSql + "  where (m.deleted=0 or m.deleted is null) and o.ProductID =" + iProductID;
                strSql = strSql + " and ( o.TotalQty - o.FaInputQty ) > 0 ";
                // Orders with Status 'C' are excluded. WorkNo must end in P or L followed by T.
                strSql = strSql + " and o.Status<>'C' AND WorkNo like '%[PL]T' ";
                strSql = strSql + " order by o.WorkNo  ";
                dt = mDB.ExecuteQueryCommand(strSql).Tables[0];
                iRow = dt.Rows.Count;
                if (iRow > 0)
                {
                    for (i = 0; i < iRow; i++)
                    {
                        // Each row becomes six comma-separated fields ending in ';'. For example,
                        // one row gives "12,W1PT,100,40,M1,Desc;", where 40 is 100 minus 60
                        // already input.
                        oFaOrder = oFaOrder + dt.Rows[i]["WnID"].ToString() + "," + dt.Rows[i]["WorkNo"].ToString() + ",";
                        oFaOrder = oFaOrder + dt.Rows[i]["TotalQty"].ToString() + "," + dt.Rows[i]["AlterQty"].ToString() + ",";
                        oFaOrder = oFaOrder + dt.Rows[i]["ModelName"].ToString() + "," + dt.Rows[i]["Description"].ToString() + ";";
                    }
                    return true;
                }
                oMsg = "獲取FA制令失敗！ 沒有符合條件的記錄！";
                return false;
            }
            catch (Exception exp)
            {
                // A TCustomException is identified by its type name and turns into a plain false.
                // Any other exception is wrapped in a new TCustomException built from the shared
                // ExpAttrib and thrown.
                if (exp.GetType().Name != "TCustomException")
                {
                    oMsg = "獲取制令失敗！";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetFaOrder failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "GetFaOrder";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        //	過站是否調用SaveFaOrder(是否檢查FAOrder) 不調用傳 ""
        public bool CheckMakeOrderFa(string aSNO, string aWnID, out string oMsg, out bool oShowMessage)
        {
            // Compares the FA order already recorded in PRODUCT_STATUS.MakeOrderFa with aWnID and
            // sets the fields that SaveFaInput reads. A return of false with oShowMessage true
            // asks the caller to confirm the switch to a different order.
            try
            {
                oMsg = "";
                oShowMessage = false;
                // Empty SNO and WnID are rejected before any query. mIfFaOrder fields stay
                // unchanged on these paths.
                if (aSNO == "")
                {
                    oMsg = "SNO為空！";
                    return false;
                }
                if (aWnID == "")
                {
                    oMsg = "Fa Order為空！";
                    return false;
                }
                string vProductDB = TAttributeCollection.ProductDB;
                string strSql = " select * from " + vProductDB + "..PRODUCT_STATUS ";
                strSql = strSql + " where sno='" + EscapeSqlText(aSNO) + "' ";
                DataTable dt = new DataTable();
                dt = mDB.ExecuteQueryCommand(strSql).Tables[0];
                if (dt.Rows.Count < 1)
                {
                    oMsg = "獲取FA制令失敗！ 沒有符合條件的記錄！";
                    return false;
                }
                // A stored value of 0 means no order is recorded yet, so SaveFaInput will take the
                // first-input branch. mIfFaOrderEqual is left as it was.
                int iWnID = System.Convert.ToInt32(TParseString.CheckNull(dt.Rows[0]["MakeOrderFa"], typeof(System.Int32)));
                if (iWnID == 0)
                {
                    mIfFaOrderExist = false;
                    return true;
                }
                // The comparison is on text. Stored 12 equals "12" but not "012" or " 12".
                if (iWnID.ToString() == aWnID)
                {
                    mIfFaOrderExist = true;
                    mIfFaOrderEqual = true;
                    return true;
                }

                // These three values let SaveFaInput reverse one unit on mOriginalWnID before
                // counting the unit against the new order.
                mIfFaOrderExist = true;
                mIfFaOrderEqual = false;
                mOriginalWnID = iWnID.ToString();
                oMsg = " 現在制令和上次投入的不同, 確定是否繼續? ";
                oShowMessage = true;
                return false;
            }
            catch (Exception exp)
            {
                // Unlike the other catch blocks, a TCustomException here also resets oShowMessage
                // and sets a message.
                if (exp.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckMakeOrderFa failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "CheckMakeOrderFa";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    oShowMessage = false;
                    oMsg = "CheckMakeOrderFa failed!\n";
                    return false;
                }
            }

        }

        //	獲取版本
        public bool GetMasterModeVersion(out string oVersion, out string oMsg)
        {

            // Returns every HWREV row flagged for FA as "RevNo,HwRev,SwRev;" entries. For example,
            // two rows give "A,1,2;B,1,3;".
            oMsg = "";
            string sVersion = "";
            oVersion = sVersion;

            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            string vProductDB;
            int iProductID;
            string strSql;
            DataTable dt;
            int iRow, i;
            try
            {
                vProductDB = TAttributeCollection.ProductDB;
                iProductID = System.Int32.Parse(TAttributeCollection.ProductID);

                // isnull turns missing HwRev or SwRev into "", so each entry always has three
                // fields.
                strSql = " select RevNo,  isnull(HwRev,'') as HwRev, isnull(SwRev,'') as SwRev ";
                strSql = strSql + " from  " + vProductDB + "..HWREV ";
                // Rows whose fa flag is NULL count as 0 and are left out.
                strSql = strSql + " where isnull(fa,0) =1 order by RevNo, HwRev, SwRev ";
                dt = mDB.ExecuteQueryCommand(strSql).Tables[0];

                iRow = dt.Rows.Count;
                if (iRow > 0)
                {
                    for (i = 0; i < iRow; i++)
                    {
                        oVersion = oVersion + dt.Rows[i]["RevNo"].ToString() + ",";
                        oVersion = oVersion + dt.Rows[i]["HwRev"].ToString() + ",";
                        oVersion = oVersion + dt.Rows[i]["SwRev"].ToString() + ";";
                    }
                    return true;
                }
                oMsg = "獲取版本失敗！ 沒有符合條件的記錄！";
                return false;
            }
            catch (Exception exp)
            {
                if (exp.GetType().Name != "TCustomException")
                {
                    oMsg = "獲取版本失敗！";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetMasterModeVersion failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "GetMasterModeVersion";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        //	保存半制在制入庫信息
        public bool SaveFaInput(string aWnID, string aSNO, string aRevNo, out string oMsg)
        {

            // Records the unit's input to FA order aWnID. It rejects empty arguments, an order
            // that is used up, and an SA/FA mismatch before opening the transaction. The FA_ORDER
            // branch it takes depends on the fields set by CheckMakeOrderFa.
            oMsg = "";
            int TotalQty = 0;
            int FaInputQty = 0;

            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            // The arguments are trimmed only for this emptiness test; the stored values are not
            // trimmed.
            if (aWnID.Trim() == "")
            {
                oMsg = "WnID為空！";
                return false;
            }

            if (aSNO.Trim() == "")
            {
                oMsg = "SNO為空！";
                return false;
            }

            if (aRevNo.Trim() == "")
            {
                oMsg = "RevNo為空！";
                return false;
            }

            // The order quantities are read outside the transaction. A failed lookup returns its
            // own message before the capacity test.
            bool bResult = GetFaOrderQty(aWnID, out TotalQty, out FaInputQty, out oMsg);
            if (!bResult)
            {
                return bResult;
            }
            // For example, TotalQty 10 with FaInputQty 9 passes, because 9+1 is not more than 10.
            // FaInputQty 10 fails. This test runs even when the unit is re-input to the same
            // order.
            if (FaInputQty + 1 > TotalQty)
            {
                oMsg = "製令已經用完！";
                return false;
            }

            // This runs before the transaction, so a mismatch leaves the database untouched.
            if (!CheckIfSaFaOrder(aSNO, aWnID, out oMsg))
            {
                return false;
            }

            mDB.StartTransaction("SaveFaOrder");
            try
            {
                string vProductDB = TAttributeCollection.ProductDB;
                int iProductID = System.Int32.Parse(TAttributeCollection.ProductID);
                string strSql;

                // If no order was recorded, FA_ORDER is incremented. If a different order was
                // recorded, the old order is reversed and the new one incremented. If the same
                // order was recorded, FA_ORDER is not touched and only PRODUCT_STATUS is
                // rewritten.
                if (!mIfFaOrderExist)
                {
                    #region
                    strSql = " update  " + vProductDB + "..FA_ORDER ";
                    // Status and CloseDate use the quantity read earlier, but the increment uses
                    // the column value. With TotalQty 10 and FaInputQty 9, the row becomes 'C'
                    // with CloseDate set. With FaInputQty 0, OpenDate is set as well.
                    strSql = strSql + " set Status ='" + (FaInputQty + 1 >= TotalQty ? "C" : "O") + "', ";
                    strSql = strSql + "  Udt = GetDate(), FaInputQty = isnull( FaInputQty, 0 ) + 1 ";
                    if (FaInputQty == 0)
                    {
                        strSql = strSql + " , OpenDate = GetDate() ";
                    }
                    if (FaInputQty + 1 >= TotalQty)
                    {
                        strSql = strSql + " , CloseDate = GetDate() ";
                    }
                    // aWnID is parsed as Int32, so non-numeric text throws and the catch rolls
                    // back.
                    strSql = strSql + " where WnID =" + System.Int32.Parse(aWnID);
                    mDB.ExecuteNoneQueryCommand(strSql);
                    #endregion
                }
                //如果投入的制令和原來的制令 不一致,需要做的處理,增加和減少制令數量
                else if (!mIfFaOrderEqual)
                {
                    // Takes one unit off the previous order inside the same transaction; if
                    // that fails, nothing is saved.
                    if (!ReverseFaOrderQty(this.mOriginalWnID, out oMsg))
                    {
                        mDB.RollBackTransaction("SaveFaOrder");
                        return false;
                    }
                    #region
                    // This is the same increment as the first-input branch, run only after the
                    // reversal succeeded.
                    strSql = " update  " + vProductDB + "..FA_ORDER ";
                    strSql = strSql + " set Status ='" + (FaInputQty + 1 >= TotalQty ? "C" : "O") + "', ";
                    strSql = strSql + "  Udt = GetDate(), FaInputQty = isnull( FaInputQty, 0 ) + 1 ";
                    if (FaInputQty == 0)
                    {
                        strSql = strSql + " , OpenDate = GetDate() ";
                    }
                    if (FaInputQty + 1 >= TotalQty)
                    {
                        strSql = strSql + " , CloseDate = GetDate() ";
                    }
                    strSql = strSql + " where WnID =" + System.Int32.Parse(aWnID);
                    mDB.ExecuteNoneQueryCommand(strSql);
                    #endregion
                }

                // This runs on all three branches, so MakeOrderFa always ends up as the new order.
                strSql = " update " + vProductDB + "..PRODUCT_STATUS ";
                strSql = strSql + " set MakeOrderFa =" + System.Int32.Parse(aWnID);
                strSql = strSql + " where SNO ='" + EscapeSqlText(aSNO) + "' ";
                mDB.ExecuteNoneQueryCommand(strSql);

                // HWRev is written in a separate UPDATE within the same transaction.
                strSql = " update  " + vProductDB + "..PRODUCT_STATUS ";
                strSql = strSql + " set HWRev ='" + EscapeSqlText(aRevNo) + "' ";
                strSql = strSql + " where SNO ='" + EscapeSqlText(aSNO) + "' ";

                mDB.ExecuteNoneQueryCommand(strSql);

                mDB.CommitTransaction("SaveFaOrder");

                return true;
            }
            catch (Exception exp)
            {
                // Every exception rolls back first. Then a TCustomException becomes false, and any
                // other one is wrapped and rethrown.
                mDB.RollBackTransaction("SaveFaOrder");
                if (exp.GetType().Name != "TCustomException")
                {
                    oMsg = "保存FaInput信息失敗！";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":SaveFaInput failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "SaveFaInput";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        #region Private

        //根據FaOrder獲取制令數量信息
        private bool GetFaOrderQty(string aWnID, out int oTotalQty, out int oFaInputQty, out string oMsg)
        {

            // Reads TotalQty and FaInputQty of the order, both read through CheckNull as Int32. A
            // missing order returns false with a message, and the out values stay 0.
            oMsg = "";
            oTotalQty = 0;
            oFaInputQty = 0;

            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }
            try
            {
                string vProductDB = TAttributeCollection.ProductDB;
                int iProductID = System.Int32.Parse(TAttributeCollection.ProductID);
                string strSql;
                strSql = " select a.WnID, a.TotalQty, a.FaInputQty, a.WorkNo ";
                strSql = strSql + " from  " + vProductDB + "..FA_ORDER a ";
                // A non-numeric aWnID makes Parse throw, which is wrapped by the catch below.
                strSql = strSql + " where a.WnID =" + System.Int32.Parse(aWnID);

                DataTable dt = mDB.ExecuteQueryCommand(strSql).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    oTotalQty = System.Convert.ToInt32(TParseString.CheckNull(dt.Rows[0]["TotalQty"], typeof(System.Int32)));
                    oFaInputQty = System.Convert.ToInt32(TParseString.CheckNull(dt.Rows[0]["FaInputQty"], typeof(System.Int32)));

                    return true;
                }
                oMsg = "獲取FA制令失敗！ 沒有符合條件的記錄！";
                return false;
            }
            catch (Exception exp)
            {
                if (exp.GetType().Name != "TCustomException")
                {
                    oMsg = "獲取半制制令數量失敗!";
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetFaOrderQty failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "GetFaOrderQty";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        //檢查 FaWorkOrder與 SaWorkOrder 是否一致
        public bool CheckIfSaFaOrder(string aSNO, string aFaWnID, out string oMsg)
        {

            // When ProcessLoss is 0, missing or unrecognised, the unit's SA order must match the
            // FA order on the last two WorkNo characters and on GroupID. When ProcessLoss is 1 or
            // 2, the check is skipped.
            oMsg = "";
            string LostProcess = "";

            // The LostProcess value is not used further here.
            if (this.CheckIfNormalFlow(out LostProcess, out oMsg))
            {

                DataTable dtSA = GetSAOrderInfo(aSNO);
                if (dtSA.Rows.Count < 1)
                {
                    oMsg = "無法查詢到" + aSNO + "的SA製令信息！";
                    return false;
                }

                DataTable dtFA = GetFAOrderInfoByFaOrderID(aFaWnID);
                if (dtFA.Rows.Count < 1)
                {
                    oMsg = "無法查詢到FA製令信息！";
                    return false;
                }

                string sSAWorkNo = dtSA.Rows[0]["WorkNo"].ToString().Trim();
                string sFAWorkNo = dtFA.Rows[0]["WorkNo"].ToString().Trim();

                // For example, SA "A100PT" and FA "B200PT" match on "PT", while SA "A100LT"
                // against FA "B200PT" fails.
                if (sSAWorkNo.Substring(sSAWorkNo.Length - 2) != sFAWorkNo.Substring(sFAWorkNo.Length - 2))
                {
                    oMsg = "SA製令（" + sSAWorkNo + "）與FA製令(" + sFAWorkNo + ")不一致！";
                    return false;
                }

                // GroupID is compared after trimming. The FA side is already "" for NULL through
                // isnull in its query.
                string sSAGroup = dtSA.Rows[0]["GroupID"].ToString().Trim();
                string sFAGroup = dtFA.Rows[0]["GroupID"].ToString().Trim();

                if (sSAGroup != sFAGroup)
                {
                    oMsg = "SA製令群組（" + sSAGroup + "）與FA製令群組(" + sFAGroup + ")不一致！";
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }


        }

        //沖減制令數量
        private bool ReverseFaOrderQty(string aWnID, out string oMsg)
        {
            try
            {
                oMsg = "";
                int TotalQty = 0;
                int FaInputQty = 0;

                // "0" is the text that CheckMakeOrderFa would produce for an order that was never
                // recorded.
                if (aWnID == "" || aWnID == "0")
                {
                    oMsg = " FaOrder 為空！";
                    return false;
                }

                // The status below uses the quantity read here, while the decrement uses the
                // column value.
                bool bResult = GetFaOrderQty(aWnID, out TotalQty, out FaInputQty, out oMsg);
                if (!bResult)
                {
                    return bResult;
                }

                string vProductDB = TAttributeCollection.ProductDB;
                string strSql = " update  " + vProductDB + "..FA_ORDER ";
                // For example, TotalQty 10 and FaInputQty 10 gives 9 >= 10, which is false, so the
                // order returns to 'O' and can take input again.
                strSql = strSql + " set Status ='" + (FaInputQty - 1 >= TotalQty ? "C" : "O") + "', ";
                strSql = strSql + "  Udt = GetDate(), FaInputQty = isnull( FaInputQty, 0 ) - 1 ";
                if (FaInputQty == 0)
                {
                    strSql = strSql + " , OpenDate = GetDate() ";
                }
                if (FaInputQty - 1 >= TotalQty)
                {
                    strSql = strSql + " , CloseDate = GetDate() ";
                }
                strSql = strSql + " where WnID =" + System.Int32.Parse(aWnID);

                mDB.ExecuteNoneQueryCommand(strSql);
                return true;
            }
            catch (Exception exp)
            {
                // A non-custom exception is rethrown wrapped, and SaveFaInput's catch then rolls
                // the whole transaction back.
                if (exp.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":ReverseFaOrderQty failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "ReverseFaOrderQty";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    oMsg = "ReverseFaOrderQty failed!\n";
                    return false;
                }
            }
        }

        //检查产品是否已經记录过SA制令
        private bool CheckIfNormalFlow(out string LostProcess, out string oMsg)
        {
            // Reads SYSPARAM ProcessLoss and returns true for the normal flow, meaning SA/FA
            // checks apply. Values 1 and 2 return false and put the value in LostProcess. A
            // missing row, "0" or any other value returns true.
            oMsg = "";
            LostProcess = "0";
            try
            {
                // A NULL KeyValue reads as '0', so it counts as the normal flow.
                string strSql = " select isnull(KeyValue,'0') as KeyValue from " + TAttributeCollection.ProductDB + "..SYSPARAM ";
                strSql = strSql + " where KeyWord='ProcessLoss' ";

                DataTable dt = mDB.ExecuteQueryCommand(strSql).Tables[0];
                if (dt.Rows.Count < 1)
                {
                    return true;
                }
                if (dt.Rows[0]["KeyValue"].ToString().Trim() == "0")
                {
                    return true;
                }
                if (dt.Rows[0]["KeyValue"].ToString().Trim() == "1")
                {
                    LostProcess = "1";
                    return false;
                }
                if (dt.Rows[0]["KeyValue"].ToString().Trim() == "2")
                {
                    LostProcess = "2";
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                // The wrapped message and method name use "CheckIfSAExist" rather than this
                // method's name.
                if (exp.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckIfSAExist failed!\n" + exp.Message;
                    ExpAttrib.MethodName = "CheckIfSAExist";
                    throw new TCustomException(ExpAttrib);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns GroupID, ModelID and WorkNo of the FA order, with NULL GroupID and WorkNo read
        /// as "". Every exception, including a TCustomException, is wrapped and thrown as a new
        /// one.
        /// </summary>
        private DataTable GetFAOrderInfoByFaOrderID(string aFAWnID)
        {
            try
            {
                string strSql = " select isnull(GroupID,'') as GroupID,t1.ModelID,isnull(t1.WorkNo,'') as WorkNo from ";
                strSql = strSql + " " + TAttributeCollection.ProductDB + "..FA_order t1 with(nolock) ";
                // The join is on ModelID alone. GetFaOrder, by contrast, also matches ProductID.
                strSql = strSql + " join " + TAttributeCollection.ProductDB + "..Model t2 with(nolock) on t1.ModelID = t2.ModelID  ";
                strSql = strSql + " where  t1.WnID=" + System.Int32.Parse(aFAWnID);

                DataTable dt = mDB.ExecuteQueryCommand(strSql).Tables[0];

                // Callers read Rows.Count, so null is replaced by an empty table.
                if (dt == null)
                {
                    dt = new DataTable();
                }
                return dt;
            }
            catch (Exception exp)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSAOrderInfo failed!\n" + exp.Message;
                ExpAttrib.MethodName = "GetSAOrderInfo";
                throw new TCustomException(ExpAttrib);
            }
        }

        #endregion

    }
}
