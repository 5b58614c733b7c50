/*
 * Collects the patch files waiting in a patch folder, decides which should replace files in a
 * target folder, and swaps them in with a way to roll back. Init looks at the files in each
 * immediate subfolder of PatchDir and in their subfolders. It compares each file's timestamp with
 * the target copy and fills the parallel arrays sG_FileArray and sG_FileStatus through AddFile.
 * Patch calls CanCopy, which renames each existing target to a "#cop" backup, then moves the patch
 * files into place and deletes the backups only if every move worked. Init must run before CanCopy
 * or Patch, because it assigns the log both write to; errors are reported through ErrorFkt and
 * Error.
 */
using System;
using System.IO;

namespace Patcher
{
    class CMeldadorFile
    {
        /// <summary>
        /// Name of the method that recorded the last error; paired with sG_Error.
        /// </summary>
        string sG_ErrorFkt = "";
        string sG_Error = "";
        /// <summary>
        /// The default source folder is the current directory, and the default target is its parent
        /// folder ("..").
        /// </summary>
        string sG_PatchDir = System.Environment.CurrentDirectory;
        string sG_CopyDir = System.Environment.CurrentDirectory + "\\..";

        /// <summary>
        /// Capacity of the file list; AddFile refuses further names once 2000 are stored.
        /// </summary>
        const int MAXFILE = 2000;
        /// <summary>
        /// Relative paths such as "bin\a.dll", filled from index 0; unused slots stay null, and the
        /// loops over the array rely on that.
        /// </summary>
        public string[] sG_FileArray    = new string[MAXFILE];
        /// <summary>
        /// Status text for the file at the same index in sG_FileArray; AddFile sets it to "" and
        /// ChangeStatus updates it.
        /// </summary>
        public string[] sG_FileStatus   = new string[MAXFILE];

        /// <summary>
        /// Number of filled slots; it is never reset, so repeated Init calls append to the same
        /// list.
        /// </summary>
        int nG_Index = 0;
        /// <summary>
        /// When set, Init treats every file as needing a patch, as if bP_PatchAll were true.
        /// </summary>
        bool bG_IgnoreDateTime;

        /// <summary>
        /// Assigned only by Init.
        /// </summary>
        CLog clLog;

        public CMeldadorFile()
        {
        }

        /// <summary>
        /// Overrides both default folders; Init must still be called to fill the list.
        /// </summary>
        public CMeldadorFile(string sP_PatchDir, string sP_CopyDir)
        {
            this.PatchDir = sP_PatchDir;
            this.CopyDir = sP_CopyDir;
        }

        #region Properties

        public string ErrorFkt
        {
            set { this.sG_ErrorFkt = value; }
            get { return this.sG_ErrorFkt; }
        }

        public string Error
        {
            set { this.sG_Error = value; }
            get { return this.sG_Error; }
        }

        public string PatchDir
        {
            set { this.sG_PatchDir = value; }
            get { return this.sG_PatchDir; }
        }

        public string CopyDir
        {
            set { this.sG_CopyDir = value; }
            get { return this.sG_CopyDir; }
        }

        public bool IgnoreDateTime
        {
            set { this.bG_IgnoreDateTime = value; }
            get { return this.bG_IgnoreDateTime; }
        }

        #endregion Properties

        #region Public Methoden
        /// <summary>
        /// fügt einen Filenamen zur Liste hinzu
        /// </summary>
        /// <param name="sP_File">Der hinzuzufügende Dateiname</param>
        /// <returns>False Liste ist voll</returns>
        public bool AddFile(string sP_File)
        {
            bool bL_rtn = true;
            // Names beginning with "MeldadorMove" are skipped but still return true, so false
            // means only that MAXFILE names are already stored; duplicates are not checked.
            if (!sP_File.StartsWith("MeldadorMove"))
            {
                if (nG_Index < MAXFILE)
                {
                    sG_FileArray[nG_Index] = sP_File;
                    sG_FileStatus[nG_Index] = "";
                    nG_Index++;
                }
                else
                {
                    bL_rtn = false;
                }
            }
            return bL_rtn;
        }

