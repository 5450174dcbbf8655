/*
 * Holds process-wide static settings and flags that the service's other classes read and change,
 * and starts the Windows service from Main. Main puts a single Fm220_Service into the array handed
 * to ServiceBase.Run, which blocks while the service control manager drives the service.
 */
using System;
using System.Net.Http;
using System.ServiceProcess;
using System.Web.Http.SelfHost;
using System.Web.Http.SelfHost.Channels;
using System.Web.Http;
using RDServices;
using System.Web;

namespace FM220_SDK_service
{
    public class Program
    {
        public bool isPresent;
        public static bool working = false;
        public static IntPtr m_hConnect = IntPtr.Zero;
        /// <summary>
        /// Used by corsHandler to build the LOCATION header of a preflight response when the
        /// request arrives on a port below 11200.
        /// </summary>
        public static int PortNo = 0;
        /// <summary>
        /// Sent as Access-Control-Allow-Origin by corsHandler whenever a request's Origin header is
        /// the literal text null.
        /// </summary>
        public static string allowedOrigin = "*";
        public static string UIDAI_cer = "P";
        public static bool test_mode = false;
        public static bool[] closeIIScon = new bool[100];
        public static bool cancelCapture = false;
        public static bool isTelecom = false;
        public static string RegUrl = "https://www.device-vendor.example/FM220_REGISTRATION_SERVICE/FM220REGCert.asmx";
        public static string UIDAIcerUrl = "https://www.device-vendor.example/FM220_REGISTRATION_SERVICE/CertFetcher.asmx";
        public static bool ManagementInfo = false;
       
        public static bool RegInProgress = false;
        public static bool isClaimed = false;
        public static int iisSocPtr = 0;
        public static string srvName = "";
        public static string ValidUpto = "";
        public static PipeClnt pipeclnt;
        static void Main()
        {
            // To run more than one service you have to add them here
            ServiceBase[] ServicesToRun = new ServiceBase[] { new Fm220_Service() };
            ServiceBase.Run(ServicesToRun);
        }

    }
}
