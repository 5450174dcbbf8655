/*
 * Appends timestamped text to a fixed log file when the Write_Log app setting enables it. The
 * setting is read once in the static constructor, so a change takes effect only after the process
 * restarts.
 */
using System;
using System.IO;
using System.Text;
using System.Configuration;

namespace FM220_SDK_service
{
    public class WriteLog
    {
        private static Boolean isWrLog;
        static WriteLog()
        {
            String writeLogSetting = ConfigurationManager.AppSettings["Write_Log"];
            if (writeLogSetting == null || writeLogSetting.Trim().Length == 0) { writeLogSetting = "No"; } else { writeLogSetting = writeLogSetting.Trim(); }
            // The comparison is case-sensitive on the trimmed value: only "Yes" enables logging,
            // while "yes", blank or missing disables it.
            isWrLog = writeLogSetting.Equals("Yes");
        }

        public static Boolean CreateLog(String data)
        {
            if (!isWrLog) { return true; }
            try
            {
                if (data != null && data.Length > 0)
                {
                    data = "_____________\r\n" + DateTime.Now.ToLongTimeString() + data + "\r\n";
                    File.AppendAllText(@"C:\PririDex\FM220_RD_Log", data, Encoding.UTF8);
                    return true;
                }
            }
            catch (Exception)
            { }
            // Returns true when logging is off or the write succeeded, and false for null or empty
            // data or a swallowed write error.
            return false;
        }
    }
    
}
