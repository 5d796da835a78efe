/*
 * Records one unit's test result in the production database, and holds helpers that look up or
 * create defect codes. SaveData normalizes the serial number and converts it when the auto-station
 * flag is on. It then runs a chain of checks, counts earlier test rows and builds all of its SQL.
 * Inside one named transaction it inserts the test row, the optional FA3_INPUT row and the station
 * check. When the auto-station flag is on, every exit after a successful conversion reports 0 or 1
 * for the FSN through SendTestResult. CheckDefectCode2_meiwm_backup_20151201 finds a defect code
 * by name, or fills DTMerge through CreateDT with code ranges and allocates the next code there
 * with NextCodeSuffix.
 */
using BaseTools;
using FISTools;

using System;
using System.Data;
using System.Windows.Forms;
using BaseTools.Log;



namespace PUB_TEST_FUNC_DLL
{
    public partial class TPUB_TEST_FUNC_DLL : TPUB_TEST_FUNC_DLLInterface
    {

        /// <summary>
        /// Returns true only after the transaction commits, and every false return leaves a message
        /// for the operator in oMsg. A false aIfSuccess is never written to the database, because
        /// the NG check returns before any SQL is built.
        /// </summary>
        public bool SaveData(string aSNO, bool aIfSuccess, out string oMsg)
        {
            oMsg = "";
            // Resolves to "SaveData", which tags every log line and the final exception message.
            string mFuncName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            
            // Declared outside the try so that the outer catch can still report a failure to the
            // station for a unit that was already converted.
            string vFSN = "";
            
            try
            {
                // A null aSNO throws here and lands in the outer catch, which returns false
                // without reporting because vFSN is still empty. For example, " ab12 " becomes
                // "AB12".
                aSNO = aSNO.Trim().ToUpper();

                string sqlstr = "";
                // Used only in the Begin log line; the database rows take their pass value from
                // aIfSuccess directly.
                string vPassFlag = aIfSuccess?"1":"0";

              
                if (mLogFlag) SavaPUBDLL_LOG(aSNO, vPassFlag, "", "", mFuncName, "Begin " + mFuncName+", aSNO:"+aSNO+", aIfSuccess:"+aIfSuccess);

                // The check comes after trimming, so input made only of spaces is refused as well.
                if (aSNO.Length == 0)
                {
                    oMsg = "傳入的SNO為空！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);
                    return false;
                }

                // ConvertToSNO also yields the unit's FSN, which the station knows it by. Until it is set,
                // vFSN stays empty, so an early exit before this point sends no result to
                // the station.
                if (m_pub_data.Auto_WS_Flag)
                {
                    string SNO = "";
                    // On failure the method returns with ConvertToSNO's message and without
                    // reporting to the station. On success every later query uses the converted
                    // SNO in place of the scanned text.
                    if (!ConvertToSNO(aSNO, out SNO, out vFSN, out oMsg))
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);
                        return false;
                    }
                    else
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "ConvertToSNO: " + aSNO + "->" + SNO);
                    }

