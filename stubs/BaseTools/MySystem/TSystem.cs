// Stand-in for the in-house BaseTools.MySystem library: facts about this computer.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BaseTools.MySystem
{
    public class TSystemInfo
    {
        public string IP = "";
        public string LoginID = "";
        public string ModuleName = "";
        public string ModuleVersion = "";
    }

    public class TSystem
    {
        public static TSystemInfo info = new TSystemInfo();

        /// <summary>
        /// This computer's first IPv4 address that is not a loopback one, else 127.0.0.1.
        /// </summary>
        public static string GetLocalIP()
        {
            foreach (NetworkInterface vInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation vAddress in vInterface.GetIPProperties().UnicastAddresses)
                {
                    if (vAddress.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(vAddress.Address))
                        return vAddress.Address.ToString();
                }
            }
            return "127.0.0.1";
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }
    }
}
