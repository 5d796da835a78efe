/*
 * Records test failures and device identifiers for a serial number in the product database.
 * SaveDefect is the main path: it normalizes the serial, converts it through ConvertToSNO at auto
 * stations, checks online mode, the test table and the serial, and reads the station's process ID
 * and earlier retest counts. It then resolves the incoming defect text to a defect code with
 * CheckDefectCode2, which can allocate and insert a new code from the open code ranges. Finally it
 * inserts a retest row, either directly or through SaveNGResult2 once the retry limit is reached.
 * SaveWIFI, SaveCHIPID and SaveXMProvision each write one or two identifier columns into PSID or
 * PSID_EX. All methods share the connection in mDB, the online flag mIf_Online, session values in
 * TAttributeCollection and the exception payload in ExpAttrib.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Reflection;
using BaseTools.ParseString;
using BaseTools.Log;
using BaseTools.DBControl;
using PUB_TEST_FUNC_DLL;

namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {
        /// <summary>
        /// Resolves the incoming defect text to a defect code. An existing Defect row whose
        /// DefectName equals the text is reused. Otherwise the first free code is taken from the
        /// open ranges in DEFECT_RANGE, and a new Defect row is inserted under that name. It
        /// returns false with a message when there is no open range, when a range's first two
        /// characters differ, when every range is full, or when any step throws.
        /// </summary>
        private bool CheckDefectCode2(string aMIUIDefectCode, out string LANLALORDefectCode, out string oErrMsg)
        {
            oErrMsg = "";
            LANLALORDefectCode = "";

            try
            {
                string vSQL = "";
                DataTable dtResult = new DataTable();
                DataTable dt = new DataTable();
                //根據小米輔助iTest提供的不良代碼定義表，查詢是否有與之對應的IAC不良代碼（即存在對應關係）
                vSQL = " select DefectCode,DefectName from fisdb..Defect ";
                // The match is exact on the quote-escaped text. If several rows share the name,
                // the first row returned supplies the code.
                vSQL += " where DefectName = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aMIUIDefectCode) + "' ";
                dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                if (dtResult.Rows.Count > 0)
                {
                    LANLALORDefectCode = dtResult.Rows[0]["DefectCode"].ToString();
                    return true;
                }
                else//第一次輸入該不良代碼，分配IAC不良代碼
                {
                    // Only ranges with Deleted=0 and UseFlag=0 are candidates. Ordering by
                    // DefectCodeBeg means lower ranges are filled before later ones are touched.
                    vSQL = "select DefectCodeBeg, DefectCodeEnd from FISDB.dbo.DEFECT_RANGE \n";
                    vSQL += " where Deleted=0 \n";
                    vSQL += " and UseFlag=0 \n";
                    vSQL += " order by DefectCodeBeg";
                    // The result is kept in DTMerge rather than in a local, so it stays on the
                    // instance after this call returns.
                    DTMerge = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                    if (DTMerge.Rows.Count == 0)
                    {
                        oErrMsg = "沒有有效的不良代碼號段，無法生成新的不良代碼！";
                        return false;
                    }
                    else
                    {
                        bool boolCodeAllocated = false;//是否已分配到不良代碼
                        bool boolMarkSegmentInvalid = false;//是否進行該號段的標記，使其後續不能再使用
                        string defectCodeBeg = "";
                        string defectCodeEnd = "";
                        string defectCodePrefixBeg = "";
                        string defectCodePrefixEnd = "";

                        for (int dt_i = 0; dt_i < DTMerge.Rows.Count; dt_i++)
                        {
                            defectCodeBeg = DTMerge.Rows[dt_i]["DefectCodeBeg"].ToString();
                            defectCodeEnd = DTMerge.Rows[dt_i]["DefectCodeEnd"].ToString();
                            // A begin or end code shorter than two characters makes Substring
                            // throw. The outer catch turns that into a false return carrying the
                            // exception text.
                            defectCodePrefixBeg = defectCodeBeg.Substring(0, 2);
                            defectCodePrefixEnd = defectCodeEnd.Substring(0, 2);
                            // A new code is built as the two-character prefix plus a suffix, so a
                            // range whose ends have different prefixes cannot be served. The whole
                            // call fails at that range; it does not skip it.
                            if (defectCodePrefixBeg != defectCodePrefixEnd)
                            {
                                oErrMsg = "目前不支持不良代碼號段的前2碼不同的情況！";
                                return false;
                            }
                            else
                            {
                                //對註銷的不良代碼不作重叠使用
                                vSQL = "select top 1 '" + defectCodePrefixBeg + "'+CodeSuffix as DefectCode from fisdb.dbo.DEFECT_SUFFIX \n";
                                // Candidates are prefix plus CodeSuffix for each suffix that lies
                                // between the last two characters of the range ends. Any code
                                // already present in Defect within the range is excluded, whatever
                                // its Deleted value. For example, with range AB00 to AB99 where
                                // AB00 and AB01 already exist, the lowest string, AB02, is
                                // returned.
                                vSQL += " where '" + defectCodePrefixBeg + "'+CodeSuffix not in ( \n";
                                vSQL += "   select defectcode from fisdb.dbo.DEFECT \n";
                                vSQL += "   where defectcode between '" + defectCodeBeg + "' and '" + defectCodeEnd + "' \n";
                                vSQL += " ) \n";
                                vSQL += " and CodeSuffix between right('" + defectCodeBeg + "',2) and right('" + defectCodeEnd + "',2) \n";
                                vSQL += " order by DefectCode ";
                                dt = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                                if (dt.Rows.Count != 0)
                                {
                                    LANLALORDefectCode = dt.Rows[0]["DefectCode"].ToString();
                                    boolCodeAllocated = true;
                                    // When the code handed out is the range end, the range is
                                    // flagged below so later calls stop scanning it.
                                    if (defectCodeEnd == LANLALORDefectCode)//該號段已用完，進行標記，使其不能再使用
                                    {
                                        boolMarkSegmentInvalid = true;
                                    }
                                    // Only the first range that yields a free code is used. Later
                                    // ranges are not queried.
                                    break;//查詢結果不為空，退出本次for循環
                                }
                            }
                        }

                        // Reached when every open range returned no free candidate.
                        if (!boolCodeAllocated)
                        {
                            oErrMsg = "不良代碼分配的號段已被用完，無法生成新的不良代碼！";
                            return false;
                        }
                        else
                        {
                            List<string> sqlList = new List<string>();

                            // The new Defect row carries the incoming text as its name, the
                            // current ProductID and WS, Deleted=1 and zero for the remaining
                            // flags.
                            vSQL = "insert into fisdb.dbo.Defect(DefectCode,DefectName,DefectType,DefectClass,ListSATest,ListFATest,DefectRepairType,Deleted,ProcessID,ProductID,WS)";
                            vSQL += " values('" + LANLALORDefectCode + "','" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aMIUIDefectCode) + "',0,0,0,0,0,1,0," + TAttributeCollection.ProductID + ",'" + TAttributeCollection.WS + "') ";
                            sqlList.Add(vSQL);
                            if (boolMarkSegmentInvalid)
                            {
                                vSQL = "update fisdb.dbo.DEFECT_RANGE \n";
                                vSQL += " set UseFlag=1 \n";
                                vSQL += " where DefectCodeBeg='" + defectCodeBeg + "'";
                                sqlList.Add(vSQL);
                            }
                            // The insert and the optional range update are passed together under
                            // the name CheckDefectCode2. If this call throws, the outer catch
                            // returns false.
                            mDB.ExecuteNoneQueryCommandWithTransaction(sqlList, "CheckDefectCode2");
                            return true;
                        }
                    }
                }
            }
            catch (Exception eee)
            {
                oErrMsg = "發生異常：" + eee.Message;
                return false;
            }
        }

        /// <summary>
        /// 功能：保存不良代码
        /// </summary>
        /// <param name="aSNO">條碼號</param>
        /// <param name="aDefectCode">測試不良代码</param>
        /// <param name="aDefectDescription">保存不良描述的字串</param> 
        /// <param name="oMsg">錯誤訊息</param>		
        /// <returns>True:不良成功；False:不良失敗</returns>
        public bool SaveDefect(string aSNO, string aDefectCode, string aDefectDescription, out string oMsg)
        {
            // The method name found by reflection tags every log line and goes into one exception
            // message.
            string vFunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            oMsg = "";

            //自動化得到的FSN(返測使用)
            string vFSN = "";//自動化的FSN

            try
            {
                //如果是大寫的26個英文字母的，自動轉化
                aSNO = aSNO.Trim().ToUpper();

                // This first log shows the serial before any auto-station conversion. The log at
                // 172 repeats it with the converted value.
                if (mLogFlag) SavaPUBDLL_LOG("", "", "", "", vFunctionName, "Begin " + vFunctionName + ", " + "aSNO=" + aSNO + ", aDefectCode=" + aDefectCode + ", aDefectDescription=" + aDefectDescription);

                //判断传入值是否为空
                if (aSNO.Length == 0)
                {
                    // This check runs before conversion, so vFSN is still empty and no result is
                    // sent to the station.
                    oMsg = "傳入的SNO為空！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);
                    return false;
                }

                // In auto-station mode the incoming value is converted to the real serial, and its
                // FSN is captured. Every later check uses the converted serial, and
                // vFSN is what the result is sent to.
                if (m_pub_data.Auto_WS_Flag)
                {
                    string converted_S12 = "";
                    // On failure the message from ConvertToSNO is logged and returned as is. No
                    // result is sent to the station on this path.
                    if (!ConvertToSNO(aSNO, out converted_S12, out vFSN, out oMsg))
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);
                        return false;
                    }

                    SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "ConvertToSNO: " + aSNO + "->" + converted_S12);

                    aSNO = converted_S12;
                }

                // From here on aSNO holds the converted serial, so every check and insert below
                // uses it.
                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "Begin " + vFunctionName + ", " + "aDefectCode=" + aDefectCode + ",aDefectDescription=" + aDefectDescription);

                //不良代码
                if (aDefectCode.Length == 0)
                {
                    // This fixed text then acts as the defect name that CheckDefectCode2 looks up
                    // or allocates a code for.
                    aDefectCode = "M1 Tool input Error Code is NULL";
                }

                //不良描述
                if (aDefectDescription.Length == 0)
                {
                    // Runs after the placeholder substitution, so an empty code and an empty
                    // description both end up as the placeholder text.
                    aDefectDescription = aDefectCode;
                }

                //缺陷代码
                string vLANLALORDefectCode = "";

                //不良描述長度限制為500
                aDefectDescription = aDefectDescription.Trim().Length >= TConst.g_MIUI_DefectDescriptionLen ? aDefectDescription.Substring(0, TConst.g_MIUI_DefectDescriptionLen) : aDefectDescription.Substring(0);


                // Rejects the call when not in online mode. No database work has happened yet.
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);

                    // The automated station is told the result only when an FSN came back
                    // from the conversion. The same pattern repeats at every later exit.
                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        // msg is an instance member used only to receive SendTestResult's error
                        // text. The value 0 is sent on this path and on every later exit that
                        // reaches a station.
                        if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                //檢查輸入值是否為空
                if (mTest_Table.Trim().Equals(""))
                {
                    // A blank mTest_Table stops the call before the serial is checked.
                    oMsg = "測試表格不存在,請通知檢查WSFunc表！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                //检查输入的SN号在当前测试站别是否是有效和未完成
                if (!CheckSN12Ex(aSNO, out oMsg))
                {
                    // CheckSN12Ex has already filled oMsg, so only logging and the station reply
                    // are added here.
                    SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CheckSN12Ex OK");

                //查看积程ID
                string vProductDB = TAttributeCollection.ProductDB;
                // The subquery takes the station the serial currently sits at from Product_Status,
                // then reads that station's ProcessID. If no row comes back, Rows[0] throws and
                // the outer catch returns false. The ProcessID string later selects which retry
                // limit applies.
                string vSQL = " Select ProcessID from FISDB..WSFunc with(nolock) where WS = ( Select WS from " + vProductDB + "..Product_Status Where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "' ) ";
                DataTable dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                string vWSFuncProcessID = dtResult.Rows[0]["ProcessID"].ToString();

                //查看测试次数
                vSQL = " select COUNT(*) from " + vProductDB + "..DEFECT_RETEST_RATE ";
                // This count has no TestFlag filter and covers every earlier row for this serial
                // at this station. It is stored as Rework in the new row: two earlier rows give
                // Rework=2.
                vSQL += " where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "' and WS = '" + TAttributeCollection.WS + "' ";

                dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                int retestCountFromDB = 0;//已插入的該測試站測試次數
                retestCountFromDB = (int)dtResult.Rows[0][0];

                vSQL = " select COUNT(*) from " + vProductDB + "..DEFECT_RETEST_RATE with(nolock) \n";
                vSQL += " where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "' \n ";
                vSQL += " and WS = '" + TAttributeCollection.WS + "' \n";
                // The insert below always writes TestFlag '1', so the rows this method writes are
                // included in this count. This is the count compared against the retry limit.
                vSQL += " and TestFlag=1 ";
                dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                int customRetestCountFromDB = 0;
                customRetestCountFromDB = (int)dtResult.Rows[0][0];

                //工站
                string vComputerName = mComputerName;
                // The client name is the trimmed computer name cut to 15 characters. If that is
                // empty, the untrimmed name is used instead.
                string vClientName = (mComputerName.Trim().Length >= 15 ? mComputerName.Trim().Substring(0, 15) : mComputerName.Trim());
                vClientName = (vClientName == "" ? vComputerName : vClientName);
                //UserID
                string vLoginID = TAttributeCollection.LastLoginID;
                //产线
                string vPdLine = TAttributeCollection.PdLine;

                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CheckDefectCode2, aDefectCode=" + aDefectCode);

                // A new Defect row inserted by CheckDefectCode2 stays in place even if a later
                // step of this method fails.
                if (!CheckDefectCode2(aDefectCode, out vLANLALORDefectCode, out oMsg))
                {
                    SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CheckDefectCode2 OK, aDefectCode=" + aDefectCode + ",LANLALORDefectCode=" + vLANLALORDefectCode);

                //插入sql
                string vSQL2;
                // The statement is only built here. It is run directly below the limit, or handed
                // to SaveNGResult2 once the limit is reached.
                vSQL2 = " insert into " + vProductDB + "..DEFECT_RETEST_RATE ";
                vSQL2 += " ( SNO, WS , Rework, TestFlag ,DefectCode,DefectDescription,CDT, LoginID, ImplementID ,PdLine,ClientIP ) ";
                // Rework takes the unfiltered count and CDT uses the server clock. Implement is
                // converted with Convert.ToInt32, so a non-numeric value throws into the outer
                // catch.
                vSQL2 += "values('" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "','" + TAttributeCollection.WS + "'," + retestCountFromDB + ", '1' , '" + vLANLALORDefectCode + "', '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aDefectDescription) + "' , Getdate() , '" + vLoginID + "' , " + System.Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + vPdLine + "','" + vClientName + "' )";

                //設定測試次數check測試表    這裏與B/I一致,全部視爲r+s+b
                int vSANgLimit = 5;     //系統預設
                // Each branch below overwrites only the limits it compares with, so these defaults
                // survive only in unused limits. For example, vVenderNgLimit stays 5 in manual
                // mode and is still written to the log at 369.
                int vFANgLimit = 4;     //系統預設
                int vPANgLimit = 5;     //系統預設
                int vVenderNgLimit = 5;     //系統預設
                if (m_pub_data.Auto_WS_Flag)
                {
                    switch (m_pub_data.Production_Line_Info.VenderID)
                    {
                        case (int)VenderIDItem.DALBENO:
                        case (int)VenderIDItem.EVNOMEX:
                            vVenderNgLimit = m_pub_data.Cur_WS_Test_Retry_Cfg.TestRetryCount;
                            // A configured retry count of 0 is raised to 1, so the first failure
                            // already meets the limit (0+1>=1).
                            if (vVenderNgLimit == 0) vVenderNgLimit = 1;
                            break;
                        default:
                            vSANgLimit = _ng_count_limit_pub_test_sa_auto;   //setting測試次數
                            vFANgLimit = _ng_count_limit_pub_test_fa_auto;   //FA測試次數
                            vPANgLimit = _ng_count_limit_pub_test_pa_auto;   //PA測試次數
                            break;
                    }
                }
                else
                {
                    vSANgLimit = _ng_count_limit_pub_test_sa;      //setting測試次數
                    vFANgLimit = _ng_count_limit_pub_test_fa;      //FA測試次數
                    vPANgLimit = _ng_count_limit_pub_test_pa;   //PA測試次數
                }

                bool retestCountReachLimit = false;
                if (m_pub_data.Auto_WS_Flag)
                {
                    switch (m_pub_data.Production_Line_Info.VenderID)
                    {
                        case (int)VenderIDItem.DALBENO:
                        case (int)VenderIDItem.EVNOMEX:
                            // The limit counts the current failure as well: with limit 3 and two
                            // earlier TestFlag=1 rows, 2+1>=3 is true.
                            retestCountReachLimit = customRetestCountFromDB + 1 >= vVenderNgLimit;
                            break;
                        default:
                            // ProcessID "3" or "4" uses the FA limit and "6" uses the PA limit.
                            // Any other value, including an empty one, falls to the setting (SA)
                            // limit.
                            switch (vWSFuncProcessID)
                            {
                                case "3":
                                case "4"://FA
                                    retestCountReachLimit = customRetestCountFromDB + 1 >= vFANgLimit;
                                    break;
                                case "6": //PA                               
                                    retestCountReachLimit = customRetestCountFromDB + 1 >= vPANgLimit;
                                    break;
                                default://setting
                                    retestCountReachLimit = customRetestCountFromDB + 1 >= vSANgLimit;
                                    break;
                            }
                            break;
                    }
                }
                else
                {
                    switch (vWSFuncProcessID)
                    {
                        case "3":
                        case "4": //FA                                 
                            retestCountReachLimit = customRetestCountFromDB + 1 >= vFANgLimit;
                            break;
                        case "6"://PA
                            retestCountReachLimit = customRetestCountFromDB + 1 >= vPANgLimit;
                            break;
                        default:
                            retestCountReachLimit = customRetestCountFromDB + 1 >= vSANgLimit;
                            break;
                    }
                }

                // The logged limit is always vVenderNgLimit, even when the FA, PA or SA limit was
                // the one compared.
                if (mLogFlag) SavaPUBDLL_LOG(aSNO, (customRetestCountFromDB + 1).ToString(), vVenderNgLimit.ToString(), "", vFunctionName, "retestCount=" + (customRetestCountFromDB + 1) + ",NG_COUNT_LIMIT=" + vVenderNgLimit + ", SQL=" + BaseTools.ParseString.TParseString.ManageSingleQuotes(vSQL2));

                // When the limit is reached, SaveNGResult2 receives the prepared insert along with
                // the code and description. Otherwise the insert is run on its own below.
                if (retestCountReachLimit)
                {
                    try
                    {
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SaveNGResult2, LANLALORDefectCode=" + vLANLALORDefectCode + ",aDefectDescription=" + aDefectDescription);

                        if (!SaveNGResult2(aSNO, vSQL2, vLANLALORDefectCode, aDefectDescription, out oMsg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, oMsg);

                            if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                            {
                                if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                            }
                            return false;
                        }
                        else
                        {
                            // The success path sends the same 0 result to the station as the
                            // failure paths do.
                            oMsg = "上傳不良成功!";
                            if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                            {
                                if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                            }

                            if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "End " + vFunctionName + ", SaveNGResult2 OK, LANLALORDefectCode=" + vLANLALORDefectCode + ",aDefectDescription=" + aDefectDescription);

                            // mSNO is cleared only when the defect was stored successfully.
                            mSNO = "";
                            return true;
                        }


                    }
                    catch (Exception e)
                    {
                        oMsg = "投入失敗！";
                        // The exception type is matched by simple name. Any other exception is
                        // wrapped in a TCustomException, but because this block sits inside the
                        // outer try, the enclosing catch at 473 turns it into a false return.
                        if (e.GetType().Name == "TCustomException")
                        {
                            if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                            {
                                if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                            }

                            return false;
                        }
                        else
                        {
                            ExpAttrib.Message = TAttributeCollection.ProductID + ":SaveDefect failed!\n" + e.Message;
                            ExpAttrib.MethodName = Assembly.GetExecutingAssembly().GetName().Name;
                            throw new TCustomException(ExpAttrib);
                        }
                    }

                }
                else
                {
                    try
                    {
                        // Below the limit, the row is inserted without calling SaveNGResult2.
                        mDB.ExecuteNoneQueryCommand(vSQL2);
                        oMsg = "上傳不良成功!";
                        if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                        {
                            if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                            if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                        }

                        // The log text quotes the FA limit whatever process the station has.
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "End " + vFunctionName + ", " + "當未達到" + vFANgLimit + "次測試次數時, LANLALORDefectCode=" + vLANLALORDefectCode + ",aDefectDescription=" + aDefectDescription);

                        mSNO = "";
                        return true;
                    }
                    catch (Exception e)
                    {
                        oMsg = "投入失敗！";
                        if (e.GetType().Name == "TCustomException")
                        {
                            if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                            {
                                if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                            }

                            return false;
                        }
                        else
                        {
                            ExpAttrib.Message = TAttributeCollection.ProductID + ":" + vFunctionName + " failed!\n" + e.Message;
                            ExpAttrib.MethodName = Assembly.GetExecutingAssembly().GetName().Name;
                            throw new TCustomException(ExpAttrib);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception not handled above ends here, including the wrapped ones rethrown
                // by the inner catches. The station still gets its 0 result when an FSN is known.
                oMsg = "SaveDefect調用出現異常!\n" + e.Message;

                if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                {
                    if (!SendTestResult(vFSN, 0, out msg)) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "SendTestResult失敗！" + msg);

                    if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", vFunctionName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                }
                return false;
            }
        }

        /// <summary>
        /// Requires online mode and a serial accepted by CheckSN12Ex, then writes aWIFI into the
        /// MAC column of the serial's PSID row.
        /// </summary>
        public bool SaveWIFI(string aSNO, string aWIFI, out string oMsg)
        {

            //初始值
            oMsg = "";

            //Check  product status offLine use 
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }

            //Check S/N OK
            if (!CheckSN12Ex(aSNO, out oMsg))
            {
                // The message from CheckSN12Ex is replaced by this fixed text.
                oMsg = "CheckSNOAndWS失敗！";
                return false;
            }

            //定义DB引用
            string vProductDB = TAttributeCollection.ProductDB;

            //冲数据库
            string vSQL;
            //插入sql
            vSQL = " update " + vProductDB + "..PSID ";
            // A null value is written as an empty string instead of failing at the concatenation.
            vSQL = vSQL + " Set MAC = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aWIFI ?? "") + "' ";
            vSQL = vSQL + " where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO ?? "") + "' ";

            try
            {
                mDB.ExecuteNoneQueryCommand(vSQL);
                oMsg = "保存WIFI地址成功!";
                return true;
            }
            catch (Exception e)
            {
                oMsg = "保存WIFI地址失敗!";
                // A TCustomException gives false. Any other exception is wrapped and thrown to the
                // caller, since no outer catch exists in this method.
                if (e.GetType().Name == "TCustomException")
                {
                    return false;
                }
                else
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + e.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new TCustomException(ExpAttrib);
                }
            }
        }

        /// <summary>
        /// Same flow as SaveWIFI, but only online mode is checked; the serial is not validated
        /// before CHIPID is written.
        /// </summary>
        public bool SaveCHIPID(string aSNO, string aCHIPID, out string oMsg)
        {

            //初始值
            oMsg = "";

            //Check  product status offLine use 
            if (!mIf_Online)
            {
                oMsg = "禁止線外操作！";
                return false;
            }
            
            //定义DB引用
            string vProductDB = TAttributeCollection.ProductDB;

            //冲数据库
            string vSQL;
            //插入sql
            vSQL = " update " + vProductDB + "..PSID ";
            vSQL = vSQL + " Set CHIPID = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aCHIPID ?? "") + "' ";
            vSQL = vSQL + " where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO ?? "") + "' ";

            try
            {
                mDB.ExecuteNoneQueryCommand(vSQL);
                oMsg = "保存CHIPID成功!";
                return true;
            }
            catch (Exception e)
            {
                oMsg = "保存CHIPID失敗!";
                if (e.GetType().Name == "TCustomException")
                {
                    return false;
                }
                else
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + e.Message;
                    ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                    throw new TCustomException(ExpAttrib);
                }
            }
        }

        //小米Provision
        public bool SaveXMProvision(string aSNO, string aProvision, string aCPUSN, out string oMsg)
        {

            // Trim is called before any try block, so a null argument throws straight to the
            // caller.
            oMsg = "";

            aSNO = aSNO.Trim();
            aProvision = aProvision.Trim();
            aCPUSN = aCPUSN.Trim();

            if (aSNO == "")
            {
                oMsg = "SNO為空！";
                return false;
            }

            // At least one of the two values is required. Each empty value is skipped and only
            // non-empty ones are written.
            if (aProvision == "" && aCPUSN == "")
            {
                oMsg = "Provision和CPUSN為空！";
                return false;
            }

            //定义DB引用
            string vProductDB = TAttributeCollection.ProductDB;
            // Each column is checked only when its value will be written, so a database without
            // MIK can still store CPUSN.
            if (aProvision.Length > 0 && !mDB.IsColumnExist(vProductDB, "PSID_EX", "MIK"))
            {
                oMsg = "數據庫沒有存放小米Provision的欄位";
                return false;
            }
            if (aCPUSN.Length > 0 && !mDB.IsColumnExist(vProductDB, "PSID", "CPUSN"))
            {
                oMsg = "數據庫沒有存放小米CPUSN的欄位";
                return false;
            }
            try
            {

                DataTable dtResult = new DataTable();

                string vSQL = "";
                // The serial must exist in Product_Status before anything is written.
                vSQL = "select 1 from " + vProductDB + "..Product_Status with(nolock) ";
                vSQL = vSQL + " where sno='" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "'";
                dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                if (dtResult.Rows.Count == 0)
                {
                    oMsg = aSNO + ": 號碼無效！";
                    return false;
                }

                if (aCPUSN.Length > 0)
                {
                    vSQL = " select 1 from  " + vProductDB + "..PSID where sno='" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "'";
                    dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                    if (dtResult == null)
                    {
                        dtResult = new DataTable();
                    }
                    // An existing PSID row is updated; otherwise a new row holding only SNO and
                    // CPUSN is inserted.
                    if (dtResult.Rows.Count > 0)
                    {
                        vSQL = " update " + vProductDB + "..PSID set  CPUSN='" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aCPUSN) + "' ";
                        vSQL = vSQL + " where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "' ";
                    }
                    else
                    {
                        vSQL = " insert into " + vProductDB + "..PSID (SNO,CPUSN)  ";
                        vSQL += " values ('" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "','" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aCPUSN) + "') ";
                    }

                    try
                    {
                        mDB.ExecuteNoneQueryCommand(vSQL);
                    }
                    catch (Exception e)
                    {
                        // A failure whose message names CK_PSID is reported as a CPUSN that breaks
                        // the format rule. Every other error is rethrown to the outer catch.
                        if (e.Message.IndexOf("CK_PSID") >= 0)
                        {
                            oMsg = aSNO + ": 對應的CPUSN【" + aCPUSN + "】號碼不符合規則！";
                            TLog.LogOut("SaveXMProvision失敗！SNO:" + aSNO + ", CPUSN:" + aCPUSN);
                            return false;
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }

                if (aProvision.Length > 0)
                {
                    vSQL = " select 1 from  " + vProductDB + "..PSID_EX where sno='" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "'";
                    dtResult = mDB.ExecuteQueryCommand(vSQL).Tables[0];
                    if (dtResult == null)
                    {
                        dtResult = new DataTable();
                    }
                    // Same update-or-insert choice for PSID_EX, driven by whether a row exists for
                    // the serial.
                    if (dtResult.Rows.Count > 0)
                    {
                        vSQL = " update " + vProductDB + "..PSID_EX set  MIK='" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aProvision) + "' ";
                        vSQL = vSQL + " where SNO = '" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "' ";
                    }
                    else
                    {
                        vSQL = " insert into " + vProductDB + "..PSID_EX (SNO,MIK)  ";
                        vSQL += " values ('" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aSNO) + "','" + BaseTools.ParseString.TParseString.ManageSingleQuotes(aProvision) + "') ";
                    }

                    // Runs after the CPUSN write, so if this write fails the CPUSN already stored
                    // is kept.
                    mDB.ExecuteNoneQueryCommand(vSQL);

                }
            }
            catch (Exception e)
            {
                // A TCustomException gives false. Other errors are wrapped with the product ID and
                // thrown to the caller.
                oMsg = "保存小米Provision數據失敗！";
                if (e.GetType().Name == "TCustomException")
                {
                    return false;
                }
                else
                {
                    ExpAttrib.Message = TAttributeCollection.ProductID + ":SaveXMProvision failed!\n" + e.Message;
                    ExpAttrib.MethodName = "SaveXMProvision";
                    throw new TCustomException(ExpAttrib);
                }
            }
            // Reached only after each requested write has completed.
            return true;
        }
    }//class
}//namespace