                    aSNO = SNO;
                }


                // mTest_Table names the table that receives the test row, so an empty name leaves
                // nothing to insert into.
                if (mTest_Table.Trim().Equals(""))
                {
                    oMsg = "測試表格不存在,請通知檢查WSFunc表！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);

                    // The same block follows each later failure: it reports 0 for the FSN, and a
                    // failed send is only logged, so the method still returns false with its own
                    // message.
                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！"+msg);
                        }
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                // Past this return aIfSuccess is always true, so the inserted Pass is 1, result is
                // "OK", and the sp_action_check call in the transaction always runs.
                if (!aIfSuccess)
                {
                    oMsg = "測試NG，請錄不良！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                        }
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                // mIf_Online must be true; otherwise the unit is refused before any serial or
                // station check runs.
                if (!mIf_Online)
                {
                    oMsg = "禁止線外操作！";
                    SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                        }
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }

                // CheckSN12Ex fills oMsg with its own reason, and that reason is kept after the
                // prefix.
                if (!CheckSN12Ex(aSNO, out oMsg))
                {
                    oMsg = "CheckSNOAndWS失敗！"+oMsg;
                    SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                        }
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }

                    return false;
                }
              
                // For the two PTB products the value in hand is a CustomerSN. It is looked up in
                // PSID and replaced by the internal SNO, taking the first row if several match.
                // Every query below then uses the internal SNO.
                if (TAttributeCollection.ProductID == TConst.g_PRODUCT_PL520_PTB.ToString() || TAttributeCollection.ProductID == TConst.g_PRODUCT_PL_PTB.ToString())
                {
                    sqlstr = " select SNO,CustomerSN From " + TAttributeCollection.ProductDB + "..PSID ";
                    sqlstr = sqlstr + " where CustomerSN='" + EscapeSqlText(aSNO) + "' ";
                    DataTable DTmp = mDB.ExecuteQueryCommand(sqlstr).Tables[0];
                    if (DTmp.Rows.Count == 0)
                    {
                        oMsg = "CheckSNOAndWS失敗！輸入的SNO(" + aSNO + ")不存在";
                        SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);

                        if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                        {
                            if (!SendTestResult(vFSN, 0, out msg))
                            {
                                SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                            }
                            if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                        }

                        return false;
                    }
                    aSNO = DTmp.Rows[0]["SNO"].ToString();
                }

                String vProductDB = TAttributeCollection.ProductDB;
                // COUNT(*) always yields exactly one row, so Rows[0][0] below exists even for a
                // unit that has never been tested.
                sqlstr = " select COUNT(*) from " + vProductDB + ".." + mTest_Table + " ";
                sqlstr = sqlstr + " where SNO = '" + EscapeSqlText(aSNO) + "'";
                DataTable dtTest = mDB.ExecuteQueryCommand(sqlstr).Tables[0];
                // Rework holds how many test rows this SNO already has. A first test writes 0 and
                // a third attempt writes 2, so this count must be read before vInsertTestSql inserts
                // the new row.
                int vRework = (int)dtTest.Rows[0][0];
                // Login, line and computer are read once here, so all the statements built below
                // carry the same values.
                string vComputerName = mComputerName;
                string vLoginID = TAttributeCollection.LastLoginID;
                string PdLine = TAttributeCollection.PdLine;

                // The WS column is written only when the table has one, so tables without it still
                // accept the insert. The oMsg this call sets is overwritten on every later exit.
                bool vHasWSColumn = FISTools.TData.static_IfFieldExist(mDB, vProductDB, mTest_Table, "WS", out oMsg);
                string vInsertTestSql = "";
                if (vHasWSColumn)
                {
                    vInsertTestSql = " insert into " + vProductDB + ".." + mTest_Table + " ";
                    // ImplementID is the attribute converted to an int, and Cdt is the database
                    // server's Getdate(), not the client clock.
                    vInsertTestSql += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine, WS ) "
                        + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess ? 1 : 0) + "," + vRework + ",'" + vLoginID + "' , Getdate() , "
                        + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + PdLine + "' ,'" + TAttributeCollection.WS + "' )";
                }
                else
                {
                    vInsertTestSql = " insert into " + vProductDB + ".." + mTest_Table + " ";
                    vInsertTestSql += " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) "
                        + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess ? 1 : 0) + "," + vRework + ",'" + vLoginID + "' , Getdate() , "
                        + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + PdLine + "' )";
                }


                string result = aIfSuccess ? "OK" : "NG";
                // The procedure's arguments go in the order SNO, result, WS, login ID, computer
                // name.
                string vActionCheckSql = " exec " + vProductDB + "..sp_action_check ";
                vActionCheckSql += "'" + EscapeSqlText(aSNO) + "'," + result + ",'" + TAttributeCollection.WS + "','" + vLoginID + "','" + vComputerName + "'";

                string vFA3InputSql = "";

                // The FA3 step runs only when the key value is exactly "1". Any other value,
                // including empty, leaves vFSN's flow without an FA3_INPUT write.
                if (mKeyValue_Import_FA3_StageFlow == "1")
                {
                    
                    // An order ID of 0 means no order was selected, and nothing is written in that
                    // case.
                    if (mFA3OrderID == 0)
                    {
                        oMsg = "未選擇制令！";
                        SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, oMsg);

                        if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                        {
                            if (!SendTestResult(vFSN, 0, out msg))
                            {
                                SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                            }
                            if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                        }

                        return false;
                    }

                    // This existence read runs before StartTransaction, so it only decides between
                    // insert and update and is not part of the locked work.
                    vFA3InputSql = " select 1 from " + vProductDB + "..FA3_INPUT where SNO = '"+EscapeSqlText(aSNO)+"' ";

                    DataTable dt0 = mDB.ExecuteQueryCommand(vFA3InputSql).Tables[0];

                    if(dt0.Rows.Count==0) 
                    {
                        vFA3InputSql = " insert into " + vProductDB + "..FA3_INPUT ";
                        // A new FA3_INPUT row always gets Pass 1, Rework 0 and the selected order
                        // as WnID. An existing row only has WnID and Udt changed.
                        vFA3InputSql += " ( SNO, Pass, Rework, LoginID, Cdt ,PdLine,WnID ) "
                            + "values('" + EscapeSqlText(aSNO) + "', 1 , 0 ,'" + vLoginID + "' , Getdate() ,'"
                            + PdLine + "' , "
                            + mFA3OrderID + " )";
                    }
                    else
                    {
                        vFA3InputSql = " Update " + vProductDB + "..FA3_INPUT "
                        + " Set WnID="+mFA3OrderID +" ";
                        vFA3InputSql += " , Udt=getdate() ";
                        vFA3InputSql = vFA3InputSql + "  Where SNO = '" + EscapeSqlText(aSNO) + "'  ";           
                    }

                   
                }

                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "StartTransaction...");
                // Every statement from here to the commit shares this named transaction; all the
                // reads above it ran outside it.
                mDB.StartTransaction("TPUB_TEST_FUNC_DLL");

                try
                {
                    // 單片在最終測試前若仍停在02站，先過站再寫入測試記錄

                    if (mFACID == "1")
                    {
                        // DT.Rows[0] throws when the unit has no Product_status row, and the catch
                        // below then rolls everything back.
                        sqlstr = " select WS from "+TAttributeCollection.ProductDB+"..Product_status where SNO='" + EscapeSqlText(aSNO) +"' ";
                        DataTable DT = mDB.ExecuteQueryCommand(sqlstr).Tables[0];
                        string SNO_WS = DT.Rows[0]["WS"].ToString();
                        if (SNO_WS == "02")
                        {
                            String vActionCheck02Sql = " exec " + TAttributeCollection.ProductDB + "..sp_action_check ";
                            vActionCheck02Sql = vActionCheck02Sql + " '" + EscapeSqlText(aSNO) + "','OK' , '02' , '" + TAttributeCollection.LastLoginID + "' , '" + mComputerName + "'  ";

                            mDB.ExecuteNoneQueryCommand(vActionCheck02Sql);
                            System.Threading.Thread.Sleep(100);
                        }
                    }

                    // The station 02 pass runs first so that the test row and the station check
                    // apply to a unit that has already left 02.
                    mDB.ExecuteNoneQueryCommand(vInsertTestSql);

                    if (mKeyValue_Import_FA3_StageFlow == "1")
                    {
                        mDB.ExecuteNoneQueryCommand(vFA3InputSql);
                    }
                   

                    if (aIfSuccess)
                    {
                        // sp_action_check runs last, after the test row, so the procedure sees
                        // this test's record when it moves the unit on.
                        mDB.ExecuteNoneQueryCommand(vActionCheckSql);
                    }

                   
                    // The commit comes before SendTestResult, so the station hears 1 only for data
                    // that is already stored.
                    mDB.CommitTransaction("TPUB_TEST_FUNC_DLL");

                    oMsg = "投入成功！" + mLotCompleteDescription;

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 1, out msg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                        }
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=1");
                    }

                    if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "End " + mFuncName + ", OK!");

                    // mSNO is cleared only on success; every failure path leaves it as it was.
                    mSNO = "";
                    return true;
                }
                catch (Exception ex)
                {
                    // The rollback undoes whichever of the station 02 pass, test insert, FA3 write
                    // and station check had already run.
                    mDB.RollBackTransaction("TPUB_TEST_FUNC_DLL");
                    oMsg = "投入失敗！";
                    if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "RollBackTransaction..., " + ex.Message);

                    // Any other exception type is wrapped in a TCustomException through the shared
                    // ExpAttrib and thrown. Because this is still inside the outer try, the outer
                    // catch takes it, reports 0 and returns false, so the throw never leaves
                    // SaveData. A TCustomException instead reaches the report below and returns
                    // with "投入失敗！".
                    if (ex.GetType().Name != "TCustomException")
                    {
                        ExpAttrib.Message = TAttributeCollection.ProductID + ":TPUB_TEST_FUNC_DLL failed!\n" + ex.Message;
                        ExpAttrib.MethodName = "TPUB_TEST_FUNC_DLL";
                        throw new TCustomException(ExpAttrib);
                    }

                    if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                    {
                        if (!SendTestResult(vFSN, 0, out msg))
                        {
                            SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                        }
                        if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                    }


                    return false;
                }
            }
            catch (Exception ex)
            {
                // Reached by failures before the transaction started, which need no rollback, and
                // by the wrapped exception thrown from the inner catch.
                if (m_pub_data.Auto_WS_Flag && vFSN.Length > 0)
                {
                    if (!SendTestResult(vFSN, 0, out msg))
                    {
                        SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "SendTestResult失敗！" + msg);
                    }
                    if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "CreateSNOTxtFile:" + aSNO + "/" + vFSN + ", Content=0");
                }

                if (mLogFlag) SavaPUBDLL_LOG(aSNO, "", "", "", mFuncName, "Exception:" + ex.Message);
                // This replaces any earlier oMsg, so the operator sees "SaveData 出現異常!" and the
                // cause appears only in the log.
                oMsg = mFuncName + " 出現異常!";
                return false;
            }
        }


        /// <summary>
        /// Each call replaces DTMerge with a new empty table, discarding its old rows. The later
        /// code reads the two columns by index 0 and 1 and by name.
        /// </summary>
        private void CreateDT()
        {
            DTMerge = new DataTable();
            DTMerge.Columns.Add(new DataColumn("DefectCodeBeg", typeof(String)));
            DTMerge.Columns.Add(new DataColumn("DefectCodeEnd", typeof(String)));
        }

        /// <summary>
        /// For example, "1F" gives 31 and returns "31". Text that is not hexadecimal throws a
        /// FormatException to the caller.
        /// </summary>
        private static string Convert16To10(string aStr16)
        {
            int num = Convert.ToInt32(aStr16, 16);//16進位轉10進位
            string num10 = Convert.ToString(num, 10);
            return num10;
        }

        /// <summary>
        /// Treats aOldDefectCode as a big-endian string of hex bytes and adds aAdd to the last
        /// byte, carrying toward the front. For example, "01FF" plus 1 gives "0200".
        /// </summary>
        private string DefectCodeADD(string aOldDefectCode, int aAdd)
        {
            int len = 0;
            string[] a = new string[100];
            int num2 = 0;
            string YYY = "";

            // An odd final character is ignored, because len counts whole pairs, and an empty
            // string returns "". The array a has room for 100 pairs, which is 200 characters.
            len = aOldDefectCode.Length / 2;
            int[] destArray = new int[len];
            for (int i = 0; i < len; i++)
            {
                a[i] = aOldDefectCode.Substring(i * 2, 2).Trim();
            }
            for (int i = 0; i < len; i++)
            {
                destArray[i] = Convert.ToByte(int.Parse(a[i], System.Globalization.NumberStyles.AllowHexSpecifier));
            }
            // Walks from the last byte, stopping at the first byte that needs no carry. For
            // example, "0000" plus 600 sets the last byte to 600 % 256 = 88 and carries 2, which
            // gives "0258".
            for (int j = len - 1; j >= 0; j--)
            {
                num2 = Convert.ToInt32(destArray[j].ToString());
                if (j.Equals((len - 1)))
                {
                    num2 = num2 + aAdd;
                }

                if (num2 > 255)
                {
                    destArray[j] = num2 % 256;
                    // When the first byte overflows, its carry has nowhere to go and is dropped,
                    // so "FFFF" plus 1 gives "0000".
                    if (j > 0)
                    {
                        // The carry is added to the next byte toward the front, and the next pass
                        // of the loop tests that byte for overflow in turn.
                        destArray[j - 1] = destArray[j - 1] + (num2 / 256);
                    }
                }
                else
                {
                    destArray[j] = num2;
                    break;
                }
            }

            for (int i = 0; i < len; i++)
            {
                // Every byte is padded to two uppercase hex digits, so the result has the same
                // length as the pairs that were read.
                if (destArray[i] <= 15)
                {
                    YYY = YYY + "0" + destArray[i].ToString("X");
                }
                else
                {
                    YYY = YYY + destArray[i].ToString("X");
                }
            }
            return YYY;
        }

        /// <summary>
        /// Writes n in base 36 with digits 1 to 36 and no zero, each digit stored as the character
        /// 64 + digit. For example, 1 gives "A", and 37 gives 1 and then 1, so "AA". An n of 0 or
        /// less returns "".
        /// </summary>
        private static String ToNumberSystem36(int n)
        {
            string s = String.Empty;
            while (n > 0)
            {
                int m = n % 36;
                // A remainder of 0 is taken as the digit 36, and subtracting m before dividing
                // keeps the arithmetic exact without a zero digit.
                if (m == 0)
                    m = 36;
                s = (char)(m + 64) + s;
                n = (n - m) / 36;
            }
            return s;
        }

        /// <summary>
        /// Reads the string right to left with place values 1, 36, 36² and so on, so "AA" gives 1 +
        /// 1×36 = 37, matching ToNumberSystem36(37). Null or empty returns 0.
        /// </summary>
        private static int FromNumberSystem36(string s)
        {
            if (string.IsNullOrEmpty(s))
                return 0;
            int n = 0;
            int num = s.Length - 1;
            int times = 1;
            while (num >= 0)
            {
                // Letters are upper-cased and count as A=1 through Z=26. Any other character adds
                // its own character code times the place value.
                char ch = char.ToUpper(s[num]);
                if (ch < 65 || ch > 90)
                    n += ch * times;
                else
                    n += (ch - 64) * times;
                --num;
                times *= 36;
            }
            return n;
        }

        /// <summary>
        /// Advances the last two characters of aFrom through the order 0–9 and then A–Z, keeping
        /// everything before them. For example, "09" becomes "0A" and "1Z" becomes "20". Input
        /// shorter than two characters throws.
        /// </summary>
        private string NextCodeSuffix(string aFrom)
        {
            string aString = aFrom;
            char[] my_char = new char[aString.Length];
            my_char = aString.ToCharArray();

            int j = my_char[aString.Length - 2];
            int i = my_char[aString.Length - 1];
            i++;

            // Passing 'Z' wraps the last character to '0' and carries into the one before it. If
            // that one also passes 'Z', as with "ZZ", the text "error" is returned in place of a
            // code.
            if (i >= 91)
            {
                i = 48;//0
                j++;
                if (j >= 91)
                {
                    return "error";
                }
                else if (j >= 58 && j <= 64)
                {
                    j = 65;
                }
            }
            else if (i >= 58 && i <= 64)
            {
                i = 65;
            }
            return aString.Substring(0, aString.Length - 2) + ((char)j).ToString() + ((char)i).ToString();

        }

        /// <summary>
        /// Returns true with the code of an existing defect whose name matches aMIUIDefectCode, or
        /// inserts a new defect row and returns its code. It returns false with a reason when no
        /// range has room, or when the database throws.
        /// </summary>
        private bool CheckDefectCode2_meiwm_backup_20151201(string aMIUIDefectCode, out string IACDefectCode, out string oErrMsg)
        {
            oErrMsg = "";
            IACDefectCode = "";
            bool mRes;
            string strSQL;
            DataTable dt;
            DataTable dt2;
            DataRow row;

            try
            {
                mRes = false;
                strSQL = "";
                dt = new DataTable();
                dt2 = new DataTable();
                strSQL = " select DefectCode,DefectName from fisdb..Defect ";
                strSQL = strSQL + " where DefectName = '" + EscapeSqlText(aMIUIDefectCode) + "' ";

                dt = mDB.ExecuteQueryCommand(strSQL).Tables[0];


                // Only an unknown name leads to allocating a new code; a known name skips straight
                // to the lookup result further down.
                if (dt.Rows.Count.Equals(0))
                {
                    // Thirty-six ranges are added, 0–9 and then A–Z, and the loop below scans them
                    // in that order, so the earliest range with room wins.
                    CreateDT();
                    row = null;
                    row = DTMerge.NewRow();

                    row[0] = TConst.g_DefectCodeBeg0;
                    row[1] = TConst.g_DefectCodeEnd0;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg1;
                    row[1] = TConst.g_DefectCodeEnd1;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg2;
                    row[1] = TConst.g_DefectCodeEnd2;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg3;
                    row[1] = TConst.g_DefectCodeEnd3;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg4;
                    row[1] = TConst.g_DefectCodeEnd4;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg5;
                    row[1] = TConst.g_DefectCodeEnd5;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg6;
                    row[1] = TConst.g_DefectCodeEnd6;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg7;
                    row[1] = TConst.g_DefectCodeEnd7;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg8;
                    row[1] = TConst.g_DefectCodeEnd8;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBeg9;
                    row[1] = TConst.g_DefectCodeEnd9;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegA;
                    row[1] = TConst.g_DefectCodeEndA;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegB;
                    row[1] = TConst.g_DefectCodeEndB;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegC;
                    row[1] = TConst.g_DefectCodeEndC;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegD;
                    row[1] = TConst.g_DefectCodeEndD;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegE;
                    row[1] = TConst.g_DefectCodeEndE;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegF;
                    row[1] = TConst.g_DefectCodeEndF;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegG;
                    row[1] = TConst.g_DefectCodeEndG;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegH;
                    row[1] = TConst.g_DefectCodeEndH;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegI;
                    row[1] = TConst.g_DefectCodeEndI;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegJ;
                    row[1] = TConst.g_DefectCodeEndJ;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegK;
                    row[1] = TConst.g_DefectCodeEndK;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegL;
                    row[1] = TConst.g_DefectCodeEndL;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegM;
                    row[1] = TConst.g_DefectCodeEndM;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegN;
                    row[1] = TConst.g_DefectCodeEndN;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegO;
                    row[1] = TConst.g_DefectCodeEndO;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegP;
                    row[1] = TConst.g_DefectCodeEndP;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegQ;
                    row[1] = TConst.g_DefectCodeEndQ;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegR;
                    row[1] = TConst.g_DefectCodeEndR;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegS;
                    row[1] = TConst.g_DefectCodeEndS;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegT;
                    row[1] = TConst.g_DefectCodeEndT;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegU;
                    row[1] = TConst.g_DefectCodeEndU;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegV;
                    row[1] = TConst.g_DefectCodeEndV;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegW;
                    row[1] = TConst.g_DefectCodeEndW;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegX;
                    row[1] = TConst.g_DefectCodeEndX;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegY;
                    row[1] = TConst.g_DefectCodeEndY;
                    DTMerge.Rows.Add(row);
                    row = DTMerge.NewRow();
                    row[0] = TConst.g_DefectCodeBegZ;
                    row[1] = TConst.g_DefectCodeEndZ;
                    DTMerge.Rows.Add(row);

                    for (int i = 0; i < DTMerge.Rows.Count; i++)
                    {
                        // A range counts as full once its end code already exists, and it is then
                        // skipped without looking at its maximum.
                        strSQL = " select 1 from fisdb..Defect where DefectCode = '" + DTMerge.Rows[i]["DefectCodeEnd"].ToString() + "' ";
                        dt2 = mDB.ExecuteQueryCommand(strSQL).Tables[0];
                        if (dt2.Rows.Count == 0)
                        {
                            // An aggregate query always returns one row. When no code falls in the
                            // range, MAX is NULL, whose ToString is empty, so the range's begin
                            // code is used.
                            strSQL = " select max(DefectCode) as MaxDefectCode from fisdb..Defect where DefectCode between '"
                                + DTMerge.Rows[i]["DefectCodeBeg"].ToString() + "' and '" + DTMerge.Rows[i]["DefectCodeEnd"].ToString() + "'  ";
                            dt2 = mDB.ExecuteQueryCommand(strSQL).Tables[0];
                            if (dt2.Rows.Count == 0)
                            {
                                IACDefectCode = DTMerge.Rows[i]["DefectCodeBeg"].ToString();
                            }
                            else
                            {
                                string MaxDefectCode = dt2.Rows[0]["MaxDefectCode"].ToString();

                                if (MaxDefectCode.Trim() == "")
                                {
                                    IACDefectCode = DTMerge.Rows[i]["DefectCodeBeg"].ToString();
                                }
                                else
                                {
                                    // Codes are assumed to be four characters: two of prefix and
                                    // two counted by NextCodeSuffix. For example, a maximum of V10Z
                                    // gives V110.
                                    string vNextSuffix = NextCodeSuffix(MaxDefectCode.Substring(2, 2).ToString());

                                    if (vNextSuffix == "error")
                                    {
                                        // A range whose suffix cannot advance is skipped, and the
                                        // search moves on to the next range.
                                        continue;
                                    }

                                    IACDefectCode = MaxDefectCode.Substring(0, 2) + vNextSuffix;
                                }
                            }

                            // The new row stores the requested name with fixed values in the other
                            // columns. It is written immediately, with no transaction around the
                            // read and the insert.
                            strSQL = "insert into fisdb..Defect(DefectCode,DefectName,DefectType,DefectClass,ListSATest,ListFATest,DefectRepairType,Deleted,ProcessID)";
                            strSQL = strSQL + " values('" + IACDefectCode + "','" + EscapeSqlText(aMIUIDefectCode) + "',0,0,0,0,0,1,0) ";

                            mDB.ExecuteNoneQueryCommand(strSQL);

                            // Returns as soon as one code is inserted, so at most one row is added
                            // per call.
                            mRes = true;

                            return mRes;

                        }
                    }
                }


                // dt is still empty here only when the name was unknown and every range was full
                // or failed to advance. A known name always passes this check.
                if (dt.Rows.Count == 0)
                {
                    oErrMsg = "不良代碼分配的號段已被用完，無法生成新的不良代碼！";
                    return false;
                }
                // If several defects share the name, the first row returned supplies the code.
                IACDefectCode = dt.Rows[0]["DefectCode"].ToString();

                mRes = true;

                return mRes;

            }
            catch (Exception E0)
            {
                // Any database or conversion error becomes a false result with the exception text,
                // and no code is returned.
                oErrMsg = "發生異常：" + E0.Message;
                return false;
            }
        }

    
    }

}
