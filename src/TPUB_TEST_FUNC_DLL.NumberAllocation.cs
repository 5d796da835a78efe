/*
 * Supports a production-line test station. It records a unit's test result, hands out barcode IDs,
 * MAC addresses and customer serial numbers, prints customer serial labels, resolves scanned
 * identifiers back to an SNO, and validates an SNO against a semi-finished order before linking.
 * Database work is done by building SQL text against the database named by
 * TAttributeCollection.ProductDB and running it through mDB. Barcode IDs and MAC addresses come
 * from an AllocateNumberN.TAllocateNumber allocator after the SNO's order is looked up. Customer
 * serial numbers are generated here from the server's year and week plus a five-digit running
 * count. Several public methods return false quietly when a TCustomException was raised below
 * them, and wrap any other exception in a TCustomException built from the shared ExpAttrib and
 * rethrow it.
 */
using System;
using Print_Connect;
using System.Data;
using System.Reflection;
using System.Net.Sockets;
using BaseTools.Log;
using BaseTools.DBControl;
using FISTools;



namespace PUB_TEST_FUNC_DLL 
{
	public partial class TPUB_TEST_FUNC_DLL:TPUB_TEST_FUNC_DLLInterface
	{
    #region "私有函数"		
    /// <summary>
    /// Writes one event through mData under the fixed class name PUB_TEST_FUNC_DLL, tagged with the
    /// current login ID, this computer's name and the product database.
    /// </summary>
    private void SaveLog(string aEvent, string aComment)
    {
      try
      {
        mData.RecordEvent("PUB_TEST_FUNC_DLL", aEvent, aComment, TAttributeCollection.LastLoginID, mComputerName, TAttributeCollection.ProductDB);
      }
      catch(Exception e)
      {
        // A logging failure is reported by constructing a TCustomException without throwing it, so
        // SaveLog does not pass the failure back to its caller.
        ExpAttrib.Message   = TAttributeCollection.ProductID + ":SaveLog failed!\n" + e.Message;
        ExpAttrib.MethodName= "SaveLog";
        new BaseTools.Log.TCustomException(ExpAttrib);		      
      }                                 
    }    
    /// <summary>
    /// Records a passed test for aSNO. After its guard checks, it inserts a row into the configured
    /// test table, runs the sp_action_check station action and adds a WATERPROOF_TEST row with the
    /// pressure and source data. Returns true with a success message only when all of these commit;
    /// each guard failure returns false with its reason in oMsg.
    /// </summary>
    public bool SaveData(string aSNO,bool aIfSuccess,string aPressure,string aSourceData,out string oMsg)
    {
        oMsg = "";        
        string lSql;
        string lWaterproofSql;
        string lActionSql;
        string lAction;
        DataTable      lTable=new DataTable();
        int            lRework;
        string         lLoginID;
        string         lComputerName;        
        string         lPdLine;
        
        //检查是否有测试表格
        if (mTest_Table.Trim().Equals(""))
        {
           oMsg = "測試表格不存在,請通知檢查WSFunc表！";
           return false;
        }
        // After the table-name check, three more guards run in this order and stop at the first
        // failure: the test must have passed, the station must be online, and the SNO must pass
        // CheckSN12Ex.
        if (aIfSuccess==false)
        {
          oMsg = "測試NG，請錄不良！";
          return false;            
        }
	      if (mIf_Online == false)
        {
          oMsg = "禁止線外操作！";
          return false;            
	      }
        
        
        //檢查SNO及站號
        if (CheckSN12Ex(aSNO, out oMsg) == false)
        {
            // Whatever reason CheckSN12Ex put in oMsg is replaced with this fixed text, so the
            // caller sees a generic SNO and station failure.
            oMsg = "CheckSNOAndWS失敗！";
            return false;
        }
  
        // Rework is the number of rows this SNO already has in the test table, counted before the
        // new row is inserted. A first test writes 0, and a retest after one earlier row writes 1.
        lSql = " select COUNT(*) from " + TAttributeCollection.ProductDB + ".." + mTest_Table + " " + " where SNO = '" + EscapeSqlText(aSNO) + "'";
        lTable          = mDB.ExecuteQueryCommand(lSql).Tables[0];
        lRework         = ((int)lTable.Rows[0][0]);        
        lComputerName   = mComputerName;        
	      lLoginID        = TAttributeCollection.LastLoginID;      
	      lPdLine	        = TAttributeCollection.PdLine;      

        // A failed test has already returned above, so the Pass value built into this statement is
        // 1 whenever it runs.
        lSql = " insert into " + TAttributeCollection.ProductDB + ".." + mTest_Table + " ";
        lSql = lSql + " ( SNO, Pass, Rework, LoginID, Cdt , ImplementID ,PdLine ) ";
        lSql = lSql + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess==true ? 1 : 0) + "," + lRework + ",'" + lLoginID +
                "' , Getdate() , " + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + lPdLine +"' )";

        // SourceData is cut to its first 80 characters before escaping, so a 200-character reading
        // keeps characters 0 to 79 only. A null aSourceData throws here, before the transaction
        // starts, and reaches the caller unwrapped.
        if (aSourceData.Length>80)
        {
          aSourceData=aSourceData.Substring(0, 80);
        }
        lWaterproofSql = " insert into " + TAttributeCollection.ProductDB  + "..WATERPROOF_TEST ";
        lWaterproofSql = lWaterproofSql + " ( SNO, Pass, Rework,Pressure ,LoginID, Cdt , ImplementID ,PdLine ,SourceData ) ";
        lWaterproofSql = lWaterproofSql + "values('" + EscapeSqlText(aSNO) + "'," + (aIfSuccess==true ? 1 : 0) + "," + lRework +
                ", '" + EscapeSqlText(aPressure) + "' , '" + lLoginID +
                "' , Getdate() , " + Convert.ToInt32(TAttributeCollection.Implement) + " ,'" + lPdLine +"','" + EscapeSqlText(aSourceData) + "' )";


