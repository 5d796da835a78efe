/*
 * Implements a test-station function library exposed to COM with a fixed Guid and no generated
 * class interface. The constructor fills the shared static TAttributeCollection from the parameter
 * file, opens the database through TDBTOOLS, and reads station, product and NG-limit settings
 * before deciding whether the station is online. The atmosphere, thread-flag and defect-rate
 * methods first check mIf_Online. They then build SQL text or a stored-procedure call from
 * TAttributeCollection values, run it through mDB, and return a bool with an out message. An
 * exception that is not a TCustomException is rethrown as one, carrying the product ID and method
 * name through the shared ExpAttrib; a TCustomException is swallowed and becomes false. Automated
 * stations also open a native interprocess module, which the finalizer closes under the same flag.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Data;
using System.Reflection;
using System.Net;
using BaseTools.Log;
using BaseTools.FileOperation;
using BaseTools.DBControl;
using BaseTools.ParseString;
using BaseTools.MySystem;
using FISTools;

namespace PUB_TEST_FUNC_DLL
{
    [Guid("8c9482b5-e873-478f-820b-b79cd4c70e67"), ClassInterface(ClassInterfaceType.None)]
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        #region 建構函數
        /// <summary>
        /// Database access used by every query in this class; it stays null if the constructor
        /// returns early or fails before it is created.
        /// </summary>
        private TDBTOOLS mDB;
        /// <summary>
        /// Shared exception context reused by each catch block; its Message and MethodName are
        /// overwritten before each TCustomException is thrown.
        /// </summary>
        private TCustomExceptionAttribute ExpAttrib;
        private TPublicTools mFisPubTools;
        private int mOrderID;
        private int mFA3OrderID;
        private bool mCheckOQC_FA_PARTIAL_TEST;
        private TData mData;
        private TEventLog mEventLog;
        private bool mLogFlag;
        private DataTable m_dtProductInfo;
        private int m_CustomerID;
        private PublicData m_pub_data;
        /// <summary>
        /// NG count limits, read once in the constructor. Each defaults to 1 when the FIS-level
        /// parameter is empty, and the non-AUTO ones may then be overridden per product.
        /// </summary>
        private int _ng_count_limit_pub_test_sa;
        private int _ng_count_limit_pub_test_sa_auto;
        private int _ng_count_limit_pub_test_fa;
        private int _ng_count_limit_pub_test_fa_auto;
        private int _ng_count_limit_pub_test_pa;
        private int _ng_count_limit_pub_test_pa_auto;
        private bool mIfSaOrderEqual;
        private bool mIfSaOrderExist;
        private DataTable DTMerge;
        private bool mIfFaOrderEqual;
        private bool mIfFaOrderExist;
        private bool mIfWriteNumber;

        /// <summary>
        /// Builds the object in a fixed order: parameter file, then database connection, then
        /// station and product lookups, then NG limits, then shared tool parameters, logging, the
        /// online decision and the optional interprocess init. Any exception stops the sequence at
        /// that point, leaving later fields at their defaults.
        /// </summary>
        public TPUB_TEST_FUNC_DLL()
        {
            try
            {
                mFisPubTools = new TPublicTools();

                mAppFullPath = System.Windows.Forms.Application.StartupPath;

                mComputerName = Dns.GetHostName();
                // Keeps at most 15 characters of the trimmed host name. For example, the
                // 18-character "ASSEMBLYSTATION-07" becomes "ASSEMBLYSTATION".
                mComputerName = mComputerName.Trim().Length >= 15 ? mComputerName.Trim().Substring(0, 15) : mComputerName.Trim();

                string sErrMsg = "";
                // The parameter file is read only while the shared state says offline. An earlier
                // instance that reached online leaves the values in TAttributeCollection for this
                // one.
                if (!TAttributeCollection.If_Online)
                {

                    mIf_Online = GetInfoFromINIFile(out sErrMsg);

                    if (!mIf_Online)
                    {
                        MessageBox.Show(Assembly.GetExecutingAssembly().GetName().Name + " Offline!");
                        // Returning here leaves mDB and ExpAttrib null and mIf_Online false, so
                        // the public methods report the offline message instead of touching the
                        // database.
                        return;
                    }

                    SetExceptionParam();

                    TAttributeCollection.If_Online = mIf_Online;
                }

                //until the paramater is retrived from ini file, then the TDBTOOLS class can be instantiate 
                TProperty.serverName = TAttributeCollection.Server;
                // The retrieved password goes through Descrypt twice before it is stored on
                // TProperty, which TDBTOOLS reads on the next line.
                TProperty.password = TPasswordUtils.Descrypt(TPasswordUtils.Descrypt(TPasswordUtils.RetrivePassword()));
                mDB = new TDBTOOLS(new TProperty(),true, Assembly.GetExecutingAssembly().GetName().Name);

                ExpAttrib = new TCustomExceptionAttribute();

                //get ws process
                string sql = "";
                //當P4工站的,需獲得  FUNCTIONNAME   Test_TableName 資料
                if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                {
                    // The parts table has no ProcessID column, so mProcessID stays empty on this
                    // station type.
                    sql = (" select FunctionName,Test_TableName from fisdb..Parts_wsfunc ");
                    sql += (" where WS = '" + EscapeSqlText(TAttributeCollection.WS) + "'");
                }
                else
                {
                    sql = (" select WS,FunctionName,Test_SPName,Test_TableName,ProcessID from fisdb..wsfunc ");
                    sql += (" where WS = '" + EscapeSqlText(TAttributeCollection.WS) + "'");
                }
                // When the station has no configuration row, mTest_Table and mProcessID keep their
                // empty initial values.
                DataTable dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    //已经重复配置WS时只取第一个相关信息
                    if (TAttributeCollection.WS.ToUpper() == TConst.g_WS_PartsDownLoad)
                    {
                        mTest_Table = dt.Rows[0]["Test_TableName"].ToString();
                    }
                    else
                    {
                        mTest_Table = dt.Rows[0]["Test_TableName"].ToString();
                        mProcessID = dt.Rows[0]["ProcessID"].ToString();                   
                    }
                }

                //-- Implement Name
                sql = (" select ImplementName from fisdb..PUB_IMPLEMENT where ImplementID = '" + EscapeSqlText(TAttributeCollection.Implement) + "' ");
                // When no implement row matches, ImplementName keeps whatever value it already
                // had. The defect-rate procedures below pass this name as @ImplementName.
                DataTable tmp_dt = mDB.ExecuteQueryCommand(sql).Tables[0];
                if (tmp_dt.Rows.Count > 0)
                    TAttributeCollection.ImplementName = tmp_dt.Rows[0]["ImplementName"].ToString().Trim();

                //---
                mIP = TSystem.GetLocalIP();

                mData = new TData();
                // If the product has no info row, m_CustomerID stays 0. A non-numeric CustomerID
                // makes int.Parse throw, which aborts the rest of construction.
                m_dtProductInfo = mData.GetProductInfo(TAttributeCollection.ProductID);
                if (m_dtProductInfo.Rows.Count > 0)
                {
                    m_CustomerID = int.Parse(TParseString.CheckNull(m_dtProductInfo.Rows[0]["CustomerID"], typeof(int)).ToString());
                }

                mKeyValue_Import_FA3_StageFlow = "";
                // The FA3 stage-flow value and the OQC partial-test flag are loaded only for the
                // five listed products, and only on station "7O" after upper-casing. In every
                // other case the key stays empty and the flag stays false.
                if ((TAttributeCollection.ProductID == TConst.g_PRODUCT_WD120.ToString())
                    || (TAttributeCollection.ProductID == TConst.g_PRODUCT_WD121.ToString())
                    || (TAttributeCollection.ProductID == TConst.g_PRODUCT_WD122.ToString())
                    || (TAttributeCollection.ProductID == TConst.g_PRODUCT_WD123.ToString())
                    || (TAttributeCollection.ProductID == TConst.g_PRODUCT_CD120.ToString())
                    )
                {
                    if (TAttributeCollection.WS.ToUpper() == "7O")
                    {
                        GetSysPARAM("Import_FA3_StageFlow", ref mKeyValue_Import_FA3_StageFlow);

                        // mCheckOQC_FA_PARTIAL_TEST becomes true only when this check returns
                        // true; otherwise it keeps its default false.
                        if (CheckIfOQCFAPartialCheck2())
                        {
                            mCheckOQC_FA_PARTIAL_TEST = true;
                        }
                    }
                }

                string tmpParamValue = "";


                // Detailed method logging is on only when the product parameter is exactly "1". An
                // empty or any other value turns it off.
                TData.static_GetProduct_SYSParam(mDB, TAttributeCollection.ProductDB, "LOG_FOR_PUB_TEST_FUNC_DLL", out tmpParamValue, out sErrMsg);
                mLogFlag = (tmpParamValue == "1");



                // The FIS-level value decides first. For example, FIS "3" with product "5" gives
                // 5, and FIS "3" with an empty product value gives 3. An empty FIS value gives 1
                // without reading the product value at all. A non-numeric value makes int.Parse
                // throw and ends construction in the catch below.
                TData.static_GetFIS_SYSParam(mDB, "NG_COUNT_LIMIT_PUB_TEST_SA", out tmpParamValue, out sErrMsg);
                if (tmpParamValue.Length == 0)
                {
                    _ng_count_limit_pub_test_sa = 1;
                }
                else
                {
                    _ng_count_limit_pub_test_sa = int.Parse(tmpParamValue);
                    if ( TData.static_GetProduct_SYSParam(mDB, TAttributeCollection.ProductDB, "NG_COUNT_LIMIT_PUB_TEST_SA", out tmpParamValue, out sErrMsg) )
                    {
                        if ( tmpParamValue.Length > 0 )
                        {
                            _ng_count_limit_pub_test_sa = int.Parse(tmpParamValue);    
                        }    
                    }  
                }


                // The AUTO limits come only from the FIS-level parameter and have no per-product
                // override.
                TData.static_GetFIS_SYSParam(mDB, "NG_COUNT_LIMIT_PUB_TEST_SA_AUTO", out tmpParamValue, out sErrMsg);
                if (tmpParamValue.Length == 0)
                {
                    _ng_count_limit_pub_test_sa_auto = 1;
                }
                else
                {
                    _ng_count_limit_pub_test_sa_auto = int.Parse(tmpParamValue);
                }



                TData.static_GetFIS_SYSParam(mDB, "NG_COUNT_LIMIT_PUB_TEST_FA", out tmpParamValue, out sErrMsg);
                if (tmpParamValue.Length == 0)
                {
                    _ng_count_limit_pub_test_fa = 1;
                }
                else
                {
                    _ng_count_limit_pub_test_fa = int.Parse(tmpParamValue);
                    if (TData.static_GetProduct_SYSParam(mDB, TAttributeCollection.ProductDB, "NG_COUNT_LIMIT_PUB_TEST_FA", out tmpParamValue, out sErrMsg))
                    {
                        if (tmpParamValue.Length > 0)
                        {
                            _ng_count_limit_pub_test_fa = int.Parse(tmpParamValue);
                        }
                    }
                }



                TData.static_GetFIS_SYSParam(mDB, "NG_COUNT_LIMIT_PUB_TEST_FA_AUTO", out tmpParamValue, out sErrMsg);
                if (tmpParamValue.Length == 0)
                {
                    _ng_count_limit_pub_test_fa_auto = 1;
                }
                else
                {
                    _ng_count_limit_pub_test_fa_auto = int.Parse(tmpParamValue);
                }



                TData.static_GetFIS_SYSParam(mDB, "NG_COUNT_LIMIT_PUB_TEST_PA", out tmpParamValue, out sErrMsg);
                if (tmpParamValue.Length == 0)
                {
                    _ng_count_limit_pub_test_pa = 1;
                }
                else
                {
                    _ng_count_limit_pub_test_pa = int.Parse(tmpParamValue);
                    if (TData.static_GetProduct_SYSParam(mDB, TAttributeCollection.ProductDB, "NG_COUNT_LIMIT_PUB_TEST_PA", out tmpParamValue, out sErrMsg))
                    {
                        if ( tmpParamValue.Length > 0 )
                        {
                            _ng_count_limit_pub_test_pa = int.Parse(tmpParamValue);
                        }
                    }
                }



                TData.static_GetFIS_SYSParam(mDB, "NG_COUNT_LIMIT_PUB_TEST_PA_AUTO", out tmpParamValue, out sErrMsg);
                if (tmpParamValue.Length == 0)
                {
                    _ng_count_limit_pub_test_pa_auto = 1;
                }
                else
                {
                    _ng_count_limit_pub_test_pa_auto = int.Parse(tmpParamValue);
                }

                FISTools.ProgramParams.ServerName = TAttributeCollection.Server;

                FISTools.ProgramParams.ProductName = TAttributeCollection.ProductDB;

                // ProductID must be numeric here, otherwise construction stops in the catch.
                FISTools.ProgramParams.ProductID = int.Parse(TAttributeCollection.ProductID);

                FISTools.ProgramParams.WS = TAttributeCollection.WS;

                FISTools.ProgramParams.LoginID = TAttributeCollection.LastLoginID;

                FISTools.ProgramParams.PDLine = TAttributeCollection.PdLine;

                FISTools.ProgramParams.ClientIP = TSystem.GetLocalIP();

                FISTools.ProgramParams.ComputerName = TSystem.GetComputerName();

                // The upper-cased station code is passed in, and Auto_WS_Flag on the result
                // decides the online rule and the interprocess initialisation below.
                m_pub_data = new PublicData(TAttributeCollection.Server, TAttributeCollection.WS.ToUpper(), m_dtProductInfo);

                // This entry is written on every construction that gets this far, whether or not
                // mLogFlag is set.
                SavaPUBDLL_LOG("", "", "", "", 
                                    "TPUB_TEST_FUNC_DLL", 
                                    "當前電腦=[" + FISTools.ProgramParams.ComputerName + "], IP=[" + FISTools.ProgramParams.ClientIP + "]"
                                    + ", 當前站點=[" + FISTools.ProgramParams.WS + "], 是否自動化=[" + (m_pub_data.Auto_WS_Flag ? "YES" : "NO") + "]"
                                    + ", LogFlag=[" + (mLogFlag ? "YES" : "NO") + "]");


                mEventLog = new TEventLog();

                mEventLog.Class = "PUB_TEST_FUNC_DLL";

                mEventLog.LoginID = TAttributeCollection.LastLoginID;

                // ClientIP on the event log carries the truncated computer name, not the address
                // held in mIP.
                mEventLog.ClientIP = mComputerName;

                // Automated stations are treated as online without the login-time check. Manual
                // stations must have a last login within the interval checked by
                // CheckDateSecondsInterval.
                if (m_pub_data.Auto_WS_Flag)
                {
                    mIf_Online = true;
                }
                else
                {
                    //通過判斷 TAttributeCollection.LastLoginDate 來判斷 是線上還是線外
                    if (!mFisPubTools.CheckDateSecondsInterval(TPasswordUtils.Descrypt(TAttributeCollection.LastLoginDate), TParseString.ConvertDateTimeToString(DateTime.Now)))
                    {
                        // The shown time uses the 12-hour "hh" format, so it is for display only.
                        MessageBox.Show("LastLoginDate:" + TPasswordUtils.Descrypt(TAttributeCollection.LastLoginDate)
                            + "  now: " + DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"));
                        mIf_Online = false;
                        TAttributeCollection.If_Online = false;
                        // Returning here marks both this instance and the shared state offline, so
                        // the next instance re-reads the parameter file.
                        return;
                    }
                    mIf_Online = true;
                    TAttributeCollection.If_Online = true;
                }



                //--增加SA站自動化系統需要的處理
                if (m_pub_data.Auto_WS_Flag)
                {
                    // Only automated stations open the interprocess module, passing no instance
                    // buffer and no callbacks; the finalizer closes it under the same Auto_WS_Flag
                    // test.
                    pIACJ_Interp_Init(null, null, null);
                }
            }
            catch (Exception E)
            {
                // Any failure above is reported only by this message box. The object still exists,
                // with the fields that were not reached left at their defaults.
                MessageBox.Show("創建對象失敗！" + '\n' + E.Message);
            }
        }

        //--added for SA站自動化系統需要的處理
        #region "與自動化系統進行動態庫中定義的函數的import過程"
        /// <summary>
        /// 初始化內部通信module
        /// </summary> 
        [DllImport("iacj_interprocess_dll.dll", EntryPoint = "IACJ_Interp_Init")]
        private static extern void pIACJ_Interp_Init(byte[] pThis, EventProc pEventProc, DataProc pDataProc);

        /// <summary>
        /// 結束內部通信module
        /// </summary>
        [DllImport("iacj_interprocess_dll.dll", EntryPoint = "IACJ_Interp_Finz")]
        private static extern void pIACJ_Interp_Finz();

        /// <summary>
        /// 發送消息函數,一般在處理DoSomethingEvent中調用此方法
        /// </summary>
        [DllImport("iacj_interprocess_dll.dll", EntryPoint = "IACJ_Interp_SendMsg2Peer")]
        private static extern int pIACJ_Interp_SendMsg2Peer(StringBuilder sBuffer);

        #endregion
        /// <summary>
        /// 清除內部通信module
        /// </summary> 
        ~TPUB_TEST_FUNC_DLL()
        {
            // If construction stopped before m_pub_data was assigned, reading Auto_WS_Flag throws,
            // and the empty catch lets the finalizer finish quietly.
            try
            {
                //--added for SA站自動化系統需要的處理
                if (m_pub_data.Auto_WS_Flag)
                {
                    //--added for SA站自動化系統需要的處理
                    pIACJ_Interp_Finz();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region 服務器初始化定义的变量和関数

        /// <summary>
        /// Startup folder of the host application; it is used to locate and delete the parameter
        /// file.
        /// </summary>
        private string mAppFullPath = "";

        private string mSNO = "";

        private string mFACID = "";

        /// <summary>
        /// Test table name taken from the first matching station configuration row; it stays empty
        /// when the station has none.
        /// </summary>
        private string mTest_Table = "";

        private string mTest_SP = "";

        private string mProcessID = "";

        private string mIP = "";

        private string mComputerName = "";

        private string mImagePath = "";

        /// <summary>
        /// Holds the Import_FA3_StageFlow parameter only for the products and station selected in
        /// the constructor; otherwise it is empty.
        /// </summary>
        private string mKeyValue_Import_FA3_StageFlow = "";

        private string mKeyValue_LOSS_TIME_LIMIT = "";

        private string mLotCompleteDescription = "";

        private string sql = "";

        private string msg = "";

        /// <summary>
        /// Gate flag checked at the start of each data method; it is set true only after a
        /// successful constructor path.
        /// </summary>
        private bool mIf_Online;

        #endregion

        /// <summary>
        /// Starts true, and SetMultiThreadFlag turns it off for a flag value of exactly 1.
        /// </summary>
        private bool m_bCheckSameSNO = true;

        private string mOriginalWnID = "";

        private string mWriteType = "";

        #region 共有函數和参数
        /// <summary>
        /// Writes one atmospheric-pressure reading for the current area, stamped with the server
        /// time, the last login ID and the computer name. Returns false with a message when offline
        /// or when the area is invalid.
        /// </summary>
        public bool SaveAtmosValue(float atmosValue, out string oMsg)
        {
            oMsg = "";
            bool bReturnResult;
            int intAreaId;
            string SqlStr = "";

            try
            {
                //Ifonline
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //Get Area
                try
                {
                    // The area must convert to a non-zero integer. An unparsable value is caught
                    // just below, while a null string converts to 0 and is rejected by the zero
                    // check.
                    intAreaId = System.Convert.ToInt32(TAttributeCollection.Area);
                    if (intAreaId == 0)
                    {
                        oMsg = "當前獲取的區域ID不能為0！";
                        bReturnResult = false;
                        goto processReturn;
                    }
                }
                catch
                {
                    oMsg = "當前獲取的區域的信息有誤！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //Insert Atmos Value
                SqlStr = "";
                SqlStr = "insert into FIS_LOG.dbo.ATMOS_DATA (AREA_ID, ATMOS_VALUE, LoginID, ComputerName, Cdt) \n";
                // The float is written with a decimal point whatever the current culture.
                SqlStr = SqlStr + " values(" + intAreaId + "," + atmosValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
                                    + ",'" + EscapeSqlText(TAttributeCollection.LastLoginID) + "','" + EscapeSqlText(this.mComputerName) + "',getdate()) ";

                mDB.ExecuteNoneQueryCommand(SqlStr);

                bReturnResult = true;
            }
            catch (System.Exception E)
            {
                string strMethodName = MethodBase.GetCurrentMethod().Name;

                // The exception is classified by its type name. A TCustomException raised further
                // down is swallowed and the method returns false; any other exception is rethrown
                // wrapped.
                if (E.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + strMethodName + " failed!" + '\n' + E.Message;
                    ExpAttrib.MethodName = strMethodName;

                    throw new TCustomException(ExpAttrib);
                }

                bReturnResult = false;
            }

        processReturn:
            return bReturnResult;
        }

        /// <summary>
        /// Reads the most recent reading for the current area, ordered by Cdt descending, with
        /// nolock. It returns false with a message when offline, when the area is invalid, or when
        /// the area has no rows yet.
        /// </summary>
        public bool GetAtmosValue(out float oAtmosValue, out string oMsg)
        {
            oMsg = "";
            oAtmosValue = 0f;
            int intAreaId;
            string SqlStr = "";
            DataTable dt_Data;
            bool bReturnResult = true;

            try
            {
                //Ifonline
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //Get Area
                try
                {
                    intAreaId = System.Convert.ToInt32(TAttributeCollection.Area);
                    if (intAreaId == 0)
                    {
                        oMsg = "當前獲取的區域ID不能為0！";
                        bReturnResult = false;
                        goto processReturn;
                    }
                }
                catch
                {
                    oMsg = "當前獲取的區域的信息有誤！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //Get Atmos Value
                SqlStr = "";
                SqlStr = "select top 1 ATMOS_VALUE from FIS_LOG.dbo.ATMOS_DATA with(nolock) \n";
                SqlStr = SqlStr + " where AREA_ID=" + intAreaId;
                SqlStr += " order by Cdt desc";

                dt_Data = mDB.ExecuteQueryCommand(SqlStr).Tables[0];
                if (dt_Data.Rows.Count > 0)
                {
                    // The value goes from the database through CheckNull and a string back to
                    // float, so only the latest row's value is returned.
                    oAtmosValue = float.Parse(TParseString.CheckNull(dt_Data.Rows[0]["ATMOS_VALUE"], typeof(Double)).ToString());
                }
                else
                {
                    oMsg = "該區域的大氣壓值未設定！";
                    bReturnResult = false;
                    goto processReturn;
                }

            // This label sits inside the try block, so all early exits return from here. The
            // return after the catch is reached only when a TCustomException was swallowed.
            processReturn:
                return bReturnResult;
            }
            catch (System.Exception E)
            {
                string strMethodName = MethodBase.GetCurrentMethod().Name;

                if (E.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + strMethodName + " failed!" + '\n' + E.Message;
                    ExpAttrib.MethodName = strMethodName;

                    throw new TCustomException(ExpAttrib);
                }

                bReturnResult = false;
            }

            return bReturnResult;
        }

        /// <summary>
        /// Switches the same-SNO check: 1 turns it off, and every other value, including 0 and
        /// negatives, turns it back on. It logs the flag only when mLogFlag is set.
        /// </summary>
        public bool SetMultiThreadFlag(int aFlag, out string oMsg)
        {
            oMsg = "";
            string sMethodName = MethodBase.GetCurrentMethod().Name;

            try
            {
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    return false;
                }

                if (mLogFlag)
                {
                    SavaPUBDLL_LOG("", "", "", "", sMethodName, "Flag=" + aFlag.ToString());
                }

                if (aFlag == 1)
                {
                    m_bCheckSameSNO = false;
                }
                else
                {
                    m_bCheckSameSNO = true;
                }

               

                return true;
            }
            catch (System.Exception E)
            {
                if (E.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + sMethodName + " failed!" + '\n' + E.Message;
                    ExpAttrib.MethodName = sMethodName;

                    throw new TCustomException(ExpAttrib);
                }

                return false;
            }
        }

        public bool StatWelraNixDefectRate(int forceFlag, out string oMsg)
        {
            oMsg = "";
            bool bReturnResult;

            string strSQL;

            try
            {
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //添加存儲過程
                strSQL = "";
                // int.Parse on ProductID throws for a non-numeric value, which the catch rethrows
                // as a TCustomException.
                strSQL = "exec fis_pub.dbo.SP_mwm_DefectStat_WelraNix_InRealTime"
                    + " @ProductID=" + int.Parse(TAttributeCollection.ProductID)
                    + ", @WS='" + EscapeSqlText(TAttributeCollection.WS)
                    + "', @ImplementName='" + EscapeSqlText(TAttributeCollection.ImplementName)
                    + "', @calWeiShuFlag=" + forceFlag;

                mDB.ExecuteNoneQueryCommand(strSQL);

                bReturnResult = true;
            }
            catch (System.Exception E)
            {
                string strMethodName = MethodBase.GetCurrentMethod().Name;

                if (E.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + strMethodName
                                        + " failed!" + '\n' + E.Message;
                    ExpAttrib.MethodName = strMethodName;

                    throw new TCustomException(ExpAttrib);
                }

                bReturnResult = false;
            }

        processReturn:
            return bReturnResult;
        }

        /// <summary>
        /// Reads the current defect rate from the display procedure. msg2 is always copied to oMsg,
        /// but the other outputs are filled only when msg1 is "0". The method returns true even
        /// when no row comes back or msg1 is not "0", so callers must check oMsg and the outputs.
        /// </summary>
        public bool GetWelraNixRealtimeDefectRate(out string oDefectRate, out int oTotalTestQty, out int oTop100NGQty, out string oWarningValue, out string oMsg)
        {
            oMsg = "";
            oDefectRate = "";
            oTotalTestQty = 0;
            oTop100NGQty = 0;
            oWarningValue = "";

            string strSQL;
            DataTable tmpDT;
            string tmpValue1 = "";

            bool bReturnResult;

            try
            {
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //添加存儲過程
                strSQL = "";
                strSQL = "exec fis_pub.dbo.SP_mwm_DefectStat_WelraNix_InRealTime_DisplayDefect"
                    + " @ProductID=" + int.Parse(TAttributeCollection.ProductID)
                    + ", @WS='" + EscapeSqlText(TAttributeCollection.WS)
                    + "', @ImplementName='" + EscapeSqlText(TAttributeCollection.ImplementName)
                    + "'";

                tmpDT = mDB.ExecuteQueryCommand(strSQL).Tables[0];
                if (tmpDT.Rows.Count > 0)
                {
                    tmpValue1 = TParseString.CheckNull(tmpDT.Rows[0]["msg1"], typeof(string)).ToString();
                    oMsg = TParseString.CheckNull(tmpDT.Rows[0]["msg2"], typeof(string)).ToString();

                    if (tmpValue1 == "0")
                    {
                        oDefectRate = TParseString.CheckNull(tmpDT.Rows[0]["msg3"], typeof(string)).ToString();
                        // A non-numeric msg4 or msg5 makes int.Parse throw, and the catch rethrows
                        // it as a TCustomException.
                        oTotalTestQty = int.Parse(TParseString.CheckNull(tmpDT.Rows[0]["msg4"], typeof(System.Int32)).ToString());
                        oTop100NGQty = int.Parse(TParseString.CheckNull(tmpDT.Rows[0]["msg5"], typeof(System.Int32)).ToString());
                        oWarningValue = TParseString.CheckNull(tmpDT.Rows[0]["msg6"], typeof(string)).ToString();
                    }
                }


                bReturnResult = true;
            }
            catch (System.Exception E)
            {
                string strMethodName = MethodBase.GetCurrentMethod().Name;

                if (E.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + strMethodName
                                        + " failed!" + '\n' + E.Message;
                    ExpAttrib.MethodName = strMethodName;

                    throw new TCustomException(ExpAttrib);
                }

                bReturnResult = false;
            }

        processReturn:
            return bReturnResult;
        }


        /// <summary>
        /// Same pattern as the method above, but for the 24-hour procedure: only the tested and NG
        /// counts are returned, both staying 0 unless msg1 is "0". A true result alone does not
        /// mean the counts were filled.
        /// </summary>
        public bool GetWelraNixRealtimeDefectRateBy24Hours(out int oTotalTestQty, out int oNgQty, out string oMsg)
        {
            oMsg = "";

            oTotalTestQty = 0;
            oNgQty = 0;

            string strSQL;
            DataTable tmpDT;
            string tmpValue1 = "";

            bool bReturnResult;
            try
            {
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    bReturnResult = false;
                    goto processReturn;
                }

                //添加存儲過程
                strSQL = "";
                strSQL = "exec fis_pub.dbo.SP_mwm_DefectStat_WelraNix_InRealTime_24Hours" 
                    + " @ProductID=" + int.Parse(TAttributeCollection.ProductID)
                    + ", @WS='" + EscapeSqlText(TAttributeCollection.WS)
                    + "', @ImplementName='" + EscapeSqlText(TAttributeCollection.ImplementName)
                    + "'";

                tmpDT = mDB.ExecuteQueryCommand(strSQL).Tables[0];
                if (tmpDT.Rows.Count > 0)
                {
                    tmpValue1 = TParseString.CheckNull(tmpDT.Rows[0]["msg1"], typeof(string)).ToString();
                    oMsg = TParseString.CheckNull(tmpDT.Rows[0]["msg2"], typeof(string)).ToString();

                    if (tmpValue1 == "0")
                    {
                        // msg4-> 24H检测数, msg5-> 24H不良数
                        oTotalTestQty = int.Parse(TParseString.CheckNull(tmpDT.Rows[0]["msg4"], typeof(System.Int32)).ToString());
                        oNgQty = int.Parse(TParseString.CheckNull(tmpDT.Rows[0]["msg5"], typeof(System.Int32)).ToString());
                    }
                }


                bReturnResult = true;
            }
            catch (System.Exception E)
            {
                string strMethodName = MethodBase.GetCurrentMethod().Name;

                if (E.GetType().Name != "TCustomException")
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":" + strMethodName
                                        + " failed!" + '\n' + E.Message;
                    ExpAttrib.MethodName = strMethodName;

                    throw new TCustomException(ExpAttrib);
                }

                bReturnResult = false;
            }

        processReturn:
            return bReturnResult;
        }
        

        /// <summary>
        /// 功能描述：根据指定的项目名称，从ini文件中获取其对应的值
        /// </summary>
        /// <returns></returns>
        /// 
        #region 共有函数和参数重载

        private bool GetInfoFromINIFile(out string oErrorMsg)
        {
            // Each shared value is read from the parameter file only when still empty, so values
            // set earlier in the process take precedence. The station is treated as offline when
            // the ProductDB value is not found in the INI, per CheckINIFieldValueExist.
            oErrorMsg = "";

            //读取数据库ini文件的内容
            if (TAttributeCollection.FIS_PASS_DLL == "")
                TAttributeCollection.FIS_PASS_DLL = mFisPubTools.ReadValueFromParamFile("Public", "FIS_PASS_DLL", mAppFullPath);

            if (TAttributeCollection.Server == "")
                TAttributeCollection.Server = mFisPubTools.ReadValueFromParamFile("Login", "Server", mAppFullPath);

            if (TAttributeCollection.LoginID == "")
                TAttributeCollection.LoginID = mFisPubTools.ReadValueFromParamFile("Login", "Webmaster", mAppFullPath);

            if (TAttributeCollection.LastLoginID == "")
                TAttributeCollection.LastLoginID = mFisPubTools.ReadValueFromParamFile("Login", "LastLogin", mAppFullPath);

            if (TAttributeCollection.LastLoginDate == "")
                TAttributeCollection.LastLoginDate = mFisPubTools.ReadValueFromParamFile("Login", "LastLoginDate", mAppFullPath);

            if (TAttributeCollection.ProductDB == "")
                TAttributeCollection.ProductDB = mFisPubTools.ReadValueFromParamFile("Database", "ProductDB", mAppFullPath);

            if (TAttributeCollection.ProductID == "")
                TAttributeCollection.ProductID = mFisPubTools.ReadValueFromParamFile("Database", "ProductID", mAppFullPath);

            if (TAttributeCollection.WS == "")
                TAttributeCollection.WS = mFisPubTools.ReadValueFromParamFile("Database", "WS", mAppFullPath);

            if (TAttributeCollection.Implement == "")
                TAttributeCollection.Implement = mFisPubTools.ReadValueFromParamFile("Database", "Implement", mAppFullPath);

            if (TAttributeCollection.PdLine == "")
                TAttributeCollection.PdLine = mFisPubTools.ReadValueFromParamFile("Database", "PdLine", mAppFullPath);

            if (TAttributeCollection.Area == "")
                TAttributeCollection.Area = mFisPubTools.ReadValueFromParamFile("Database", "Area", mAppFullPath);

            TFile fnc = new TFile();

            // Only ProductDB is checked for presence; other keys may stay empty and still return
            // true.
            if (!fnc.CheckINIFieldValueExist(TAttributeCollection.ProductDB))
            {
                oErrorMsg = "禁止線外操作！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the end time is at most TConst.Date_Seconds_Interval seconds after the
        /// begin time. For example, 08:00:00 to 08:30:00 is 1800 seconds, which passes when the
        /// constant is at least 1800. A negative span also passes, and an unparsable date returns
        /// false.
        /// </summary>
        public bool CheckDateSecondsInterval_2(string aBeginDate, string aEndDate)
        {
            try
            {
                DateTime mBeginDT = System.Convert.ToDateTime(aBeginDate);
                DateTime mEndDT = System.Convert.ToDateTime(aEndDate);

                TimeSpan ts = mEndDT - mBeginDT;

                if (ts.TotalSeconds <= TConst.Date_Seconds_Interval)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lighter constructor that skips product info, NG limits, event logging and the
        /// interprocess module. Unlike the default constructor, it applies the login-time check
        /// only when the shared state was offline; otherwise it trusts the shared flag.
        /// </summary>
        public TPUB_TEST_FUNC_DLL(string a1)
        {                        
            try
            {
                mFisPubTools = new TPublicTools();

                mAppFullPath = System.Windows.Forms.Application.StartupPath;
                string sErrMsg = "";
                if (!TAttributeCollection.If_Online)
                {
                    mIf_Online = GetInfoFromINIFile(out sErrMsg);

                    if (!mIf_Online)
                    {
                        return;
                    }

                    // mComputerName is never assigned in this constructor, so the exception
                    // context gets its empty initial value.
                    SetExceptionParam();

                    //通過判斷 TAttributeCollection.LastLoginDate 來判斷 是線上還是線外
                    if (!CheckDateSecondsInterval_2(TPasswordUtils.Descrypt(TAttributeCollection.LastLoginDate), TParseString.ConvertDateTimeToString(DateTime.Now)))
                    {
                        MessageBox.Show("LastLoginDate:" + TPasswordUtils.Descrypt(TAttributeCollection.LastLoginDate)
                            + "  now: " + DateTime.Now.ToString());
                        mIf_Online = false;
                        TAttributeCollection.If_Online = false;
                        return;
                    }
                    mIf_Online = true;
                    TAttributeCollection.If_Online = true;
                }
                else
                {
                    // An earlier instance already went online, so this one is online without
                    // re-checking the login time.
                    mIf_Online = true;
                }

                //until the paramater is retrived from ini file, then the TDBTOOLS class can be instantiate 
                TProperty.serverName = TAttributeCollection.Server;
                TProperty.password = TPasswordUtils.Descrypt(TPasswordUtils.Descrypt(TPasswordUtils.RetrivePassword()));

                mDB = new TDBTOOLS(new TProperty(),true, Assembly.GetExecutingAssembly().GetName().Name);

                ExpAttrib = new TCustomExceptionAttribute();

                //get ws process
                string strSql = (" select WS,FunctionName,Test_SPName,Test_TableName,ProcessID from fisdb..wsfunc ");
                // Only Test_TableName is kept here, so mProcessID stays empty for objects built
                // this way.
                strSql += (" where WS = '" + EscapeSqlText(TAttributeCollection.WS) + "'");

                DataTable dt = mDB.ExecuteQueryCommand(strSql).Tables[0];
                if (!dt.Rows.Count.Equals(0))
                {
                    mTest_Table = dt.Rows[0]["Test_TableName"].ToString();
                }
            }
            catch
            {
                MessageBox.Show("創建對象失敗！");
            }

        }

        /// <summary>
        /// Deletes the parameter file when it exists in the startup folder;
        /// TAttributeCollection keeps any values already loaded.
        /// </summary>
        public void ReleasePUB_TEST_FUNC_DLL()
        {
            // The existence test uses INI_File_Name as stored, while the deletion goes through
            // DeleteParamFile with the startup folder.
            try
            {
                mFisPubTools = new TPublicTools();

                mAppFullPath = System.Windows.Forms.Application.StartupPath;
                SetExceptionParam();

                if (File.Exists(TAttributeCollection.INI_File_Name))
                {
                    mFisPubTools.DeleteParamFile(mAppFullPath);
                }

            }
            catch
            {
                MessageBox.Show("創建對象失敗！");
            }
        }
        #endregion

        #endregion

        #region 線外操作

        /// <summary>
        /// Reports only the instance flag set by the constructor, with the standard offline message
        /// when it is false.
        /// </summary>
        public bool CheckOnLine(out string oErrorMsg)
        {
            oErrorMsg = "";

            if (!mIf_Online)
            {
                oErrorMsg = "禁止線外操作！";
                return false;
            }

            return true;
        }

        //線上線外操作
        public bool InitCheck(out string oErrorMsg)
        {
            // Reads the FAC key from FACCODE.INI in a subfolder of the startup folder and compares
            // it, trimmed and upper-cased, with the one fixed code. A read failure or any other
            // value returns false, and oErrorMsg stays empty in every case.
            TFile fnc = new TFile();

            oErrorMsg = "";
            string tmpFAC = "";
            try
            {
                tmpFAC = fnc.ReadIniFile("FACCODE", "FAC", System.Windows.Forms.Application.StartupPath + "\\Renvelio\\FACCODE.INI");
            }
            catch
            {
                oErrorMsg = "";
                return false;
            }

            if (tmpFAC.Trim().ToUpper() != "LANLALOR")
            {
                oErrorMsg = "";
                return false;
            }

            return true;
        }
        #endregion

        #region 設置異常參數

        /// <summary>
        /// Fills the static exception context with the computer name, the last login ID and the
        /// module name and version. It must run after those values are loaded, which is why the
        /// constructors call it only after reading the parameter file.
        /// </summary>
        private void SetExceptionParam()
        {
            TSystem.info.IP = mComputerName;
            TSystem.info.LoginID = TAttributeCollection.LastLoginID;
            TSystem.info.ModuleName = "TPUB_TEST_FUNC_DLL";
            TSystem.info.ModuleVersion = "V1.0";
        }
        #endregion

    }
}
