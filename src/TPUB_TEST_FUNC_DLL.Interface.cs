/*
 * Declares a COM interface, keyed by a fixed GUID, for the production-test function library, and
 * implements a few of its members in the partial class. The interface covers serial-number checks,
 * number allocation, result and defect saving, lot handling and station queries. Almost every
 * member returns bool and passes its message back through an out string. CopyMi1Log copies a log
 * file into a dated folder tree on a network share, and falls back to a local tree that it records
 * in a database table. CheckCALLOSS accepts a fixture only when its latest calibration is younger
 * than a configured limit in hours. SendTestResult and Interp_SendMsg2Peer turn a 0/1 result flag
 * into a text message for a peer.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Runtime.InteropServices; 
using System.Text;
using BaseTools.DBControl;
using BaseTools.Log;
using System.Runtime.Remoting.Messaging;
using System.IO.Ports;
using System.Data;
using System.Reflection;
using System.Data.SqlClient;  //加入这个必须将引用中的System.Data删除重新选择

using System.Net.Security;
using System.Net.Sockets;

namespace PUB_TEST_FUNC_DLL
{  
    /// <summary>
    /// Because the interface derives from IUnknown and not IDispatch, COM clients bind through the
    /// vtable in declaration order. Inserting, removing or reordering members shifts every later
    /// slot and breaks clients built against this GUID, so new members belong at the end.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("42d3de81-4f62-46a5-a6c0-8b4ade2a75a2")]
    public interface TPUB_TEST_FUNC_DLLInterface
    {
        bool CheckOnLine(out string oErrorMsg);

        bool CheckSN12Ex(string aSNO, out string oErrorMsg);

        bool GetParamInfoForPE(out string oProductDB, out string oWSID, out string oServerName, out string oMsg);

        bool GetParamInfoForPE2(out string oPdline, out string oMsg);
   
        bool GetSaOrder(out string oSaOrder, out string oMsg);

        /// <summary>
        /// The out oShowMessage flag is separate from the return value, so a call can succeed or
        /// fail independently of whether the caller is asked to display oMsg.
        /// </summary>
        bool CheckMakeOrderSa(string aSNO, string aWnID, out string oMsg, out bool oShowMessage);

        bool GetSPCCode(string aSNO, out string oSPCCode, out string oMsg);

        bool GetSPCCode_2(string aMEID, out string oMEIDInfo, out string oMsg);

        bool GetTPColorCode(string aSNO, out string oColorCode, out string oMsg);

        bool SaveData(string aSNO, bool aIfSuccess, out string oErrorMsg);

        bool SaveDataWithOrder(string aWnID, string aSNO, bool aIfSuccess, out string oErrorMsg);

        bool SaveDefect(string aSNO, string aDefectCode, string aDefectDescription, out string oMsg);

        bool SaveWIFI(string aSNO, string aWIFI, out string oMsg);

        bool SaveCHIPID(string aSNO, string aCHIPID, out string oMsg);

        //Save XMProvision
        bool SaveXMProvision(string aSNO, string aProvision, string aCPUSN, out string oMsg); 

        /// <summary>
        /// This is the only member here that returns nothing and has no message parameter, so a
        /// caller gets no result back from it.
        /// </summary>
        void ReleasePUB_TEST_FUNC_DLL(); 

        bool GetSNOByIMEI(string aIMEI, out string oSNO, out string oMsg);

        //Check IMEI Range
        bool SAVVY_CheckIMEIRange(string aIMEI, out string oErrMsg);

        //Save the IMEI range NG
        bool SAVVY_SaveIMEIRageCheckNG(string aSNO, string aIMEI, out string oMsg);

        //测试DLL 是否具有扣快取Wifi，BT的功能
        //检查参数：sSNO = B912062505000++++++++++++，如果测试成功，而内存中BT地址片段没有值，则不做发号操作，返回成功
        bool CheckBTID(string aSNO, string aBTID, out string oErrorMsg);

        //Check IMEI In DLL
        bool CheckIMEI(string aSNO, string aIMEI, string aIMEI2, out string oErrorMsg);

        //Check MAC In DLL
        bool CheckMAC(string aSNO, string aMAC, out string oErrorMsg);

        //Get FA WO
        bool GetFaOrder(out string oFaOrder, out string oMsg);

        //Get the master build's version
        bool GetMasterModeVersion(out string oVersion, out string oMsg);

        //Check Make Order
        bool CheckMakeOrderFa(string aSNO, string aWnID, out string oMsg, out bool oShowMessage);

        /*保存信息到SERIAL_NUMBER_LOG*/
        bool SaveDataWithFAOrder(string aWnID, string aSNO, string aRevNo, bool aIfSuccess, out string oMsg);

        bool SaveDataWithFAOrderWithOutVersion(string aWnID, string aSNO, bool aIfSuccess, out string oMsg);

        //保存NG数据
        bool SaveNGResult(string aSNO, int aSaveFlag, string aDefectCodeIDList, string aDefPos, int aTestTypeID, out string oErrorMsg); 

        // 20160122的調用
        bool CheckIfSavePartLots(out string oMsg);

        bool GetPartLotsType(out string oPartLotsType, out string oMsg);

        bool GetPartLotsBasic(string aPartType, out string PartLotsNo, out string oMsg);

        bool SavePartLotsSNO(string aSNO, string aPartLotsNo, string aPartType, out string oMsg);

        /// <summary>
        /// This check takes no arguments and has no message output, so a false result carries no
        /// reason with it.
        /// </summary>
        bool CheckIfOQCFAPartialCheck();

        #region 20160129开始为MESWebService接口添加的方法

        //检查是否可以导入这个批数
        int CheckIfAllocateLotNum(string aLotNum, out string oLotNum, out string oMsg);

        //批数发号
        bool AllocateNewLotNum(out string oLotNum, out string oMsg);

        //保存批数信息的操作墙体
        int SaveLotInfo(string aLotNum, string aSNO, out string oMsg);

        /// <summary>
        /// A single call reports three separate integers for the lot, together with the bool result
        /// and message.
        /// </summary>
        bool GetLotNumUseInfo(string aLotNum, out int oSetLotQty, out int oPdtQty, out int oLotStatus, out string oMsg);

        bool LotAbort(string aLotNum, out string oMsg);

        //FQA PartialCheck是否PASS
        bool CheckOQC_FA_PartialCheckIfPass_AndCanPack(string aSNO, out string oMsg);

        bool GetAKey(string aSNO, out string oAKey, out string oMsg);
        
        #endregion

        //判断是否可以发号
        bool AllocateBTID(string aSNO, out string oAllocatedBTID, out string oMsg);
        /// <summary>
        /// The input aFaOrder comes after the out parameter oAllocatedMAC, so positional callers
        /// must keep to this order rather than the usual inputs-first pattern.
        /// </summary>
        bool AllocateMAC(string aSNO, out string oAllocatedMAC, string aFaOrder, out string oMsg);
        /// <summary>
        /// One input string yields three separate identifiers (PID, MAC and customer SN) in one
        /// call.
        /// </summary>
        bool GetPIDInfo(string aInput, out string oPID, out string oMAC, out string oCustomerSN, out string oMsg);
        bool CheckLimit(out string oErrorMsg);

        //為生產部添加的，墨西哥發MAC接口
        bool AllocateMAC_DK001(string aSNO, out string oAllocatedMAC, out string oMsg);  
        //以下為藍色標籤業務發號的邏輯,不需加行尾註釋
        bool GetCurrentWS(string aSNO, out string oWSCode, out string oWSName, out string oWSDescription, out string oMsg);

        bool InitCheck(out string oErrorMsg);

        bool CheckCPUID(string CPUIDList, out string ImagePath, out string oMsg);

        bool SaveDataByCPUID(string aCPUID, bool aPass, out string oMsg);

        bool GetSNOByInput(string aInput, out string oSNO, out string oMsg); 

        /// <summary>
        /// 獲取客戶的SN號
        /// </summary> 
        bool AllocateCustomerSN(out string oAllocatedCustomerSN, out string oMsg);

        /// <summary>
        /// 打印Customer SN號
        /// </summary> 
        bool PrintCustomerSN(string aPrintComPort, int adjustx, int adjusty, string aCustomerSN, out string oMsg);

        /// <param name="aOrderID">1：BT ADDR；2 MAC；3 ICCID；4Customer SN</param>
        bool CheckSN12Ex_PUBDLL_LinkSNO(string aInputSNO, string aReadSNO, int aOrderID, bool aCheckSNO, out string sRtnSNO, out string oErrorMsg);

        #region 外观站DLL相关业务功能
        /// <summary>
        /// 使用BTID查詢SNO，作為外觀站READ BTID資料比對重啟機的SNO，判斷使用。
        /// </summary> 
        bool GETSNOByBTID(string aBTID, out string oSNO, out string oErrorMsg);

        /// <summary>
        /// 使用SNO查詢Customer SN,外观站READ收到的SNO資料比對重啟機的Customer SN，判斷使用 
        /// </summary>  
        bool GetCustomerSNBySNO(string aSNO, out string oCustomerSN, out string oErrorMsg);

        /// <summary>
        /// 使用CustomerSN查詢SNO,外观站READ收到的CustomerSN資料比對重啟機的SNO，判斷使用 
        /// </summary>  
        bool GetSNOByCustomerSN(string aCustomerSN, out string oSNO, out string oErrorMsg);

        /// <summary>
        /// 使用SNO查詢BTID,外观站READ收到的SNO資料比對重啟機的BTID，判斷使用 
        /// </summary>  
        bool GetBTIDBySNO(string aSNO, out string oBTID, out string oErrorMsg);
        #endregion 

        /// <summary>
        /// 取得寫號機型配置
        /// 主要用於號碼的區分
        /// </summary>
        /// <param name="oWriteType">號碼寫入的類型：仍寫入CUSTOMER_SERILA_NUMBER 的機型一定返回 1</param>
        /// <param name="oInterFaceName">如果這個號碼寫入的機型，需寫入多個號碼則返回多個有逗號分隔的多個接口名，不多的寫入就一個</param>
        bool IfWriteNumber(out string oWriteType, out string oInterFaceName, out string oMsg);

        /// <summary>
        /// 根據ＳＮＯ獲取客戶號碼 ,根据那种号造作型号的客户号设定
        /// </summary>
        bool AllocateTorvaNiaCustomerSN(string aSNO, out string oCSN, out string oCSNDetail, out string oMsg);
        /// <summary>
        /// 為組裝段掛簽寫號操作添加的接口
        /// </summary>
        bool AllocateBTID_NotNeedFAOrder(string aSNO, out string oAllocatedBTID, out string oMsg);
        bool AllocateMAC_NotNeedFAOrder(string aSNO, out string oAllocatedMAC, out string oMsg);

        //Copy the *.Mi1 Log File       
        void CopyMi1Log(string aSourceFilePath, string aSourceFileName);
        /// <summary>
        /// 檢查工站治具校準狀態fun
        /// </summary>
        bool CheckCALLOSS(out string oCalLossID, out string oMsg);

        #region WelraNix RF測試機器良率統計

        /// <summary>
        /// 檢查UBlox連續100PCS出現7次良率超過兩倍的錯誤，觸發CPK統計，後同
        /// </summary> 
        bool StatWelraNixDefectRate(int forceFlag, out string oMsg);

        //獲取UBlox RF測試機器良率實時上傳查詢接口
        bool GetWelraNixRealtimeDefectRate(out string oDefectRate, out int oTotalTestQty, out int oTop100NGQty, out string oWarningValue, out string oMsg);

        //獲取UBlox RF測試機器良率實時獲取24小時 實時上傳查詢接口
        bool GetWelraNixRealtimeDefectRateBy24Hours(out int oTotalTestQty, out int oNgQty, out string oMsg);
        #endregion

        #region 大氣壓的獲取方法

        //獲取大氣壓值
        bool GetAtmosValue(out float oAtmosValue, out string oMsg);

        /// <summary>
        /// 記錄大氣壓值
        /// </summary>
        bool SaveAtmosValue(float atmosValue, out string oMsg);

        #endregion

        //add interface for Saudi 3 Label
        bool AllocateMAC_SA(string aSNO, out string oAllocatedMAC, out string oMsg);
        /// <summary>
        /// This takes the same lookup-by-one-key shape as GetPIDInfo, returning both SNO and MAC
        /// from a single EISN.
        /// </summary>
        bool GetSnoMacByEISN(string aEISN, out string oSNO, out string oMAC, out string oErrorMsg);
        bool SetMultiThreadFlag(int aFlag, out string oMsg);//0禁多線程，1啟用多線程
    }

    public partial class TPUB_TEST_FUNC_DLL:TPUB_TEST_FUNC_DLLInterface
    {
         /// <summary>
         /// Builds the target path as
         /// root\MiLog\&lt;mTest_Table&gt;\&lt;mComputerName&gt;\&lt;yyyymmdd&gt; and creates each
         /// level when absent. Any exception in the network attempt, including the final copy,
         /// sends control to the local fallback. That fallback is wrapped in an empty catch, so the
         /// method never reports failure to its caller.
         /// </summary>
         public void CopyMi1Log(string aSourceFilePath, string aSourceFileName)
        {
            try
            {
                string ics_str_time = "";
                string ics_yyyymmdd_str = "";
                string ics_MiLog_dir = "\\\\logserver.example\\LogRootABC";
                ics_MiLog_dir = ics_MiLog_dir + "\\MiLog";
                if (!Directory.Exists(ics_MiLog_dir))
                {
                    Directory.CreateDirectory(ics_MiLog_dir);
                }

                // mTest_Table and mComputerName are used untrimmed in the path. An empty value
                // just repeats the separator, and Windows path handling collapses the extra
                // backslash.
                ics_MiLog_dir = ics_MiLog_dir + "\\" + mTest_Table;
                if (!Directory.Exists(ics_MiLog_dir))
                {
                    Directory.CreateDirectory(ics_MiLog_dir);
                }

                ics_MiLog_dir = ics_MiLog_dir + "\\" + mComputerName;
                if (!Directory.Exists(ics_MiLog_dir))
                {
                    Directory.CreateDirectory(ics_MiLog_dir);
                }

                // The date folder comes from GetCurrTime through GetYYYYMMDD, so one folder is
                // used per calendar day of that clock.
                GetCurrTime(out ics_str_time);
                GetYYYYMMDD(ics_str_time, ref ics_yyyymmdd_str);
                ics_MiLog_dir = ics_MiLog_dir + "\\" + ics_yyyymmdd_str;

                if (!Directory.Exists(ics_MiLog_dir))
                {
                    Directory.CreateDirectory(ics_MiLog_dir);
                }
                // The share credentials are read from two system parameters and used only after
                // the directory checks above. Failures here are swallowed so that the copy below
                // is still tried with whatever access already exists.
                try
                {
                    // 日誌共享的帳號和密碼取自 fisdb..SYSPARAM
                    string vLogUser, vLogPassword, vParamMsg;
                    FISTools.TData.static_GetFIS_SYSParam(mDB, "MiLog_User", out vLogUser, out vParamMsg);
                    FISTools.TData.static_GetFIS_SYSParam(mDB, "MiLog_Password", out vLogPassword, out vParamMsg);
                    OpenDirectory("\\\\logserver.example\\LogRootABC", vLogUser, vLogPassword);  
                }
                catch
                { }

                // Passing overwrite true means a file of the same name already copied that day is
                // replaced, not duplicated or rejected.
                File.Copy(aSourceFilePath + "\\" + aSourceFileName, ics_MiLog_dir + "\\" + aSourceFileName, true);
            }
            catch
            {
                try
                {
                    string ics_str_time = "";
                    string ics_yyyymmdd_str = "";
                    // ics_str_local_rootpath ends up as C:\MiLog. This is the value stored in the
                    // database, kept apart from the working directory string built below.
                    string ics_str_local_rootpath= "";

                    string ics_MiLog_dir = "C:\\";

                    ics_str_local_rootpath = ics_MiLog_dir + "MiLog";
                    ics_MiLog_dir = ics_MiLog_dir + "\\MiLog";
                    if (!Directory.Exists(ics_MiLog_dir))
                    {
                        Directory.CreateDirectory(ics_MiLog_dir);
                    }

                    // The local tree mirrors the network layout level for level, so the same test
                    // table, computer and date folders appear under C:\MiLog.
                    ics_MiLog_dir = ics_MiLog_dir + "\\" + mTest_Table;
                    if (!Directory.Exists(ics_MiLog_dir))
                    {
                        Directory.CreateDirectory(ics_MiLog_dir);
                    }

                    ics_MiLog_dir = ics_MiLog_dir + "\\" + mComputerName;
                    if (!Directory.Exists(ics_MiLog_dir))
                    {
                        Directory.CreateDirectory(ics_MiLog_dir);
                    }

                    GetCurrTime(out ics_str_time);
                    GetYYYYMMDD(ics_str_time, ref ics_yyyymmdd_str);
                    ics_MiLog_dir = ics_MiLog_dir + "\\" + ics_yyyymmdd_str;

                    if (!Directory.Exists(ics_MiLog_dir))
                    {
                        Directory.CreateDirectory(ics_MiLog_dir);
                    }


                    File.Copy(aSourceFilePath + "\\" + aSourceFileName, ics_MiLog_dir + "\\" + aSourceFileName, true);

                    string ls_sql;
                    DataTable ldt_data;
                    // Both values are passed through EscapeSqlText before being concatenated. The
                    // row is inserted only when the select finds none, so each pair of trimmed
                    // computer name and local root is recorded once however many files fall back.
                    ls_sql = " select * from FIS_LOG..MILOG_LOCALPATH where FileServer = '" + EscapeSqlText(mComputerName.Trim()) + "' and LocalRoot = '" + EscapeSqlText(ics_str_local_rootpath) + "' ";
                    ldt_data = mDB.ExecuteQueryCommand(ls_sql).Tables[0];
                    if (ldt_data.Rows.Count == 0)
                    {
                        ls_sql = " insert into FIS_LOG..MILOG_LOCALPATH ";
                        ls_sql = ls_sql + " ( FileServer, LocalRoot) ";
                        ls_sql = ls_sql + "values('" + EscapeSqlText(mComputerName.Trim()) + "', '" + EscapeSqlText(ics_str_local_rootpath) + "' )";
                        mDB.ExecuteNoneQueryCommand(ls_sql);
                    }
                }
                catch
                { }
            }

        }
        /// <summary>
        /// Fetches the newest CAL_LOSS row for the current ProductID, WS and implement name,
        /// ordered by CDT descending. It returns false with a message when no row exists, when
        /// LOSS_TIME_LIMIT is empty, or when the row is too old. On success it returns the row's
        /// ID.
        /// </summary>
        public bool CheckCALLOSS(out string oCalLossID, out string oErrorMsg)
        {
            oErrorMsg = "";
            oCalLossID = "";

            string ls_curr_time = "";
            string ls_sql = "";

            string ls_TESTCODE;
            DataTable ldt_data;
            string ls_CDT;
            TimeSpan lts_tmp;
            try
            {
                ls_TESTCODE = TAttributeCollection.ImplementName;
                ls_sql = "Select top 1 * from FIS_PE..CAL_LOSS ";

                ls_sql = ls_sql + " where ProductID = '" + EscapeSqlText(TAttributeCollection.ProductID) + "'  and WS = '" + EscapeSqlText(TAttributeCollection.WS) + "' and Implement = '" + EscapeSqlText(ls_TESTCODE) + "' ";
                ls_sql = ls_sql + " order by CDT desc ";
                ldt_data = mDB.ExecuteQueryCommand(ls_sql).Tables[0];

                if (!(ldt_data.Rows.Count > 0))
                {
                    oErrorMsg = "此治具沒有經過校準,不允許使用!";
                    return false;
                }

                // GetSysPARAM writes into the shared field mKeyValue_LOSS_TIME_LIMIT, so the limit
                // is reread on each call. Other members reading that field see the latest value.
                GetSysPARAM("LOSS_TIME_LIMIT", ref mKeyValue_LOSS_TIME_LIMIT);
                if (mKeyValue_LOSS_TIME_LIMIT == "")
                {
                    oErrorMsg = "校準校準信息未設定!";
                    return false;
                }

                GetCurrTime(out ls_curr_time);
                ls_CDT = ldt_data.Rows[0]["CDT"].ToString();
                // Both times are strings parsed with Convert.ToDateTime under the current culture.
                // A format it cannot parse throws, and the catch below turns that into a
                // TCustomException.
                lts_tmp = Convert.ToDateTime(ls_curr_time) - Convert.ToDateTime(ls_CDT);
                // The limit is read as hours and compared in minutes. With a limit of "8", a
                // calibration 9 hours old gives 540 > 480 and is rejected, while one 7.5 hours old
                // gives 450 and passes. An age of exactly 480 passes, and "0.5" allows 30 minutes.
                if (lts_tmp.TotalMinutes > Convert.ToSingle(mKeyValue_LOSS_TIME_LIMIT) * 60)
                {
                    oErrorMsg = "此治具校準校準信息已經超時,不允許使用!";
                    return false;
                }

                oCalLossID = ldt_data.Rows[0]["ID"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                // oErrorMsg is set before the throw, but the exception is what signals the caller.
                // The wrapped message carries the ProductID and the original exception text.
                oErrorMsg = "CheckCALLOSS異常";
                ExpAttrib.Message = TAttributeCollection.ProductID + ":CheckCALLOSS failed\n" + ex.Message;
                ExpAttrib.MethodName = "CheckCALLOSS";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }
        /// <summary>
        /// Only flags 0 and 1 produce a message, "RESULT=&lt;sSNO&gt;:fail" or
        /// "RESULT=&lt;sSNO&gt;:pass". Any other flag returns 0 with a message and sends nothing;
        /// otherwise the result of pIACJ_Interp_SendMsg2Peer is returned as is.
        /// </summary>
        public int Interp_SendMsg2Peer(string sSNO, int nResultFlag, out string oMsg)
        {
            oMsg = "";
            StringBuilder Buffer;
            string sMethodName;
            try
            {
                Buffer = new StringBuilder();
                switch (nResultFlag)
                {
                    case 0:
                        Buffer.Append("RESULT=" + sSNO + ":fail");
                        break;
                    case 1:
                        Buffer.Append("RESULT=" + sSNO + ":pass");
                        break;
                    default:
                        oMsg = @"不支持此狀態標記！";
                        return 0;
                }

                return pIACJ_Interp_SendMsg2Peer(Buffer);
            }
            catch (BaseTools.Log.TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                sMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                throw new BaseTools.Log.TCustomException(new FISTools.TMyException(ex.Message, sMethodName, this.GetType()).MyExceptionAttr);
            }
        }

        /// <summary>
        /// The flag is checked here before delegating, so an unknown flag returns false without
        /// calling Interp_SendMsg2Peer. The integer the send returns is not inspected, so true
        /// means only that the flag was 0 or 1 and nothing threw.
        /// </summary>
        public bool SendTestResult(string sSNO, int nResultFlag, out string oMsg)
        {
            oMsg = "";
            string sMethodName;
            try
            {
                switch (nResultFlag)
                {
                    case 0://failure
                    case 1://success
                        Interp_SendMsg2Peer(sSNO, nResultFlag, out oMsg);
                        break;
                    default:
                        oMsg = @"未知的測試結果！";
                        return false;
                }
                return true;
            }
            catch (BaseTools.Log.TCustomException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                sMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                throw new BaseTools.Log.TCustomException(new FISTools.TMyException(ex.Message, sMethodName, this.GetType()).MyExceptionAttr);
            }
        }
        /// <summary>
        /// Both delegate shapes take a raw byte buffer plus either a StringBuilder message or a
        /// 32-bit event number, and return a double.
        /// </summary>
        delegate double DataProc(byte[] pThis, StringBuilder sMessage);
        delegate double EventProc(byte[] pThis, UInt32 nEvent);

        /// <summary>
        /// Groups five strings describing one logged event. As a struct it is copied on assignment,
        /// so changing a copy leaves the original unchanged.
        /// </summary>
        struct TEventLog
        {
            public string Class;
            public string Event;
            public string Comment;
            public string LoginID;
            public string ClientIP;
        };
    }
}
