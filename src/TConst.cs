/*
 * Groups the module's fixed values: station and process codes, vendor IDs for automated stations,
 * system parameter names for NG count limits, lot and config flags, defect code ranges, serial
 * type IDs, product IDs and log share settings. PublicData reads FIS_AUTO_EXCHANGE_PATH and the
 * two vendor IDs from here. The VenderIDItem enum is built from those vendor constants, so its
 * values always equal them.
 */
namespace PUB_TEST_FUNC_DLL
{
    /// <summary>
    /// Holds shared constants.
    /// </summary>
    class TConst
    {
        //鍵值對----------------------
        public const string Module_Name = "PUB_TEST_FUNC_DLL";

        /// <summary>
        /// Stored as the text 0, so stored-procedure results must be compared as strings, not ints.
        /// </summary>
        public const string SPMsg_TRUE = "0";   //SP返回信息正確

        public const string FAC_CODE = "LANLALOR";
        /// <summary>
        /// A two-character string, like the other station codes such as 6N, 6L and P4.
        /// </summary>
        public const string WS = "11";//測試站

        /// <summary>
        /// How many seconds a login stays valid.
        /// </summary>
        public const int Date_Seconds_Interval = 2000;

        /// <summary>
        /// 小米拉力測試參數範圍
        /// </summary>
        public const string PULLING_FORCE_PARAM_RANGE = "PULLING_FORCE_PARAM_RANGE";
        /// <summary>
        /// 投入投出，錄pe則為27
        ///撤站也是27
        /// </summary>
        public const int ConfigType_Save_Part_Lots = 27;

        public const string DEFECT_CODE_NULL = "M1 Tool input Error Code is NULL";
        #region WS名稱
        /// <summary>
        /// The exchange folder that PublicData builds for automated stations.
        /// </summary>
        public const string FIS_AUTO_EXCHANGE_PATH = "FIS_AUTO_EXCHANGE";
        #region SA
        /// <summary>
        /// 昆山Chroma半自動站
        /// </summary>
        public const int VENDER_CHROMA = 1;
        /// <summary>
        /// 昆山Bojay半自動站
        /// </summary>
        public const int VENDER_BOJAY = 2;
        /// <summary>
        /// NG CODE超過此上限則NG個數不加
        /// </summary>
        public const string SYS_PARAM_NG_COUNT_LIMIT_PUB_TEST_SA = "NG_COUNT_LIMIT_PUB_TEST_SA";
        /// <summary>
        /// NG CODE超過此上限則NG個數不加(小米自動化站適用)
        /// </summary>
        public const string SYS_PARAM_NG_COUNT_LIMIT_PUB_TEST_SA_AUTO = "NG_COUNT_LIMIT_PUB_TEST_SA_AUTO";
        #endregion

        #region FA
        /// <summary>
        /// NG CODE超過此上限則NG個數不加
        /// </summary>
        public const string SYS_PARAM_NG_COUNT_LIMIT_PUB_TEST_FA = "NG_COUNT_LIMIT_PUB_TEST_FA";
        /// <summary>
        /// NG CODE超過此上限則NG個數不加(小米自動化站適用)
        /// </summary>
        public const string SYS_PARAM_NG_COUNT_LIMIT_PUB_TEST_FA_AUTO = "NG_COUNT_LIMIT_PUB_TEST_FA_AUTO";
        #endregion

        #region PA
        /// <summary>
        /// NG CODE超過此上限則NG個數不加
        /// </summary>
        public const string SYS_PARAM_NG_COUNT_LIMIT_PUB_TEST_PA = "NG_COUNT_LIMIT_PUB_TEST_PA";
        /// <summary>
        /// NG CODE超過此上限則NG個數不加(小米自動化站適用)
        /// </summary>
        public const string SYS_PARAM_NG_COUNT_LIMIT_PUB_TEST_PA_AUTO = "NG_COUNT_LIMIT_PUB_TEST_PA_AUTO";
        #endregion
        #endregion
        #region 制令,批次 狀態
        /// <summary>
        /// The status and allocate flags are plain 0 and 1 ints: a status of 1 means finished, and
        /// an allocate flag of 1 means allocated.
        /// </summary>
        public const int LotNum_Status_UnderProduction = 0;
        public const int LotNum_Status_ProductionFinish = 1;
        #endregion
        
