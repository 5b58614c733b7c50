/*
 * Reports a patch run to a remote web service as one form-encoded HTTP POST and writes to the
 * local log when that fails.
 */
using System;
using System.Net;
using System.Data.SqlClient;

namespace Patcher
{
    class CPatcherLog
    {
        public void PatcherLog(string sP_Version, string sP_Filename, string sP_Lizenz, string sP_Art)
        {
            //LOG des Besuchers
            try
            {
                string sL_Url = @"http://logservice.example/Service.asmx/LogPatcherEntry";
                string sL_Parameters;
                // Each value, including the local time in "G" format, is URL-encoded so that
                // characters such as & or = cannot split the fields.
                sL_Parameters = String.Format("sP_Version={0}&sP_Filename={1}&sP_Zeitstempel={2}&sP_Lizenz={3}&sP_Art={4}",
                  WebUtility.UrlEncode(sP_Version), WebUtility.UrlEncode(sP_Filename), WebUtility.UrlEncode(DateTime.Now.ToString("G")), WebUtility.UrlEncode(sP_Lizenz), WebUtility.UrlEncode(sP_Art));
                using (WebClient clClient = new WebClient())
                {
                    clClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // The call blocks until the service answers; the response body is discarded.
                    clClient.UploadString(sL_Url, sL_Parameters);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable service, is written to the local log and not
                // rethrown.
                CLog clLog = new CLog();
                clLog.Write("_DownloadFile", ex.Message);
            }
        }      
    }
}
