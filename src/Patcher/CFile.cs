/*
 * Checks whether a directory exists and whether its access-control information can be read,
 * reporting failures through two string properties instead of exceptions. Each call of
 * DirectoryExists first clears ErrorString and ExceptionString, so they describe only the latest
 * call.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Patcher
{
    class CFile
    {
        /// <summary>
        /// Readable error text; it stays empty when the last check raised none of the handled
        /// exceptions.
        /// </summary>
        private string sG_Error = "";
        private string sG_Exception = "";

        private void ResetVars()
        {
            this.ErrorString = "";
            this.ExceptionString = "";
        }

        public CFile()
        {
        }

        public string ErrorString
        {
            get { return sG_Error; }
            set { sG_Error = value; }
        }

        public string ExceptionString
        {
            get { return sG_Exception; }
            set { sG_Exception = value; }
        }


        /// <summary>
        /// Überprüft ob ein Directory Exieriert und Lese Berechtigung hat.
        /// </summary>
        /// <param name="sP_Path">Verzeichmis welches Überprüft werden soll</param>
        /// <returns>true wenn es Zugriff auf das Verzeichnis gibt</returns>
        public bool DirectoryExists(string sP_Path)
        {
            ResetVars();
            bool bL_Rtn = false;
            try
            {
                // Directory.Exists returns false rather than throwing for a null, empty or
                // inaccessible path, so the result is then false with no error text.
                if (Directory.Exists(sP_Path) == true)
                {
                    // Reading the access control throws for a folder the caller may not inspect;
                    // those cases land in the catch blocks and the result stays false.
                    if (Directory.GetAccessControl(sP_Path) != null)
                    {
                        bL_Rtn = true;
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                this.ErrorString = String.Format("CheckPath: {0} / Der path-Parameter ist NULL", sP_Path);
                this.ExceptionString = ex.Message;

            }
            catch (IOException ex)
            {
                this.ErrorString = String.Format("CheckPath: {0} / E/A-Fehler beim Öffnen des Verzeichnisses", sP_Path);
                this.ExceptionString = ex.Message;
            }
            catch (PlatformNotSupportedException ex)
            {
                this.ErrorString = String.Format("CheckPath: {0} / Das aktuelle Betriebssystem ist nicht Microsoft Windows 2000 oder höher", sP_Path);
                this.ExceptionString = ex.Message;
            }
            catch (UnauthorizedAccessException ex)
            {
                this.ErrorString = String.Format("CheckPath: {0} / Der path-Parameter hat ein schreibgeschütztes Verzeichnis angegeben oder dieser Vorgang wird von der aktuellen Plattform nicht unterstützt oder der Aufrufer verfügt nicht über die erforderliche Berechtigung", sP_Path);
                this.ExceptionString = ex.Message;
            }
            // Returns false whenever an exception was handled; exceptions of types other than the
            // four caught reach the caller.
            return bL_Rtn;
        }
    }
}
