/*
 * Holds the message texts shown to users as constants, grouped as general, SA and PA. These are
 * plain strings with no placeholders, so any detail such as a serial must be joined on by the
 * caller. Several constants carry identical text, so a message on screen does not always show
 * which constant or check produced it.
 */
namespace PUB_TEST_FUNC_DLL
{
    class TMessage
    {
        public const string Error_SQL_FAI_RetriveStepInfo = "獲取流程資訊失敗！";
        public const string Error_SQL_IsSNOValid = "驗證SNO有效性失敗！";
        public const string Error_CheckNGRecord = "獲取不良記錄失敗！";
        public const string Error_CheckSNOAndWS = "CheckSNOAndWS失敗！";
        public const string Error_GetReworkTimes = "獲取重工信息失敗！";
        /// <summary>
        /// Same text as Error_SaveOQCInputData in the PA group.
        /// </summary>
        public const string Error_SaveData = "投入失敗！";
        public const string Error_CreateObj = "創建對象失敗！";
        public const string Error_GetParamInfoForPE = "獲取參數失敗！";
        public const string Error_CheckIMEI = "CheckIMEI失敗！";
        //SA--------------------------
        public const string Error_GetSAOrder_Failed = "獲取半制制令失敗!";
        public const string Error_GetSPCCode_Failed = "獲取SPCCode失敗!";
        /// <summary>
        /// Same text as Error_GetSPCCode_Failed, so the message alone cannot tell an AKey failure
        /// from an SPCCode failure.
        /// </summary>
        public const string Error_GetAKey_Failed = "獲取SPCCode失敗!";
        public const string Error_GetModelName_Failed = "獲取ModelName失敗!";
        public const string Error_DBQry_Failed = "獲取半制制令數量失敗!";
        /// <summary>
        /// Same text as Warning_FaOrder_UseOut.
        /// </summary>
        public const string Warning_SaOrder_UseOut = "製令已經用完！";


        /// <summary>
        /// The text has no subject, only "is empty!", so it reads as a sentence only after the name
        /// of whatever is empty.
        /// </summary>
        public const string Error_ID_Null = "為空！";
        public const string Error_SNO_Null = "SNO不存在！";
        public const string Wn_ID_Null = "半制制令為空！";
        public const string Warning_No_Record = "沒有符合條件的記錄！";

        /// <summary>
        /// Same text as MSG_SaveOQCInputData_OK.
        /// </summary>
        public const string MSG_SaveData_OK = "投入成功！";
        public const string MSG_SaveWIFI_OK = "保存WIFI地址成功!";
        public const string MSG_SaveWIFI_NG = "保存WIFI地址失敗!";
        public const string Warning_OfflineOperation_Banned = "禁止線外操作！";
        public const string Warning_Test_NG = "測試NG，請錄不良！";

        public const string Warning_MachineNum_Invalid = "SNO與機號不匹配！";
        public const string Warning_IMEI_Invalid = "SNO與IMEI不匹配！";
        public const string Warning_IMEI_NotSupport = "此機種不支持IMEI！";
        /// <summary>
        /// Unlike most messages here, this one tells the operator which table to check.
        /// </summary>
        public const string Warning_TESTTable_NotExist = "測試表格不存在,請通知檢查WSFunc表！";
        public const string Error_Save_SAOrder_Failed = "保存Sa製令信息失敗！";
        public const string Warning_No_SMT_Order = "沒有符合條件的SMT制令！";
        public const string Warning_BTID_NotSupport = "此機種不支持BTID！";
        public const string Warning_PULLING_FORCE_PARAM_RANGE_NotExist = "拉力測試參數未設定，請聯繫IE！";
        public const string Warning_PULLING_FORCE_PARAM_RANGE_Format_Invalid = "拉力測試參數設定格式不正確，請聯繫IE！";
        public const string Warning_MAC_Null = "MAC信息不存在！";
        public const string Warning_CHECK_MAC_Not_Match = "MAC比對不一致!";
        public const string Error_CheckMAC = "CheckMAC失敗！";
        public const string Error_CheckLimit = "Check權限失敗！";
        public const string Warning_SNO_PSID_Null = "SNO對應的燒號信息（PSID表記錄）不存在！";
        public const string Warning_MAC_Invalid = "SNO與MAC不匹配！";
        public const string Error_SMT_SNO_PRINT_Failed = "獲取此MB未有SMT打印記錄!";
        public const string Error_Exception = "異常";
        public const string Error_IACP_NotInnerSNO = "未做拼板SMT結合動作";
        public const string Error_NotInnerSNO = "不是廠內SNO";

