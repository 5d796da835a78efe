// Stand-in for the in-house Print_Connect library (the serial-port label printer, a device).
// The port name is taken as a file path: each label (the customer SN and the X/Y offsets) is appended to it as one line;
// when the file cannot be written the print answers false with the reason in oRtn.
using System;
using System.IO;

namespace Print_Connect
{
    public class tFrmMain
    {
        public bool MatrixPrint_CUSTOMERSN_NJUE(string aComPort, string aAdjustX, string aAdjustY, string aCustomerSN, ref string oRtn)
        {
            try
            {
                File.AppendAllText(aComPort, "CSN=" + aCustomerSN + " X=" + aAdjustX + " Y=" + aAdjustY + "\r\n");
                oRtn = "OK";
                return true;
            }
            catch (Exception e)
            {
                oRtn = e.Message;
                return false;
            }
        }
    }
}