        #region 批次,制令 是否分配
        public const int LotNum_If_Allocate = 1;
        public const int LotNum_If_NotAllocate = 0;
        #endregion
        #region 配置表中是否需要PE
        /// <summary>
        /// 配置表中PA燒號為6進行判斷(從ConfigType_Write_Number寫死改爲寫死6)
        /// </summary>
        public const int Config_PE_WriteNum = 6;
        /// <summary>
        /// 填入制程時使用,配置Config表中ProductLineCtrl字段的oqc
        /// </summary>
        public const int Process_ID_OQC = 4;

        #endregion

        #region Table對應
        /// <summary>
        /// Table names kept as text, so renaming a table in the database needs a matching change
        /// here.
        /// </summary>
        public const string tbl_SA_REPAIR = "SA_REPAIR";
        public const string tbl_FA_REPAIR = "FA_REPAIR";
        #endregion

        #region 流程ID定義
        public const string mProcess_FA1 = "3";
        public const string mProcess_FA2 = "4";
        public const string mProcess_PA = "6";
        #endregion

        #region LCM & TP Open Short Test
        /// <summary>
        /// Each tag's value is its own two-letter name.
        /// </summary>
        public const string PT = "PT";
        public const string LT = "LT";
        #endregion

        #region MI不良代碼定義
        //記錄日誌描述Not_Tested_Item"
        public const string g_DefectCodeBeg0 = "V000";//制程檢測不良代碼起始號
        /// <summary>
        /// Each Beg/End pair shares a two-character prefix, V plus one digit or capital letter, and
        /// spans the suffixes 00 to ZZ. In ordinal order digits sort before letters, so V1A3 lies
        /// between V100 and V1ZZ. V0ZZ sorts below V100, so the ranges do not overlap from V000 up
        /// to VZZZ.
        /// </summary>
        public const string g_DefectCodeEnd0 = "V0ZZ";//制程檢測不良代碼結束號
        //記錄日誌描述Test_Failure_Item"
        public const string g_DefectCodeBeg1 = "V100";//WIFI不良代碼起始號
        public const string g_DefectCodeEnd1 = "V1ZZ";//WIFI不良代碼結束號
        //記錄日誌描述NFC_Failure_Item"
        public const string g_DefectCodeBeg2 = "V200";//NFC不良代碼起始號
        public const string g_DefectCodeEnd2 = "V2ZZ";//NFC不良代碼結束號
        //記錄日誌描述Setting_Failure_Item"
        public const string g_DefectCodeBeg3 = "V300";//藍牙不良代碼起始號
        public const string g_DefectCodeEnd3 = "V3ZZ";//藍牙不良代碼結束號
        //記錄日誌描述Other_Failure_Item，也包括TP not tested成品OQC
        public const string g_DefectCodeBeg4 = "V400";//OQC不良代碼起始號
        public const string g_DefectCodeEnd4 = "V4ZZ";//OQC不良代碼結束號
        //記錄日誌描述Stylus_Pen_Failure_Item，手寫筆
        public const string g_DefectCodeBeg5 = "V500";//制程測試本來定義為IQC檢測，後改成制程檢測不良代碼起始號
        public const string g_DefectCodeEnd5 = "V5ZZ";//制程測試本來定義為IQC檢測，後改成制程檢測不良代碼結束號
        //記錄日誌描述Incorrect_CSC_Item，錯誤的運營商版本
        public const string g_DefectCodeBeg6 = "V600";//制程測試本來定義為成品測試，後改成制程檢測不良代碼起始號
        public const string g_DefectCodeEnd6 = "V6ZZ";//制程測試本來定義為成品測試，後改成制程檢測不良代碼結束號
        //記錄日誌描述DUT_Failure_Item，DUT測試機不良
        public const string g_DefectCodeBeg7 = "V700";//物料檢測IQC不良代碼起始號
        public const string g_DefectCodeEnd7 = "V7ZZ";//物料檢測IQC不良代碼結束號
        //記錄日誌描述Others_Failure_Item，其它類不良
        public const string g_DefectCodeBeg8 = "V800";//物料檢測FQC不良代碼起始號
        public const string g_DefectCodeEnd8 = "V8ZZ";//物料檢測FQC不良代碼結束號
        //記錄日誌描述Mainly_Failure_Item，主板類不良
        public const string g_DefectCodeBeg9 = "V900";//成品測試不良代碼起始號
        public const string g_DefectCodeEnd9 = "V9ZZ";//成品測試不良代碼結束號
        //記錄日誌描述LCM_Failure_Item，屏幕類不良
        public const string g_DefectCodeBegA = "VA00";//老化測試不良代碼起始號
        public const string g_DefectCodeEndA = "VAZZ";//老化測試不良代碼結束號
        //記錄日誌描述Audio_Failure_Item，音頻類不良
        public const string g_DefectCodeBegB = "VB00";//轉外檢不良代碼起始號
        public const string g_DefectCodeEndB = "VBZZ";//轉外檢不良代碼結束號
        //記錄日誌描述Vibration_Failure_Item，震動類不良
        public const string g_DefectCodeBegC = "VC00";
        /// <summary>
        /// From here on, each pair has only the category comment above it and no per-line notes.
        /// </summary>
        public const string g_DefectCodeEndC = "VCZZ";
        //記錄日誌描述GPS_Failure_Item，GPS類不良
        public const string g_DefectCodeBegD = "VD00";
        public const string g_DefectCodeEndD = "VDZZ";
        //記錄日誌描述IR_Failure_Item，紅外類不良
        public const string g_DefectCodeBegE = "VE00";
        public const string g_DefectCodeEndE = "VEZZ";
        //記錄日誌描述Appear_Item，外觀不良
        public const string g_DefectCodeBegF = "VF00";
        public const string g_DefectCodeEndF = "VFZZ";
        //記錄日誌描述Language_Failure_Item，語言
        public const string g_DefectCodeBegG = "VG00";
        public const string g_DefectCodeEndG = "VGZZ";
        //記錄日誌描述Policy_Failure_Item，政策符合性測試不良
        public const string g_DefectCodeBegH = "VH00";
        public const string g_DefectCodeEndH = "VHZZ";
        //記錄日誌描述Assemble_Failure_Item，內部組裝工藝不良
        public const string g_DefectCodeBegI = "VI00";
        public const string g_DefectCodeEndI = "VIZZ";
        //記錄日誌描述USB_Failure_Item，USB類不良
        public const string g_DefectCodeBegJ = "VJ00";
        public const string g_DefectCodeEndJ = "VJZZ";
        //記錄日誌描述Battery_Failure_Item，Battery類不良
        public const string g_DefectCodeBegK = "VK00";
        public const string g_DefectCodeEndK = "VKZZ";
        //記錄日誌描述Packaging_Failure_Item，包裝類不良
        public const string g_DefectCodeBegL = "VL00";
        public const string g_DefectCodeEndL = "VLZZ";
        //記錄日誌描述Before_Assemble_Failue_Item，結構前類不良
        public const string g_DefectCodeBegM = "VM00";
        public const string g_DefectCodeEndM = "VMZZ";
        //記錄日誌描述Waterproof_Item，防水類不良
        public const string g_DefectCodeBegN = "VN00";
        public const string g_DefectCodeEndN = "VNZZ";
        //記錄日誌描述Charging_Failure_Item，充電類不良
        public const string g_DefectCodeBegO = "VO00";
        public const string g_DefectCodeEndO = "VOZZ";
        //記錄日誌描述"Others_Failure_Item(QA)"
        public const string g_DefectCodeBegP = "VP00";
        public const string g_DefectCodeEndP = "VPZZ";
        //記錄日誌描述五向鍵測試不良
        public const string g_DefectCodeBegQ = "VQ00";
        public const string g_DefectCodeEndQ = "VQZZ";
        //記錄日誌描述Wiress charging測試不良
        public const string g_DefectCodeBegR = "VR00";
        public const string g_DefectCodeEndR = "VRZZ";
        //記錄日誌描述Sensor檢查項目
        public const string g_DefectCodeBegS = "VS00";
        public const string g_DefectCodeEndS = "VSZZ";
        //記錄日誌描述Charger type檢查項目
        public const string g_DefectCodeBegT = "VT00";
        public const string g_DefectCodeEndT = "VTZZ";
        //記錄日誌描述Card/Fingerprint檢查項目
        public const string g_DefectCodeBegU = "VU00";
        public const string g_DefectCodeEndU = "VUZZ";
        //記錄日誌描述LCM/Screen檢查項目
        public const string g_DefectCodeBegV = "VV00";
        public const string g_DefectCodeEndV = "VVZZ";
        //記錄日誌描述Camera檢查項目
        public const string g_DefectCodeBegW = "VW00";
        public const string g_DefectCodeEndW = "VWZZ";
        //記錄日誌描述Button檢查項目
        public const string g_DefectCodeBegX = "VX00";
        public const string g_DefectCodeEndX = "VXZZ";
        //記錄日誌描述Vibator檢查項目
        public const string g_DefectCodeBegY = "VY00";
        public const string g_DefectCodeEndY = "VYZZ";
        //記錄日誌描述 RSC檢查項目
        public const string g_DefectCodeBegZ = "VZ00";
        /// <summary>
        /// VZZZ closes the last range and is the highest code in the whole scheme.
        /// </summary>
        public const string g_DefectCodeEndZ = "VZZZ";

