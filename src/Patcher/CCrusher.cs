/*
 * Unpacks an archive through the native crush32 library and merges the unpacked files into an
 * installation folder. Entpacken calls the library in a fixed order: cxInit, cxOpenArchive,
 * cxExtract, cxProcessArchive, then cxCloseArchive and cxCleanup. It keeps the last status code in
 * nG_Rtn so that GetError can turn it into text. CheckAndCopy then walks the "temp" subfolder of a
 * destination, moves new files across, overwrites older ones and deletes the temp folder. The file
 * comparison uses CompareTo, which compares timestamps to whole seconds.
 */
using System.Runtime.InteropServices;

namespace Patcher
{
    class CCrusher
    {
        /// <summary>
        /// Last status code stored by Entpacken (0 or a negative CX_ value); GetError uses its
        /// absolute value as an index, so before any call it reads as entry 0.
        /// </summary>
        int nG_Rtn;
      
        const int F_READ = 0x01;
        /// <summary>
        /// Status codes returned by the library calls: 0 is success, errors are negative, and their
        /// absolute value is the index into sG_ERROR.
        /// </summary>
        const int CX_SUCCESS = 0;
        const int CX_ERROR = -1;
        const int CX_BADMEM = -3;
        const int CX_NOEXIST = -4;
        const int CX_BADARCHIVE = -5;
        const int CX_BADHEADER = -6;
        const int CX_BADCRC = -7;
        const int CX_BADFILE = -8;
        const int CX_NEWER_VERSION = -9;
        const int CX_EOA = -10;
        const int CX_BUSY = -11;
        const int CX_FREAD = -12;
        const int CX_FWRITE = -13;
        const int CX_BADARG = -14;
        const int CX_BADTEMP = -15;
        const int CX_UNCOMPRESSABLE = -16;
        const int CX_HANDLE_LIMIT = -17;
        const int CX_FLOPPY_WP = -18;
        const int CX_FLOPPY_DRIVE = -19;
        const int CX_FLOPPY_MEDIA = -20;
        const int CX_FLOPPY_RESET = -21;
        const int CX_FLOPPY_TRACK = -22;
        const int CX_FLOPPY_VERIFY = -23;
        const int CX_FLOPPY_NOT_READY = -24;
        const int CX_FLOPPY_BOOT = -25;
        const int CX_FLOPPY_FAT = -26;
        const int CX_FLOPPY_ROOT = -27;
        const int CX_FLOPPY_SYSTEM = -28;
        const int CX_ENCRYPTED = -29;
        const int CX_CANCELED = -30;
        const int CX_DISK_FULL = -31;
        const int CX_NOT_SUPPORTED = -32;
        const int CX_INSUFFICIENT_DISK_SPACE = -33;
      
        // cxOpenArchive file flags
        const int CX_PATHS = 0x0001;
        /// <summary>
        /// Bit flags for cxOpenArchive, combined with OR; Entpacken passes CX_PATHS | CX_READONLY,
        /// that is 0x0001 | 0x0010 = 0x0011.
        /// </summary>
        const int CX_BUFFERIO = 0x0002;
        const int CX_USE_EMS = 0x0004;
        const int CX_XLAT = 0x0008;
        const int CX_READONLY = 0x0010;
      
        /// <summary>
        /// Each import returns a short status compared against the CX_ codes; string arguments are
        /// marshalled as ANSI, the default when DllImport names no CharSet.
        /// </summary>
        [DllImport("crush32.dll")]
        public static extern short cxInit();

        [DllImport("crush32.dll")]
        public static extern short cxCleanup();

        [DllImport("crush32.dll")]
        public static extern short cxExtract(string sP_Filename, string sP_Dest);

        [DllImport("crush32.dll")]
        public static extern short cxOpenArchive(string sP_Name, uint nP_Mode);

        [DllImport("crush32.dll")]
        public static extern short cxProcessArchive();

        [DllImport("crush32.dll")]
        public static extern short cxCloseArchive();

        [DllImport("crush32.dll")]
        public static extern short cxTempPath(string sP_Path);

        /// <summary>
        /// Messages indexed by the absolute status code: 34 entries covering 0 through -33.
        /// Example: cxOpenArchive returning CX_NOEXIST (-4) gives index 4, "file does not exist".
        /// </summary>
        private string[] sG_ERROR = new string[]  {
            "no errors - successful operation" ,
            "general-purpose error return code" ,
            "unknown error" , // -2 ist kein CX_ Code: Index = Betrag des Rückgabewerts
            "memory allocation error" ,
            "file does not exist" ,
            "file is not an archive or is corrupt" ,
            "archive/file header area is corrupt" ,
            "CRC-32 error" ,
            "bad file handle" ,
            "archive is of newer version" ,
            "end of archive" ,
            "another archive is currently open" ,
            "file read error" ,
            "file write error" ,
            "bad argument" ,
            "unable to create temporary file" ,
            "buffer is uncompressable",
            "max number of file handles exceeded" ,
            "floppy is write protected" ,
            "bad or invalid floppy drive" ,
            "bad or invalid floppy media" ,
            "unable to reset disk controller" ,
            "unable to format track" ,
            "unable to verify track" ,
            "floppy drive not responding" ,
            "error writing boot sector" ,
            "error writing FAT tables" ,
            "error writing root directory" ,
            "error writing system files" ,
            "file is encrypted" ,
            "operation canceled by user" ,
            "disk full",
            "feature not supported or enabled" ,
            "not enough space on disk to complete operation"
        };