        //PA----------------------------
        public const string Error_CheckSNOAndWS_Fail = "CheckSNOAndWS 失敗！";
        public const string Error_SaveOQCInputData = "投入失敗！";
        public const string Error_CheckESN = "CheckESN失敗！";
        public const string Error_GetFAOrder_Failed = "獲取制令失敗！";
        /// <summary>
        /// Same text as Warning_No_Version.
        /// </summary>
        public const string Error_GetVersion_Failed = "獲取版本失敗！";
        public const string Error_Save_FAInput_Failed = "保存FaInput信息失敗！";
        public const string Error_CheckAllocateLotNum = "檢查LotNum失敗！";

        public const string MSG_SaveOQCInputData_OK = "投入成功！";
        public const string Warning_ESN_NotSupport = "此機種不支持ESN！";
        public const string Warning_ESN_Invalid = "SNO與ESN不匹配！";
        public const string Warning_MEID_NotSupport = "此機種不支持MEID！";
        public const string Warning_No_FA_Order = "獲取FA制令失敗！";
        public const string Warning_No_Version = "獲取版本失敗！";
        public const string Warning_No_CPU_Version = "沒有找到對應的CPU版本信息！";
        public const string Warning_FaOrder_UseOut = "製令已經用完！";
        public const string Warning_SwRev2_Null = "SwRev2不存在！";
        public const string Warning_ESN_Allocated = "ESN已分配！";
        public const string Warning_MEID_Allocated = "MEID已分配！";
        public const string Warning_LotNumSetting_Empty = "批次設定不存在！";
        public const string Warning_LotNumAllocated = "無需分配批號！";
        public const string Warning_LotNum_Not_Exist = "批號存在！";
        public const string Warning_LotNum_SNO_Exist = "LOTNUM_SNO已存在！";
        public const string Warning_Lot_Status_Finish = "此批次已生產完或已被強行中止！";
        public const string MSG_If_WirteNumber_False = "不需要燒號！";
        public const string MSG_WirteNumber_ReFlow_False = "非重流！";
        public const string MSG_If_OQC_FA_Partial_Check = "沒有導入OQC_FA抽檢！";
        public const string MSG_Lot_Abort = "中止批次！";
        /// <summary>
        /// The three CPUID messages separate a missing ID, a duplicated ID and a general check
        /// failure.
        /// </summary>
        public const string Error_CPUID_NULL = "CPUID不存在";
        public const string Error_CPUID_Muti = "CPUID重號";
        public const string Error_CheckCPUID = "CheckCPUID失敗！";
        public const string Error_ImagePath_Not_Exist = "ImagePath沒有設定";
        public const string Error_SWRev_Not_Exist = "軟件版本不存在";
        public const string Error_ImagePaht_SetUP_NotEquel = "設置的版本路徑不一致,請聯繫PE檢查!";
        public const string Error_NotLANLALOR = "不是IAC數據庫!";
        public const string Error_PADownLoad = "小米PADownLoad失敗!!";
        public const string Error_SA_ORDER_NotValid = "半製製令無效";
        public const string Error_CheckSNO = "檢查SNO出錯";
        public const string Error_FA3SelectedOrder = "未選擇制令！";

        public const string Warning_CSN_NotSupport = "此機種不支持CustomerSN！";
        /// <summary>
        /// This message and the next three cover a fixture missing from the database, one never
        /// calibrated, calibration data that has timed out, and no time limit being set.
        /// </summary>
        public const string Error_NULLImplement = "此治具無效(數據庫中未找到)!";
        public const string Error_CheckNULLCALLOSS = "此治具沒有經過校準,不允許使用!";
        public const string Error_CheckCALLOSS_OutRange = "此治具校準校準信息已經超時,不允許使用!";

        public const string Error_NULL_LOSS_TIME_LIMIT = "校準校準信息未設定!";
    }
}