        /// <summary>
        /// The default DefectDescription length is 500 characters.
        /// </summary>
        public const int g_MIUI_DefectDescriptionLen = 500; //記錄日誌DefectDescription默認長度
        #endregion

        #region CustomerID 标识
        /// <summary>
        /// Customer ID 62, stored as an int.
        /// </summary>
        public const int g_CUSTOMER_WELRANIX = 62;  // customer

        #endregion

        // Production WD25E RCB/ECB 20130107
        public const string g_Limit_Code = "WD25";
        /// <summary>
        /// PARTNER LINE WITH
        /// </summary>
        public const int g_PRODUCT_PL520_PTB = 915;         // PL520 Line 20131227 CVSCN00007367
        /// <summary>
        /// 912 and the 915 above are the two product IDs grouped under the partner-line note.
        /// </summary>
        public const int g_PRODUCT_PL_PTB = 912;

        #region check_plate_usn
        /// <summary>
        /// Serial type IDs are not sequential: they run 1 to 7, then 9, 13, 19, 21, 35 and 41. MAC
        /// (13) is listed after PID (21), so no value can be worked out from its position.
        /// </summary>
        public const int TYPE_SNO = 1;
        public const int TYPE_PSID = 2;
        public const int TYPE_BATTERYNO = 3;
        public const int TYPE_CHARGERNO = 4;
        public const int TYPE_MIDBOXNO = 5;
        public const int TYPE_OUTBOXNO = 6;
        public const int TYPE_IMEI = 9;
        public const int TYPE_IMEI2 = 19;
        public const int TYPE_PID = 21;
        public const int TYPE_MAC = 13;
        public const int TYPE_CUSTOMERSN = 7;
        public const int TYPE_CATCustomerSN = 35;
        public const int TYPE_FSN = 41;
        #endregion


