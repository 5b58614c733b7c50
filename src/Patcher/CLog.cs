/*
 * Writes a plain-text log named Patcher.log in the process's current directory, opening and
 * closing the file on each write. The constructor moves the log to Patcher.bak once it exceeds
 * MAXFILESIZE bytes, so at most one older log is kept. Write produces timestamped lines, while
 * WriteAppend continues the current line. Write errors are shown in a message box rather than
 * thrown.
 */
using System.Windows.Forms;
using System;
using System.IO;

namespace Patcher
{
    class CLog
    {
        private const string MODUL = "Patcher";
        /// <summary>
        /// Size limit in bytes, checked only when a CLog is constructed; the log can grow past it
        /// until the next instance is created.
        /// </summary>
        const long MAXFILESIZE = 1000000;
        public CLog()
        {
            //Backup log anlegen wenn zu groß
            if (System.IO.File.Exists(this.LogFileName))
            {
                System.IO.FileInfo fiL_Log = new FileInfo(this.LogFileName);
                if (fiL_Log.Length > CLog.MAXFILESIZE)
                {
                    // File.Move fails if the target already exists, so the old backup is deleted
                    // first.
                    if (System.IO.File.Exists(this.LogBakFileName))
                    {
                        System.IO.File.Delete(this.LogBakFileName);
                    }
                    System.IO.File.Move(this.LogFileName, this.LogBakFileName);
                }
            }
        }

        public void WriteAppend(string sP_Funktion, string sP_Zusatztext)
        {
            // Appends " function text" to the current line, with no timestamp and no line break.
            this.WriteBasis(sP_Funktion, sP_Zusatztext, true, false);
        }
        public void Write(string sP_Funktion, string sP_Zusatztext)
        {
            // Writes one full line that starts with the timestamp.
            this.WriteBasis(sP_Funktion, sP_Zusatztext, false, true);
        }
        public void Write(string sP_Funktion, string sP_Zusatztext, bool bP_NoLF)
        {
            // With bP_NoLF true this behaves like WriteAppend, because the timestamp is printed
            // only in the line-ending form.
            this.WriteBasis(sP_Funktion, sP_Zusatztext, bP_NoLF, true);
        }

        public string LogFileName
        {
            get { return CLog.MODUL + ".log"; }
        }

        public string LogBakFileName
        {
            get { return CLog.MODUL + ".bak"; }
        }

        /// <summary>
        /// Opens the log in append mode, or creates it when missing, writes one record and closes
        /// it again, so no handle stays open between calls.
        /// </summary>
        public void WriteBasis(string sP_Funktion, string sP_Zusatztext, bool bP_NoLF, bool bP_MitZeit)
        {
            StreamWriter srWriter;
            DateTime dtDatum = DateTime.Now;
            string sL_Zeit = "";
            if (LogFileName != "")
            {
                try
                {
                    if (!File.Exists(this.LogFileName))
                    {
                        srWriter = File.CreateText(this.LogFileName);
                    }
                    else
                    {
                        srWriter = new StreamWriter(this.LogFileName, true);
                    }

                    if (bP_MitZeit)
                    {
                        // Day first, with a 24-hour clock.
                        sL_Zeit = dtDatum.ToString("dd.MM.yyyy HH:mm:ss");
                    }
                    if (bP_NoLF)
                    {
                        // The leading space separates the new text from what is already on the
                        // line.
                        srWriter.Write(" {0} {1}", sP_Funktion, sP_Zusatztext);
                    }
                    else
                    {
                        // With bP_MitZeit false, sL_Zeit stays empty and the line starts with a
                        // space.
                        srWriter.WriteLine("{0} {1} {2}", sL_Zeit, sP_Funktion, sP_Zusatztext);
                    }
                    srWriter.Close();
                }
                catch (UnauthorizedAccessException ex)
                {
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName +
                      " ist schreibgeschützt:" + ex.Message);
                }
                catch (DirectoryNotFoundException ex)
                {
                    // DirectoryNotFoundException and PathTooLongException derive from IOException,
                    // so they must be caught before the general IOException handler.
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName +
                      " ist ungültig" + ex.Message);
                }
                catch (ArgumentException ex)
                {
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName +
                      " ist eine leere Zeichenfolge " +
                      "oder enthält den Namen eines Systemgeräts " + ex.Message);
                }
                catch (PathTooLongException ex)
                {
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName +
                      " ist ungültig" + ex.Message);
                }
                catch (IOException ex)
                {
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName +
                      " enthält eine falsche oder ungültige Syntax für den Dateinamen, " +
                      "Verzeichnisnamen oder die Datenträgerbezeichnung" + ex.Message);
                }
                catch (System.Security.SecurityException ex)
                {
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName +
                      " Der Aufrufer verfügt nicht über die erforderliche Berechtigung" +
                      ex.Message);
                }
                catch (Exception ex)
                {
                    // Every other exception ends here, so a failed write never propagates to the
                    // caller.
                    MessageBox.Show("CLog.Write Exception: " + this.LogFileName + " " +
                      ex.Message.ToString());
                }
            }
        }
    }
}
