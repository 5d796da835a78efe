// Stand-in for the in-house Print_Connect library (the serial-port label printer, a device).
using System;

namespace Print_Connect
{
    public class tFrmMain
    {
        public bool MatrixPrint_CUSTOMERSN_NJUE(string aComPort, string aAdjustX, string aAdjustY, string aCustomerSN, ref string oRtn)
        {
            throw new NotSupportedException("MatrixPrint_CUSTOMERSN_NJUE");
        }
    }
}