        /// <summary>
        /// Status der Datei ändern
        /// </summary>
        /// <param name="sP_File"></param>
        /// <param name="sP_Status"></param>
        /// <returns></returns>
        public bool ChangeStatus(string sP_File, string sP_Status)
        {
            bool bL_rtn = false;
            int nL_idx = 0;

            // Linear search from index 0 that stops at the first null slot, the end of the filled
            // part. Only the first matching name gets the status, and the result is false when the
            // name was never added.
            foreach (string sL_File in sG_FileArray)
            {
                if (sL_File == null) break;
                if (sL_File == sP_File)
                {
                    // nL_idx counts the same entries as the foreach, so it is the index of the
                    // matching name.
                    sG_FileStatus[nL_idx] = sP_Status;
                    bL_rtn = true;
                    break;
                }
                nL_idx++;
            }

            return bL_rtn;
        }
        /// <summary>
        /// Initialisiert alle Patchdateien im Verzeichnis sG_Patchdir.
        /// </summary>
        /// <param name="clP_Log">Logging</param>
        /// <param name="bP_PatchAll">Patche Datei egal wie das Datum lautet</param>
        /// <returns>0 OK nicht 0 Anzahl Patchdateien</returns>
        public int Init(CLog clP_Log, bool bP_PatchAll)
        {

            try
            {
                this.clLog = clP_Log;

                bool bL_Rtn = false;
                // IgnoreDateTime set on the object overrides a false bP_PatchAll.
                bP_PatchAll |= this.IgnoreDateTime;

                clLog.Write("Init", string.Format("PatchDir {0} CopyDir {1}", this.PatchDir, this.CopyDir));


                // Directory mit den Patchdateien zum lesen öffnen
                DirectoryInfo dirInfo = new DirectoryInfo(this.PatchDir);

                // Alle Files im PatchDirectory und in Unterdirectorys in die Liste aufnehmen
                System.Collections.ArrayList arFileList = new System.Collections.ArrayList(dirInfo.GetFileSystemInfos());
                // Only the direct contents of PatchDir are listed here; subfolders are opened by
                // hand below, so files more than two folder levels deep are never considered.
                foreach (FileSystemInfo fi in arFileList)
                {
                    if (fi is DirectoryInfo)
                    {
                        DirectoryInfo subdir = new DirectoryInfo(this.PatchDir + "\\" + fi.Name);
                        System.Collections.ArrayList arFileList1 = new System.Collections.ArrayList(subdir.GetFileSystemInfos());
                        foreach (FileSystemInfo fi1 in arFileList1)
                        {
                            if (fi1 is FileInfo)
                            {
                                FileInfo fiPatchFile = new FileInfo(subdir + "\\" + fi1.Name);

                                bL_Rtn = false;
                                // Without bP_PatchAll a file is listed only when its target is
                                // missing or older.
                                if (!bP_PatchAll)
                                {
                                    // Ziel CopyDir + "//" + Name ist offen
                                    if (System.IO.File.Exists(CopyDir + "\\" + fi.Name + "\\" + fi1.Name))
                                    {
                                        FileInfo fiCopyFile = new FileInfo(CopyDir + "\\" + fi.Name + "\\" + fi1.Name);

                                        // Überprüfen ob die Patchdatei, jünger ist als die Zieldatei
                                        int nL_Compare = CompareTo(fiCopyFile.LastWriteTime, fiPatchFile.LastWriteTime);
                                        // Example: a target written at 10:00:03 and a patch at
                                        // 10:00:05 give -1, so the file is listed; times that
                                        // differ only in milliseconds give 0.
                                        bL_Rtn = (nL_Compare < 0 ? true : false);
                                        if (!bL_Rtn)
                                        {
                                            string sL_Log = string.Format("Aktuell: {0} / {1:G} Patch: {2} / {3:G} ", fiCopyFile.DirectoryName + "\\" + fiCopyFile.Name,
                              fiCopyFile.LastWriteTime, fiPatchFile.DirectoryName + "\\" + fiPatchFile.Name, fiPatchFile.LastWriteTime);

                                            // When the target is newer, the patch file stays in
                                            // the patch folder but is not listed.
                                            if (nL_Compare > 0)
                                            {
                                                clLog.Write("Patch I", sL_Log + fi.Name + "\\" + fi1.Name + " Zieldatei ist neuer als Patchdatei - kein Austausch");
                                            }
                                            else
                                            {
                                                clLog.Write("Patch II", sL_Log + fi.Name + "\\" + fi1.Name + " Zieldatei identisch mit der Patchdatei - kein Austausch/ Datei löschen");
                                                // When the target has the same time to the second,
                                                // the patch file is deleted from the patch folder
                                                // and not listed.
                                                System.IO.File.Delete(subdir + "\\" + fi1.Name);
                                            }

                                        }
                                        else
                                        {
                                            clLog.Write("Patch", 
                                              "Original " + fi1.Name + " Datum(" + fiCopyFile.LastWriteTime.ToString () + ") Patchdatei Datum (" +                                              fiPatchFile.LastWriteTime.ToString () + ")");
                                        }
                                    }
                                    else
                                    {
                                        // Ziel CopyDir + "//" + Name ist nicht offen
                                        //Filename sichern und nachher auswerten.
                                        bL_Rtn = true;
                                    }
                                }
                                else
                                {
                                    clLog.Write("Patch", "ParchAll ist an Datei wird kopiert:" + fi1.Name);
                                    // Under PatchAll every file is listed, whatever the target's
                                    // state.
                                    bL_Rtn = true;
                                }
                                if (bL_Rtn)
                                {
                                    // Stored relative to both folders, for example "bin\a.dll", so
                                    // CanCopy and Patch can prefix either PatchDir or CopyDir.
                                    AddFile(fi.Name + "\\" + fi1.Name);
                                    clLog.Write("Patch", "I Kopiere Datei " + fi.Name + "\\" + fi1.Name);
                                }

                            }
                            else if (fi1 is DirectoryInfo)
                            {
                                DirectoryInfo subdir1 = new DirectoryInfo(this.PatchDir + "\\" + fi.Name + "\\" + fi1.Name);
                                System.Collections.ArrayList arFileList2 = new System.Collections.ArrayList(subdir1.GetFileSystemInfos());
                                foreach (FileSystemInfo fi2 in arFileList2)
                                {
                                    if (fi2 is FileInfo)
                                    {
                                        string sL_LongName = subdir1 + "\\" + fi2.Name;
                                        FileInfo fiPatchFile = new FileInfo(sL_LongName);

                                        bL_Rtn = false;
                                        if (!bP_PatchAll)
                                        {
                                            // Ziel CopyDir + "//" + Name ist offen
                                            if (System.IO.File.Exists(CopyDir + "\\" + fi.Name + "\\" + fi1.Name + "\\" + fi2.Name))
                                            {
                                                FileInfo fiCopyFile = new FileInfo(CopyDir + "\\" + fi.Name + "\\" + fi1.Name + "\\" + fi2.Name);

                                                // Überprüfen ob die Patchdatei, jünger ist als die Zieldatei
                                                int nL_Compare = CompareTo(fiCopyFile.LastWriteTime, fiPatchFile.LastWriteTime);
                                                bL_Rtn = (nL_Compare < 0 ? true : false);

                                                if (!bL_Rtn)
                                                {
                                                    string sL_Log = string.Format("Aktuell: {0} / {1:G} Patch: {2} / {3:G} ", fiCopyFile.DirectoryName + "\\" + fiCopyFile.Name,
                                      fiCopyFile.LastWriteTime, fiPatchFile.DirectoryName + "\\" + fiPatchFile.Name, fiPatchFile.LastWriteTime);

                                                    if (nL_Compare > 0)
                                                    {
                                                        clLog.Write("Patch III", sL_Log + fi1.Name + "\\" + fi2.Name + " Zieldatei ist neuer als Patchdatei - kein Austausch");
                                                    }
                                                    else
                                                    {
                                                        clLog.Write("Patch IV", sL_Log + fi1.Name + "\\" + fi2.Name + " Zieldatei identisch mit der Patchdatei - kein Austausch / Datei löschen");
                                                        System.IO.File.Delete(sL_LongName);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Ziel CopyDir + "//" + Name ist nicht offen
                                                if (!System.IO.Directory.Exists(CopyDir + "\\" + fi.Name + "\\" + fi1.Name))
                                                {
                                                    // When the target is missing, its folder is created
                                                    // now, so the later File.Move into it has a parent
                                                    // directory.
                                                    System.IO.Directory.CreateDirectory(CopyDir + "\\" + fi.Name + "\\" + fi1.Name);
                                                }

                                                //Filename sichern und nachher auswerten.
                                                bL_Rtn = true;
                                            }
                                        }
                                        else
                                        {
                                            clLog.Write("Patch", "ParchAll ist an Datei wird kopiert:" + fi1.Name);
                                            bL_Rtn = true;
                                        }
                                        if (bL_Rtn)
                                        {
                                            AddFile(fi.Name + "\\" + fi1.Name + "\\" + fi2.Name);
                                            clLog.Write("Patch", "II Kopiere Datei " + fi.Name + "\\" + fi1.Name + "\\" + fi2.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A file lying directly in PatchDir is listed only when the directory part
                        // of its full path differs, as a string, from dirInfo.FullName, for
                        // example when PatchDir ends with a backslash.
                        if (Path.GetDirectoryName(fi.FullName) != dirInfo.FullName)
                        {
                            AddFile(fi.Name);
                        }
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // Any exception stops the scan at that point; files listed before it stay in the
                // list.
                this.ErrorFkt = "Init";
                this.Error = ex.Message;
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                this.ErrorFkt = "Init";
                this.Error = ex.Message;
            }
            catch (IOException ex)
            {
                this.ErrorFkt = "Init";
                this.Error = ex.Message;
            }
            catch (NotSupportedException ex)
            {
                this.ErrorFkt = "Init";
                this.Error = ex.Message;
            }
            catch (UnauthorizedAccessException ex)
            {
                this.ErrorFkt = "Init";
                this.Error = ex.Message;
            }
            catch (Exception ex)
            {
                this.ErrorFkt = "Init";
                this.Error = ex.Message;

            }
            // Number of listed files; 0 when nothing needs patching.
            return nG_Index;
        }
        /// <summary>
        /// Original Dateien umbenennen
        /// </summary>
        /// <returns></returns>
        public bool CanCopy()
        {
            // Stays true unless a rename fails.
            bool bL_Rtn = true;
            string sL_FileName = "";

            try
            {
                // Walks all MAXFILE slots; for a null slot the path is CopyDir + "\\", which is
                // not a file, so empty slots are passed over.
                foreach (string sL_File in this.sG_FileArray)
                {
                    // Remembers the current name so that the rollback below knows where to stop.
                    sL_FileName = sL_File;

                    string sL_FilenameOld = this.CopyDir + "\\" + sL_File;

                    // Only targets that already exist get a backup; new files have nothing to move
                    // aside.
                    if (System.IO.File.Exists(sL_FilenameOld))
                    {
                        string sL_FilenameNeu = this.CopyDir + "\\" + sL_File + "#cop";
                        try
                        {
                            // A backup left from an earlier run is removed first, because
                            // File.Move will not overwrite it; a read-only flag would block the
                            // delete.
                            if (System.IO.File.Exists(sL_FilenameNeu))
                            {
                                //NURLESEN Attribut entfernen wenn die Datei Archiviert sein soll!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                                FileInfo fiL_File = new FileInfo(sL_FilenameNeu);
                                if ((fiL_File.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    // Clears exactly the ReadOnly bit, which the check above has
                                    // shown is set.
                                    fiL_File.Attributes -= FileAttributes.ReadOnly;
                                }

                                System.IO.File.Delete(sL_FilenameNeu);
                            }
                            clLog.Write("CanCopy", string.Format("File.Move({0}, {1})", sL_FilenameOld, sL_FilenameNeu));
                            // Example: with CopyDir "C:\App" and entry "bin\a.dll",
                            // C:\App\bin\a.dll is renamed to C:\App\bin\a.dll#cop.
                            System.IO.File.Move(sL_FilenameOld, sL_FilenameNeu);
                            this.ChangeStatus(sL_File, "Originalfile: umbenannt");
                        }
                        catch (System.Exception ex)
                        {
                            this.ChangeStatus(sL_File, "Originalfile: kann nicht ausgetauscht werden (" + ex.Message + ")");
                            bL_Rtn = false;
                            this.ErrorFkt = "CanCopy";
                            this.Error = ex.Message;
                            // The first failed rename stops the loop; later files keep their
                            // original names.
                            break;
                        }
                    }
                }

                // Rollback: each backup made before the failed file is moved back to its original
                // name.
                if (!bL_Rtn)
                {
                    foreach (string sL_File in this.sG_FileArray)
                    {
                        // Stops at the name that failed; with the list a, b, c and a failure at b,
                        // only a is restored.
                        if (sL_FileName == sL_File) break;
                        string sL_FilenameOld = this.CopyDir + "\\" + sL_File;
                        string sL_FilenameNeu = this.CopyDir + "\\" + sL_File + "#cop";
                        if (System.IO.File.Exists(sL_FilenameNeu))
                        {
                            try
                            {
                                System.IO.File.Move(sL_FilenameNeu, sL_FilenameOld);
                                this.ChangeStatus(sL_File, "Originalfile: nicht ausgetauscht");
                            }
                            catch (Exception ex)
                            {
                                this.ErrorFkt = "CanCopy";
                                this.Error = ex.Message;
                                // A failed restore is recorded, but the loop continues with the
                                // remaining files.
                                bL_Rtn = false;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                this.ErrorFkt = "CanCopy";
                this.Error = ex.Message;
            }

            // false means nothing should be patched, with ErrorFkt set to "CanCopy".
            return bL_Rtn;
        }
        /// <summary>
        /// CompareTo Werte Millisekunden rausfiltern und vergleichen
        /// </summary>
        /// <param name="dtP_Datei1"></param>
        /// <param name="dtP_Datei2"></param>
        /// <returns></returns>
        private int CompareTo(System.DateTime dtP_Datei1, System.DateTime dtP_Datei2)
        {
            // Same second-precision comparison as in CCrusher: each value is rebuilt down to whole
            // seconds, so differences under one second compare as 0.
            System.DateTime dtL_Datei1 = new System.DateTime(dtP_Datei1.Year, dtP_Datei1.Month, dtP_Datei1.Day, dtP_Datei1.Hour, dtP_Datei1.Minute, dtP_Datei1.Second, System.DateTimeKind.Local);
            System.DateTime dtL_Datei2 = new System.DateTime(dtP_Datei2.Year, dtP_Datei2.Month, dtP_Datei2.Day, dtP_Datei2.Hour, dtP_Datei2.Minute, dtP_Datei2.Second, System.DateTimeKind.Local);
            dtL_Datei1 = dtL_Datei1.AddMilliseconds(dtL_Datei1.Millisecond * -1);
            dtL_Datei2 = dtL_Datei2.AddMilliseconds(dtL_Datei2.Millisecond * -1);

            return dtL_Datei1.CompareTo(dtL_Datei2);
        }
        /// <summary>
        /// Swaps every listed patch file into CopyDir: CanCopy first moves the existing targets
        /// aside, then each file is moved, and the backups are deleted only if no step failed.
        /// </summary>
        public bool Patch()
        {
            bool bL_Rtn = true;
            try
            {
                // Nothing is moved unless every existing target could be renamed to its backup.
                if (this.CanCopy())
                {
                    foreach (string sL_File in this.sG_FileArray)
                    {
                        string sL_PatchFile = this.PatchDir + "\\" + sL_File;
                        string sL_CopyFile = this.CopyDir + "\\" + sL_File;

                        // Listed names with no file in PatchDir are skipped.
                        if (System.IO.File.Exists(sL_PatchFile))
                        {
                            clLog.Write("Patch", "sL_PatchFile = " + sL_PatchFile + " CopyFile = " + sL_CopyFile);
                            try
                            {
                                clLog.Write("Patch", string.Format("File.Move({0}, {1})", sL_PatchFile, sL_CopyFile));
                                // File.Move does not overwrite, which is why the target had to be
                                // renamed first; the patch file leaves the patch folder.
                                System.IO.File.Move(sL_PatchFile, sL_CopyFile);
                                this.ChangeStatus(sL_File, "Originalfile: durch " + sL_File + " ersetzt");
                            }
                            catch (Exception ex)
                            {
                                clLog.Write("Patch", "Kopieren fehlgeschlagen");
                                this.ErrorFkt = "Patch";
                                this.Error = ex.Message;
                                bL_Rtn = false;
                                // umbenanntes Original zurückholen, sonst fehlt die Datei der Anwendung
                                if (System.IO.File.Exists(sL_CopyFile + "#cop") && !System.IO.File.Exists(sL_CopyFile))
                                {
                                    System.IO.File.Move(sL_CopyFile + "#cop", sL_CopyFile);
                                    this.ChangeStatus(sL_File, "Originalfile: nicht ausgetauscht");
                                }
                            }
                        }
                    }
                    // If any move failed, all backups are kept, so the originals of the other
                    // files stay available under "#cop".
                    if (bL_Rtn)
                    {
                        foreach (string sL_File in this.sG_FileArray)
                        {
                            string sL_CopyFile = this.CopyDir + "\\" + sL_File + "#cop";
                            if (System.IO.File.Exists(sL_CopyFile))
                            {
                                try
                                {
                                    // A failed delete marks the whole call false even though all
                                    // files were swapped.
                                    System.IO.File.Delete(sL_CopyFile);
                                }
                                catch (Exception ex)
                                {
                                    this.ErrorFkt = "Patch";
                                    this.Error = ex.Message;
                                    bL_Rtn = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    bL_Rtn = false;
                }
            }
            catch (Exception ex)
            {
                // Reached, for example, when the restore move in the catch above throws.
                bL_Rtn = false;
                this.ErrorFkt = "Patch";
                this.Error = ex.Message;
            }
            return bL_Rtn;
        }
        #endregion
    }
}
