using System;
using System.Collections.Generic;
using System.Linq;

namespace ContextMenuVaultApp.src
{
    public class SysErrorLog
    {
        public static Dictionary<DateTime, string> lstErrorLogs = new Dictionary<DateTime, string>();

        /// <summary>
        /// This function is used to capture Error logs during Vault Application executions
        /// </summary>
        /// <param name="errMessage"></param>
        public static void ReportEventLogToConfigurator(string errMessage)
        {
            // Messages logged at an identical timestamp overwrite one another.
            lstErrorLogs[DateTime.Now] = errMessage;

            if (lstErrorLogs.Count() > 10)
            {
                // Dropping the earliest key keeps at most ten messages.
                lstErrorLogs.Remove(lstErrorLogs.Keys.Min());
            }
        }

    }
}
