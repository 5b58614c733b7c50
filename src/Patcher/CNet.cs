/*
 * Maps, unmaps and lists network drives by starting the Windows "net use" command as a child
 * process. Connect and disconnect start the command and return at once, without waiting for it or
 * reading its result; only MapNetworkDriveShow reads the output.
 */
using System;

namespace Patcher
{
    /// <summary>
    /// Zusammenfassung für CNet.
    /// </summary>
    class CNet
    {
        /// <summary>
        /// Wraps a value in double quotes after removing any quotes inside it, so it stays one
        /// argument; null becomes an empty quoted string, and a"b becomes "ab".
        /// </summary>
        private static string QuoteArgument(string sP_Value)
        {
            return "\"" + (sP_Value ?? "").Replace("\"", "") + "\"";
        }

        public void MapNetworkDriveConnect(string drive, string server)
        {
            using (System.Diagnostics.Process NetUseProcess = new System.Diagnostics.Process())
            {
                NetUseProcess.StartInfo.FileName = "net";
                NetUseProcess.StartInfo.Arguments = string.Format("use {0} {1} ", QuoteArgument(drive), QuoteArgument(server));
                NetUseProcess.StartInfo.UseShellExecute = false;
                // Start only launches net; the using block disposes the Process object without
                // waiting for the command to end.
                NetUseProcess.Start();
            }
        }
        public void MapNetworkDriveDisconnect(string drive)
        { // example: MapNetworkDriveDisconnect("z:");
            using (System.Diagnostics.Process NetUseDelteProcess = new System.Diagnostics.Process())
            {
                NetUseDelteProcess.StartInfo.FileName = "net";
                NetUseDelteProcess.StartInfo.Arguments = string.Format("use {0} /DELETE", QuoteArgument(drive));
                NetUseDelteProcess.StartInfo.UseShellExecute = false;
                NetUseDelteProcess.Start();
            }
        }
        public string MapNetworkDriveShow()
        {
            string sRetVal = "";
               
            try
            {
                using (System.Diagnostics.Process ListConnections = new System.Diagnostics.Process())
                {
                    ListConnections.StartInfo.FileName = "net";
                    ListConnections.StartInfo.Arguments = string.Format("use");
                    ListConnections.StartInfo.UseShellExecute = false;
                    ListConnections.StartInfo.RedirectStandardOutput = true;
                    ListConnections.Start();

                    // ReadToEnd blocks until net closes its output, which happens once the listing
                    // is complete.
                    sRetVal = ListConnections.StandardOutput.ReadToEnd();
                }
            }
            catch ( Exception ex)
            {
                // The exception text is returned in place of the listing, so callers see both as
                // plain strings.
                sRetVal = ex.Message;
            }

            return sRetVal;
        }
    }
}
