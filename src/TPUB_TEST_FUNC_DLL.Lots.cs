/*
 * Reads and writes production tables for serial numbers (SNO), part-lot records, the OQC FA
 * sampling settings and lot numbers. Queries are built as SQL text against
 * TAttributeCollection.ProductDB or fisdb and run through mDB. Most failures fill ExpAttrib and
 * are then either thrown as TCustomException or reported as a failure value plus oMsg. For lots,
 * AllocateNewLotNum asks CheckIfAllocateLotNum whether the line's newest lot can still take units.
 * If it cannot, InsertNewLotNum builds a number with GenerateLotNum, reads GetLotNumSetting and
 * writes two rows through ExcTransact. SaveLotInfo then links an SNO to a lot and advances its
 * count and status, and LotAbort closes a lot early.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;

namespace PUB_TEST_FUNC_DLL
{
    ///<summary>
    ///COM動態函式庫
    ///</summary>
    public partial class  TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface 
    {
        # region "GetSAOrderInfo 獲取訂單號相關信息"
        ///<summary>
        ///獲取訂單號相關信息
        ///</summary>
        ///<param name="aSNO">aSNO</param>
            
        private DataTable GetSAOrderInfo(string aSNO)
        {
            try
            {
                // Joins Product_status to sa_order on makeOrder = Wnid and then to Model, so an
                // SNO whose order or model row is missing yields no row; GroupID and WorkNo come
                // back as '' instead of NULL.
                string mSQL = " select t1.SNO,t1.makeOrder,isnull(GroupID,'') as GroupID ,t3.ModelID,isnull(t2.WorkNo,'') as WorkNo from ";
                mSQL = mSQL + TAttributeCollection.ProductDB + "..Product_status  t1 ";
                mSQL = mSQL + " join " + TAttributeCollection.ProductDB + "..sa_order t2 with(nolock) on t1.makeOrder=t2.Wnid ";
                mSQL = mSQL + " join " + TAttributeCollection.ProductDB + "..Model t3 with(nolock) on t3.ModelID = t2.ModelID  ";
                mSQL = mSQL + " where sno='" + EscapeSqlText(aSNO) + "' ";
                // A null table is replaced by an empty one so callers can test Rows.Count without
                // a null check.
                DataTable dt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                if (dt == null) dt = new DataTable();
                return dt;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad database name in ProductDB, reaches the caller as
                // TCustomException whose message starts with the product ID.
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetSAOrderInfo failed!\n" + ex.Message;
                ExpAttrib.MethodName = "GetSAOrderInfo";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }
        #endregion

        # region "CheckIfSavePartLots 檢查該產品PartLots是否需要記錄"
        ///<summary>
        ///檢查該產品PartLots是否需要記錄
        ///</summary>
        ///<param name="oMsg">oMsg</param>
        //ConFig_Type:27 sPartLots 上傳 工單后序設定是否记录PartLot，1=記錄

        public bool CheckIfSavePartLots(out string oMsg)
        {
            // oMsg stays empty on every normal return; it only gets text on the error path, just
            // before the rethrow.
            oMsg = "";
            try
            {
                // ProductID must be numeric; a value like "A1" makes int.Parse throw, which lands
                // in the catch below and is rethrown.
                int mPid = int.Parse(TAttributeCollection.ProductID);
                // The comparison uses the parsed number, so a ProductID of "0809" becomes 809,
                // prints as "809" and also takes this early false, with no query run.
                if (mPid.ToString().Equals("809") && TAttributeCollection.WS.Equals("72"))
                {
                    return false;
                }
                // Only the presence of a ConfigType 27 row for this product is tested; no column
                // of that row is read, so any such row counts as "record part lots".
                string mSQL = " select 1 ";
                mSQL += " from  FISDB..[PRODUCT_CONFIG] ";
                mSQL += " where productID=" + mPid + " and ConfigType=27 ";
                DataTable dt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                int CNT = dt.Rows.Count;
                if (CNT > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // A TCustomException arriving here is not rethrown; the method then returns false
                // with oMsg still empty, the same result as "not configured".
                if (ex.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckIfSavePartLots failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "CheckIfSavePartLots";
                    oMsg = ExpAttrib.Message;
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
                return false;
            }
        }
        #endregion

        # region "GetPartLotsType 獲取需要記錄的PartLots類型"
        ///<summary>
        ///獲取需要記錄的PartLots類型
        ///</summary>
        ///<param name="oPartLotsType">oPartLotsType</param>
        ///<param name="oMsg">oMsg</param>
            
        public bool GetPartLotsType(out string oPartLotsType, out string oMsg)
        {
            oMsg = "";
            oPartLotsType = "";
            try
            {
                int mPid = int.Parse(TAttributeCollection.ProductID);
                string mSQL = " select t1.PartType,t2.PartName ";
                mSQL += " from  FISDB..PART_LOTS_TYPE_PRODUCT t1 ";
                mSQL += " join FISDB..PART_LOTS_TYPE_BASIC t2 on t1.parttype = t2.parttype ";
                // ProductID is inlined as a parsed integer, so only digits reach the SQL text.
                mSQL += " where productID=" + mPid;
                DataTable dt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                int CNT = dt.Rows.Count;
                if (CNT > 0)
                {
                    // Each row appends "PartType;PartName,", so rows (1, PCB) and (2, LCD) give
                    // "1;PCB,2;LCD," with a trailing comma that callers must allow for when
                    // splitting.
                    for (int i = 0; i < CNT; i++)
                    {
                        oPartLotsType = oPartLotsType + BaseTools.ParseString.TParseString.CheckNull(dt.Rows[i]["PartType"], typeof(string)).ToString() + ";";
                        oPartLotsType = oPartLotsType + BaseTools.ParseString.TParseString.CheckNull(dt.Rows[i]["PartName"], typeof(string)).ToString() + ",";
                    }
                    return true;
                }
                else
                {
                    // No mapping rows is a normal false return with a message, not an exception.
                    oMsg = "未設定PartLots類型，請聯繫IE！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckIfSavePartLots failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "CheckIfSavePartLots";
                    oMsg = ExpAttrib.Message;
                    throw new BaseTools.Log.TCustomException(ExpAttrib);

                }
                return false;
            }
            
        }
        #endregion

        # region "GetPartLotsBasic 獲取PartLot類型需要記錄的料號"
        ///<summary>
        ///獲取PartLot類型需要記錄的料號
        ///</summary>
        ///<param name="aPartType">aPartType</param>
        ///<param name="PartLotsNo">PartLotsNo</param>
        ///<param name="oMsg">oMsg</param>
            
        public bool GetPartLotsBasic(string aPartType, out string PartLotsNo, out string oMsg)
        {
            oMsg = "";
            PartLotsNo = "";
            // aPartType must not be null, because this check runs before the try; whitespace-only
            // input is rejected with a message.
            if (aPartType.Trim().Length < 1)
            {
                oMsg = "PartLots類型不能為空！";
                return false;
            }
            try
            {
                string mCurrentDB = TAttributeCollection.ProductDB;
                int mPid = int.Parse(TAttributeCollection.ProductID);
                string mSQL = " select PartLotsNo ";
                mSQL = mSQL + " from  " + mCurrentDB + "..PART_LOTS_BASIC ";
                // The part type is parsed to an integer before it is inlined; a non-numeric value
                // throws FormatException, which is wrapped and rethrown. Only rows with Enable=1
                // are listed.
                mSQL += " where Enable=1 and PartType=" + int.Parse(aPartType.Trim());
                DataTable dt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                int CNT = dt.Rows.Count;
                if (CNT > 0)
                {
                    // Produces a comma-terminated list, e.g. part numbers A100 and B200 give
                    // "A100,B200,".
                    for (int i = 0; i < CNT; i++)
                    {
                        PartLotsNo = PartLotsNo + BaseTools.ParseString.TParseString.CheckNull(dt.Rows[i]["PartLotsNo"], typeof(string)).ToString() + ",";
                    }
                    return true;
                }
                else
                {
                    oMsg = "未設定PartLots基本信息，請聯繫IE！";
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":GetPartLotsBasic failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "GetPartLotsBasic";
                    oMsg = ExpAttrib.Message;
                    throw new BaseTools.Log.TCustomException(ExpAttrib);

                }
                return false;
            }
        }
        #endregion

        # region "SavePartLotsSNO 保存SNO的PartLots信息"
        ///<summary>
        ///保存SNO的PartLots信息
        ///</summary>
        ///<param name="aSNO">aSNO</param>
        ///<param name="aPartLotsNo">aPartLotsNo</param>
        ///<param name="aPartType">aPartType</param>
        ///<param name="oMsg">oMsg</param>
            
        public bool SavePartLotsSNO(string aSNO, string aPartLotsNo, string aPartType, out string oMsg)
        {
            oMsg = "";
            // All three inputs are trimmed here, outside the try, so a null argument throws
            // NullReferenceException rather than returning a message.
            aSNO = aSNO.Trim();
            aPartLotsNo = aPartLotsNo.Trim();
            aPartType = aPartType.Trim();
            if (aSNO.Length < 1)
            {
                oMsg = "SNO不能為空！";
                return false;
            }
            if (aPartLotsNo.Length < 1)
            {
                oMsg = "PartLots不能為空！";
                return false;
            }
            if (aPartType.Length < 1)
            {
                oMsg = "PartLots類型不能為空！";
                return false;
            }

            try
            {
                string mCurrentDB = TAttributeCollection.ProductDB;
                int mPid = int.Parse(TAttributeCollection.ProductID);
                int mRework = 0;
                // Rework numbers each save of the same SNO and part type: with stored Rework
                // values 0 and 1 the next is 2, and with none MAX is NULL so isnull yields 0.
                string mSQL = " select isnull(max(Rework)+1,0) as Rework ";
                mSQL = mSQL + " from " + mCurrentDB + "..PART_LOTS_SNO where SNO='" + EscapeSqlText(aSNO) + "' and PartType=" + int.Parse(aPartType) + "  ";
                DataTable dt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                if (dt.Rows.Count < 1)
                {
                    mRework = 0;
                }
                else
                {
                    // The aggregate query yields one row whenever it succeeds, so the value comes
                    // from this branch.
                    mRework = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dt.Rows[0]["Rework"], typeof(int)));
                }
                mSQL = " insert into ";
                mSQL = mSQL + "  " + mCurrentDB + "..PART_LOTS_SNO ";
                mSQL += " (SNO, PartType, Rework, PartLotsNo, LoginID, Cdt) ";
                // The lookup and the insert run as two separate commands with no transaction;
                // LoginID is the last logged-in user and Cdt is the database server's time.
                mSQL = mSQL + " values ('" + EscapeSqlText(aSNO.Trim()) + "','" + int.Parse(aPartType.Trim()) + "'," + mRework + ",'" + EscapeSqlText(aPartLotsNo) + "','" + EscapeSqlText(TAttributeCollection.LastLoginID) + "',getdate()) ";

                mDB.ExecuteNoneQueryCommand(mSQL);
                return true;
            }
            catch (Exception ex)
            {
                if (ex.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":SavePartLotsSNO failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "SavePartLotsSNO";
                    oMsg = ExpAttrib.Message;
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
                return false;
            }
        }
        #endregion

        # region "CheckIfOQCFAPartialCheck 01檢查OQC FA抽檢是否啟用"
        ///<summary>
        ///檢查OQC FA抽檢是否啟用，
        ///</summary>
        ///<returns>true=啟用，false=不啟用</returns>
            
        public bool CheckIfOQCFAPartialCheck()
        {
            try
            {
                int mPid = int.Parse(TAttributeCollection.ProductID);
                // Used when SYSPARAM has no OQCFAPartialCheckWS row or its value is empty; the
                // configured value replaces it after trimming.
                string mWsFaPacking = "72";
                string mSQL = " select isnull(KeyValue,0) as KeyValue  from " + TAttributeCollection.ProductDB + "..SYSPARAM ";
                mSQL += " where KeyWord = 'OQCFAPartialCheckWS' ";
                DataTable Packdt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                if (Packdt == null)
                {
                    Packdt = new DataTable();
                }
                if ((Packdt.Rows.Count > 0) && (!BaseTools.ParseString.TParseString.CheckNull(Packdt.Rows[0]["KeyValue"], typeof(string)).ToString().Equals("")))
                {
                    mWsFaPacking = BaseTools.ParseString.TParseString.CheckNull(Packdt.Rows[0]["KeyValue"], typeof(string)).ToString().Trim();
                }
                //WS 01包装统一参数控制参数中设置
                if ((TAttributeCollection.WS.Trim() != mWsFaPacking.Trim()) && (TAttributeCollection.WS.Trim() != "75"))
                {
                    // The station passes the gate only if its WS equals the configured packing WS
                    // or is "75"; e.g. with "80" configured, WS "75" continues and WS "72" returns
                    // false without the flag being read.
                    return false;
                }

                // The flag is read only after the station gate; a missing row returns false, and a
                // NULL KeyValue becomes 0 through isnull.
                mSQL = " select isnull(KeyValue,0) as KeyValue  from " + TAttributeCollection.ProductDB + "..SYSPARAM ";
                mSQL += " where KeyWord = 'OQC_FA_Partial_Check' ";
                Packdt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                if (Packdt == null)
                {
                    Packdt = new DataTable();
                }
                if (Packdt.Rows.Count < 1)
                {
                    return false;
                }
                // The match is exact and untrimmed, so only "1" enables sampling; " 1" or "Y"
                // count as off.
                if (BaseTools.ParseString.TParseString.CheckNull(Packdt.Rows[0]["KeyValue"], typeof(string)).ToString() == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // All errors, including a non-numeric ProductID, are rethrown, so callers cannot
                // read false as a failure.
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckIfOQCFAPartialCheck failed!\n" + ex.Message;
                ExpAttrib.MethodName = "CheckIfOQCFAPartialCheck";
                throw new BaseTools.Log.TCustomException(ExpAttrib);

            }
        }
        #endregion

        # region "CheckIfOQCFAPartialCheck2 檢查OQC FA抽檢是否啟用【2019-10-03 廢棄】"
        ///<summary>
        ///檢查OQC FA抽檢是否啟用，
        ///</summary>
        ///<returns>true=啟用，false=不啟用</returns>
        private bool CheckIfOQCFAPartialCheck2()
        {
            try
            {
                int mPid = int.Parse(TAttributeCollection.ProductID);
                // Reads the same OQC_FA_Partial_Check flag as the public check, but with no
                // station gate.
                string mSQL = " select isnull(KeyValue,0) as KeyValue  from " + TAttributeCollection.ProductDB + "..SYSPARAM ";
                mSQL += " where KeyWord = 'OQC_FA_Partial_Check' ";
                DataTable dt = mDB.ExecuteQueryCommand(mSQL).Tables[0];
                if (dt == null)
                {
                    dt = new DataTable();
                }
                if (dt.Rows.Count < 1)
                {
                    return false;
                }
                if (BaseTools.ParseString.TParseString.CheckNull(dt.Rows[0]["KeyValue"], typeof(string)).ToString() == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckIfOQCFAPartialCheck2 failed!\n" + ex.Message;
                ExpAttrib.MethodName = "CheckIfOQCFAPartialCheck2";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }
        #endregion

        # region "CheckOQC_FA_PartialCheckIfPass_AndCanPack 檢查OQC_FA抽檢結果並取結果可否包裝"
        ///<summary>
        ///檢查OQC_FA抽檢結果並取結果可否包裝
        ///</summary>
        ///<param name="aSNO">aSNO</param>
        ///<param name="oMsg">oMsg</param>
        ///<returns>true=看oMsg是否為空（空=抽檢OK；有訊息=抽檢NG），false=SQL執行失敗</returns>

        public bool CheckOQC_FA_PartialCheckIfPass_AndCanPack(string aSNO, out string oMsg)
        {
            try
            {
                oMsg = "";
                // Joins lot headers to the lot-to-SNO links and sorts by lot creation time, newest
                // first, so only the SNO's most recent lot decides the result.
                string aSQL = " select  M.CheckResult  from " + TAttributeCollection.ProductDB + "..PRODUCT_LOTNUM  M , " + TAttributeCollection.ProductDB + "..LOTNUM_SNO C  ";
                aSQL = aSQL + " where M.LotNum=C.LotNum and C.SNO='" + EscapeSqlText(aSNO) + "' Order by  M.CDT DESC ";
                DataTable dt = mDB.ExecuteQueryCommand(aSQL).Tables[0];
                if (dt == null)
                {
                    dt = new DataTable();
                }
                // An SNO that belongs to no lot passes, returning true with an empty oMsg.
                if (dt.Rows.Count < 1)
                {
                    return true;
                }
                // A CheckResult other than "1", including NULL, returns false with oMsg set; SQL
                // errors do not return false but throw from the catch.
                if (BaseTools.ParseString.TParseString.CheckNull(dt.Rows[0]["CheckResult"], typeof(string)).ToString() == "1")
                {
                    return true;
                }
                else
                {
                    oMsg = aSNO + ":OQC FA抽檢未過!請聯繫OQC處理!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckOQC_FA_PartialCheckIfPass_AndCanPack failed!\n" + ex.Message;
                ExpAttrib.MethodName = "CheckOQC_FA_PartialCheckIfPass_AndCanPack";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }
        #endregion

        # region "LotAbort 中止批次"
        ///<summary>
        ///中止批次
        ///</summary>
        ///<param name="aLotNum">aLotNum</param>
        ///<param name="oMsg">oMsg</param>
            
        public bool LotAbort(string aLotNum, out string oMsg)
        {
            try
            {
                oMsg = "";
                // Only the empty string is rejected; a lot number that matches no row still
                // updates nothing, commits and returns true.
                if (aLotNum == "")
                {
                    oMsg = "LotNum為空！";
                    return false;
                }
                // Setting LotStatus to ProductionFinish makes CheckIfAllocateLotNum report that a
                // new lot is needed and makes SaveLotInfo return 2 for this lot.
                mDB.StartTransaction("LotAbort");
                string aSQL = " update " + TAttributeCollection.ProductDB + "..PRODUCT_LOTNUM set LotStatus=" + TConst.LotNum_Status_ProductionFinish;
                aSQL = aSQL + ",LoginID='" + EscapeSqlText(TAttributeCollection.LastLoginID) + "',Udt=getdate() ";
                aSQL = aSQL + " where LotNum='" + EscapeSqlText(aLotNum) + "' ";
                mDB.ExecuteNoneQueryCommand(aSQL);
                mDB.CommitTransaction("LotAbort");
                // The log entry is written only after the commit succeeds.
                SaveLog("中止批次！(LotAbort)", "LotNum:" + aLotNum);
                return true;
            }
            catch (Exception ex)
            {
                // After rollback the method returns false with oMsg; the exception object is built
                // but not thrown, so callers see the failure only through the return value.
                mDB.RollBackTransaction("LotAbort");
                ExpAttrib.Message = TAttributeCollection.ProductID + ":LotAbort failed!\n" + ex.Message;
                ExpAttrib.MethodName = "LotAbort";
                new BaseTools.Log.TCustomException(ExpAttrib);
                oMsg = ExpAttrib.Message;
                return false;
            }
        }
        #endregion

        # region "GetLotNumUseInfo 獲取LOTNUM設定及使用信息"
        ///<summary>
        ///獲取LOTNUM設定及使用信息
        ///</summary>
        ///<param name="aLotNum">aLotNum</param>
        ///<param name="oSetLotQty">oSetLotQty</param>
        ///<param name="oPdtQty">oPdtQty</param>
        ///<param name="oLotStatus">oLotStatus</param>
        ///<param name="oMsg">oMsg</param>
            
        public bool GetLotNumUseInfo(string aLotNum, out int oSetLotQty, out int oPdtQty, out int oLotStatus, out string oMsg)
        {
            oMsg = "";
            // All outputs start at zero so they are defined on every return path, including the
            // missing-lot and error cases.
            oSetLotQty = oPdtQty = oLotStatus = 0;
            try
            {
                string aSQL = " select * from " + TAttributeCollection.ProductDB + "..PRODUCT_LOTNUM  ";
                aSQL = aSQL + " where  LotNum='" + EscapeSqlText(aLotNum) + "' ";
                DataTable DT = mDB.ExecuteQueryCommand(aSQL).Tables[0];
                if (DT == null) DT = new DataTable();
                // A lot number with no row is a false return with a message; SaveLotInfo turns
                // that false into an exception and so into its -1 result.
                if (DT.Rows.Count < 1)
                {
                    oMsg = "LotNum:" + aLotNum + " 批號不存在！";
                    return false;
                }
                int tSetLotQty = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(DT.Rows[0]["SettingLotQty"], typeof(int)));
                int tPdtQty = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(DT.Rows[0]["RealLotQty"], typeof(int)));
                int tLotStatus = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(DT.Rows[0]["LotStatus"], typeof(int)));
                oSetLotQty = tSetLotQty;
                oPdtQty = tPdtQty;
                oLotStatus = tLotStatus;
                return true;
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetLotNumUseInfo failed!\n" + ex.Message;
                ExpAttrib.MethodName = "GetLotNumUseInfo";
                oMsg = ExpAttrib.Message;
                new BaseTools.Log.TCustomException(ExpAttrib);
                return false;
            }
        }
        #endregion

        # region "SaveLotInfo 保存LOT信息"
        ///<summary>
        ///保存LOT信息
        ///</summary>
        ///<param name="aLotNum">aLotNum</param>
        ///<param name="aSNO">aSNO</param>
        ///<param name="oMsg">oMsg</param>
            
        public int SaveLotInfo(string aLotNum, string aSNO, out string oMsg)
        {
            oMsg = "";
            // Cleared on every call so callers reading it after a return of 2 never see text from
            // an earlier lot.
            mLotCompleteDescription = "";
            try
            {
                string aSQL = " select * from  " + TAttributeCollection.ProductDB + "..LOTNUM_SNO "; // ProductDB
                aSQL = aSQL + " where  LotNum='" + EscapeSqlText(aLotNum) + "' and SNO='" + EscapeSqlText(aSNO) + "' ";
                DataTable DT = mDB.ExecuteQueryCommand(aSQL).Tables[0];
                // An SNO already linked to this lot returns 1, the same code as success, but with
                // oMsg filled; a non-empty oMsg therefore does not by itself mean failure.
                if (DT.Rows.Count > 0)
                {
                    oMsg = " LotNum:" + aLotNum + "  SNO:" + aSNO + " LOTNUM_SNO已存在！";
                    return 1;
                }
                int SetLotQty = 0, PdtQty = 0, nLotStatus = 0;
                bool chk_result = GetLotNumUseInfo(aLotNum, out SetLotQty, out PdtQty, out nLotStatus, out oMsg);
                // Rethrowing the lookup message sends a missing lot or query failure into the
                // catch, which returns -1.
                if (!chk_result) throw new Exception(oMsg);
                if (nLotStatus == TConst.LotNum_Status_ProductionFinish)
                {
                    mLotCompleteDescription = "批次號:" + aLotNum + ",已經生產完,將重新生成新批次號!";
                    return 2;
                }
                string sSql = " insert into  " + TAttributeCollection.ProductDB + "..LOTNUM_SNO ";
                sSql = sSql + " (LotNum,SNO) values ('" + EscapeSqlText(aLotNum) + "','" + EscapeSqlText(aSNO) + "') ";
                // The new count decides the status: with SettingLotQty 100, a stored count of 98
                // becomes 99 (still UnderProduction), 99 becomes 100 (ProductionFinish), and 100
                // becomes 101, which returns 0 without writing anything.
                PdtQty = PdtQty + 1;
                if (PdtQty < SetLotQty)
                {
                    nLotStatus = TConst.LotNum_Status_UnderProduction;
                }
                else
                {
                    if (PdtQty > SetLotQty)
                    {
                        oMsg = "LotNum:" + aLotNum + " 此批次已生產完或已被強行中止！";
                        return 0;
                    }
                    else
                    {
                        nLotStatus = TConst.LotNum_Status_ProductionFinish;
                    }
                }
                string sSql2 = " update  " + TAttributeCollection.ProductDB + "..PRODUCT_LOTNUM ";
                sSql2 = sSql2 + " set RealLotQty=" + PdtQty + ",LotStatus=" + nLotStatus + ",LoginID='" + EscapeSqlText(TAttributeCollection.LastLoginID) + "', ";
                sSql2 = sSql2 + " Udt=getdate() ";
                sSql2 = sSql2 + " where LotNum='" + EscapeSqlText(aLotNum) + "' ";

                // The link insert and the counter update commit or roll back together, so
                // RealLotQty stays equal to the number of linked SNOs written through this path.
                ExcTransact("SaveLotInfo", sSql, sSql2);
                SaveLog("SaveLotInfo", "RealLotQty:" + PdtQty.ToString() + " LotStatus:" + nLotStatus.ToString());
                return 1;
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":SaveLotInfo failed!\n" + ex.Message;
                ExpAttrib.MethodName = "SaveLotInfo";
                oMsg = ExpAttrib.Message;
                new BaseTools.Log.TCustomException(ExpAttrib);
                return -1;
            }
        }
        #endregion

        
        #region 批次解密產
        
        /// <summary>
        /// Runs two statements in one named transaction; the same name is passed to start, commit
        /// and rollback, and the first statement runs before the second.
        /// </summary>
        private void ExcTransact(string TransName, string aSql, string aSql2)
        {
            mDB.StartTransaction(TransName);
            try
            {
                mDB.ExecuteNoneQueryCommand(aSql);
                mDB.ExecuteNoneQueryCommand(aSql2);
                mDB.CommitTransaction(TransName);
            }
            catch (Exception ex)
            {
                mDB.RollBackTransaction(TransName);
                // After rollback, a TCustomException from mDB is not rethrown and the method
                // returns normally; any other exception is wrapped and rethrown to the caller.
                if (ex.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + ex.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new BaseTools.Log.TCustomException(ExpAttrib);
                }
            }
        }

        private bool GenerateLotNum(out string oLotNum, out string oMsg)
        {
            oMsg = "";
            oLotNum = "";
            try
            {
                string mPdLineCode = TAttributeCollection.PdLine;
                // These starting values are always overwritten from the database date before the
                // number is built.
                int sYear = 10;
                int sMonth = 1;
                int sDay = 1;
                string sFlowNum = "";
                string sLotNum = "";
                string aSql = " select top 1 *, DATEPART(yy,getdate()) as nowYear,DATEPART(mm,getdate()) as nowMonth,DATEPART(dd,getdate()) as nowDay, ";
                // Reads the day's last lot number for this line plus the database clock, so the
                // date part of a new number follows the server and not the station. NextFlowNum is
                // the last four characters plus one, computed in SQL; a suffix of 0009 gives 10,
                // which ToString("0000") below pads back to 0010.
                aSql += " right(LotNum,4) as maxFlowNum,(right(LotNum,4)+1) as NextFlowNum ";
                // Only lots created on the server's current day for this line are considered, so
                // the sequence restarts at 0001 each day.
                aSql += " from fisdb..LotNum_basic where DATEDIFF(day, cdt, getdate())=0  ";
                aSql = aSql + " and depart='" + mPdLineCode + "' ";
                aSql += " order by cdt desc ";
                DataTable dt = mDB.ExecuteQueryCommand(aSql).Tables[0];
                // With no lot yet today, the date comes from a second query whose first row is
                // read; an empty pdline table makes Rows[0] throw, which is wrapped below.
                if (dt.Rows.Count < 1)
                {
                    string sSql = " select DATEPART(yy,getdate()) as nowYear,DATEPART(mm,getdate()) as nowMonth,DATEPART(dd,getdate()) as nowDay, ";
                    sSql += "  PDLineCode from fisdb..pdline  ";
                    DataTable dt2 = mDB.ExecuteQueryCommand(sSql).Tables[0];
                    // The number is two-digit year (Substring of the four-digit year), two-digit
                    // month, two-digit day, the line code and a four-digit flow number.
                    sYear = int.Parse(dt2.Rows[0]["nowYear"].ToString());
                    sMonth = int.Parse(dt2.Rows[0]["nowMonth"].ToString());
                    sDay = int.Parse(dt2.Rows[0]["nowDay"].ToString());
                    sFlowNum = "0001";
                    sLotNum = sYear.ToString().Substring(2, 2) + sMonth.ToString("00") + sDay.ToString("00") + mPdLineCode + sFlowNum;
                }
                else
                {
                    sYear = int.Parse(dt.Rows[0]["nowYear"].ToString());
                    sMonth = int.Parse(dt.Rows[0]["nowMonth"].ToString());
                    sDay = int.Parse(dt.Rows[0]["nowDay"].ToString());
                    // The line code is taken from the stored row's depart column, which the query
                    // has already limited to the current line.
                    mPdLineCode = dt.Rows[0]["depart"].ToString();
                    // A last suffix of 9999 gives NextFlowNum 10000, and ToString("0000") keeps
                    // all five digits, so the number grows by one character.
                    int iNextFlowNum = int.Parse(dt.Rows[0]["NextFlowNum"].ToString());
                    sFlowNum = iNextFlowNum.ToString("0000");
                    sLotNum = sYear.ToString().Substring(2, 2) + sMonth.ToString("00") + sDay.ToString("00") + mPdLineCode + sFlowNum;
                }
                oLotNum = sLotNum;

                return true;
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GenerateLotNum failed!\n" + ex.Message;
                ExpAttrib.MethodName = "GenerateLotNum";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }
        
        private DataTable GetLotNumSetting()
        {
            try
            {
                // Returns every settings row for the product; InsertNewLotNum uses only the first.
                string aSql = " select * from fisdb..LotNum_Setting where productid=" + int.Parse(TAttributeCollection.ProductID);
                DataTable dt = mDB.ExecuteQueryCommand(aSql).Tables[0];
                if (dt == null) dt = new DataTable();
                return dt;
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetLotNumSetting failed!\n" + ex.Message;
                ExpAttrib.MethodName = "GetLotNumSetting";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }

        //oRes:0=成功產生，1=LOTNUM存在
        
        private bool InsertNewLotNum(out string oLotNum, out string oMsg,out int oRes)
        {
            oLotNum = "";
            oMsg = "";
            oRes = 0;
            string mLotNum = "";
            try
            {
                // The boolean result is not checked because GenerateLotNum signals failure by
                // throwing, which the catch below handles.
                this.GenerateLotNum(out oLotNum, out oMsg);
                mLotNum = oLotNum;
                // If the generated number already exists (for example another station just created
                // it), oRes=1 tells the caller to re-check instead of failing.
                string aSql = " select top 1 * from fisdb..LotNum_basic where  LotNum='" + mLotNum + "' ";
                DataTable dt = mDB.ExecuteQueryCommand(aSql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    oRes = 1;
                    return false;
                }
                DataTable dtLotNumSetting = this.GetLotNumSetting();
                if (dtLotNumSetting.Rows.Count < 1)
                {
                    oMsg = "批次設定不存在！";
                    return false;
                }
                int LotQty = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dtLotNumSetting.Rows[0]["LotQty"], typeof(int)));
                int SampleQty = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dtLotNumSetting.Rows[0]["SampleQty"], typeof(int)));
                // The actual sample size starts equal to the configured one.
                int RealSampleQty = SampleQty;
                int SettingAQLID = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dtLotNumSetting.Rows[0]["AQLID"], typeof(int)));
                int SettingLevelID = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dtLotNumSetting.Rows[0]["LevelID"], typeof(int)));
                // The basic row records product, lot and line for numbering; the product-database
                // row carries the configured lot size, sample size, AQL and level that later
                // checks compare against.
                aSql = " insert into fisdb..LotNum_basic (productID,LotNum,Depart) ";
                aSql = aSql + " values(" + int.Parse(TAttributeCollection.ProductID) + ",'" + oLotNum + "','" + TAttributeCollection.PdLine + "') ";
                string aSql2 = " insert into " + TAttributeCollection.ProductDB + "..Product_LOTNUM ";
                aSql2 = aSql2 + " (LotNum,SettingLotQty,SettingSampleQty,SettingAQLID,SettingLevelID,RealSampleQty) ";
                aSql2 = aSql2 + " values ('" + oLotNum + "'," + LotQty + "," + SampleQty + "," + SettingAQLID + "," + SettingLevelID + "," + RealSampleQty + " ) ";
                // Both inserts share one transaction so a lot never exists in one table without
                // the other.
                ExcTransact("InsertNewLotNum", aSql, aSql2);
                return true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                string msgKey = "Cannot insert duplicate key in object";
                // A duplicate-key error means another station inserted the same number between the
                // existence check and the insert; it is treated like an existing lot (oRes=1)
                // instead of an error.
                if (msg.Contains(msgKey))
                {
                    oRes = 1;
                    return false;
                }
                else
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":InsertNewLotNum failed!\n" + ex.Message + " \n";
                    ExpAttrib.MethodName = "InsertNewLotNum";
                    // Any other failure is rethrown as a plain Exception. The caller, AllocateNewLotNum,
                    // catches it and returns false.
                    throw new Exception(ExpAttrib.Message);
                }
            }
        }

        
        public bool AllocateNewLotNum(out string oLotNum, out string oMsg)
        {
            oLotNum = "";
            oMsg = "";
            int mInsertResStatus = 0;
            bool Results = false;
            try
            {
                //5次重試
                for (int i = 0; i < 5; i++)
                {
                    // Passing an empty lot makes the check look up the line's newest lot, and
                    // oLotNum is filled only when that lot can still take units.
                    int allocate_chk_res = CheckIfAllocateLotNum("", out oLotNum, out oMsg);
                    if (allocate_chk_res == 1)//驗證通過=新LOT
                    {
                        Results = InsertNewLotNum(out oLotNum, out oMsg, out mInsertResStatus);
                        // Returns false here when the settings row is missing or a non-duplicate
                        // error occurred. oRes=1 (another station took the number) goes on to the
                        // retry branch below.
                        if (!Results && mInsertResStatus != 1) return false;
                        else
                        {
                            // oRes 0 with a true result means the new lot was written and oLotNum
                            // holds its number.
                            if(mInsertResStatus == 0)
                            {
                                Results = true;
                                break;//break the cycle
                            }
                            else // if 1 then IdentityNUM 
                            {
                                // After a number clash the newest lot is checked again: if the lot
                                // another station created is usable it is taken, if not the loop
                                // regenerates, which now yields the following flow number.
                                int nloop2 = CheckIfAllocateLotNum("", out oLotNum, out oMsg);
                                if (nloop2 == 0)
                                {
                                    Results = true;
                                    break;
                                }
                                else if(nloop2 == 1)
                                { continue; }
                                else
                                {
                                    throw new Exception("RES2:" + (nloop2).ToString() + "  Allocate Failed!" + oMsg);
                                }
                            }
                        }
                    }
                    else if (allocate_chk_res == 0)
                    {
                        // The existing newest lot still has room, so no new lot is created.
                        Results = true;
                        break;
                    }
                    else
                    {
                        throw new Exception("RESS:" + (allocate_chk_res).ToString() + "  Allocate Failed!" + oMsg);
                    }
                }

                // After five rounds without success this returns false, possibly with an empty
                // oMsg.
                if (!Results)
                {
                    return false;
                }
                else { return true; }
            }
            catch (Exception ex)
            {
                // Errors, including a -1 from the check, are turned into false with the message in
                // oMsg.
                ExpAttrib.Message = TAttributeCollection.ProductID + ":AllocateNewLotNum failed!\n" + ex.Message + " \n";
                ExpAttrib.MethodName = "AllocateNewLotNum";
                new BaseTools.Log.TCustomException(ExpAttrib);
                oMsg = ExpAttrib.Message;
                return false;
            }
        }

        //res:0=批次可用,1=需新批次(已經產完或中止),-1=error
        
        public int CheckIfAllocateLotNum(string aLotNum, out string oLotNum, out string oMsg)
        {
            oMsg = "";
            oLotNum = "";
            try
            {
                string mLotNum = aLotNum;
                // With no lot given, the newest lot of this product and line is used regardless of
                // the day it was created; no lot at all means a new one is needed (1).
                if (mLotNum == "")
                {
                    GetExistLotNum(out mLotNum, out oMsg);
                    if (mLotNum == "")	//1：首次打印生成；2：系統找不到使用批次號時生成..等
                    {
                        return 1;
                    }
                }
                else
                {
                    // A given lot must exist in LOTNUM_BASIC for this line; this query does not
                    // filter on product.
                    string oSQL = " select * from fisdb..LOTNUM_BASIC where  LotNum='" + EscapeSqlText(mLotNum) + "' and Depart='" + TAttributeCollection.PdLine + "' ";
                    DataTable odt = mDB.ExecuteQueryCommand(oSQL).Tables[0];
                    if (odt == null) odt = new DataTable();
                    if (odt.Rows.Count < 1)
                    {
                        return 1;
                    }
                }

                // LotQtyGap is computed in SQL as configured size minus units produced.
                string aSql = " select *,settingLotQty-RealLotQty as LotQtyGap from " + TAttributeCollection.ProductDB + "..Product_LOTNUM ";
                aSql = aSql + " where LotNum='" + EscapeSqlText(mLotNum) + "' ";
                DataTable dt = mDB.ExecuteQueryCommand(aSql).Tables[0];
                if (dt == null) dt = new DataTable();
                // A lot present in LOTNUM_BASIC but missing from Product_LOTNUM is reported as an
                // error (-1), not as needing a new lot.
                if (dt.Rows.Count < 1)
                {
                    oMsg = "檢查LotNum失敗！";
                    return -1;
                }
                int LotQtyGap = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dt.Rows[0]["LotQtyGap"], typeof(int)));
                int LotStatus = Convert.ToInt32(BaseTools.ParseString.TParseString.CheckNull(dt.Rows[0]["LotStatus"], typeof(int)));
                // A lot is reused only while it is UnderProduction and still has room; e.g.
                // setting 100 and real 100 give a gap of 0, so 1 is returned.
                if (((LotStatus == TConst.LotNum_Status_UnderProduction) && (LotQtyGap > 0)))
                {
                    oLotNum = mLotNum;
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckIfAllocateLotNum failed!\n" + ex.Message;
                ExpAttrib.MethodName = "CheckIfAllocateLotNum";
                new BaseTools.Log.TCustomException(ExpAttrib);
                oMsg = ExpAttrib.Message;
                return -1;
            }
        }

        private bool GetExistLotNum(out string oLotNum, out string oMsg)
        {
            oMsg = "";
            oLotNum = "";
            try
            {
                // Picks the newest lot by creation time for this product and line, from any day.
                string aSql = " select top 1 * from fisdb..LOTNUM_BASIC ";
                aSql = aSql + " where ProductID=" + int.Parse(TAttributeCollection.ProductID) + " and Depart='" + TAttributeCollection.PdLine + "' ";
                aSql = aSql + " order by cdt desc ";
                DataTable dt = mDB.ExecuteQueryCommand(aSql).Tables[0];
                // No lot leaves oLotNum empty and still returns true; the caller treats the empty
                // string as "allocate a new lot".
                if (dt.Rows.Count < 1)
                {
                    oLotNum = "";
                }
                else
                {
                    // A NULL LotNum also ends up empty after CheckNull, taking the same new-lot
                    // path.
                    oLotNum = BaseTools.ParseString.TParseString.CheckNull(dt.Rows[0]["LotNum"], typeof(string)).ToString();
                }
                return true;
            }
            catch (Exception ex)
            {
                ExpAttrib.Message = TAttributeCollection.ProductID + ":GetExistLotNum failed!\n" + ex.Message;
                ExpAttrib.MethodName = "GetExistLotNum";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }
        #endregion

    }
}