        /// <summary>
        /// Station codes here are two-character strings, like TConst.WS.
        /// </summary>
        public const string g_WS_PADownLoad_FAC = "6N";   // for RD request

        public const string g_WS_PADownLoad = "6L";//小米下載站
        // for Production Parts Download
        public const string g_WS_PartsDownLoad = "P4";//MI導入軟件站


        //SMT以02開頭的SNO進入
        public const string g_SMT_SNO_BEGIN_WS = "02";//查SMT以02開頭的SNO
        public const string g_FA2_AUDIO_TEST_WS = "7O";//音頻站

        //HM2.05
        public const int g_PRODUCT_WD120 = 924;
        /// <summary>
        /// WD120 is 924, but WD121 to WD123 run from 943 to 945, so the series is not contiguous.
        /// </summary>
        public const int g_PRODUCT_WD121 = 943;
        public const int g_PRODUCT_WD122 = 944;
        public const int g_PRODUCT_WD123 = 945;             //R5製品機種調整為945 2014-01-06
        public const int g_PRODUCT_CD120 = 933;

        /// <summary>
        /// PF001 is 942, one below WD121's 943.
        /// </summary>
        public const int PRODUCT_PF001 = 942;
        public const int PRODUCT_PF002 = 962;//R3

        //CCNR00009251 DERIVERD TOOL
        public const string M1LogServer = "\\\\logserver.example\\LogRootABC";
        /// <summary>
        /// M1LogRoot starts with a backslash so it can be appended straight to M1LogServer;
        /// M1LogRoot_2 has none, for joins that add their own separator.
        /// </summary>
        public const string M1LogRoot = "\\MiLog";
        public const string M1LogRoot_2 = "MiLog";
        public const string M1Log_user = "log_user";
        public const string M1Log_pass = "<LOG_PASSWORD>";
    }

    /// <summary>
    /// 自動化站的設備廠商
    /// </summary>
    public enum VenderIDItem
    {
        /// <summary>
        /// The members take the vendor constants' values, so casting a member to int gives the same
        /// VenderID that PublicData compares against.
        /// </summary>
        DALBENO = TConst.VENDER_CHROMA,
        EVNOMEX = TConst.VENDER_BOJAY
    }
}
