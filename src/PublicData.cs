/*
 * Works out how the current test computer is set up and manages its file exchange folder. The
 * constructor derives the client's IP segment and looks up the enabled production line for it. It
 * then checks the station config by computer name and product ID to decide whether the station is
 * automated. For an automated station it checks that the product and station agree with the opened
 * tool, creates the exchange folder, and for two vendor IDs loads this station's retry count.
 * DeleteAllFiles and CreateSNOTxtFile then work inside that folder. Every method rethrows
 * TCustomException unchanged and wraps any other exception with its own method name.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using System.Reflection;

using BaseTools.Log;
using BaseTools.ParseString;
using BaseTools.DBControl;
using BaseTools.FileOperation;

using PUB_TEST_FUNC_DLL.Entity;
using FISTools;


namespace PUB_TEST_FUNC_DLL
{
    public class PublicData
    {
        /// <summary>
        /// 系統參數名：FIS_AUTO_PATH
        /// </summary>
        private const string SYS_PARAM_NAME_FIS_AUTO_PATH = "FIS_AUTO_PATH";
        private TCustomExceptionAttribute _ExpAttrib;
        private TDBTOOLS _db;

        /// <summary>
        /// 後裝測試工具傳入的機種信息
        /// </summary>
        private DataTable _dtProductInfo;
        /// <summary>
        /// FIS-AUTO-EXCHGANE路經
        /// </summary>
        private string _fis_auto_path = "";
        /// <summary>
        /// 連接的FIS伺服器名稱
        /// </summary>
        private string _fis_server_name = "";
        /// <summary>
        /// 測試工具傳入的機種名
        /// </summary>
        private string _product_name = "";
        /// <summary>
        /// 測試工具傳入的站別
        /// </summary>
        private string _ws = "";
        /// <summary>
        /// 是否自動化標誌
        /// </summary>
        private bool _auto_ws_flag;
        /// <summary>
        /// 當前電腦客戶端IP
        /// </summary>
        private string _client_ip = "";
        /// <summary>
        /// 當前電腦名
        /// </summary>
        private string _computer_name = "";
        /// <summary>
        /// 當前電腦客戶端IP網段
        /// </summary>
        private string _IPSegment = "";
        /// <summary>
        /// 當前線體信息
        /// </summary>
        private E_PRODUCTION_LINE _production_line_info;
        /// <summary>
        /// 各站別的重測次數
        /// </summary>
        private DataTable _dt_ws_retry_count;
        /// <summary>
        /// 當前測試站的重測次數
        /// </summary>
        private E_WS_Test_RetryCfg _cur_ws_test_retry_cfg;
        /// <summary>
        /// 當前自動化站配置
        /// </summary>
        private E_WS_CONFIG _auto_ws_config;
        /// <summary>
        /// Null unless the station is automated and its vendor is one of the two retry vendors,
        /// because only then does the constructor fill it.
        /// </summary>
        public E_WS_Test_RetryCfg Cur_WS_Test_Retry_Cfg
        {
            get { return _cur_ws_test_retry_cfg; }
        }
        /// <summary>
        /// Not null after construction, because GetProductionLineInfo always creates the object;
        /// when no line matches, its fields keep their defaults.
        /// </summary>
        public E_PRODUCTION_LINE Production_Line_Info
        {
            get { return _production_line_info; }
        }
        public DataTable DtProductInfo
        {
            set { _dtProductInfo = value; }
            get { return _dtProductInfo; }
        }
        /// <summary>
        /// Setting these after construction does not rerun the line or station checks, so the
        /// cached line, config and retry values stay as they were.
        /// </summary>
        public string WS { set { _ws = value; } get { return _ws; } }
        public string ClientIP { set { _client_ip = value; } get { return _client_ip; } }
        public string ComputerName { set { _computer_name = value; } get { return _computer_name; } }
        public bool Auto_WS_Flag { set { _auto_ws_flag = value; } get { return _auto_ws_flag; } }

        /// <summary>
        /// Shared scratch fields: each query method overwrites sql, and msg holds the last failure
        /// text, which reaches the caller only when it is thrown.
        /// </summary>
        private string msg = "";
        private string sql = "";
        public PublicData(string fis_server_name, string ws, DataTable dtProduct)
        {
            try
            {
                _fis_server_name = fis_server_name;
                // Every query in this class goes through this single connection object.
                _db = new TDBTOOLS(new TProperty(), true, Assembly.GetExecutingAssembly().GetName().Name);
                _ws = ws;
                _dtProductInfo = dtProduct;
                // Only the first row is read, so an empty table fails here and the exception is
                // rethrown wrapped.
                _product_name = _dtProductInfo.Rows[0]["ProductName"].ToString();

                _client_ip = ProgramParams.ClientIP;
                _computer_name = ProgramParams.ComputerName;
                _IPSegment = _client_ip.Substring(0, _client_ip.LastIndexOf('.'));

                #region 取得FIS_AUTO_PATH路徑
                // Builds the exchange path under the process's current directory and adds a
                // separator only when one is missing: C:\Tools becomes
                // C:\Tools\FIS_AUTO_EXCHANGE\, and C:\ becomes C:\FIS_AUTO_EXCHANGE\.
                _fis_auto_path = Environment.CurrentDirectory;
                if (_fis_auto_path.Substring(_fis_auto_path.Length - 1) != "\\")
                {
                    _fis_auto_path += "\\";
                }
                _fis_auto_path += TConst.FIS_AUTO_EXCHANGE_PATH + "\\";
                #endregion

                #region 讀取當前電腦的PL_LINE_PRODUCT
                // A missing line is not an error here. The station is treated as manual, and msg
                // keeps the reason without throwing it.
                if (!GetProductionLineInfo(_IPSegment, out _production_line_info, out msg))
                {
                    _auto_ws_flag = false;
                }
                else
                {
                    // The station counts as automated only when this computer has an enabled
                    // config row for the line's product.
                    _auto_ws_flag = CheckIfAutoWS(_production_line_info, out _auto_ws_config);
                    if (_auto_ws_flag == true)
                    {
                        // TAttributeCollection.ProductID is a string, so the line's numeric ID is
                        // compared as text; 912 matches only the text 912.
                        if (TAttributeCollection.ProductID != _production_line_info.ProductID.ToString())
                        {
                            msg = "當前電腦設定的自動化機種ID(" + _production_line_info.ProductID.ToString() + ")與實際打開的機種ID(" + TAttributeCollection.ProductID + ")不同！";
                            throw new Exception(msg);
                        }
                    }
                }
                #endregion

                // Everything below runs only for automated stations, so for manual ones this
                // constructor creates no folder and leaves the retry config null.
                if (_auto_ws_flag == true)
                {
                    // The comparison ignores case, so a config value of 5a accepts a tool station
                    // of 5A.
                    if (!_auto_ws_config.WS.ToUpper().Equals(_ws.ToUpper()))
                    {
                        msg = "當前電腦配置為自動化【" + _auto_ws_config.WS + "】站與調用工具的站別【" + _ws + "】站不一致！";
                        throw new Exception(msg);
                    }

                    #region 創建文件夾
                    DirectoryInfo dir = new DirectoryInfo(_fis_auto_path);
                    // Create is reached only when the folder is absent, so an existing folder and
                    // its files are kept.
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                    #endregion
   
                    #region 獲取當前自動化重測配置信息
                    // Retry settings load only for these two vendor IDs; a station with any other
                    // vendor is still automated but leaves Cur_WS_Test_Retry_Cfg null.
                    if (_production_line_info.VenderID == TConst.VENDER_CHROMA || _production_line_info.VenderID == TConst.VENDER_BOJAY)
                    {
                        GetWSRetryCount(_production_line_info.ProductID, out _dt_ws_retry_count);
                        // An empty retry table for the product stops construction before this
                        // station is even looked up.
                        if (_dt_ws_retry_count.Rows.Count == 0)
                        {
                            msg = "測試站的重測次數為空！";
                            throw new Exception(msg);
                        }

                        #region 獲取當前自動化重測配置信息
                        // Single quotes are doubled so that a station name containing a quote
                        // still forms a valid filter literal; a null station is matched as empty
                        // text.
                        DataRow[] dr_arr = _dt_ws_retry_count.Select("WS='" + (_ws ?? "").Replace("'", "''") + "'");
                        _cur_ws_test_retry_cfg = new E_WS_Test_RetryCfg();
                        // Select returns an empty array rather than null when nothing matches, so
                        // the length test decides. If several rows match, only the first is used.
                        if (dr_arr != null && dr_arr.Length > 0)
                        {
                            _cur_ws_test_retry_cfg.WS = dr_arr[0]["ws"].ToString();
                            // A null or non-numeric count makes int.Parse throw, which ends
                            // construction with a wrapped exception.
                            _cur_ws_test_retry_cfg.TestRetryCount = int.Parse(dr_arr[0]["Test_RetryAttempts"].ToString());
                        }
                        else
                        {
                            msg = "沒有找到當前測試站的重測次數信息！";
                            throw new Exception(msg);
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            catch (TCustomException ex)
            {
                // Custom exceptions pass through without a new wrapper, so they keep the method
                // name from the place they were first wrapped.
                throw ex;
            }
            catch (Exception ex)
            {
                // Inside a constructor this name is .ctor, so failures here report that name.
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }
        }
        /// <summary>
        /// Hands back the first result table, which may have no rows; the constructor decides
        /// whether that is fatal.
        /// </summary>
        private void GetWSRetryCount(int productID, out DataTable oDT)
        {
            try
            {
                oDT = new DataTable();
                sql = "select WS, Test_RetryAttempts \n";
                sql += " from FIS_AT.dbo.WS_Test_RetryCfg with(nolock) \n";
                // productID is an int, so only digits are appended to the query.
                sql += " where ProductID=" + productID;
                oDT = _db.ExecuteQueryCommand(sql).Tables[0];
            }
            catch (TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }
        }
        /// <summary>
        /// 依當前客戶端IP網段取得線體資訊
        /// </summary>
        /// <param name="sIPSegment">IP網段</param>
        /// <param name="oProductionLineInfo">返回當前電腦配置的線體信息，如果沒找到，沒有返回值</param>
        /// <param name="oMsg">返回錯誤信息</param>
        /// <returns>true成功，false失敗</returns>
        private bool GetProductionLineInfo(string sIPSegment, out E_PRODUCTION_LINE oProductionLineInfo, out string oMsg)
        {
            oMsg = "";
            // Created before the query, so callers get an object even when the method returns
            // false.
            oProductionLineInfo = new E_PRODUCTION_LINE();
            DataTable dt;
            try
            {
                sql = "select t1.PdLine,t1.VenderID,t1.ProductID,t1.ProcessID,t1.MO,t1.WorkflowID,t1.Enable \n";
                sql += " ,t2.ProductName,t2.DatabaseName ";
                sql += " ,t3.VenderLogID, t3.VenderName ";
                sql += " from FIS_AT.dbo.PRODUCTION_LINE t1 with(nolock) \n";
                sql += " join FISDB.dbo.Product t2 with(nolock) on t2.ProductID=t1.ProductID \n";
                sql += " left join FIS_AT.dbo.VENDER t3 with(nolock) on t3.VenderID=t1.VenderID \n";
                sql += " where t1.IPSegment='" + (sIPSegment ?? "").Replace("'", "''") + "' \n";
                sql += " and t1.Enable=1 ";
                dt = _db.ExecuteQueryCommand(sql).Tables[0];
                // If several enabled lines share the segment, only the first row returned is used.
                if (dt.Rows.Count > 0)
                {
                    oProductionLineInfo.IPSegment = sIPSegment;
                    oProductionLineInfo.PdLine = TParseString.CheckNull(dt.Rows[0]["PdLine"], typeof(string)).ToString();
                    // Each column goes through CheckNull with its target type first, and the int
                    // fields are then parsed from the text form.
                    oProductionLineInfo.VenderID = int.Parse(TParseString.CheckNull(dt.Rows[0]["VenderID"], typeof(int)).ToString());
                    oProductionLineInfo.ProductID = int.Parse(TParseString.CheckNull(dt.Rows[0]["ProductID"], typeof(int)).ToString());
                    oProductionLineInfo.ProcessID = int.Parse(TParseString.CheckNull(dt.Rows[0]["ProcessID"], typeof(int)).ToString());
                    oProductionLineInfo.MO = int.Parse(TParseString.CheckNull(dt.Rows[0]["MO"], typeof(int)).ToString());
                    oProductionLineInfo.WorkflowID = int.Parse(TParseString.CheckNull(dt.Rows[0]["WorkflowID"], typeof(int)).ToString());
                    oProductionLineInfo.Enable = int.Parse(TParseString.CheckNull(dt.Rows[0]["Enable"], typeof(int)).ToString());
                    oProductionLineInfo.ProductName = TParseString.CheckNull(dt.Rows[0]["ProductName"], typeof(string)).ToString();
                    oProductionLineInfo.DatabaseName = TParseString.CheckNull(dt.Rows[0]["DatabaseName"], typeof(string)).ToString();

                    oProductionLineInfo.VenderLogID = TParseString.CheckNull(dt.Rows[0]["VenderLogID"], typeof(string)).ToString();
                    oProductionLineInfo.VenderName = TParseString.CheckNull(dt.Rows[0]["VenderName"], typeof(string)).ToString();


                }
                else
                {
                    oMsg = "沒有取到當前電腦對應線體的信息！";
                    return false;
                }
                return true;
            }
            catch (TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }
        }
        /// <summary>
        /// 判斷當前電腦是否自動化站
        /// </summary>
        /// <param name="productionLineInfo">線體信息</param>
        /// <param name="oWSConfig">自動化站配置</param>
        private bool CheckIfAutoWS(E_PRODUCTION_LINE productionLineInfo, out E_WS_CONFIG oWSConfig)
        {
            oWSConfig = new E_WS_CONFIG();
            DataTable dt;
            try
            {
                sql = "select * from FIS_AT..WS_CONFIG with(nolock) \n";
                sql += " where ComputerName='" + (_computer_name ?? "").Replace("'", "''") + "' \n";
                sql += " and ProductID=" + productionLineInfo.ProductID + " \n";
                sql += " and [Enable]=1 ";
                dt = _db.ExecuteQueryCommand(sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    oWSConfig.ComputerName = TParseString.CheckNull(dt.Rows[0]["ComputerName"], typeof(string)).ToString();
                    oWSConfig.ProductID = int.Parse(TParseString.CheckNull(dt.Rows[0]["ProductID"], typeof(int)).ToString());
                    oWSConfig.WS = TParseString.CheckNull(dt.Rows[0]["WS"], typeof(string)).ToString();
                    oWSConfig.IPSegment = TParseString.CheckNull(dt.Rows[0]["IPSegment"], typeof(string)).ToString();
                    oWSConfig.ImplementID = int.Parse(TParseString.CheckNull(dt.Rows[0]["ImplementID"], typeof(int)).ToString());
                    oWSConfig.TestScheme = TParseString.CheckNull(dt.Rows[0]["TestScheme"], typeof(string)).ToString();
                    oWSConfig.Enable = int.Parse(TParseString.CheckNull(dt.Rows[0]["Enable"], typeof(int)).ToString());
                    return true;
                }
                return false;
            }
            catch (TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }
        }
        /// <summary>
        /// 刪除自動化文件夾中的所有文件
        /// </summary>
        public void DeleteAllFiles()
        {
            try
            {
                // Uses the exchange path built in the constructor; for a manual station this class
                // never created that folder.
                TFile.static_DeleteAllFiles(_fis_auto_path);
            }
            catch (TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }

        }
        /// <summary>
        /// 創建SNO.txt文件
        /// </summary>
        public void CreateSNOTxtFile(string sSNO)
        {
            try
            {
                // The file name is the serial plus .txt: ABC123 becomes ABC123.txt in the exchange
                // folder.
                TFile.static_CreateFile(_fis_auto_path, sSNO + ".txt");
            }
            catch (TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }
        }
        public void CreateSNOTxtFile(string sSNO, string sContent)
        {
            try
            {
                // Named the same way as the one-argument overload, and also passes sContent for
                // the file's body.
                TFile.static_CreateFile(_fis_auto_path, sSNO + ".txt", sContent);
            }
            catch (TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string MethodName = MethodBase.GetCurrentMethod().Name;
                throw new TCustomException(new TMyException(ex.Message, MethodName, this.GetType()).MyExceptionAttr);
            }
        }
    }
}
