/*
 * Picks the unpacker by the archive's extension and remembers which one was used, so GetError can
 * ask the right component for its message.
 */
using System;
using System.IO;

namespace Patcher
{
    class CPacker
    {
        CLog clLog;
        bool bG_Crusher;
        CCrusher clCrusher;
        string sG_Error = "";     

        public CPacker(CLog clP_Log)
        {
            clLog = clP_Log;
        }

        public string GetError
        {
            get 
            {
                // True once Entpacken has handled an .ARQ file; the text then comes from that
                // CCrusher's last status.
                if (bG_Crusher)
                {
                    return clCrusher.GetError;
                }
                else
                {
                    return sG_Error;
                }
            }
        }


        public int Entpacken(string sP_Filename, string sP_Destination)
        {
            clLog.Write("Entpacken", string.Format("filename: {0} sP_Destination {1} Extension {2}", sP_Filename, sP_Destination, Path.GetExtension(sP_Filename)));
          
            // The comparison ignores case, so ".arq" and ".ARQ" both go to CCrusher; any other
            // extension goes to C7z.
            if (Path.GetExtension(sP_Filename).Equals(".ARQ", StringComparison.OrdinalIgnoreCase))
            {
                bG_Crusher = true;
                clCrusher = new CCrusher(clLog);
                return clCrusher.Entpacken(sP_Filename, sP_Destination);
            }
            else
            {
                C7z sz = new C7z(clLog);
                int rtn = sz.Entpacken(sP_Filename, sP_Destination);
                if (rtn != 0)
                {
                    // The error text is copied only on a nonzero result.
                    sG_Error = sz.GetError;
                }
                return rtn;
            }
        }

        public int CheckAndCopy(string sP_Destination)
        {
            // Merging always uses a new CCrusher, whichever unpacker filled the temp folder.
            CCrusher cc = new CCrusher(clLog);
            return cc.CheckAndCopy(sP_Destination);
        }
    }
}