       // On this path aIfSuccess is true, so the action passed to sp_action_check is OK.
       lAction = (aIfSuccess == true ? "OK" : "NG");

        lActionSql = " exec " + TAttributeCollection.ProductDB + "..sp_action_check ";
        lActionSql = lActionSql + "'" + EscapeSqlText(aSNO) + "'," + lAction + ",'" + TAttributeCollection.WS + "','" + lLoginID + "','" + lComputerName + "'"; 
      
        // All writes share the TBusiness transaction. The test-table row goes first, then the
        // station action and the waterproof row; the rollback in the catch undoes whatever ran if
        // any of them fails.
        mDB.StartTransaction("TBusiness");
        try
        {
          mDB.ExecuteNoneQueryCommand(lSql);
          if (aIfSuccess==true)
          {
            mDB.ExecuteNoneQueryCommand(lActionSql);
            mDB.ExecuteNoneQueryCommand(lWaterproofSql);
          }
	        mDB.CommitTransaction("TBusiness");
          oMsg = "投入成功！";
          return true;
        }
        catch(Exception e)
        {
	        // Rollback happens before either exit. A TCustomException ends as false with the
	        // failure message, and any other exception is wrapped under the method name TBusiness
	        // and rethrown.
	        mDB.RollBackTransaction("TBusiness");
          oMsg = "投入失敗！";
          if(e.GetType().Name =="TCustomException")
          {
            return false;
          }
          else
          {
            ExpAttrib.Message   = TAttributeCollection.ProductID + ":TBusiness failed!\n" + e.Message;
            ExpAttrib.MethodName= "TBusiness";
            throw new BaseTools.Log.TCustomException(ExpAttrib);
          }
        }                                 
    }

    /// <summary>
    /// 分配条码
    /// </summary>
    /// <param name="aSNO"></param>
    /// <param name="oAllocatedBTID"></param>
    /// <param name="oMsg"></param>
    /// <returns></returns>
   public bool AllocateBTID(string aSNO, out string oAllocatedBTID, out string oMsg)
    {
      // Looks up the SNO's MakeOrder in Product_Status and asks the allocator for one barcode ID
      // keyed by SA plus that order value. The SNO must exist and have a non-empty MakeOrder;
      // otherwise the method returns false with a reason and attempts no allocation.
      oMsg = "";
      oAllocatedBTID = "";
      try
      {
        if (aSNO == "")
        {
            oMsg = "SNO為空！";
            return false;
        }
         string lSql = "";
         string lSAOrderID = "";
         lSql = " select * from " + TAttributeCollection.ProductDB + "..Product_Status  ";
         lSql = lSql + " where sno='" + EscapeSqlText(aSNO) + "' ";
         DataTable lTable = new DataTable();
         lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];

         if (lTable.Rows.Count > 0)
         {
             // The MakeOrder cell is converted to text through CheckNull. An empty result is
             // treated the same as a missing semi-finished order.
             if (BaseTools.ParseString.TParseString.CheckNull(lTable.Rows[0]["MakeOrder"], typeof(string)).ToString() != "")
             {
                 lSAOrderID = BaseTools.ParseString.TParseString.CheckNull(lTable.Rows[0]["MakeOrder"], typeof(string)).ToString();
             }
             else
             {
                 oMsg = "SNO半制制令為空！";
                 return false;
             }
         }
         else
         {
             oMsg = "SNOSNO不存在！";
             return false;
         }
     
        string lAllocatedNo="";
        AllocateNumberN.TAllocateNumber lAllocator = new AllocateNumberN.TAllocateNumber();
        // The count argument is 1, so a single number is requested. When the allocator returns
        // false, the message it wrote into oMsg is passed back unchanged.
        if (lAllocator.AllocateBTID(
            TAttributeCollection.Server,
            "SA" + lSAOrderID,
            TAttributeCollection.LastLoginID,
            TAttributeCollection.ProductID,
            TAttributeCollection.PdLine,
            aSNO,
            1,
            ref lAllocatedNo,
            ref oMsg) == false)
        {            
            return false;
        }
        // An empty number after a true return also counts as failure. In that case oMsg holds only
        // what the allocator wrote into it.
        if(lAllocatedNo == "")
        {            
            return false;
        }
        oAllocatedBTID = lAllocatedNo;
        return true;

      }
      catch(Exception e)
      {
        if(e.GetType().Name =="TCustomException")
        {
          return false;
        }
        else
        {
          ExpAttrib.Message   = TAttributeCollection.ProductID + ":AllocateBTID failed!\n" + e.Message;
          ExpAttrib.MethodName= "AllocateBTID";
          throw new BaseTools.Log.TCustomException(ExpAttrib);
        }
      }                
    }

    /// <summary>
    /// 分配 MAC 20160114
    /// </summary>
    /// <param name="aSNO"></param>
    /// <param name="oAllocatedMAC"></param>
    /// <param name="oMsg"></param>
    /// <returns></returns>
   public bool AllocateMAC_DK001(string aSNO, out string oAllocatedMAC, out string oMsg)
   {
     // Delegates to AllocateMAC_SA with the same arguments and returns its result. That method
     // handles its own exceptions and rethrows only a TCustomException, which this catch turns
     // into false. The reflected method name used otherwise is AllocateMAC_DK001.
     oAllocatedMAC = "";
     oMsg = "";
     try
     {
       return AllocateMAC_SA(aSNO, out oAllocatedMAC, out oMsg);
     }
     catch (Exception e)
     {
       string lMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
       if (e.GetType().Name == "TCustomException")
       {
         return false;
       }
       else
       {
         ExpAttrib.Message = TAttributeCollection.ProductID + ":" + lMethodName + " failed!\n" + e.Message;
         ExpAttrib.MethodName = lMethodName;
         throw new BaseTools.Log.TCustomException(ExpAttrib);
       }
     }
   }
   