        /// <summary>
        /// Log supplied by the caller; every step of Entpacken is written through it.
        /// </summary>
        CLog clLog;
        public CCrusher(CLog clP_Log)
        {
            clLog = clP_Log;
        }

        /// <summary>
        /// Text for the status left by the last Entpacken call, or by a failed CheckAndCopy, which
        /// records 0.
        /// </summary>
        public string GetError
        {
            get 
            {
                return sG_ERROR[System.Math.Abs(nG_Rtn)];
            }
        }

        /// <summary>
        /// Entpacken wird ein ARQ Datei in Verzeichnis entpackt
        /// </summary>
        /// <param name="sP_Filename">Pfad und Name des Archives</param>
        /// <param name="sP_Destination">Zielverzeichnis .\temp</param>
        /// <returns>0 OK imm Fehlerfall wird sG_Error befüllt</returns>
        public int Entpacken(string sP_Filename, string sP_Destination)
        {
            // Holds the code of the last library call made, so the value that is logged, stored
            // and returned comes from the step where the chain stopped.
            int nL_Rtn = 0;
          
          
            clLog.Write("Entpacken", string.Format("sP_Filename {0} sP_Destination {1}", sP_Filename, sP_Destination));

            try
            {
                // Initialisieren
                clLog.Write("Entpacken", "cxInit");
                // cxInit must succeed before any other call; if it fails nothing else runs, and
                // neither close nor cleanup is called.
                nL_Rtn = cxInit();
                if (nL_Rtn == CX_SUCCESS)
                {
                    clLog.Write("Entpacken", "cxInit CX_SUCCESS");

                    nL_Rtn = cxOpenArchive(sP_Filename, CX_PATHS | CX_READONLY);

                    if (nL_Rtn == CX_SUCCESS)
                    {
                        clLog.Write("Entpacken", "cxOpenArchive CX_SUCCESS");
                        try
                        {
                            // "*.*" selects every entry of the archive, with sP_Destination as the
                            // target folder; cxProcessArchive runs only after this call returned
                            // CX_SUCCESS.
                            nL_Rtn = cxExtract("*.*", sP_Destination);
                            if (nL_Rtn == CX_SUCCESS)
                            {
                                clLog.Write("Entpacken", "cxExtract CX_SUCCESS");
                                // Its code becomes the method's result once extraction has been
                                // set up without error.
                                nL_Rtn = cxProcessArchive();
                                if (nL_Rtn == CX_SUCCESS)
                                {
                                    clLog.Write("Entpacken", "cxProcessArchive CX_SUCCESS");
                                }
                                else
                                {
                                    clLog.Write("Entpacken", string.Format("cxProcessArchive Error {0}", sG_ERROR[System.Math.Abs(nL_Rtn)]));
                                }
                            }
                            else
                            {
                                clLog.Write("Entpacken", string.Format("entpacken error {0}", sG_ERROR[System.Math.Abs(nL_Rtn)]));
                            }
                        } 
                        catch (System.Exception ex)
                        {
                            // The exception is logged and rethrown with the current code and its
                            // text; the outer catch receives the new exception and wraps its
                            // message a second time.
                            clLog.Write("Entpacken", "CCrusher / Extract (Error = " + nL_Rtn.ToString() + " - " + sG_ERROR[System.Math.Abs(nL_Rtn)] + ") " + ex.Message);
                            throw new System.Exception("CCrusher / Extract (Error = " + nL_Rtn.ToString() + " - " + sG_ERROR[System.Math.Abs(nL_Rtn)] + ") " + ex.Message);
                        }
                    }
                    else
                    {
                        clLog.Write("Entpacken", string.Format("cxOpenArchive fail {0}", sG_ERROR[System.Math.Abs(nL_Rtn)]));
                    }
                    //Archiv schließen
                    cxCloseArchive();
                    //crusher freigeben
                    cxCleanup();
                }
                else
                {
                    clLog.Write("Entpacken", string.Format("Init error {0}", sG_ERROR[System.Math.Abs(nL_Rtn)]));
                }
            }
            catch (System.Exception ex)
            {
                clLog.Write("Entpacken", "CCrusher / Open / Close (Error = " + nL_Rtn.ToString() + " - " + sG_ERROR[System.Math.Abs(nL_Rtn)] + ") " + ex.Message);
                // Stored so that GetError reports the code reached before the exception.
                nG_Rtn = nL_Rtn;
                throw new System.Exception("CCrusher / Open / Close (Error = " + nL_Rtn.ToString() + " - " + sG_ERROR[System.Math.Abs(nL_Rtn)] + ") " + ex.Message);
            }
            // A result of 0 means every step succeeded; a negative value is the failing step's
            // code, for example -5 when the file is not an archive.
            nG_Rtn = nL_Rtn;
            clLog.Write("Entpacken", string.Format("Return {0}", nL_Rtn));
            return nL_Rtn;
        }
       /// <summary>
        /// Überprüft die entpackten Dateien ob Sie aktueller sind und tauscht Sie gegebenfalls aus
        /// </summary>
        /// <param name="sP_Destination"></param>
        /// <returns></returns>
        public int CheckAndCopy(string sP_Destination)
        {
            int nL_rtn = 0;
            // Source folder: the "temp" subfolder of sP_Destination, whose contents are merged
            // into sP_Destination itself; the finally block deletes it.
            string sL_Verzeichnis = sP_Destination + "\\temp";

            try
            {
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(sL_Verzeichnis);
                // AllDirectories lists every file and folder at any depth under the temp folder.
                System.Collections.ArrayList arFileList = new System.Collections.ArrayList(dirInfo.GetFileSystemInfos("*", System.IO.SearchOption.AllDirectories));
                foreach (System.IO.FileSystemInfo FSI in arFileList)
                {
                    string sL_FileName = FSI.FullName;
                    // Replace strips the temp folder's full path and leaves the relative part with
                    // its leading backslash. For sP_Destination "C:\App" and an entry
                    // "C:\App\temp\bin\a.dll", the target is "C:\App" + "\\" + "\bin\a.dll".
                    sL_FileName = sP_Destination + "\\" + sL_FileName.Replace(dirInfo.FullName, "");
                    // Folders are recreated in the destination when missing; files are handled in
                    // the else branch.
                    if (FSI is System.IO.DirectoryInfo)
                    {
                        if (!System.IO.Directory.Exists(sL_FileName))
                        {
                            System.IO.Directory.CreateDirectory(sL_FileName);
                        }
                    }
                    else
                    {
                        if (System.IO.File.Exists(sL_FileName))
                        {
                            System.IO.FileInfo fiLOldFile = new System.IO.FileInfo(sL_FileName);
                            // The extracted file replaces the existing one only if it is newer by
                            // at least one whole second; otherwise the existing file stays and the
                            // extracted copy disappears with the temp folder.
                            if (CompareTo(fiLOldFile.LastWriteTime, FSI.LastWriteTime) < 0) 
                            {
                                System.IO.File.Copy(FSI.FullName, sL_FileName, true);
                            }
                        }
                        else
                        {
                            // A file with no counterpart in the destination is moved rather than
                            // copied.
                            System.IO.File.Move(FSI.FullName, sL_FileName);
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Records nL_rtn, which is 0 at this point, before rethrowing with the original
                // message.
                nG_Rtn = nL_rtn;
                throw new System.Exception("CCrusher / CheckAndCopy (Error = " + ex.Message);
            }
            finally
            {
                // Runs on success and on error, removing the temp folder and anything that was not
                // moved out of it.
                if (System.IO.Directory.Exists(sL_Verzeichnis))
                    System.IO.Directory.Delete(sL_Verzeichnis, true);
            }
            // Always 0 when reached; failures leave the method as exceptions.
            return nL_rtn;
        }
        /// <summary>
        /// CompareTo Werte Millisekunden rausfiltern und vergleichen
        /// </summary>
        /// <param name="dtP_Datei1"></param>
        /// <param name="dtP_Datei2"></param>
        /// <returns></returns>
        private int CompareTo(System.DateTime dtP_Datei1, System.DateTime dtP_Datei2)
        {
            // Each timestamp is rebuilt from its parts down to the second, which drops
            // milliseconds and ticks and marks it Local. Example: 10:15:30.900 and 10:15:30.100
            // both become 10:15:30 and compare as 0.
            System.DateTime dtL_Datei1 = new System.DateTime(dtP_Datei1.Year, dtP_Datei1.Month, dtP_Datei1.Day, dtP_Datei1.Hour, dtP_Datei1.Minute, dtP_Datei1.Second, System.DateTimeKind.Local);
            System.DateTime dtL_Datei2 = new System.DateTime(dtP_Datei2.Year, dtP_Datei2.Month, dtP_Datei2.Day, dtP_Datei2.Hour, dtP_Datei2.Minute, dtP_Datei2.Second, System.DateTimeKind.Local);
            dtL_Datei1 = dtL_Datei1.AddMilliseconds(dtL_Datei1.Millisecond * -1);
            dtL_Datei2 = dtL_Datei2.AddMilliseconds(dtL_Datei2.Millisecond * -1);

            // Negative when the first time is earlier, 0 when the two are equal to the second,
            // positive when the first is later.
            return dtL_Datei1.CompareTo(dtL_Datei2);
        }
    }
}
