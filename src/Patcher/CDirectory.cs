using System;
using System.IO;

namespace Patcher
{
    /// <summary>
    /// Verzeichnisfunktionen des Patchers
    /// </summary>
    class CDirectory
    {
        /// <summary>
        /// Wandelt einen UNC Pfad (\\server\freigabe\...) in den Pfad unter dem Laufwerk, das diese Freigabe verbindet.
        /// </summary>
        /// <param name="sP_Pfad">Pfad</param>
        /// <returns>Pfad mit Laufwerksbuchstaben, sonst der Pfad unverändert</returns>
        public static string mapUncToDrive(string sP_Pfad)
        {
            if (sP_Pfad != null && sP_Pfad.StartsWith(@"\\"))
            {
                // Zeilen von "net use": Status  Lokal  Remote  Netzwerk
                foreach (string sL_Zeile in new CNet().MapNetworkDriveShow().Split('\n'))
                {
                    string[] sL_Teile = sL_Zeile.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    int nL_Remote = Array.FindIndex(sL_Teile, s => s.StartsWith(@"\\"));
                    if (nL_Remote > 0 && sL_Teile[nL_Remote - 1].EndsWith(":"))
                    {
                        string sL_Remote = sL_Teile[nL_Remote].TrimEnd('\\');
                        if (sP_Pfad.StartsWith(sL_Remote, StringComparison.OrdinalIgnoreCase)
                            && (sP_Pfad.Length == sL_Remote.Length || sP_Pfad[sL_Remote.Length] == '\\'))
                        {
                            return sL_Teile[nL_Remote - 1] + sP_Pfad.Substring(sL_Remote.Length);
                        }
                    }
                }
            }
            return sP_Pfad;
        }

        /// <summary>
        /// Löscht alle Unterverzeichnisse, die Dateien im Verzeichnis bleiben erhalten
        /// </summary>
        /// <param name="sP_Verzeichnis">Verzeichnis</param>
        /// <returns>true wenn alle Unterverzeichnisse gelöscht wurden</returns>
        public static bool DeleteOnlySubfolders(string sP_Verzeichnis)
        {
            bool bL_Return = true;
            try
            {
                foreach (string sL_Verzeichnis in Directory.GetDirectories(sP_Verzeichnis))
                {
                    Directory.Delete(sL_Verzeichnis, true);
                }
            }
            catch (Exception ex)
            {
                new CLog().Write("DeleteOnlySubfolders", sP_Verzeichnis + " " + ex.Message);
                bL_Return = false;
            }
            return bL_Return;
        }
    }
}