/// <summary>
/// Allocates a MAC for an SNO built on a semi-finished order. It reads MakeOrder from
/// PRODUCT_STATUS as the order's WnID and fetches that order's WorkNo from SA_ORDER. It then picks
/// an interface type from the WorkNo ending and asks the allocator for one MAC keyed by SA plus the
/// WnID.
/// </summary>
public bool AllocateMAC_SA(string aSNO, out string oAllocatedMAC, out string oMsg)
    {
      oMsg = "";
      oAllocatedMAC = "";
      try
      {        
        int lOrderID=0;
        string lSAWorkNo="";
        string lSql;
        
        if (aSNO == "")
        {
            oMsg = "SNO為空！";
            return false;
        }
        //获取半制WNID
        lSql = "select MakeOrder from " + 
          TAttributeCollection.ProductDB +
          "..PRODUCT_STATUS where SNO = '" + EscapeSqlText(aSNO) +"' ";
         DataTable lTable  = new DataTable();
        lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];        
        if(lTable.Rows.Count.Equals(0))
        {
          oMsg = "輸入的SNO無法查詢到相關信息!";
          return false;
        }
        else
        {
            // MakeOrder is read as an integer WnID. A value of 0 means the SNO never went through
            // a semi-finished order and is rejected. Non-numeric text makes int.Parse throw, and
            // the catch wraps and rethrows it.
            lOrderID = int.Parse(BaseTools.ParseString.TParseString.CheckNull(lTable.Rows[0]["MakeOrder"], typeof(int)).ToString());
            if(lOrderID==0)
            {
               oMsg="輸入的SNO沒有半制制令,未透過半制制令的機器不能進行此操作!";
               return false; 
            }
            //获取半制制令号
              lSql = " select WorkNo from " + TAttributeCollection.ProductDB  + "..SA_ORDER with(nolock) ";
              lSql = lSql + " where WnID = " + lOrderID;

              lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];        
              if(lTable.Rows.Count.Equals(0))
              {
                oMsg="輸入的SNO半制制令無法找到!";
                return false;
              }
            lSAWorkNo = lTable.Rows[0]["WorkNo"].ToString();                         
        }

        int lInterfaceType = 0;
        // Only the last two characters of the WorkNo matter: an ending of PT selects interface
        // type 0, and any other ending selects 1. A WorkNo shorter than two characters makes
        // Substring throw, which the catch wraps and rethrows.
        string lOrderSuffix = lSAWorkNo.Substring(lSAWorkNo.Length - 2, 2);
        if (lOrderSuffix == "PT")
        {
          lInterfaceType = 0;
        }
        else
        {
          lInterfaceType = 1;
        }
        
        
        
        string lAllocatedMACAddress="";
        AllocateNumberN.TAllocateNumber lAllocator = new AllocateNumberN.TAllocateNumber();
        // The order key passed to the allocator is SA followed by the numeric WnID, not the
        // WorkNo. For WnID 1234 it is SA1234.
        if (lAllocator.AllocateMAC(
            TAttributeCollection.Server,
            TAttributeCollection.LastLoginID,
            TAttributeCollection.ProductID,
            TAttributeCollection.PdLine,
            aSNO,
            "SA" + lOrderID.ToString(),
            lInterfaceType,
            ref lAllocatedMACAddress,
            ref oMsg) == false)
        {            
          // The allocator's own message is overwritten with a generic retry request, so its
          // specific reason does not reach the caller.
          oMsg="分配MAC失敗,請重試!";
          return false;
        }
        if(lAllocatedMACAddress == "")
        {
            oMsg="分配MAC失敗,請重試!";
            return false;
        }
        oAllocatedMAC = lAllocatedMACAddress;
        return true;
      }
      catch(Exception e)
      {
        // The reflected name here is AllocateMAC_SA. It goes into both the message and the
        // MethodName of the wrapped exception.
        string lMethodName=System.Reflection.MethodBase.GetCurrentMethod().Name;            
        if(e.GetType().Name =="TCustomException")
        {
          return false;
        }
        else
        {
          ExpAttrib.Message   = TAttributeCollection.ProductID + ":" + lMethodName + " failed!\n" + e.Message;
          ExpAttrib.MethodName= lMethodName;
          throw new BaseTools.Log.TCustomException(ExpAttrib);
        }
      }                
    }
   
   /// <summary>
    /// 分配MAC
    /// </summary>
    /// <param name="aSNO"></param>
    /// <param name="oAllocatedMAC"></param>
    /// <param name="aFaOrder"></param>
    /// <param name="oMsg"></param>
    /// <returns></returns>    
    public bool AllocateMAC(string aSNO, out string oAllocatedMAC,string aFaOrder, out string oMsg)
    {
      // Performs the same MAC allocation as AllocateMAC_SA, but for a finished order given
      // directly by its WorkNo. The interface type comes from aFaOrder's last two characters. The
      // order is found in FA_ORDER to get its WnID, and the allocator key is FA followed by that
      // WnID.
      oMsg = "";
      oAllocatedMAC = "";
      try
      {
        if (aSNO == "")
        {
            oMsg = "SNO為空！";
            return false;
        }

        int lInterfaceType = 0;
        // The suffix is taken before the order is validated. An aFaOrder that is null or shorter
        // than two characters therefore throws here, and the catch wraps and rethrows the error.
        string lOrderSuffix = aFaOrder.Substring(aFaOrder.Length - 2, 2);
        if (lOrderSuffix == "PT")
        {
          lInterfaceType = 0;
        }
        else
        {
          lInterfaceType = 1;
        }

        
        //获取成制WNID
        string lOrderID="";
        string lSql = "";
        lSql = " select * from " + TAttributeCollection.ProductDB  + "..FA_ORDER with(nolock) ";
        lSql = lSql + " where WorkNo = '" + EscapeSqlText(aFaOrder) + "' ";
        
        DataTable lTable  = new DataTable();
        lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];        
        if(lTable.Rows.Count.Equals(0))
        {
          oMsg="輸入的成制制令(" + aFaOrder + ")無法找到!";
          return false;
        }
        else
        {
          // WnID is read as text. If several FA_ORDER rows share the WorkNo, only the first row
          // returned is used.
          lOrderID = lTable.Rows[0]["WnID"].ToString();      
        }
        
        string lAllocatedMACAddress="";
        AllocateNumberN.TAllocateNumber lAllocator = new AllocateNumberN.TAllocateNumber();
        if (lAllocator.AllocateMAC(
            TAttributeCollection.Server,
            TAttributeCollection.LastLoginID,
            TAttributeCollection.ProductID,
            TAttributeCollection.PdLine,
            aSNO,
            "FA"+lOrderID,
            lInterfaceType,
            ref lAllocatedMACAddress,
            ref oMsg) == false)
        {            
          oMsg="分配MAC失敗,請重試!";
          return false;
        }
        if(lAllocatedMACAddress == "")
        {
            oMsg="分配MAC失敗,請重試!";
            return false;
        }
        oAllocatedMAC = lAllocatedMACAddress;
        return true;

      }
      catch(Exception e)
      {
        if(e.GetType().Name =="TCustomException")
        {
          return false;
        }
        else
        {
          ExpAttrib.Message   = TAttributeCollection.ProductID + ":AllocateMAC failed!\n" + e.Message;
          ExpAttrib.MethodName= "AllocateMAC";
          throw new BaseTools.Log.TCustomException(ExpAttrib);
        }
      }                
    }
    /// <summary>
    /// 查詢PID MAC信息
    /// </summary>
    /// <param name="aInput"></param>
    /// <param name="oPID"></param>
    /// <param name="oMAC"></param>
    /// <param name="oCustomerSN"></param>
    /// <param name="oMsg"></param>
    /// <returns></returns>
    public bool GetPIDInfo(string aInput,out string oPID, out string oMAC,out string oCustomerSN, out string oMsg)
    {
      // Resolves any scanned identifier to an SNO through GetSnoInfo, then returns the PID, MAC
      // and CustomerSN stored for that SNO in PSID. All outputs start empty and stay empty on
      // failure, with oMsg giving the reason. Exceptions rethrown by GetSnoInfo are not caught
      // here and reach the caller.
      string  lSNO            = "";      
      oPID                    = "";
      oMAC                    = "";
      oCustomerSN             = "";
      oMsg                    = "";

      if (aInput == "")
      {
          oMsg = "輸入為空！";
          return false;
      }
      
      // GetSnoInfo returns 1 when an SNO was found and 0 when the classified input matched no row.
      // It returns 99 for an input type it does not handle or after a TCustomException. Codes
      // outside 0, 1, 2 and 99 get the generic error message.
      int iRtn=GetSnoInfo(aInput, ref lSNO);
      
      switch (iRtn)
      {
        case 0:
            oMsg = "無效輸入!";
            return false;
        
        case 1:
            string lSql;
            lSql="select * from " + 
              TAttributeCollection.ProductDB +
              "..PSID where SNO = '" + EscapeSqlText(lSNO) +"' ";
          
            DataTable lTable  = new DataTable();
            lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];
          
          // Only the first PSID row is read. An SNO that GetSnoInfo found but that has no PSID row
          // still ends as false.
          if(!lTable.Rows.Count.Equals(0))
            {
              oPID=      lTable.Rows[0]["PID"].ToString();
              oMAC=      lTable.Rows[0]["MAC"].ToString();
              oCustomerSN= lTable.Rows[0]["CustomerSN"].ToString();
              return true;
            }
          oMsg="輸入的值無法查詢到相關信息!";
          return false;

        
        case 2:
            oMsg = "無效輸入!";
            return false;

        case 99:
            oMsg = "無法查詢此輸入序號的相關資料!";
            return false;

        default:
            oMsg = "發生錯誤!";
            return false;
      }
    }

    //依輸入的序號來獲取相應的數據
    //Return 部分說明：
    //0: 無法找到對應的 SNO
    //1: 已找到 SNO
    //99: 無法查詢此輸入序號的相關資料
    private int GetSnoInfo(string aInput, ref string oSNO)
    {
        // Classifies the trimmed input with the SPxnx_Check_Input procedure, whose first column of
        // the first row is a type code. It then runs the lookup that matches that code to find the
        // owning SNO. lRet starts at 1 and is returned unchanged when a row is found.
        string lSql = "";
        DataTable lTable = new DataTable();
        string lInputType= "";
        int lRet = 1;
        try
        {

             lSql = " exec " + TAttributeCollection.ProductDB + "..SPxnx_Check_Input '" + EscapeSqlText(aInput.Trim()) + "' ";
            lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];
            if(!lTable.Rows.Count.Equals(0))
            {
              // If the procedure returns no row, lInputType stays empty. Convert.ToInt32 on an
              // empty string then throws a FormatException, which the catch wraps and rethrows
              // instead of returning 0.
              lInputType=lTable.Rows[0][0].ToString().Trim();
            }           
         
            // The SNO type is checked against Product_status directly, while every other handled
            // type searches the matching column of PSID.
            if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_SNO)) 
            {
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..Product_status where sno = '" + EscapeSqlText(aInput) + "' ";
                
            }
            else if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_PSID)) 
            {
                // A PSID input is matched on its characters at positions 1 to 9 only, so the
                // leading character is dropped. An input shorter than ten characters makes
                // Substring throw.
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..PSID where PSID = '" + EscapeSqlText(aInput.Substring(1, 9)) + "' ";
            }
            else if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_CUSTOMERSN))
            {
                // The classification call used the trimmed input, but this and the following
                // lookups compare aInput as given, surrounding spaces included.
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..PSID where CustomerSN = '" + EscapeSqlText(aInput) + "' ";
            }
            else if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_IMEI))
            {
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..PSID where IMEI = '" + EscapeSqlText(aInput) + "' ";
            }
            else if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_IMEI2))
            {
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..PSID where IMEI2 = '" + EscapeSqlText(aInput) + "' ";
            }
            else if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_PID)) //PID
            {
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..PSID where PID = '" + EscapeSqlText(aInput) + "' ";
            }
            else if (Convert.ToInt32(lInputType).Equals(TConst.TYPE_MAC))
            {
                lSql = " select SNO from " + TAttributeCollection.ProductDB + "..PSID where MAC = '" + EscapeSqlText(aInput) + "' ";
            }
            else
            {
                // An unhandled type code returns 99 at once, without running a second query.
                lRet = 99;
                return lRet;
            }

            lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];
            if (lTable.Rows.Count.Equals(0))
            {
                lRet = 0;
                return lRet;
            }

            // When several rows share the identifier, the first row returned supplies the SNO.
            oSNO = lTable.Rows[0]["SNO"].ToString();
            return lRet;

        }
        catch(Exception e)
        {
            // A TCustomException yields 99, the same code as an unhandled input type, so callers
            // cannot tell the two apart.
            if(e.GetType().Name =="TCustomException")
            {
                return 99;
            }
            else
            {
                ExpAttrib.Message   = TAttributeCollection.ProductID + ":GetSnoInfo failed!\n" + e.Message;
                ExpAttrib.MethodName= "GetSnoInfo";
                throw new BaseTools.Log.TCustomException(ExpAttrib);
            }
        }                
    }
    /// <summary>
    /// 分配客户序列号
    /// </summary>
    /// <param name="oAllocatedCustomerSN"></param>
    /// <param name="oErrMsg"></param>
    /// <returns></returns>
    public bool AllocateCustomerSN(out string oAllocatedCustomerSN, out string oErrMsg)
    {
        // Calls pAllocateCustomerSN up to five times. The first pass always calls it, and each
        // later pass calls it again only if the previous attempt ended with error type 1, the
        // retryable database failures. Once an attempt succeeds or fails with type 0, the
        // remaining passes make no call.
        try
        {
            oAllocatedCustomerSN = "";
            oErrMsg              = "";
            
            bool   bRtn = false;
            int    i;
            int    iErrType = 0;

          
              for (i = 0; i < 5; i++)
              {
                if (iErrType == 1 || i == 0)
                {
                  bRtn = pAllocateCustomerSN(out oAllocatedCustomerSN, out oErrMsg, ref iErrType);
                }
              }
              // After the loop i is 5, so this fires when the last attempt still failed with a
              // retryable error, for example five duplicate-key rejections in a row. The throw
              // lands in the catch below, which returns false.
              if (iErrType == 1 && i == 5)
              {
                throw new Exception(oErrMsg);
              }

              // A type-0 failure returns false here, with pAllocateCustomerSN's message in oErrMsg
              // and an empty serial.
              return bRtn;
        }
        catch(Exception e)
        {
              oAllocatedCustomerSN="";
              ExpAttrib.Message   = "AllocateCustomerSN failed!\n" + e.Message;
              ExpAttrib.MethodName= "AllocateCustomerSN!";
              // The exception object is constructed but not thrown. The failure reaches the caller
              // only through the false return and oErrMsg, which is prefixed with
              // AllocateCustomerSN failed.
              new BaseTools.Log.TCustomException(ExpAttrib);		      
              oErrMsg = ExpAttrib.Message;
              return false;
        }
    }
        /// <summary>
        /// Prints a customer serial label on the given COM port, passing the x and y offsets as
        /// text. It then increments PrintCount for that serial. The count changes only after a
        /// successful print; if the print succeeds but the update fails, the method returns false
        /// with the update's message.
        /// </summary>
        public bool PrintCustomerSN(string aPrintComPort, int adjustx, int adjusty, string aCustomerSN, out string oMsg)
        {
            string lRtn = "";
            oMsg = "";
            if (aCustomerSN.Trim() == "")
            {
                oMsg = "請輸入客戶序列號";
                return false;
            }
            tFrmMain lFPrint=new tFrmMain();
             
            bool bRtn= lFPrint.MatrixPrint_CUSTOMERSN_NJUE(aPrintComPort,adjustx.ToString(),adjusty.ToString(),
                 aCustomerSN, ref lRtn);
            if (bRtn==false)
            {
                oMsg = "打印失敗!";
                return false;
            }
            if (!UpdateCustomerSNPrintCount(aCustomerSN,ref oMsg))
            {
              return false;
            }
            return true;
           
        }
        /// <summary>
        /// Builds the serial prefix from aCodePrefix plus a hexadecimal stamp. The stamp is the
        /// number formed by the two-digit year followed by the two-digit week, written in
        /// upper-case hex with no padding.
        /// </summary>
        private void BarCodePrefix(string aCodePrefix, string aServerDate, string aWeek, out string oCodePrefix)
        {
            string lYear = "";
            string lWeek = "";

            // Pads the week to two digits: week 7 becomes 007 and then 07, and week 52 becomes
            // 0052 and then 52.
            lWeek = "00" + aWeek;
            lWeek = lWeek.Substring(lWeek.Length - 2);

            // GetCurrTime formats the date with the year first, so the text before the first slash
            // is the full year and its last two digits are kept.
            lYear = aServerDate.Split('/').GetValue(0).ToString();
            lYear = lYear.Substring(lYear.Length - 2);

            // Year digits 23 and week 07 give 2307, which is 903 in hex, so the prefix gains 903.
            // Year 05 with week 07 gives 0507, which parses to 507 and becomes 1FB.
            string HexDate = Convert.ToInt32(lYear + lWeek).ToString("X");

            oCodePrefix = aCodePrefix + HexDate;
        }
        /// <summary>
        /// Computes the next serial for a prefix. It takes the highest existing CSN that starts
        /// with the prefix, reads its last five characters as a number and adds one. When nothing
        /// matches, the first serial is the prefix plus 00001.
        /// </summary>
        private void SQL_GetMaxCSNFromBarCodePrefix2(string aCodePrefix, out string oCSN)
        {
            DataTable lTable = new DataTable();
            string lSql = "";
            string lCSN;
            string lParseSN;
            int lCSNt;

            // MAX on CSN compares text. It picks the numerically highest serial only while every
            // serial under this prefix has the same length.
            lSql = " Select Max(CSN) as CSN From " + TAttributeCollection.ProductDB + "..CUSTOMERSN_NJUE Where CSN Like '" + EscapeSqlText(aCodePrefix) + "%' ";
            lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];

            if (lTable.Rows.Count.Equals(0) || lTable.Rows[0]["CSN"].ToString().Trim().Equals(""))
            {
                oCSN = aCodePrefix + "00001";
                return;
            }

            lCSN = lTable.Rows[0]["CSN"].ToString();
            lParseSN = lCSN.Substring(lCSN.Length - 5, 5);
            lCSNt = Convert.ToInt32(lParseSN);
            // A highest CSN ending in 00042 gives 42, then 43, padded to 00043. PadLeft never
            // shortens, so 99999 becomes 100000 with six digits.
            lParseSN = Convert.ToString(lCSNt + 1).PadLeft(5, '0');

            oCSN = aCodePrefix + lParseSN;
            oCSN = oCSN.ToUpper();
        }


        /// <summary>
        /// Reserves a serial by inserting it into CUSTOMERSN_NJUE with a print count of 0. Any
        /// database error, such as a rejected duplicate, becomes false with the error text in rMsg.
        /// pAllocateCustomerSN rethrows that text so its retry check can read it.
        /// </summary>
        private bool UpdateCustomerSN(string aCustomerSN, ref string rMsg)
        {
            try
            {
                string lSql = "";
                lSql = " insert into " + TAttributeCollection.ProductDB + "..CUSTOMERSN_NJUE ";
                lSql = lSql + " (CSN,PrintCount) ";
                lSql = lSql + " values ('" + EscapeSqlText(aCustomerSN) + "',0) ";
                mDB.ExecuteNoneQueryCommand(lSql);
                return true;
            }
            catch (Exception ex)
            {
                rMsg = "UpdateCustomerSN失敗! " + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Adds one to PrintCount for the serial, whose row is the one UpdateCustomerSN inserted
        /// during allocation.
        /// </summary>
        private bool UpdateCustomerSNPrintCount(string aCustomerSN, ref string rMsg)
        {
            try
            {
                string lSql = "";
                lSql = " Update " + TAttributeCollection.ProductDB + "..CUSTOMERSN_NJUE ";
                lSql = lSql + " set PrintCount=PrintCount+1 ";
                lSql = lSql + " where CSN = '" + EscapeSqlText(aCustomerSN) + "' ";
                mDB.ExecuteNoneQueryCommand(lSql);
                return true;
            }
            catch (Exception ex)
            {
                rMsg = "UpdateCustomerSNPrintCount失敗! " + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads the database server's current time and parses it back with Convert.ToDateTime
        /// under the current culture. It then rewrites it as year/month/day hour:minute:second with
        /// no zero padding, so month 7 appears as 7, not 07.
        /// </summary>
        private void GetCurrTime(out string oSerTime)
        {
            oSerTime = "";
            try
            {
                string lSql = " select getdate() as CurrTime ";
                DataTable lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];

                if (lTable != null)
                {
                    if (lTable.Rows.Count != 0)
                    {
                        oSerTime = lTable.Rows[0]["CurrTime"].ToString();
                        oSerTime = Convert.ToDateTime(oSerTime).Year.ToString() +
                            "/" + Convert.ToDateTime(oSerTime).Month.ToString().Trim() +
                            "/" + Convert.ToDateTime(oSerTime).Day.ToString().Trim() +
                            " " + Convert.ToDateTime(oSerTime).Hour.ToString().Trim() +
                            ":" + Convert.ToDateTime(oSerTime).Minute.ToString().Trim() +
                            ":" + Convert.ToDateTime(oSerTime).Second.ToString().Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sets oWeek to the SQL Server week-of-year number (1 to 54) for the server's current
        /// date, as text. If no row comes back, oWeek keeps the caller's value.
        /// </summary>
        public void GetCurrWeek(ref string oWeek)
        {
            try
            {
                string lSql = " select datename(week,getdate()) as week ";
                DataTable lTable = mDB.ExecuteQueryCommand(lSql).Tables[0];

                if (lTable != null)
                {
                    if (lTable.Rows.Count != 0)
                    {
                        oWeek = lTable.Rows[0]["week"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



     
     /// <summary>
     /// 分配流水号 
     /// </summary>
     /// <param name="oCustomerSN"></param>
     /// <param name="oMsg"></param>
     /// <param name="Errtype">0=一般错误,1=数据库分配错误</param>
     /// <returns></returns>
        private bool pAllocateCustomerSN(out string oCustomerSN, out string oMsg, ref int Errtype)
        {
            // Makes one attempt at a new customer serial. Server time and week give the prefix
            // CD1M plus the hex year-week stamp, the next number for that prefix is computed, and
            // the result is inserted to reserve it. Errtype tells AllocateCustomerSN whether a
            // retry makes sense.
            oMsg = "";
            oCustomerSN = "";
            string SerTime = "";
            string SerWeek = "";
            string RtnBarCodePrefix = "";
            

            try
            {
                FISTools.TData    mData=new TData();
                string CustomerSN = "";
                GetCurrTime(out SerTime);
                GetCurrWeek(ref SerWeek);
                BarCodePrefix("CD1M", SerTime, SerWeek, out RtnBarCodePrefix);
                // Reading the maximum and inserting the next value are separate statements, so two
                // stations can compute the same serial. If the database then rejects the second
                // insert and its message matches a marker below, the attempt is retried.
                SQL_GetMaxCSNFromBarCodePrefix2(RtnBarCodePrefix, out CustomerSN);
                if (!UpdateCustomerSN(CustomerSN, ref oMsg))
                {
                    throw new Exception(oMsg);
                }
                oCustomerSN = CustomerSN;
                Errtype = 0;

                return true;
            }
            catch (Exception val)
            {
                BaseTools.Log.TLog.LogOut("pAllocateCustomerSN failed!\n" + val.ToString());
                oMsg = "pAllocateCustomerSN failed!\n" + val.Message;

                // The failure is retryable, Errtype 1, when the message contains any of these
                // duplicate-key, deadlock or transaction markers, in English or Chinese; anything
                // else is type 0. Testing IndexOf above 0 is enough, because the message always
                // starts with the pAllocateCustomerSN failed prefix.
                string sDuplicateKey = "Cannot insert duplicate key in object";
                string sDuplicate = "重復";
                string sDeadlock = "deadlock";
                string sDeadlockZh = "死鎖";
                string sTransaction = "transaction";

                if (oMsg.IndexOf(sDuplicateKey) > 0 || oMsg.IndexOf(sDuplicate) > 0 || oMsg.IndexOf(sDeadlock) > 0 || oMsg.IndexOf(sDeadlockZh) > 0 || oMsg.IndexOf(sTransaction) > 0)
                {
                    Errtype = 1;
                }
                else
                {
                    Errtype = 0;
                }
                return false;

            }
        }
   
   /// <summary>
    /// 檢查SNO和讀到的SNO是否一致
    /// </summary>
    /// <param name="aInputSNO">輸入的SNO</param>
    /// <param name="aReadSNO">讀到的SNO</param>
    /// <param name="aOrderID">WNID</param>
    /// <param name="aCheckSNO">是否需要發出SNO</param>
    /// <param name="sRtnSNO"></param>
    /// <param name="oErrorMsg"></param>
    /// <returns></returns>    
    public bool CheckSN12Ex_PUBDLL_LinkSNO(string aInputSNO, string aReadSNO, int aOrderID, bool aCheckSNO,out string sRtnSNO, out string oErrorMsg)
    {
     
      // Validates an SNO before linking it to a semi-finished order. The station must be online
      // and the order open; the SNO's factory is stored in mFACID and an optional SMT-order check
      // runs. The scanned SNO is then reconciled with the one read from the unit, and its burn log
      // is checked. Any exception ends as false with a fixed message.
      oErrorMsg = "";
      sRtnSNO = "";
      // aCheckSNO is overwritten with true, so the branch that compares against the read SNO runs
      // whatever the caller passed.
      aCheckSNO = true;
      
      // Upper-casing the input here, together with upper-casing the read SNO below, makes the
      // later comparisons case-insensitive.
      aInputSNO = aInputSNO.ToUpper();
      
      if (mIf_Online == false)
      {
        oErrorMsg = "禁止線外操作！";
        return false;            
      }
      
      try
      {
        // On a database error CheckOrder throws a TCustomException, which the catch below turns
        // into false.
        if (CheckOrder(aOrderID, out oErrorMsg) == false)
        {
          return false;
        }

        string sFacId="0";
        if (CheckSNOFAC(aInputSNO, out sFacId, out oErrorMsg) == false)
        {
          return false;
        }
        mFACID = sFacId;
        string lSACheckSMTOrder = "";
        bool blSACheckSMTOrder = false;
        // The SMT-order check runs only when the SACheckSMTOrder system parameter is 1 and the
        // SNO's factory ID is not 1; factory 1 always skips it.
        GetSysPARAM("SACheckSMTOrder", ref lSACheckSMTOrder);

            if (sFacId == "1" ) 
            {
                lSACheckSMTOrder = "0";
            }

        
        if (lSACheckSMTOrder.Trim().Equals("1"))
        {
            blSACheckSMTOrder = CheckSMTOrder(aInputSNO, aOrderID.ToString(), out oErrorMsg);
            if (blSACheckSMTOrder == false)
            {
               return false;
            }
        }
        
        
        if (aCheckSNO)
        {
            aReadSNO = aReadSNO.ToUpper();

            // The read SNO is written to EventLog before any comparison. SaveEventLog throws on
            // failure, and that failure makes this whole check return false.
            mEventLog.Event = "CheckSN12Ex_PUBDLL_LinkSNO(ReadSNO)";
            mEventLog.Comment = "ReadSNO: " + aReadSNO;
            SaveEventLog(mEventLog);

            
            // When no SNO can be read from the unit, the input SNO is validated and used.
            // Otherwise the two must match after trimming and upper-casing, and the read SNO is
            // validated and used. Input ABC123 with read abc123 passes; read ABD123 is rejected.
            if (CheckSNOIsNullOrNotExist(aReadSNO, out oErrorMsg))
            {
              if (CheckInputSNO(aInputSNO, sFacId, out oErrorMsg) == false)
              {
                return false;
              }
              mSNO = aInputSNO;
            }
            else
            {
              if(aReadSNO.ToUpper().Trim() != aInputSNO.ToUpper().Trim())
              {
                 oErrorMsg = "輸入的SNO(" + aInputSNO + ")與機器內的SNO(" + aReadSNO + ")不一致,禁止作業!";
                 return false;
              }
              if (CheckReadSNO(aReadSNO, sFacId, out oErrorMsg) == false)
              {
                return false;
              }
              mSNO = aReadSNO;
            }
        }
        else
        {
            if (CheckInputSNO(aInputSNO, sFacId, out oErrorMsg) == false)
            {
              return false;
            }
            mSNO = aInputSNO;
        }


        // An SNO with burn-log rows may continue only in two cases: the unit's SNO cannot be read
        // and the SNO has entered repair, or the read SNO equals the input after trimming.
        // Otherwise it is treated as already burned into another unit. The lookup uses the input
        // SNO.
        DataTable lTable = GetSNOBurnLog(aInputSNO);
        if (!lTable.Rows.Count.Equals(0))
        {
          if (CheckSNOIsNullOrNotExist(aReadSNO, out oErrorMsg))   //連接到的機器內的SNO無法獲取的情況
          {
            if (CheckSNOIfEnterRepair(aInputSNO) == false)
            {
              oErrorMsg = "輸入的SNO(" + aInputSNO + "),已經燒錄到其他機器裡面,請換SNO條碼!";
              return false;
            }
          }
          else
          {
            if (aInputSNO.Trim() != aReadSNO.Trim())
            {
              oErrorMsg = "輸入的SNO(" + aInputSNO + "),已經燒錄到其他機器裡面,請換SNO條碼!";
              return false;
            }
          }
        }

        // mOrderID changes only after every check has passed, and sRtnSNO returns whichever SNO
        // was accepted above.
        mOrderID    = aOrderID;
        sRtnSNO     = mSNO;

        return  true;
      }
      catch(Exception e)
      {
        oErrorMsg = "CheckSN12Ex_PUBDLL_LinkSNO異常";
        ExpAttrib.Message   = TAttributeCollection.ProductID + ":CheckSN12Ex_PUBDLL_LinkSNO failed\n" + e.Message;
        ExpAttrib.MethodName= "CheckSN12Ex_PUBDLL_LinkSNO";
        // The exception is constructed but not thrown. The caller sees only false and the fixed
        // error text set above.
        new BaseTools.Log.TCustomException(ExpAttrib);
        return false;
      }
    }
    
    /// <summary>
    /// An order is usable when its Sa_Order row exists, Deleted is null or 0, Status is not C, and
    /// PrintQty is below TotalQty. PrintQty 100 against TotalQty 100 is rejected. Database errors
    /// are wrapped and thrown rather than returned as false.
    /// </summary>
    private bool CheckOrder(int aOrderID, out string oErrorMsg)
    {      
      string lSQL = "";
      oErrorMsg = "";
            
      try
      {             
        lSQL = "select 1 from " + TAttributeCollection.ProductDB + "..Sa_Order with(nolock) ";
        lSQL = lSQL + " where WnID=" + aOrderID + " ";
        lSQL = lSQL + " and isnull(Deleted,0)=0 ";
        lSQL = lSQL + " and Status<>'C' ";
        lSQL = lSQL + " and PrintQty<TotalQty ";
        DataTable lTable = mDB.ExecuteQueryCommand(lSQL).Tables[0];
        if (lTable.Rows.Count > 0)
        {
            return true;
        }
        else
        {
            oErrorMsg = "半製製令無效";
            return false;
        }
      }
      catch(Exception e)
      {
        oErrorMsg = "CheckOrder異常";
        ExpAttrib.Message   = TAttributeCollection.ProductID + ":CheckOrder failed\n" + e.Message;
        ExpAttrib.MethodName= "CheckOrder";
        throw new BaseTools.Log.TCustomException(ExpAttrib);
      }      
    }    

    /// <summary>
    /// Inserts one EventLog row from the TEventLog fields, stamped with the server's current time.
    /// Unlike SaveLog, a failure here is wrapped in a TCustomException and thrown, so callers must
    /// handle it.
    /// </summary>
    private void  SaveEventLog(TEventLog aEventLog)
    {
        string lSql="";
        try
        {            
             lSql = "insert into " + TAttributeCollection.ProductDB  + "..EventLog(Class, Event, Comment, LoginID, IP, Cdt) ";
             lSql = lSql + " values(";            
            
             lSql += "'" + EscapeSqlText(aEventLog.Class) +"'";
             lSql += ",'" + EscapeSqlText(aEventLog.Event) + "'";              
             lSql += ",'" + EscapeSqlText(aEventLog.Comment) + "'";              
             lSql += ",'" + EscapeSqlText(aEventLog.LoginID) + "'";              
             lSql += ",'" + EscapeSqlText(aEventLog.ClientIP) + "'";              
             lSql += ",getdate()";              
             lSql += ")";              
             mDB.ExecuteNoneQueryCommand(lSql);
        }
        catch(Exception e)
        {
            ExpAttrib.Message   = TAttributeCollection.ProductID + ":SaveEventLog failed\n" + e.Message;
            ExpAttrib.MethodName= "SaveEventLog";
            throw new BaseTools.Log.TCustomException(ExpAttrib);                
        }        
    }								
    #endregion
	}
}
