using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Management;
using System.Reflection;
using System.Collections;
using System.Security.Principal;
using System.Configuration;

namespace Patcher
{
    public class Form1 : Form
    {
        delegate void SetProgressBarCallback(int nP_Akt, int nP_Max);
        /// <summary>
        /// Static so that the static helpers AdminrechteCheck, SommerzeitCheck and LogErrorlevel
        /// write to the same log as the instance methods.
        /// </summary>
        private static CLog clLog = new CLog();
        /// <summary>
        /// Process exit codes: Start's finally block picks one in /COUNT mode, and the constructor
        /// exits with ParamError on an unknown switch.
        /// </summary>
        private enum Errorlevel { NoPatch=0, PatchAvailable=1, ParamError=2, Exception=3, NoConnection=4, PageNotFound=5 }
        /// <summary>
        /// Result of one Start run. Repeat makes OnTimerStart run Start again, rebuilding the list
        /// from the XML already on disk. None marks that Start has not run yet and enables the
        /// one-time diagnostics.
        /// </summary>
        private enum StartReturn { Ok = 0, Repeat = 1, None = 3 }
        /// <summary>
        /// Indices into CtrlImagelist. The designer registers the images in this same order, 0 to
        /// 8, so the results of GetImageIndex select the matching icon.
        /// </summary>
        private const int MODUL_RENMENIX = 0;
        private const int MODUL_PROAVA = 1;
        private const int MODUL_PROCASH = 2;
        private const int MODUL_PROFIT = 3;
        private const int MODUL_PROPLAN = 4;
        private const int MODUL_PROPREIS = 5;
        private const int MODUL_PROVIS = 6;
        private const int MODUL_PROWOCHE = 7;
        private const int MODUL_SERVICE = 8;
        /// <summary>
        /// Command-line prefixes for the external packer in Entpacken_old, chosen by the archive's
        /// extension.
        /// </summary>
        private const string ARQ_ARGS = "-xsl ";
        private const string SIEBENZ_ARGS = "x -y ";
        private const string PACKER_ARQ = "arq32.exe";
        private const string PACKER_7Z = "7z.exe";
        /// <summary>
        /// Button captions. Pb_Download shows STR_INSTALL while idle and STR_CANCELINSTALL while a
        /// download chain runs; sG_OldArchiv replaces the caption when leftover archives are to be
        /// installed instead.
        /// </summary>
        private const string STR_INSTALL = "ausgewählte Patches laden und installieren";
        private const string STR_CANCELINSTALL = "Installation abbrechen";
        private string sG_OldArchiv = "vorhandene Archive installieren";
        /// <summary>
        /// Relative tail of the patcher's own folder; GetTbauVerzeichnis replaces it with bin to
        /// find the installation.
        /// </summary>
        private const string STR_PATCH_VERZ = "zusatz\\patcher";
        private const string TBHOME = "http://updates.example/";
        private const string HOT_PATCHXML = "hot_patches.xml";
        private const string HOT_PATCHVERSION = "version.txt";
        private const string HOT_PATCHEREXE = "Patcher.exe";
        private const string HOT_PATCHERGEPACKT = "Patcher.7z";
        private const bool DEFAULT_MARK_ALL = true;
        /// <summary>
        /// Both start as relative tails and become absolute only in GetTbauVerzeichnis, which
        /// prefixes the installation root; they must not be used before that call.
        /// </summary>
        private string sG_DownloadDir = "\\temp\\patch"; 
        private string sG_HomeDir = "\\zusatz\\patcher";
        /// <summary>
        /// Set in GetTbauVerzeichnis; Entpacken_old takes only its file name and looks for it in
        /// the bin folder.
        /// </summary>
        private string sG_Packer = "";
        private string sG_AktDir = "";
        private string sG_TbauVersion = "";
        private string sG_TBDir = "";
        /// <summary>
        /// Switches the extra progress and message logging; it is initialised true and not changed
        /// in this class.
        /// </summary>
        private bool bG_Log = true;
        /// <summary>
        /// Full path of the archive being fetched. GetFiles clears it before scanning, so an empty
        /// value after GetFiles returns means no checked entry was left. DownloadFileCallback2 uses
        /// that to start the final distribution.
        /// </summary>
        private string sG_AktDownloadFile = "";
        /// <summary>
        /// Set after the first unclassified WebException, so that _DownloadFile retries once
        /// through a proxy with default credentials. A successful download clears it. While it is
        /// set on entry, _DownloadFile refuses further downloads.
        /// </summary>
        private bool bG_WebException;
        /// <summary>
        /// False from the start of _DownloadFile until a synchronous download returns or the async
        /// completion callback runs. Pb_Download_Click reads it to choose between starting a new
        /// chain and cancelling the running one, and the progress timer stops once it turns true.
        /// </summary>
        private static bool bG_DownloadComplete;
        /// <summary>
        /// Share of the overall bar for each marked patch. Pb_Download_Click sets it to 90 divided
        /// by the marked count, so 4 marked entries give 22.
        /// </summary>
        private int nG_Inc;
        /// <summary>
        /// Patch count for the /COUNT exit code. The initial -1 maps to ParamError when no listing
        /// happened. _DownloadFile sets 0 before a try and 3 after a failure, and the result of
        /// FillGridView overwrites both.
        /// </summary>
        private int nG_Count = -1;
        /// <summary>
        /// Holds the last Start result, so that Start, FillGridView and Fkt_Verteilung can tell a
        /// repeat from the first run.
        /// </summary>
        private StartReturn rtnLastCall = StartReturn.None;
        /// <summary>
        /// Set only by the WebException handler in _DownloadFile and never reset in this class.
        /// Once set, they describe any failed download of the session and override the /COUNT exit
        /// code.
        /// </summary>
        private bool bG_404;
        private bool bG_NoInternet;
        /// <summary>
        /// Drives OnProzentTimerStart during asynchronous downloads; _DownloadFile starts it, and
        /// the tick handler or Fkt_Auspacken stops it.
        /// </summary>
        private System.Windows.Forms.Timer clDownloadTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Static values written by DownloadProgressCallback and read by the progress timer; the
        /// byte counts are cast from long to int.
        /// </summary>
        private static int nG_AktDownload = 0;
        private static int nG_MaxDownload = 0;
        private static int nG_ProzDownload = 0;
        private int nG_LastRow;
        /// <summary>
        /// Name the main executable is given while the lock check renames it.
        /// </summary>
        private string sG_LockRenmenixFile = "renmenixlock.exe";
        /// <summary>
        /// Value of the overall bar when GetFiles started; the timer adds the current file's share
        /// on top of it.
        /// </summary>
        private int nG_LastProzent = 0;
        private string sG_Error = "";
        private CTbCrypt clTbCrypt = new CTbCrypt();
        private System.Net.WebClient clClient;
        private bool bG_CancelDownload = false;
        /// <summary>
        /// Set by the /COUNT, /TEST and /PATCHALL switches; any other argument sets bG_ParamError.
        /// </summary>
        private bool bG_CountOnlyMode = false;
        private bool bG_TestOnlyMode = false;
        private bool bG_PatchAll = false;
        private bool bG_ParamError = false;
        /// <summary>
        /// True when the developer dialog chose the internal build environment; archives and XML
        /// are then copied from directories instead of downloaded.
        /// </summary>
        private bool bG_Entwicklung = false;
        private string sG_Pb_DownloadText = "";
        /// <summary>
        /// Upper-case extensions whose missing target file does not count as a needed patch. They
        /// must stay upper case, because FillGridView compares against ToUpper results.
        /// </summary>
        private List<string> sG_IgnoreExtension = new List<string>(new string[] { ".RLV", ".TX4", ".COL", ".7Z", ".ARQ", ".RTX" });
        /// <summary>
        /// Patch source cached by Fkt_GetHomeDir. Once it is non-empty, Start no longer offers the
        /// developer dialog, so a repeat keeps the first choice.
        /// </summary>
        private string sG_SourcePatchDir = "";

        /// <summary>
        /// Prüfung der Adminrechte
        /// </summary>
        private static void AdminrechteCheck()
        {
            // The result is only logged; nothing else in this class depends on it.
            bool IsAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            clLog.Write("AdminrechteCheck", string.Format("Sie besitzen {0}Administratorrechte", (IsAdmin ? "" : "keine ")));
        }

        /// <summary>
        /// Prüfung ob ein Patch für die Sommerzeit eingespielt werden muss
        /// </summary>
        private static void SommerzeitCheck()
        {
            // Only logs. The test looks for a German word in the daylight-time name, so the result
            // depends on the system language.
            string strDayLight = TimeZone.CurrentTimeZone.DaylightName;
            clLog.Write("SommerzeitCheck", "Die Sommerzeit ist an diesem PC " + (strDayLight.Contains("Sommerzeit") ? "AN" : "AUS"));
        }

        /// <summary>
        /// Switches are parsed first, so an unknown argument exits before any event is wired or any
        /// directory changes. Otherwise the constructor wires the WebClient handlers, pins the
        /// working directory to the executable's folder and hands the actual work to a timer.
        /// </summary>
        public Form1(string[] sP_Args)
        {
            InitializeComponent();
            CNet clNet = new CNet();
            clLog.Write("", string.Format("\r\n\r\nPatcherstart : {0:G}", System.DateTime.Now));
            CRechte.SetEnabledLinked();
            // Keeps the designer caption so that Pb_Download_Click can restore it after the
            // leftover-archive mode.
            sG_Pb_DownloadText = Pb_Download.Text;
            Fkt_CommandArgs(sP_Args);
            clLog.Write("Form1", string.Format("bG_ParamError = {0:B}", bG_ParamError));
            if( !bG_ParamError )
            {
 	            // One WebClient serves every download. Its completion handler drives the patch
 	            // chain, and its progress handler fills the static counters.
 	            clClient = new WebClient();
                clClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCallback2);
                clClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
                clDownloadTimer.Tick += new EventHandler(OnProzentTimerStart);
                // Lowercased because GetTbauVerzeichnis searches it for the lowercase patcher
                // subfolder.
                sG_AktDir = System.Environment.CurrentDirectory.ToLower();
                clLog.Write("Form1", string.Format("sGAktDir = {0}", sG_AktDir));
                // A UNC working directory is mapped to a drive path before the comparison below.
                if (sG_AktDir.StartsWith(@"\\"))
                {
                    clLog.Write("Form1", string.Format("sGAktDir {0} enthält UNC Angabe - versuche zu wandeln", sG_AktDir));
                    sG_AktDir = CDirectory.mapUncToDrive(sG_AktDir);
                    clLog.Write("Form1", string.Format("sGAktDir nach Wandlungsversuch {0}", sG_AktDir));
                }
                // If the process started in another working directory, it switches to the
                // executable's folder, and relative targets such as the one DownloadPatcher passes
                // to FileRename resolve there. AssemblyDirectory is not lowercased, so a
                // difference only in case also takes this branch, which then only sets the same
                // folder again.
                if( sG_AktDir != AssemblyDirectory )
                {
                    clLog.Write("Net use", clNet.MapNetworkDriveShow());
                    sG_AktDir = AssemblyDirectory;
                    sG_AktDir = sG_AktDir.ToLower();
                    // A failure to change the directory is shown, and start-up continues with the
                    // old working directory.
                    try
                    {
                        clLog.Write("Form1", string.Format("Directory.SetCurrentDirectory({0})", sG_AktDir));
                        System.IO.Directory.SetCurrentDirectory(sG_AktDir);
                    }
                    catch (System.IO.IOException ex)
                    {
                        MessageBoxShow(string.Format("ex1 {0}", ex.Message));
                    }
                    catch (System.ArgumentException ex)
                    {
                        MessageBoxShow(string.Format("ex2 {0}", ex.Message));
                    }
                    catch(System.Security.SecurityException ex1)
                    {
                        MessageBoxShow(string.Format("ex5 {0}", ex1.Message));
                    }
                    catch (System.Exception ex)
                    {
                        MessageBoxShow(string.Format("ex6 {0}", ex.Message));
                    }                                  
                }
                // One-shot 500 ms timer: Start runs from the message loop after the constructor
                // has returned, and OnTimerStart stops the timer on its first tick.
                System.Windows.Forms.Timer clTimer1 = new System.Windows.Forms.Timer();
                clTimer1.Tick += new EventHandler(OnTimerStart);
                clTimer1.Interval = 500; // 0.5 sec
                clTimer1.Start();
            }
            else
            {
                // An unknown switch ends the process at once with exit code 2.
                LogErrorlevel((int)Errorlevel.ParamError);
                Environment.Exit((int)Errorlevel.ParamError);
            }
        }

        public string AssemblyDirectory
        {
            get 
            {
                // Runs the assembly folder through the same UNC-to-drive mapping as the working
                // directory; every read writes a log line.
                string s = CDirectory.mapUncToDrive(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                clLog.Write("AssemblyDirectory", string.Format("Location {0}", s));
                return s;
            }
        }
        /// <summary>
        /// Überprüfen, ob die COUNT Option an den Paramere hängt
        /// </summary>
        private void Fkt_CommandArgs(string[] sP_Args)
        {
            // Switches are compared case-insensitively and may be combined: /count /Test sets both
            // modes. Any other text, including an empty string, sets bG_ParamError. With no
            // arguments, all flags stay false.
            foreach (string s in sP_Args)
            {
                if (s.ToUpper() == "/COUNT")
                {
                    bG_CountOnlyMode = true;
                }
                else if (s.ToUpper() == "/TEST")
                {
                    bG_TestOnlyMode = true;
                }
                else if (s.ToUpper() == "/PATCHALL")
                {
                    bG_PatchAll = true;
                }
                else
                {
                    bG_ParamError = true;
                }
            }

        }
        public bool CountOnlyMode
        {
            get { return bG_CountOnlyMode; }
        }
        public bool TestOnlyMode
        {
            get { return bG_TestOnlyMode; }
        }
        /// <summary>
        /// Fehlermeldung
        /// </summary>
        public string Error
        {
            get
            {
                return sG_Error;
            }
        }

        private StartReturn Start()
        {
            // Repeat is returned only when the user asked to list every patch again.
            // bL_ApplicationClose becomes the visibility of Pb_Download in the finally block;
            // paths that close the form or have nothing to offer set it false.
            StartReturn rtnP_Start = StartReturn.Ok;
            bool bL_ApplicationClose = true;
            try
            {
                bool bL_PatcherAktuell = false;
                bool bL_NewPatcher = false;
                nG_Inc = 1;           
                // Diagnostics are logged only on the first run; OnTimerStart stores each result in
                // rtnLastCall before looping.
                if (rtnLastCall == StartReturn.None)
                {
                    SommerzeitCheck();
                    AdminrechteCheck();
                    clLog.Write("Start", "CountOnlyMode=" + CountOnlyMode.ToString() + " TestOnlyMode = " + TestOnlyMode.ToString());
                    clLog.Write("Start", string.Format("sGAktDir = {0}", sG_AktDir));
                }
                else
                {
                    clLog.Write("Start", "Patches erneut anzeigen");
                }
                this.Text = "renmeNix Patcher (" + GetAssemblyVersion() + ")";

                // TBAU Verzeichnis bestimmen, Dateien entpacken und Patchverzeichnisse initialisieren
                SetzeStatus("Ermittlung des TBAU Verzeichnis", 2);

                // On a repeat, the paths and licence from the first run are kept.
                // GetTbauVerzeichnis prefixes sG_DownloadDir and sG_HomeDir in place, so it must
                // run only once.
                if( rtnLastCall == StartReturn.Repeat || GetTbauVerzeichnis())
                {
                    // The developer dialog is offered only while no source is cached, and only for
                    // a serial starting with 0000 whose licence text contains the marker. Its
                    // choice has to be made before the first read of Fkt_GetHomeDir, because that
                    // property caches the source.
                    if (String.IsNullOrEmpty(sG_SourcePatchDir) && clTbCrypt.Seriennummer.StartsWith("0000") && clTbCrypt.Lizenzinformation.ToUpper().Contains("NORLELIN"))
                    {
                        // The dialog receives the licence data, the internet base and the
                        // developer XML directory; only an OK answer adopts its environment
                        // choice.
                        FrmEntwicklung clEntwicklung = new FrmEntwicklung(clTbCrypt.Lizenzinformation, clTbCrypt.Seriennummer, TBHOME, Fkt_GetXmlBindeumgebung());
                        clEntwicklung.StartPosition = FormStartPosition.CenterParent;
                        if (clEntwicklung.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            bG_Entwicklung = clEntwicklung.Entwicklungsumgebung;
                            clEntwicklung.Close();
                        }
                    }
                    // A failed permission check is only a warning; the run continues.
                    if (!CAccess.LogPermissions(clLog, sG_TBDir))
                    {
                        MessageBox.Show("Die Benutzerechte reichen ggf. für den Patcher nicht aus", "Warnung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // renmeNix Version ermitteln
                    SetzeStatus("renmeNix Version ermitteln", 15);
                    // The version string becomes a folder name in the patch source, so without it
                    // nothing can be fetched and the form closes.
                    if( GetTbauVersion())
                    {
                        // This read of Fkt_GetHomeDir for the caption fixes sG_SourcePatchDir for
                        // the rest of the session.
                        this.Text += string.Format(" gepatcht wird eine renmeNix Version {0} {2} {1}", sG_TbauVersion, Fkt_GetHomeDir, (bG_Entwicklung ? " aus der Bindeumgebung " : " aus dem Internet "));
                        Lbl_TbauVerzeichnis.Text += " in " + sG_AktDir;
                        Lbl_TbauVerzeichnis.Text += " V " + sG_TbauVersion + " ";
                        SetzeStatus("renmeNix sperren", 17);
                        // Order matters: in count, test or repeat mode the expression stops before
                        // Fkt_SperrePatcher, so no lock is taken.
                        if (CountOnlyMode || TestOnlyMode || rtnLastCall == StartReturn.Repeat || Fkt_SperrePatcher())
                        {
                            if (!CountOnlyMode && !TestOnlyMode)
                            {
                                if (rtnLastCall != StartReturn.Repeat)
                                {
                                    if (!bG_Entwicklung)
                                    {
                                        SetzeStatus("Prüfe Patcherversion", 30);
                                        // bL_PatcherAktuell is true when the published patcher is
                                        // not newer than this one. bL_NewPatcher tells a completed
                                        // check apart from a failed fetch.
                                        bL_PatcherAktuell = DownloadPatchVersion(ref bL_NewPatcher);
                                    }
                                    else
                                    {
                                        // No version check runs in the developer environment.
                                        // bG_DownloadComplete is set by hand because no
                                        // synchronous download set it, and Pb_Download_Click needs
                                        // it true to start a chain.
                                        bL_PatcherAktuell = true;
                                        bG_DownloadComplete = true;
                                    }
                                }
                                else
                                {
                                    bL_PatcherAktuell = true;
                                }
                            }
                            else
                            {
                                // Count and test modes treat the patcher as current and go
                                // straight to the patch list.
                                bL_PatcherAktuell = true;
                            }
                            if (bL_PatcherAktuell)
                            {
                                SetzeStatus("Download der hot_patches.xml Datei", 45);
                                // On a repeat, the hot_patches.xml already in sG_HomeDir is
                                // reused.
                                if (rtnLastCall == StartReturn.Repeat || DownloadPatchXml())
                                {
                                    // Anzeige aufbereiten und prüfen ob überhaupt Patches vorhanden sind
                                    SetzeStatus("Anzeige aufbereiten", 60);
                                    // 75 is the status value while rows are checked. The number of
                                    // listed patches is kept in nG_Count for the /COUNT exit code.
                                    nG_Count = FillGridView(75);
                                    if (nG_Count == 0)
                                    {
                                        if (!CountOnlyMode && !TestOnlyMode)
                                        {
                                            // Archives left in the download directory by an
                                            // earlier run switch the button into leftover mode,
                                            // marked by its Tag, so the next click installs them
                                            // instead of downloading.
                                            if (ExistsVorhandeneArchive())
                                            {
                                                Pb_Download.Text = sG_OldArchiv;
                                                Pb_Download.ForeColor = System.Drawing.Color.Red;
                                                Pb_Download.Tag = "Vorhande Archive";
                                                MessageBoxShow("Für die installierte renmeNix Version gibt es keine neuen Patchdateien\r\nAllerdings gibt es Patches, die noch nicht installiert wurden");
                                            }
                                            else
                                            {
                                                // Yes sets bG_PatchAll and returns Repeat, so the
                                                // list is rebuilt with every patch whatever the file
                                                // dates; FillGridView clears bG_PatchAll again after
                                                // that repeat.
                                                Dlg_NoPatchAvailable clDlg = new Dlg_NoPatchAvailable("Für die installierte renmeNix Version gibt es keine neuen Patchdateien");
                                                if (clDlg.ShowDialog() == DialogResult.Yes)
                                                {
                                                    bG_PatchAll = true;
                                                    rtnP_Start = StartReturn.Repeat;
                                                }
                                                else
                                                {
                                                    // A false bL_ApplicationClose hides the button in
                                                    // the finally block while the form closes.
                                                    bL_ApplicationClose = false;
                                                    Close();
                                                }
                                            }
                                        }
                                    }
                                    else if (CountOnlyMode)
                                    {
                                        // With /COUNT and patches present the form closes; the
                                        // finally block then sets the exit code.
                                        Close();
                                    }
                                    else
                                    {
                                        if (ExistsVorhandeneArchive())
                                        {
                                            Pb_Download.Text = sG_OldArchiv;
                                            Pb_Download.ForeColor = System.Drawing.Color.Red;
                                            Pb_Download.Tag = "Vorhande Archive";
                                        }
                                        else
                                        {
                                            // An empty Tag selects the normal download path in
                                            // Pb_Download_Click.
                                            Pb_Download.Tag = "";
                                        }
                                    }
                                }
                                else
                                {
                                    // bG_404 means the version folder or its XML is not published.
                                    // Leftover archives are still offered; without them the form
                                    // closes. Other XML failures leave the form open with an empty
                                    // list.
                                    if (bG_404)
                                    {
                                        if (!CountOnlyMode)
                                        {
                                            MessageBoxShow("Für die renmeNix Version " + sG_TbauVersion + " liegen noch keine Patches vor");
                                        }
                                        if (ExistsVorhandeneArchive())
                                        {
                                            Pb_Download.Text = sG_OldArchiv;
                                            Pb_Download.ForeColor = System.Drawing.Color.Red;
                                            Pb_Download.Tag = "Vorhande Archive";
                                            MessageBoxShow("Für die installierte renmeNix Version gibt es keine neuen Patchdateien\r\nAllerdings gibt es Patches, die noch nicht installiert wurden");
                                        }
                                        else
                                        {
                                            Close();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The patcher version check failed. Without internet, leftover
                                // archives can still be installed offline; otherwise the user is
                                // told to check the connection settings and the form closes.
                                if (bG_NoInternet)
                                {
                                    if (!CountOnlyMode && ExistsVorhandeneArchive())
                                    {
                                        bL_ApplicationClose = true;
                                        Pb_Download.Text = sG_OldArchiv;
                                        Pb_Download.ForeColor = System.Drawing.Color.Red;
                                        Pb_Download.Tag = "Vorhande Archive";
                                        SetzeStatus("", 100);
                                        Lbl_Statustext.Text = "Es konnte keine Internetverbindung aufgebaut werden!";
                                        MessageBoxShow("Es konnte keine Internetverbindung aufgebaut werden, jedoch gibt es vorhandene Patches, die noch nicht verteilt wurden!");
                                    }
                                    else
                                    {
                                        if (!CountOnlyMode)
                                        {
                                            MessageBoxShow("Es konnte keine Internetverbindung aufgebaut werden - bitte prüfen Sie die Einstellungen Ihres Internet Explorers");
                                            bL_ApplicationClose = false;
                                            Close();
                                        }
                                    }
                                }
                                else
                                {
                                    if (!CountOnlyMode)
                                    {
                                        // A true bL_NewPatcher with an outdated result means a
                                        // newer version is published. A false one means
                                        // version.txt could not be fetched or parsed for a reason
                                        // other than a missing connection.
                                        if (bL_NewPatcher)
                                        {
                                            // Es gibt einen neuen Patcher
                                            SetzeStatus("Patcher aufnorden", 50);
                                            MessageBoxShow("Es ist eine neue Patcher Version verfügbar.\r\nDiese Version wird nun aus dem Internet geladen und installiert.");
                                            // DownloadPatcher leaves patcherupd.exe behind; on
                                            // success the user is asked to restart and the form
                                            // closes.
                                            if (DownloadPatcher())
                                            {
                                                SetzeStatus("Patcher aktualisiert", 99);
                                                MessageBoxShow("Die neue Version wurde installiert. Zur vollständigen Installation muss der Patcher beendet werden.\r\nBitte rufen Sie ihn danach wieder auf.");
                                                bL_ApplicationClose = false;
                                                Close();
                                            }
                                            else
                                            {
                                                SetzeStatus("", 100);
                                                // bG_404 may also stem from an earlier download,
                                                // because nothing resets it.
                                                if (bG_404)
                                                {
                                                    MessageBoxShow("Die Patcher.exe bzw. Patcher.7z wurde nicht gefunden. Bitte prüfen, ob auf der URL " + Fkt_GetHomeDir + "daten/renmeNix/Patcher sich die EXE befindet. (Casesensitive Schreibweise !!)");
                                                }
                                                else
                                                {
                                                    MessageBoxShow("Die neue Patcher.exe konnte nicht geladen werden. Zur Behebung des Problems leiten Sie bitte die Log-Datei an die Hotline weiter");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // There is no version information, but if the download
                                            // directory holds archives the user may install them
                                            // instead. Every case of this branch ends by closing
                                            // the form.
                                            DirectoryInfo clInfo = new DirectoryInfo(sG_DownloadDir);
                                            if (clInfo.GetFiles("*.arq").Length > 0 || clInfo.GetFiles("*.7z").Length > 0)
                                            {
                                                if (MessageBoxQuestionShow("Es wurden Patches gefunden, die noch nicht verteilt wurden.\r\nSollen diese Patches nun verteilt werden ?", "vorhandene Patches") == DialogResult.Yes)
                                                {
                                                    // Leftover archives are unpacked and patched one by
                                                    // one first; the Init and Patch pass that follows
                                                    // works on what remains in the download directory.
                                                    if (AlteArchiveEntpacken())
                                                    {
                                                        CMeldadorFile clMeldadorFile = new CMeldadorFile(sG_DownloadDir, sG_TBDir);
                                                        clMeldadorFile.IgnoreDateTime = Cbx_Overwrite.Checked;
                                                        // Init's count decides whether Patch runs; on
                                                        // failure, the status of each file is listed for the
                                                        // user.
                                                        int nL_Files = clMeldadorFile.Init(clLog, bG_PatchAll);
                                                        if (nL_Files > 0)
                                                        {
                                                            if (clMeldadorFile.Patch() == false)
                                                            {
                                                                string sL_Text = "Das Patchen der renmeNix Version ist fehlgeschlagen:\r\n";
                                                                for (int i = 0; i < nL_Files; i++)
                                                                {
                                                                    sL_Text += "Datei: " + clMeldadorFile.sG_FileArray[i] + " Status: " + clMeldadorFile.sG_FileStatus[i] + "\r\n";
                                                                }
                                                                MessageBoxShow(sL_Text);
                                                            }
                                                            else
                                                            {
                                                                // After a successful install the archives are
                                                                // deleted so that they are not offered again as
                                                                // leftovers.
                                                                DeleteArchive();
                                                                Dlg_NoPatchAvailable clDlg = new Dlg_NoPatchAvailable("Der Patchvorgang wurde erfolgreich durchgeführt");
                                                                if( clDlg.ShowDialog() == DialogResult.Yes )
                                                                {
                                                                    bG_PatchAll = true;
                                                                    rtnP_Start = StartReturn.Repeat;
                                                                }
                                                                else
                                                                {
                                                                    bL_ApplicationClose = false;
                                                                    Close();
                                                                }

                                                            }
                                                        }
                                                        if (clMeldadorFile.Error != "")
                                                            clLog.Write("Patch", clMeldadorFile.Error);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no archives to fall back on, a false
                                                // bL_ApplicationClose hides the button while the
                                                // form closes.
                                                MessageBoxShow("Eine Verbindung zum Internet konnte nicht hergestelt werden - Der Patcher wird beendet!");
                                                bL_ApplicationClose = false;
                                            }
                                            Close();
                                        }
                                    }
                                    else
                                    {
                                        if (CountOnlyMode)
                                        {
                                            Close();
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // The lock could not be taken, either because another computer holds
                            // it or because the executable could not be renamed; the form closes
                            // without changing anything.
                            bL_ApplicationClose = false;
                            Close();
                        }
                    
                    }
                    else
                    {
                        // tp20glof.dll was not found in bin or in the sibling dll folder.
                        SetzeStatus("", 100);
                        Lbl_Statustext.Text = "Die renmeNix Version konnte nicht ermittelt werden!";
                        MessageBoxShow("Die renmeNix Version konnte nicht ermittelt werden!");
                        bL_ApplicationClose = false;
                        Close();
                    }
                
                }
                else
                {
                    // The directory or licence is missing. The button is hidden, but the form
                    // stays open so the message can be read.
                    Pb_Download.Visible = false;
                    Lbl_TbauVerzeichnis.Text += " nicht gefunden !!";
                    Lbl_Statustext.Text = "Es konnte kein TBAU Verzeichnis oder keine Lizenzdatei ermittelt werden";
                    MessageBoxShow("Es konnte kein TBAU Verzeichnis oder keine Lizenzdatei ermittelt werden");
                    bL_ApplicationClose = false;
                }
            }
 			catch (System.Security.SecurityException ex)
            {
                string sL_Text = ex.Message;
                clLog.Write("Patch", "System.Security.SecurityException: " + ex.Message);
                // CRechte.SetRecht is called, and any text it returns is shown and logged.
                CRechte clRechte = new CRechte();
                sL_Text = clRechte.SetRecht();
                if (sL_Text != "")
                {
                    MessageBoxShow(sL_Text);
                    clLog.Write("Patch", sL_Text);
                }
            }
            catch (Exception ex)
            {
                clLog.Write("Patch", ex.Message);
                MessageBoxShow(ex.Message);
            }
            finally
            {
                // Hides the download button on every path that set bL_ApplicationClose false.
                Pb_Download.Visible = bL_ApplicationClose;
                if (CountOnlyMode)
                {
                    // Exit code for /COUNT, where later checks win. nG_Count 0 gives NoPatch,
                    // below 0 ParamError and above 0 PatchAvailable; bG_404 then turns it into
                    // PageNotFound, and bG_NoInternet into NoConnection. Example: the XML fetch
                    // fails with 404, nG_Count stays 3 from _DownloadFile, and code 1 becomes 5.
                    int nL_Errorlevel = (nG_Count == 0 ? (int)Errorlevel.NoPatch : (nG_Count < 0 ? (int)Errorlevel.ParamError : (int)Errorlevel.PatchAvailable));
                    nL_Errorlevel = (bG_404 ? (int)Errorlevel.PageNotFound : nL_Errorlevel);
                    nL_Errorlevel = (bG_NoInternet ? (int)Errorlevel.NoConnection : nL_Errorlevel);
                    LogErrorlevel(nL_Errorlevel);
                    // Environment.Exit ends the process here, so in /COUNT mode Start never
                    // returns.
                    Environment.Exit(nL_Errorlevel);
                }

            }
            return rtnP_Start;
        }

        private static void LogErrorlevel(int nErrorlevel)
        {
            // Writes the numeric code and a line naming it; a value outside the enum gets only the
            // first line.
            clLog.Write("Patch", "Errorlevel setzen : " + nErrorlevel.ToString());
            switch (nErrorlevel)
            {
                case (int)Errorlevel.NoPatch:
                    clLog.Write("Patch", "Errorlevel es gibt keine Patches");
                    break;
                case (int)Errorlevel.PatchAvailable:
                    clLog.Write("Patch", "Errorlevel es gibt Patches");
                    break;
                case (int)Errorlevel.ParamError:
                    clLog.Write("Patch", "Errorlevel Fehler beim Aufruf");
                    break;
                case (int)Errorlevel.Exception:
                    clLog.Write("Patch", "Exception ist aufgetreten");
                    break;
                case (int)Errorlevel.NoConnection:
                    clLog.Write("Patch", "Errorlevel keine Internetconnection");
                    break;
                case (int)Errorlevel.PageNotFound:
                    clLog.Write("Patch", "Errorlevel Seite nicht gefunden");
                    break;
            }
        }

        private string Fkt_GetXmlBindeumgebung()
        {
            // Returns the first existing directory from a fixed list of three candidates for the
            // developer XML files, or an empty string if none exists or the check throws.
            string sP_Verz = "";
            try
            {
                if (System.IO.Directory.Exists(@"u:\patch_beta\xml\"))
                {
                    sP_Verz = @"U:\patch_beta\xml\";
                }
                else if (new System.IO.DirectoryInfo(@"\\buildserver.example\beta32\patch_beta\xml\").Exists)
                {
                    sP_Verz = @"\\buildserver.example\beta32\patch_beta\xml\";
                }
                else if (new System.IO.DirectoryInfo(@"\\192.168.2.6\beta32\patch_beta\xml\").Exists)
                {
                    sP_Verz = @"\\192.168.2.6\beta32\patch_beta\xml\";
                }
            }
            catch (Exception ex)
            {
                clLog.Write("Fkt_GetBindeumgebung", ex.Message);
            }
            return sP_Verz;

        }
        private string Fkt_GetPatchesBindeumgebung()
        {
            // Same search for the developer archives; GetFiles appends the version folder and the
            // file name to the result.
            string sP_Verz = "";
            try
            {
                if (System.IO.Directory.Exists(@"u:\patch_beta\patches\"))
                {
                    sP_Verz = @"U:\patch_beta\patches\";
                }
                else if (new System.IO.DirectoryInfo(@"\\buildserver.example\beta32\patch_beta\patches\").Exists)
                {
                    sP_Verz = @"\\buildserver.example\beta32\patch_beta\patches\";
                }
                else if (new System.IO.DirectoryInfo(@"\\192.168.2.6\beta32\patch_beta\patches\").Exists)
                {
                    sP_Verz = @"\\192.168.2.6\beta32\patch_beta\patches\";
                }
            }
            catch (Exception ex)
            {
                clLog.Write("Fkt_GetBindeumgebung", ex.Message);
            }
            return sP_Verz;

        }
        /// <summary>
        /// Ermittelt das Quellverzeichnis der Patches
        /// </summary>
        private string Fkt_GetHomeDir
        {
            get 
            {
                // Computed on first use. The first read caches either the developer directory or
                // the internet base, and later changes of bG_Entwicklung have no effect. An empty
                // developer result is not cached, so the next read searches again.
                if (string.IsNullOrEmpty(sG_SourcePatchDir))
                {
                    if (bG_Entwicklung)
                    {
                        sG_SourcePatchDir = Fkt_GetXmlBindeumgebung();
                    }
                    else
                    {
                        sG_SourcePatchDir = TBHOME;
                    }
                }
                return sG_SourcePatchDir; 
            }
        }
        /// <summary>
        /// Setzt eine exklusive Sperre für den Patcher
        /// </summary>
        private bool Fkt_SperrePatcher()
        {
            // Returns true when this computer may patch. In test and count mode no lock is taken,
            // and the result is true.
            bool bP_Return = true;
            if (!TestOnlyMode && !CountOnlyMode)
            {
                try
                {
                    string sL_CompName = "";
                    // With the executable present and no renamed copy, the rename inside
                    // Fkt_PatcherAktiv serves as the check and is undone right away, so only
                    // patcheraktiv.txt remains as the lock.
                    if (System.IO.File.Exists(sG_TBDir + @"\bin\renmenix.exe") && !System.IO.File.Exists(sG_TBDir + @"\bin\" + sG_LockRenmenixFile))
                    {
                        try
                        {
                            string sL_Grund = "";
                            if (Fkt_PatcherAktiv(true, ref sL_CompName, ref sL_Grund) == false)
                            {
                                // A reason text means this computer failed to rename or to write
                                // the marker. An empty reason means the marker names another
                                // computer.
                                if (sL_Grund != "")
                                {
                                	FileRename(sG_TBDir + @"\bin\" + sG_LockRenmenixFile, sG_TBDir + @"\bin\renmenix.exe");
                                    MessageBoxShow(sL_Grund);
                                }
                                else
                                {
                                    MessageBoxShow("Der Patcher ist bereits am Computer " + sL_CompName + " aktiv.");
                                }
                                bP_Return = false;
                            }
                            else
                            {
                                clLog.Write("Fkt_SperrePatcher", string.Format("renmenix wird in {0} zurück umbenannt", sG_TBDir + @"\bin\renmenix.exe"));
                                FileRename(sG_TBDir + @"\bin\" + sG_LockRenmenixFile, sG_TBDir + @"\bin\renmenix.exe");
                            }
                        }
                        catch (Exception ex)
                        {
                            sG_Error = ex.Message;
                            clLog.Write("Fkt_SperrePatcher", ex.Message);
                            MessageBoxShow("Bitte schliessen Sie alle offenen renmeNix-Anwendungen und starten Sie den Patcher erneut");
                            bP_Return = false;
                        }
                    }
                    else
                    {
                        // The executable is missing or its renamed copy exists. An existing marker
                        // decides; without one, the rename is tried and fails with a reason.
                        string sL_Grund="";
                        if( Fkt_PatcherAktiv(true, ref sL_CompName, ref sL_Grund) == false )
                        {
                            if (sL_Grund != "")
                            {
                                MessageBoxShow(sL_Grund);
                            }
                            else
                            {
                                MessageBoxShow("Der Patcher ist bereits am Computer " + sL_CompName + " aktiv.");
                            }
                            bP_Return = false;
                        }
                    }
                }
                catch(Exception ex)
                {
                    clLog.Write("Patch", ex.Message);
                    bP_Return = false;
                }
            }
            return bP_Return;
        }
        private bool Fkt_PatcherAktiv(bool bP_An, ref string sP_Computername, ref string sP_Grund)
        {
            // bP_An true acquires the lock. Without patcheraktiv.txt it renames the executable and
            // writes this computer's name; with the file, it succeeds only if the first line names
            // this computer. bP_An false releases the lock: it restores the executable name and
            // deletes the file only if it belongs to this computer, returning false when the file
            // is missing or foreign. Every exception gives false.
            bool bP_Return = true;
            sP_Grund = "";
            string sP_Datei = sG_TBDir + @"\bin\patcheraktiv.txt";
            try
            {
                sP_Computername = SystemInformation.ComputerName.ToString();
                if (bP_An)
                {
                    if (!System.IO.File.Exists(sP_Datei))
                    {
                        clLog.Write("Fkt_PatcherAktiv", sP_Datei + " existiert noch nicht");
                        try
                        {
                            // If this ACL query throws UnauthorizedAccessException, the catch
                            // below reports missing write permission on the bin folder.
                            System.Security.AccessControl.DirectorySecurity ds = CAccess.GetAccessControl(sG_TBDir + @"\bin");
                            try
                            {
                                clLog.Write("Fkt_PatcherAktiv", string.Format("renmenix wird in {0} umbenannt", sG_TBDir + @"\bin\" + sG_LockRenmenixFile));
                                bP_Return = FileRename(sG_TBDir + @"\bin\renmenix.exe", sG_TBDir + @"\bin\" + sG_LockRenmenixFile);
                               
                            }
                            catch (Exception exTbMove)
                            {
                                bP_Return = false;
                                clLog.Write("Fkt_PatcherAktiv", "Exception exTbMove " + exTbMove.Message);
                                sP_Grund = "renmeNix ist noch aktiv und kann nicht umbenannt werden";
                            }
                            if (bP_Return)
                            {
                                try
                                {
                                    using (StreamWriter sw = new StreamWriter(sP_Datei))
                                    {
                                        sw.WriteLine(sP_Computername);
                                        sw.Flush();
                                    }
                                    // Success is confirmed by the file existing after the write.
                                    bP_Return = System.IO.File.Exists(sP_Datei);
                                    clLog.Write("Fkt_PatcherAktiv", string.Format("{0} wurde {1} angelegt", sP_Datei, bP_Return ? "erfolgreich" : "nicht"));
                                }
                                catch (Exception ex)
                                {
                                    bP_Return = false;
                                    clLog.Write("Fkt_PatcherAktiv", string.Format("{0} konnte nicht angelegt werden {1}", sP_Datei, ex.Message));
                                    sP_Grund = ex.Message;
                                }
                            }
                            else
                            {
                                sP_Grund = "renmeNix ist noch aktiv und kann nicht umbenannt werden";
                            }
                        }
                        catch (UnauthorizedAccessException ex1)
                        {
                            bP_Return = false;
                            clLog.Write("Fkt_PatcherAktiv", "Sie haben keine Schreibrechte auf das Verzeichnis " + sG_TBDir + @"\bin");
                            sP_Grund = "Sie haben keine Schreibrechte auf das Verzeichnis " + sG_TBDir + @"\bin";
                        }
                        catch (Exception ex2)
                        {
                            bP_Return = false;
                            clLog.Write("Fkt_PatcherAktiv", "Exception exUn1 " + ex2.Message);
                            sP_Grund = "renmeNix ist noch aktiv oder fehlende Schreibrechte zur Anlage von " + sP_Datei + " Siehe Logfile";
                        }
                    }
                    else
                    {
                        clLog.Write("Fkt_PatcherAktiv", sP_Datei + " existiert");
                        StreamReader sr = new StreamReader(sP_Datei);
                        sP_Computername = sr.ReadLine();
                        sr.Close();
                        clLog.Write("Fkt_PatcherAktiv", "ich bin : " + sP_Computername + " Patcher aktiv auf " + SystemInformation.ComputerName.ToString());
 
                        // A marker written earlier by this same computer counts as its own lock,
                        // so a rerun on that machine is not blocked.
                        bP_Return = (sP_Computername == SystemInformation.ComputerName.ToString());
                    }
                }
                else
                {
                    if (System.IO.File.Exists(sG_TBDir + @"\bin\" + sG_LockRenmenixFile))
                    {
                        clLog.Write("Fkt_PatcherAktiv", sG_TBDir + @"\bin\" + sG_LockRenmenixFile + " existiert noch - versuche Umbenennung");
                        FileRename(sG_TBDir + @"\bin\" + sG_LockRenmenixFile, sG_TBDir + @"\bin\renmenix.exe");
                    }
                    if (System.IO.File.Exists(sP_Datei))
                    {
                        StreamReader sr = new StreamReader(sP_Datei);
                        sP_Computername = sr.ReadLine();
                        sr.Close();
                        bP_Return = (sP_Computername == SystemInformation.ComputerName.ToString());
                        if (bP_Return == true)
                        {
                            // Only the owner deletes the marker; a foreign marker stays in place.
                            System.IO.File.Delete(sP_Datei);
                        }
                    }
                    else
                    {
                        bP_Return = false;
                    }
                }
            }
            catch (ArgumentException ex)
            {
                bP_Return = false;
                clLog.Write("Fkt_PatcherAktiv", sP_Datei + " ist eine leere Zeichenfolge oder enthält den Namen eines Systemgeräts " + ex.Message);
            }
            catch (System.IO.FileNotFoundException ex1)
            {
                bP_Return = false;
                clLog.Write("Fkt_PatcherAktiv", sP_Datei + " Die Datei kann nicht gefunden werden " + ex1.Message);
            }
            catch (System.IO.DirectoryNotFoundException ex2)
            {
                bP_Return = false;
                clLog.Write("Fkt_PatcherAktiv", sP_Datei + " Der angegebene Pfad ist ungültig. Dies ist z. B. der Fall, wenn das Laufwerk des Pfads nicht zugeordnet ist " + ex2.Message);
            }
            catch (System.IO.IOException ex3)
            {
                bP_Return = false;
                clLog.Write("Fkt_PatcherAktiv", sP_Datei + " enthält eine falsche oder ungültige Syntax für den Dateinamen, Verzeichnisnamen oder die Datenträgerbezeichnung " + ex3.Message);
            }
            catch (Exception ex)
            {
                bP_Return = false;
                clLog.Write("Fkt_PatcherAktiv", sP_Datei + " " + ex.Message);
            }
            return bP_Return;
        }

        /// <summary>
        /// Füllt das Listenfeld mit den Patches
        /// </summary>
        /// <returns>Anzahl der Patches, die in Frage kommen</returns>
        private int FillGridView(int nP_ProzStart)
        {
            // Reloads hot_patches.xml into the designer's DataSet, removes each Patch row that
            // does not apply and lists the rest as checked items. Returns the number of remaining
            // rows, or 0 if an exception occurred.
            int nL_Rows = 0;
            try
            {
                clLog.Write("FillGridView", string.Format("nP_ProzStart {0}", nP_ProzStart));
                CtrlListView.Items.Clear();
                // DoEvents lets the cleared list repaint before the file is parsed.
                Application.DoEvents();
                // The DataSource is the typed hot_patch set from InitializeComponent. Clear drops
                // earlier rows and keeps the schema, so a repeat does not duplicate entries.
                DataSet ds = (DataSet)bindingSource1.DataSource;
                ds.Clear();
                ds.ReadXml(sG_HomeDir + @"\hot_patches.xml");
                SetzeStatus("Patches prüfen", nP_ProzStart);
                for (int i = 0; i < ds.Tables["Patch"].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables["Patch"].Rows[i];
                    bool bL_FoundPatch = false;
                    bool bL_ModulVorhanden = false;
                    string sL_Anwendung = dr["Anwendung"].ToString(); 
                    // Progress moves one step per examined row from nP_ProzStart; SetzeStatus caps
                    // the target at 100.
                    SetzeStatus("prüfe Patch " + sL_Anwendung, nP_ProzStart + i + 1);
                    // Rows for the patcher itself are never listed; its updates go through
                    // DownloadPatchVersion.
                    if (dr["Anwendung"].ToString() == "patcher")
                    {
                        bL_ModulVorhanden = false;
                    }
                    else
                    {
                        // A module row is kept only when the licence releases that module; an
                        // application name not in this chain counts as present.
                        if (dr["Anwendung"].ToString() == "profit")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProFit;
                        }
                        else if (dr["Anwendung"].ToString() == "procash")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProCash;
                        }
                        else if (dr["Anwendung"].ToString() == "prowoche")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProWoche;
                        }
                        else if (dr["Anwendung"].ToString() == "provis")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProVis;
                        }
                        else if (dr["Anwendung"].ToString() == "propreis")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProPreis;
                        }
                        else if (dr["Anwendung"].ToString() == "proava")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProAVA;
                        }
                        else if (dr["Anwendung"].ToString() == "proplan")
                        {
                            bL_ModulVorhanden = clTbCrypt.FreigabeProProPlan;
                        }
                        else
                        {
                            bL_ModulVorhanden = true;
                        }
                        if (bL_ModulVorhanden == true)
                        {
                            foreach (DataRow dr1 in dr.GetChildRows("Patch_Patchfile"))
                            {
                                clLog.Write("FillGridView", "foreach Datei: " + dr1["patchfile"].ToString());
                                // Installed file path: root, then the row's zielpfad, then
                                // patchfile.
                                string sL_TbauPfad = sG_TBDir + "\\" + dr1["zielpfad"].ToString() + "\\" + dr1["patchfile"].ToString();
                                string sL_Extension = System.IO.Path.GetExtension(sL_TbauPfad).ToUpper();
                                // An existing non-archive file is needed when its write time is
                                // older than aenddat; with bG_PatchAll, any existing file counts.
                                // A missing file counts unless its extension is on the ignore
                                // list, and since .ARQ and .7Z are on it, archive names never
                                // count.
                                if (System.IO.File.Exists(sL_TbauPfad) && sL_Extension != ".ARQ" && sL_Extension != ".7Z")
                                {
                                    if (!bG_PatchAll)
                                    {
                                        FileInfo fi = new FileInfo(sL_TbauPfad);
                                        DateTime dt = fi.LastWriteTime;
                                        // aenddat is parsed in the current culture and converted
                                        // to UTC, while the installed time stays local. CompareTo
                                        // compares them to the second: installed 10:00:05 against
                                        // patch 10:00:07 gives -1, so the patch is listed.
                                        DateTime dtL_Patch = System.Convert.ToDateTime(dr1["aenddat"].ToString());
                                        dtL_Patch = dtL_Patch.ToUniversalTime();
                                        if (CompareTo(dt, dtL_Patch) < 0)
                                        {
                                            bL_FoundPatch = true;
                                            clLog.Write("FillGridView", "Modul renmeNix: " + dr["Anwendung"].ToString() + ": Datei: " + dr1["patchfile"].ToString() + " Patch (" + dtL_Patch.ToString() + ") Installiert (" + dt.ToString() + ")");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        bL_FoundPatch = true;
                                    }
                                }
                                else
                                {
                                    if (sG_IgnoreExtension.Contains(sL_Extension.ToUpper()) == false)
                                    {
                                        bL_FoundPatch = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            clLog.Write("FillGridView", dr["Anwendung"].ToString() + " wird in dieser renmeNix Umgebung nicht gepatcht (kein gekauftes Modul)");
                        }
                    }
                    // Deleting and accepting the change shifts the later rows down, so i steps
                    // back to examine the row now at this index. With rows A, B and C and A
                    // removed, i goes from 0 to -1, the loop makes it 0, and B is checked next.
                    if (bL_ModulVorhanden == false || bL_FoundPatch == false)
                    {
                        dr.Delete();
                        ds.Tables["Patch"].AcceptChanges();
                        i--; //Wir hatten gerade einen Record gelöscht z.B. von 1 auf 0 gesetzt ansonsten hat sich Anzahl Records erhöht
                        continue;
                    }
                    else
                    {
                        ListViewItem item = new ListViewItem();
                        item.Text = sL_Anwendung;
                        item.ImageIndex = GetImageIndex(sL_Anwendung);
                        // The Tag carries the details that Anzeige shows and that GetFiles uses to
                        // get the archive name.
                        item.Tag = new CPatchItem(dr["ProgrammAbschnitt"].ToString(),
                                                   dr["Anwendung"].ToString(),
                                                   dr["DateiBezeichnung"].ToString(),
                                                   dr["Stand"].ToString());
                        item.Checked = true;
                        CtrlListView.Items.Add(item);
                        // The first listed item is selected so the detail panes are filled at
                        // once.
                        if (CtrlListView.Items.Count == 1)
                        {
                            CtrlListView.Items[0].Selected = true;
                            Anzeige((CPatchItem)CtrlListView.SelectedItems[0].Tag);
                            Application.DoEvents();
                        }
                    }
                }
                nL_Rows = ds.Tables["Patch"].Rows.Count;
                // bG_PatchAll is valid for one listing only; after a repeat, selection goes back
                // to comparing dates.
                if (rtnLastCall == StartReturn.Repeat)
                {
                    bG_PatchAll = false;
                }
            }
            catch (Exception ex)
            {
                clLog.Write("FillGridView", ex.Message);
            }
            finally
            {
                // -1 resets the status bar and its text whatever happened.
                SetzeStatus("", -1);
            }
            clLog.Write("FillGridView", string.Format("Ende gefundene Dateien {0}", nL_Rows));
            return nL_Rows;

        }

        private int CompareTo(DateTime dtP_Datei1, DateTime dtP_Datei2)
        {
            // Rebuilds both times from year down to second with Local kind, so the kind and
            // fractions of a second are ignored: 12:00:00.900 and 12:00:00.100 compare equal.
            DateTime dt = new DateTime(dtP_Datei1.Year, dtP_Datei1.Month, dtP_Datei1.Day, dtP_Datei1.Hour, dtP_Datei1.Minute,
                                        dtP_Datei1.Second, DateTimeKind.Local);
            DateTime dt2 = new DateTime(dtP_Datei2.Year, dtP_Datei2.Month, dtP_Datei2.Day, dtP_Datei2.Hour, dtP_Datei2.Minute,
                                        dtP_Datei2.Second, DateTimeKind.Local);

            dt = dt.AddMilliseconds(dt.Millisecond * (-1));
            dt2 = dt2.AddMilliseconds(dt2.Millisecond * (-1));
            return dt.CompareTo(dt2);
        }

        private int GetImageIndex(string sP_Name)
        {
            // Maps an application name, in any case, to its icon index; names not listed here get
            // index 0.
            int nL_Return = MODUL_RENMENIX;
            string sL_Name = sP_Name.ToUpper();
            if (sL_Name == "PROAVA")
            {
                nL_Return = MODUL_PROAVA;
            }
            else if (sL_Name == "PROCASH")
            {
                nL_Return = MODUL_PROCASH;
            }
            else if (sL_Name == "PROFIT")
            {
                nL_Return = MODUL_PROFIT;
            }
            else if (sL_Name == "PROPLAN")
            {
                nL_Return = MODUL_PROPLAN;
            }
            else if (sL_Name == "PROPREIS")
            {
                nL_Return = MODUL_PROPREIS;
            }
            else if (sL_Name == "PROVIS")
            {
                nL_Return = MODUL_PROVIS;
            }
            else if (sL_Name == "PROWOCHE")
            {
                nL_Return = MODUL_PROWOCHE;
            }
            else if (sL_Name == "SERVICE")
            {
                nL_Return = MODUL_SERVICE;
            }
            return nL_Return;

        }

        public void OnTimerStart(Object clP_Object, EventArgs myEventArgs)
        {
            // Stopping the sender makes each timer fire once. Start then loops while it asks for a
            // repeat, and every result goes into rtnLastCall so the next run knows it is a repeat.
            // The timer that Fkt_Verteilung creates after a Yes answer uses this handler too.
            System.Windows.Forms.Timer clTimer = (System.Windows.Forms.Timer)clP_Object;
            clTimer.Stop();
            StartReturn rtn;
            do 
            {
                rtnLastCall = rtn = Start();
            }
            while (rtn == StartReturn.Repeat);
        }
        private void SetzeStatus(string sP_Text, int nP_Prozent)
        {
            // Moves Ctrl_ProgressBar up to the target in single steps with 50 ms pauses and
            // DoEvents; a target not above the current value moves nothing. Empty text drives the
            // bar to 100, reaching 100 resets it to 0, and a negative value clears bar and text.
            // Example: from 15, a call with 30 takes 16 steps, about 0.8 seconds. /COUNT mode
            // shows nothing.
            if (!CountOnlyMode)
            {
                int nL_Start = (nP_Prozent < 100 ? nP_Prozent : 100);
                if (nP_Prozent >= 0)
                {
                    if (sP_Text == "")
                        nL_Start = 100;
                    Lbl_Statustext.Text = sP_Text;
                    if (nP_Prozent > Ctrl_ProgressBar.Value)
                    {
                        for (int i = Ctrl_ProgressBar.Value; i <= nL_Start; i++)
                        {
                            if (Ctrl_ProgressBar == null)
                                break;
                            Ctrl_ProgressBar.Value = i;
                            Application.DoEvents();
                            Ctrl_ProgressBar.Invalidate();
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    if (sP_Text == "" || Ctrl_ProgressBar.Value == 100)
                        Ctrl_ProgressBar.Value = 0;
                }
                else
                {
                    Ctrl_ProgressBar.Value = 0;
                    Lbl_Statustext.Text = "";
                }
            }
        }

        /// <summary>
        /// Löscht das Archiv im XML-Verzeichnis.
        /// </summary>
        private bool DeleteArchive()
        {
            // Deletes each file whose name ends in arq or 7z (case-sensitive, no dot required) and
            // returns false at the first one that still exists afterwards.
            bool bL_Return = true;
            DirectoryInfo clInfo = new DirectoryInfo(sG_DownloadDir);
            foreach (FileInfo fi in clInfo.GetFiles())
            {
                if (fi.Name.EndsWith("arq") || fi.Name.EndsWith("7z"))
                {
                    System.IO.File.Delete(sG_DownloadDir + "\\" + fi.Name);
                    if (System.IO.File.Exists(sG_DownloadDir + "\\" + fi.Name))
                    {
                        bL_Return = false;
                        break;
                    }
                }
            }
            return bL_Return;
         }

        /// <summary>
        /// Ermittelt ob wählbaren Checkboxen auch markiert sind
        /// </summary>
        /// <returns>Anzahl der markierten Zeilen</returns>
        private int IsCheckedFiles()
        {
            // Counts checked list items; Pb_Download_Click divides the progress share by this
            // number.
            int nL_Return = 0;
            try
            {
                foreach (System.Object obj in CtrlListView.Items)
                {
                    if (((ListViewItem)obj).Checked == true)
                        nL_Return++;
                }
            }
            catch (Exception ex)
            {
                clLog.Write("IsCheckedFiles", ex.Message);
            }
            return nL_Return;
        }

        /// <summary>
        /// Prüft ob das XML-Verzeichnis Dateien mit der Endung *.ARQ oder *.7z beinhaltet.
        /// </summary>
        private bool ExistsVorhandeneArchive()
        {
            // Uses the same name test as DeleteArchive; a missing download directory or any other
            // exception is logged and reported as no archives.
            bool bL_Return = false;
            try
            {
                DirectoryInfo clInfo = new DirectoryInfo(sG_DownloadDir);
                foreach (FileInfo fi in clInfo.GetFiles())
                {
                    if (fi.Name.EndsWith("arq") || fi.Name.EndsWith("7z"))
                    {
                        bL_Return = true;
                    }
                }
            }
            catch (Exception ex)
            {
                clLog.Write("ExistsVorhandeneArchive", ex.Message);
            }
            return bL_Return;
        }

        /// <summary>
        /// Wenn sich die gepackten Archiv Dateien nach dem Download noch im Verzeichnis befinden werden diese
        /// entpackt und eingespielt.
        /// </summary>
        private bool AlteArchiveEntpacken()
        {
            // Installs leftover archives one at a time: unpack, run an Init and Patch pass over
            // the download directory, then delete the archive. A failed unpack stops the loop and
            // returns false; the Patch result is not checked, and an exception is logged without
            // changing the true result.
            bool bL_Return = true;
            try
            {
                DirectoryInfo clInfo = new DirectoryInfo(sG_DownloadDir);
                foreach (FileInfo fi in clInfo.GetFiles())
                {
                    if (fi.Name.EndsWith("arq") || fi.Name.EndsWith("7z"))
                    {
                        if (Entpacken(sG_DownloadDir + "\\" + fi.Name) == false)
                        {
                            bL_Return = false;
                            break;
                        }
                        else
                        {
                            CMeldadorFile clMeldadorFile = new CMeldadorFile(sG_DownloadDir, sG_TBDir);
                            clMeldadorFile.IgnoreDateTime = Cbx_Overwrite.Checked;
                            if (clMeldadorFile.Init(clLog, bG_PatchAll) > 0)
                            {
                                clMeldadorFile.Patch();
                            }
                            // The read-only flag is cleared first, because File.Delete refuses
                            // read-only files.
                            if( (fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly )
                                fi.Attributes -= FileAttributes.ReadOnly;
                            System.IO.File.Delete(sG_DownloadDir + "\\" + fi.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                clLog.Write("AlteArchiveEntpacken", ex.Message);
            }
            return bL_Return;
        }

        private bool GetFiles(int nP_StartRow)
        {
            // Takes the first checked item, uses the first space-separated word of its
            // Dateibezeichnung as the archive name, unchecks the item so the next call moves on,
            // and fetches the file. Internet mode starts one async download and returns; developer
            // mode copies the file and recurses through Fkt_Auspacken. If the user keeps an
            // archive already on disk, the scan goes on to the next checked item.
            bool bL_Return = true;
            bool bL_ApplicationClose = false;
            sG_AktDownloadFile = "";
            // Reset so that, when no checked item is left, the caller sees an empty
            // sG_AktDownloadFile and a completed state.
            bG_DownloadComplete = true;
            // The progress timer adds each file's share on top of this starting value.
            nG_LastProzent = Ctrl_ProgressBar.Value;
            foreach (ListViewItem item in CtrlListView.Items)
            {
                if (item.Checked == true)
                {
                    CPatchItem clP_PatchItem = (CPatchItem)item.Tag;
                    string sL_Dateiname = clP_PatchItem.Dateibezeichnung;
                    // A Dateibezeichnung such as "a.7z Stand 3" yields a.7z.
                    string[] sL_Dateinamen = sL_Dateiname.Split(' ');
                    if (sL_Dateinamen.Length > 0)
                    {
                        sL_Dateiname = sL_Dateinamen[0];
                    }
                    bool bDownload = true;
                    if (System.IO.File.Exists(sG_DownloadDir + "\\" + sL_Dateiname))
                    {
                        if (MessageBoxQuestionShow("Die Datei " + sL_Dateiname + " wurde bereits geladen.\r\nDas Archiv liegt bereits auf Ihrem PC!\r\nWollen Sie diese Datei erneut aus dem Internet laden ?", "Archiv vorhanden") == DialogResult.No)
                        {
                            bDownload = false;
                        }
                        else
                        {
                            System.IO.File.Delete(sG_DownloadDir + "\\" + sL_Dateiname);
                        }
                    }
                    if (bDownload == true)
                    {
                        item.Checked = false;
                        sG_AktDownloadFile = sG_DownloadDir + "\\" + sL_Dateiname;
                        Anzeige(clP_PatchItem);
                        if (bG_Entwicklung)
                        {
                            // Archives lie in the version folder under the developer patch
                            // directory. File.Copy does not overwrite, which the deletion above
                            // covers.
                            System.IO.File.Copy(Fkt_GetPatchesBindeumgebung() + sG_TbauVersion + "\\" + sL_Dateiname, sG_AktDownloadFile);

                            bL_Return = System.IO.File.Exists(sG_DownloadDir + "\\" + sL_Dateiname);
                            if (bL_Return == true)
                            {
                                bL_Return = Fkt_Auspacken(sG_AktDownloadFile);
                                if (bL_Return == true)
                                {
                                    // Each recursion level runs Fkt_Verteilung once its nested
                                    // chain has returned. A true result means the user declined
                                    // further patches, and the form closes.
                                    bL_ApplicationClose = Fkt_Verteilung(bL_ApplicationClose);
                                    if (bL_ApplicationClose)
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        Close();
                                        bL_Return = false;
                                        break;
                                    }
                                }
                            }
                            if (bL_Return == false)
                            {
                                break;
                            }
                            DownloadStatus("", -1, 100);
                            break;
                        }
                        else
                        {
                            // The async request is only started here; the chain continues in
                            // DownloadFileCallback2.
                            bL_Return = DownloadPatchFile(sL_Dateiname, true);
                        }
                        break;
                    }
                }
            }
            return bL_Return;
        }
        private void WaitForDownload()
        {
            // Polls the static flag every 5 ms on the calling thread until a download has
            // completed.
            while (!bG_DownloadComplete)
            {
                System.Threading.Thread.Sleep(5);
            }
        }
        /// <summary>
        /// Prüft die aktuelle Patcherversion
        /// </summary>
        private bool DownloadPatchVersion(ref bool bP_NewPatcher)
        {
            // Fetches version.txt synchronously and returns true when the published version is not
            // newer than this assembly's Major.Minor.Build. Published 2.3.1 against running 2.3.0
            // compares above 0, so false is returned and Start offers the update. bP_NewPatcher
            // turns true once the file has been read and parsed.
            clLog.Write("DownloadPatchVersion", string.Format("Prüfe Patcher Version - Aktuell {0}", GetAssemblyVersion()));
            bP_NewPatcher = false;
            bool bL_Return = _DownloadFile(Fkt_GetHomeDir + "daten/renmeNix/Patcher/", HOT_PATCHVERSION, sG_DownloadDir, false);
            if (bL_Return == true)
            {
                try
                {
                    StreamReader sr = new StreamReader(sG_DownloadDir + @"\version.txt");
                    if (sr != null)
                    {
                        string sL_Version = sr.ReadLine();
                        sr.Close();
                        // Version throws an argument exception for null or too few parts and a
                        // format exception for non-numeric text; in both cases a catch below
                        // returns false.
                        bL_Return = (new Version(sL_Version).CompareTo(new Version(GetAssemblyVersion())) <= 0);
                        System.IO.File.Delete(sG_DownloadDir + @"\version.txt");
                        if (System.IO.File.Exists(sG_HomeDir + @"\install.bat"))
                        {
                            System.IO.File.Delete(sG_HomeDir + @"\install.bat");
                        }
                        bP_NewPatcher = true;
                        // A missing SevenZipSharp.dll is fetched into the patcher folder; the
                        // outcome of that fetch does not affect the result.
                        if (System.IO.File.Exists(sG_HomeDir + @"\SevenZipSharp.dll") == false)
                        {
                            clLog.Write("DownloadPatchVersion", string.Format("Prüfung SevenZipSharp.dll fehlgeschlagen ({0})", sG_HomeDir + @"\SevenZipSharp.dll"));
                            _DownloadFile(Fkt_GetHomeDir + "/daten/renmeNix/Patcher/", @"SevenZipSharp.dll", sG_HomeDir, false);
                            clLog.Write("DownloadPatchVersion", string.Format("SevenZipSharp.dll aus dem Internet nach {0} geladen", sG_HomeDir));
                        }

                        clLog.Write("DownloadPatchVersion", string.Format("Patcher Version im Internet : {0}", sL_Version));
                    }

                }
                catch (ArgumentException ex)
                {
                    bL_Return = false;
                    clLog.Write("DownloadPatchVersion", sG_DownloadDir + @"\version.txt ist eine leere Zeichenfolge oder enthält den Namen eines Systemgeräts " + ex.Message);
                }
                catch (System.IO.FileNotFoundException ex1)
                {
                    bL_Return = false;
                    clLog.Write("DownloadPatchVersion", sG_DownloadDir + @"\version.txt Die Datei kann nicht gefunden werden " + ex1.Message);
                }
                catch (System.IO.DirectoryNotFoundException ex2)
                {
                    bL_Return = false;
                    clLog.Write("DownloadPatchVersion", sG_DownloadDir + @"\version.txt Der angegebene Pfad ist ungültig. Dies ist z. B. der Fall, wenn das Laufwerk des Pfads nicht zugeordnet ist " + ex2.Message);
                }
                catch (System.IO.IOException ex3)
                {
                    bL_Return = false;
                    clLog.Write("DownloadPatchVersion", sG_DownloadDir + @"\version.txt enthält eine falsche oder ungültige Syntax für den Dateinamen, Verzeichnisnamen oder die Datenträgerbezeichnung " + ex3.Message);
                }
                catch (Exception ex)
                {
                    bL_Return = false;
                    clLog.Write("Fkt_PatcherAktiv", sG_DownloadDir + @"\version.txt " + ex.Message);
                }
            }
            return bL_Return;
        }

        /// <summary>
        /// Lädt die neue Patcherversion
        /// </summary>
        private bool DownloadPatcher()
        {
            // Tries the packed Patcher.7z first: unpack with CPacker, then rename the extracted
            // Patcher.exe to patcherupd.exe. If any of that fails, Patcher.exe is fetched directly
            // and renamed. The new name is relative, so MoveTo places the file in the current
            // directory, which the constructor aligns with the executable's folder.
            bool bL_Return = false;
            try
            {
                clLog.Write("DownloadPatcher", string.Format("Download {0}", HOT_PATCHERGEPACKT));
                bL_Return = _DownloadFile(Fkt_GetHomeDir + "/daten/renmeNix/Patcher//", HOT_PATCHERGEPACKT, sG_DownloadDir, false);
                if (bL_Return == true)
                {
                    CPacker clPacker = new CPacker(clLog);
                    // CPacker.Entpacken reports success with 0, the same test Entpacken uses.
                    if (clPacker.Entpacken(sG_DownloadDir + @"\Patcher.7z", sG_DownloadDir) == 0)
                    {
                        FileRename(sG_DownloadDir + @"\Patcher.exe", @"patcherupd.exe");
                    }
                    else
                    {
                        bL_Return = false;
                    }
                    // Removes the archive and any Patcher.exe still left; File.Delete does not
                    // throw for a missing file.
                    System.IO.File.Delete(sG_DownloadDir + @"\Patcher.7z");
                    System.IO.File.Delete(sG_DownloadDir + @"\Patcher.exe");
                }
                if (!bL_Return)
                {
                    clLog.Write("DownloadPatcher", string.Format("Download {0}", HOT_PATCHEREXE));
                    bL_Return = _DownloadFile(Fkt_GetHomeDir + "/daten/renmeNix/Patcher//", HOT_PATCHEREXE, sG_DownloadDir, false);
                    if (bL_Return == true)
                    {
                        FileRename(sG_DownloadDir + @"\Patcher.exe", @"patcherupd.exe");
                    }

                }
            }
            catch (Exception ex)
            {
                clLog.Write("DownloadPatcher", string.Format("Exception {0}", ex.Message));
            }
            return bL_Return;
        }
        private bool DownloadFile(string sP_Url, string sP_Filename)
        {
            return _DownloadFile(sP_Url, sP_Filename, sG_DownloadDir, false);
        }
        /// <summary>
        /// Download der hot-patches.xml Datei
        /// </summary>
        private bool DownloadPatchXml()
        {
            // Puts hot_patches.xml into sG_HomeDir, where FillGridView reads it. The developer
            // environment copies it from the version folder, deleting an older copy first because
            // File.Copy does not overwrite, and reports a missing folder or file in a message box.
            // Otherwise it is downloaded synchronously from the version folder of the patch
            // source.
            bool bL_Return = false;
            if (bG_Entwicklung)
            {
                string sL_DirVersion = string.Format("{0}{1}", Fkt_GetHomeDir, sG_TbauVersion);
                string sL_FileHotPatch = string.Format("{0}{1}\\{2}",Fkt_GetHomeDir , sG_TbauVersion, HOT_PATCHXML);
                if (System.IO.Directory.Exists(sL_DirVersion))
                {
                    if (System.IO.File.Exists(sL_FileHotPatch))
                    {
                        string sL_Dateiname = string.Format(@"{0}\{1}", sG_HomeDir, HOT_PATCHXML);
                        if (System.IO.File.Exists(sL_Dateiname))
                        {
                            System.IO.File.Delete(sL_Dateiname);
                        }
                        System.IO.File.Copy(sL_FileHotPatch, sL_Dateiname);
                        bL_Return = true;
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Die Datei {0} konnte nicht gefunden werden - Abbruch",sL_FileHotPatch));
                    }
                }
                else
                {
                    MessageBox.Show(string.Format("Das Verzeichnis {0} konnte nicht gefunden werden - Abbruch", sL_DirVersion));
                }
    
            }
            else
            {
                bL_Return = _DownloadFile(Fkt_GetHomeDir + "/daten/renmeNix/" + sG_TbauVersion + "/", HOT_PATCHXML, sG_HomeDir, false);
            }
            return bL_Return;
        }
        /// <summary>
        /// Download der gepackten Patchdatei (Archiv)
        /// </summary>
        private bool DownloadPatchFile(string sP_Filename, bool bP_Async)
        {
            // Archives go to the download directory and come from the same version folder as the
            // XML; GetFiles passes bP_Async true.
            return _DownloadFile(Fkt_GetHomeDir + "/daten/renmeNix/" + sG_TbauVersion + "/", sP_Filename, sG_DownloadDir, bP_Async);
        }
        private void DownloadStatus(string sP_Text, int nP_Value, int nP_MaxValue)
        {
            // The label shows while the download is incomplete and the value is non-zero; the bar
            // is enabled only for positive values. A disabled bar is zeroed. Maximum is set before
            // Value so that Value stays in range.
            try
            {
                if (bG_Log)
                    clLog.Write("DownloadStatus", string.Format("sP_Text={0} nP_Value = {1} nP_MaxValue {2}", sP_Text, nP_Value, nP_MaxValue));
                Lbl_Downloadtext.Visible = (nP_Value != 0 && bG_DownloadComplete == false);
                Ctrl_DownloadProgressbar.Enabled = (nP_Value > 0 && bG_DownloadComplete == false);
                Lbl_Downloadtext.Text = sP_Text;
                if (Ctrl_DownloadProgressbar.Enabled)
                {
                    Ctrl_DownloadProgressbar.Maximum = nP_MaxValue;
                    Ctrl_DownloadProgressbar.Value = nP_Value;
                }
                else
                {
                    Ctrl_DownloadProgressbar.Maximum = 0;
                    Ctrl_DownloadProgressbar.Value = 0;
                }
            }
            catch (Exception ex)
            {
                clLog.Write("DownloadStatus", ex.Message);
            }

        }
        /// <summary>
        /// Einfärben der Fortschrittsbalken
        /// </summary>
        public void OnProzentTimerStart(Object clP_Object, EventArgs myEventArgs)
        {
            // In the completed case the timer stops and the overall bar resets. Otherwise the
            // interval becomes 2 seconds, the byte counts are shown and the overall bar advances
            // by the file's share, nG_Inc times the percentage over 100: nG_Inc 30 at 50 percent
            // adds 15 to nG_LastProzent. The bar only moves once it is above 0, and the timer is
            // off while the handler works.
            if (bG_DownloadComplete)
            {
                if (bG_Log)
                    clLog.Write("OnProzentTimerStart", "Download Complete");
                clDownloadTimer.Stop();
                Ctrl_ProgressBar.Value = 0;
            }
            else
            {
                clDownloadTimer.Enabled = false;
                clDownloadTimer.Interval = 2000;
                DownloadStatus("Datei " + System.IO.Path.GetFileName(sG_AktDownloadFile) + " wird geladen", nG_AktDownload, nG_MaxDownload);
                int nL_Inc = nG_Inc * nG_ProzDownload / 100;
                if (bG_Log)
                    clLog.Write("OnProzentTimerStart", string.Format("Download Balken {0} Akt {1} Max {2} Proz {3} Gesamt Balken Akt {3} inc {4}", sG_AktDownloadFile , nG_AktDownload, nG_MaxDownload, nG_ProzDownload, Ctrl_ProgressBar.Value, nG_Inc));
                if (Ctrl_ProgressBar.Value > 0)
                {
                    SetzeStatus("Daten laden", nG_LastProzent + nL_Inc);
                }
                clDownloadTimer.Enabled = true;
            }
        }
        private bool _DownloadFile(string sP_Url, string sP_Filename, string sP_DownloadDir, bool bP_Async)
        {
            // Fetches sP_Url plus sP_Filename into sP_DownloadDir. A connect failure or the
            // name-resolution message sets bG_NoInternet, and a message containing 404 sets
            // bG_404; both end with false. Any other WebException sets bG_WebException and retries
            // through a default-credential proxy; a second one is shown and ends the loop. A
            // SocketException leaves bG_Go true, so the attempt repeats.
            bool bL_Return = true;
            bool bG_Go = true;
            bG_DownloadComplete = false;
            if (!bG_WebException)
            {
                while (bG_Go == true)
                {
                    try
                    {
                        // The values 0 and 3 set here feed the /COUNT exit code when Start never
                        // reaches FillGridView.
                        nG_Count = 0;
                        if (bG_WebException)
                        {
                            clLog.Write("_DownloadFile", "bG_WebException");
                            WebProxy clProxy = new WebProxy();
                            clProxy.BypassProxyOnLocal = true;
                            clProxy.UseDefaultCredentials = true;
                            clClient.Proxy = clProxy;
                            clLog.Write("_DownloadFile", "nach Proxy");
                        }
                        Uri clUri = new Uri(sP_Url + sP_Filename);
                        CPatcherLog clPatcherLog = new CPatcherLog();
                        // The async path returns true at once, and the result arrives in
                        // DownloadFileCallback2; the progress timer starts before the request.
                        if (bP_Async == true)
                        {
                            if (this.bG_Log)
                                clLog.Write("_DownloadFile", "Download File " + sP_Filename);
                            clPatcherLog.PatcherLog(sG_TbauVersion, Path.GetFileName(sP_Filename), this.clTbCrypt.Seriennummer, "DOWNLOAD");
                            clLog.Write("_DownloadFile", "Start");
                            clDownloadTimer.Start();
                            clLog.Write("_DownloadFile", string.Format("DownloadFileAsync: clUri = {0} sP_DownloadDir = {1} sP_Filename = {2})", clUri, sP_DownloadDir, sP_Filename));
                            clClient.DownloadFileAsync(clUri, sP_DownloadDir + "\\" + sP_Filename, sP_Filename);
                        }
                        else
                        {
                            clLog.Write("_DownloadFile", "Syncron");
                            clLog.Write("_DownloadFile", string.Format("DownloadFile: clUri = {0} sP_DownloadDir = {1} sP_Filename = {2})", clUri, sP_DownloadDir, sP_Filename));
                            clClient.DownloadFile(clUri, sP_DownloadDir + "\\" + sP_Filename);
                            // Only the synchronous path completes here; the async path stays
                            // incomplete until its callback.
                            bG_DownloadComplete = true;

                            clPatcherLog.PatcherLog(sG_TbauVersion, Path.GetFileName(sP_Filename), this.clTbCrypt.Seriennummer, "DOWNLOAD");

                        }
                        // der Versuch (ggf. über den Proxy) ist gelungen: spätere Downloads werden wieder versucht
                        bG_WebException = false;
                        bG_Go = false;
                    }
                    catch (WebException ex)
                    {
                        nG_Count = 3;
                        clLog.Write("_DownloadFile", string.Format("WebException: Url {0} Filename {1} DownloadDir {2} Async {3}", sP_Url, sP_Filename, sP_DownloadDir, bP_Async));
                        clLog.Write("_DownloadFile", ex.Message);
                        clLog.Write("_DownloadFile", ex.ToString());
                        // The 404 and name-resolution checks match text in the exception message,
                        // the latter in German, so they depend on the framework's message
                        // language.
                        if (ex.Status == WebExceptionStatus.ConnectFailure)
                        {
                            bL_Return = false;
                            bG_Go = false;
                            bG_NoInternet = true;
                        }
                        else if (ex.Message.Contains("404"))
                        {
                            bL_Return = false;
                            bG_Go = false;
                            bG_404 = true;
                        }
                        else if (ex.Message.Contains("Remotename konnte nicht aufgelöst werden"))
                        {
                            bL_Return = false;
                            bG_Go = false;
                            bG_NoInternet = true;
                        }
                        else
                        {

                            if (bG_WebException)
                            {
                                MessageBoxShow("Webexception: " + ex.Message);
                                bL_Return = false;
                                bG_Go = false;
                            }
                            else
                            {
                                bG_WebException = true;
                            }
                        }

                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        nG_Count = 3;
                        clLog.Write("_DownloadFile", string.Format("SocketException: Url {0} Filename {1} DownloadDir {2} Async {3}", sP_Url, sP_Filename, sP_DownloadDir, bP_Async));
                        clLog.Write("_DownloadFile", ex.Message);
                        clLog.Write("_DownloadFile", ex.ToString());
                        clLog.Write("_DownloadFile", "Errorcode: " + ex.ErrorCode.ToString());
                    }
                    catch (Exception ex)
                    {
                        nG_Count = 3;
                        clLog.Write("_DownloadFile", ex.Message);
                        bL_Return = false;
                        bG_Go = false;
                        MessageBoxShow(ex.Message);
                    }
                    finally
                    {
                        // Runs after every attempt. For an async download this hides the bar until
                        // the progress timer shows it again.
                        DownloadStatus("", -1, 100);
                    }
                }
            }
            else
            {
                bL_Return = false;
            }
            return bL_Return;
        }
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Copies byte counts and percentage into the static fields the timer reads; once the
            // download is marked complete, the values are pinned to 100 percent.
            try
            {
                if (bG_Log)
                    clLog.Write("DownloadProgressCallback", string.Format("Akt {0} Max {1} Proz {2} bG_DownloadComplete {3}", e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage, bG_DownloadComplete));
                if (!bG_DownloadComplete)
                {
                    nG_AktDownload = (int)e.BytesReceived;
                    nG_MaxDownload = (int)e.TotalBytesToReceive;
                    nG_ProzDownload = e.ProgressPercentage;
                }
                else
                {
                    nG_AktDownload = nG_MaxDownload;
                    nG_ProzDownload = 100;
                }
            }
            catch (Exception ex)
            {
                clLog.Write("DownloadProgressCallback", ex.Message);
            }
        }
        private void DownloadFileCallback2(object sender, AsyncCompletedEventArgs e)
        {
            // Completion handler for async downloads. Unless cancelled, it unpacks and patches the
            // current archive through Fkt_Auspacken, which also starts the next download. When
            // that leaves sG_AktDownloadFile empty, no checked item remained and Fkt_Verteilung
            // finishes the run. A cancel resets the button, deletes the partly written file and
            // tells the user.
            try
            {
                if (bG_Log)
                {
                    if (e.Cancelled)
                    {
                        if (e.Error != null)
                        {
                            clLog.Write("DownloadFileCallback2", string.Format("Download abgebrochen Download Error {0}", e.Cancelled, e.Error.Message));
                        }
                        else
                        {
                            clLog.Write("DownloadFileCallback2", string.Format("Download abgebrochen Kein Fehlergrund übergeben"));

                        }
                    }
                    else
                    {
                        clLog.Write("DownloadFileCallback2", string.Format("Download erfolgreich abgeschlossen cancelled {0:B}", e.Cancelled));
                    }
                }
                bool bL_Return = true;
                bool bL_ApplicationClose = false;
                // Set before unpacking, because Fkt_Auspacken calls GetFiles, and a new download
                // started there must be able to clear the flag again.
                bG_DownloadComplete = true;
                DownloadStatus("", -1, 100);
                // Cancelled is true after the CancelAsync call in Pb_Download_Click.
                bG_CancelDownload = e.Cancelled;
                if (!bG_CancelDownload )
                {
                    if (sG_AktDownloadFile != "")
                    {
                        bL_Return = Fkt_Auspacken(sG_AktDownloadFile);
                    }
                    if (bL_Return == true && sG_AktDownloadFile == "")
                    {
                        if (this.bG_Log)
                            clLog.Write("DownloadFileCallback2", "Patchvorgang");
                        bL_ApplicationClose = Fkt_Verteilung(bL_ApplicationClose);
                        if (bL_ApplicationClose)
                        {
                            System.Threading.Thread.Sleep(1000);
                            Close();
                        }
                    }
                }
                else
                {
                    SetzeStatus("", -1);
                    Pb_Download.Text = STR_INSTALL;
                    if (System.IO.File.Exists(this.sG_AktDownloadFile))
                    {
                        System.IO.File.Delete(this.sG_AktDownloadFile);
                    }
                    MessageBoxShow("Der Patchvorgang wurde vom Benutzer abgebrochen.");
                }

            }
            catch (Exception ex)
            {
                clLog.Write("DownloadFileCallback2", ex.Message);
            }
        }

        private bool Fkt_Verteilung(bool bP_ApplicationClose)
        {
            // Patches Verteilen
            CMeldadorFile clMeldadorFile = new CMeldadorFile(sG_DownloadDir, sG_TBDir);
            // Final step: runs Init and, outside test mode, Patch over the download directory,
            // reports failures, deletes the archives and rebuilds the list from the stored XML. If
            // patches remain, success is reported. If none remain, Yes sets bG_PatchAll and
            // schedules a repeat through a new one-shot timer, while No returns true so the caller
            // closes the form.
            clMeldadorFile.IgnoreDateTime = Cbx_Overwrite.Checked;
            int nL_Files = clMeldadorFile.Init(clLog, bG_PatchAll);
            if (nL_Files > 0)
            {
                if (this.bG_Log)
                    clLog.Write("Fkt_Verteilung", "renmeNix patchen");
                SetzeStatus("renmeNix patchen", Ctrl_ProgressBar.Value + 2);

                if (TestOnlyMode == false)
                {
                    if (clMeldadorFile.Patch() == false)
                    {

                        if (this.bG_Log)
                            clLog.Write("Fkt_Verteilung", "Das Patchen der renmeNix Version ist fehlgeschlagen ex " + clMeldadorFile.Error);
                        string sL_Text = "Das Patchen der renmeNix Version ist fehlgeschlagen:\r\n";
                        for (int i = 0; i < nL_Files; i++)
                        {
                            sL_Text += "Datei: " + clMeldadorFile.sG_FileArray[i] + " Status: " + clMeldadorFile.sG_FileStatus[i] + "\r\n";
                        }
                        MessageBoxShow(sL_Text);
                        if (this.bG_Log)
                            clLog.Write("Fkt_Verteilung", sL_Text);
                    }
                }
            }
            else
            {
                if (this.bG_Log)
                    clLog.Write("Fkt_Verteilung", "nichts zum patchen da");
            }
            if (clMeldadorFile.Error != "")
                MessageBoxShow("Problem beim Verteilen der Patchdateien: " + clMeldadorFile.Error);
            if (DeleteArchive())
            {
                // FillGridView(0) rereads the stored XML and checks the installed files again
                // after patching.
                if (FillGridView(0) > 0)
                {
                    MessageBoxShow("Der Patchvorgang wurde erfolgreich duchgeführt.");
                }
                else
                {
                    Dlg_NoPatchAvailable clDlg = new Dlg_NoPatchAvailable("Der Patchvorgang wurde erfolgreich duchgeführt. Es gibt keine weiteren Patches mehr!");
                    if (clDlg.ShowDialog() == DialogResult.Yes)
                    {
                        bG_PatchAll = true;
                        rtnLastCall = StartReturn.Repeat;
                        System.Windows.Forms.Timer clTimer = new System.Windows.Forms.Timer();
                        clTimer.Tick += new EventHandler(OnTimerStart);
                        clTimer.Interval = 500; // 0.5 sec
                        clTimer.Start();
                    }
                    else
                    {
                        bP_ApplicationClose = true;
                    }

                }
            }
            else
            {
                MessageBoxShow("Der Patchvorgang wurde erfolgreich duchgeführt, jedoch konnten die Archive nicht entfernt werden");
            }
            SetzeStatus("", -1);
            Pb_Download.Text = STR_INSTALL;
            return bP_ApplicationClose;
        }
        /// <summary>
        /// Neu geladene Datei auspacken und Patchen
        /// </summary>
        private bool Fkt_Auspacken(string sP_File)
        {
            // Unpacks and patches sP_File if it exists, then resets the download display and calls
            // GetFiles for the next checked item. A missing file counts as success and simply
            // continues the chain, while a failed unpack stops it with a message. The result of
            // Fkt_Patchen does not change the return value.
            bool bL_Return = true;
            if (System.IO.File.Exists(sP_File))
            {
                if (this.bG_Log)
                    clLog.Write("DownloadFileCallback2", "Archiv entpacken " + sP_File);
                SetzeStatus("Archiv entpacken", Ctrl_ProgressBar.Value + 2);
                if (!Entpacken(sP_File))
                {
                    bL_Return = false;
                }
                else
                {
                    Fkt_Patchen(sP_File);
                }
            }

            // Nächste Datei entpacken
            if (bL_Return == true)
            {
                // The timer is stopped before the next download starts it again.
                clDownloadTimer.Stop();
                nG_AktDownload = 0;
                nG_MaxDownload = 0;
                DownloadStatus("", nG_AktDownload, nG_MaxDownload);
                Pb_Download.Text = STR_INSTALL;
                bL_Return = GetFiles(nG_LastRow);
            }
            else
            {
                MessageBoxShow("Es ist ein Problem beim entpacken der Datei " + sP_File + " aufgetreten");
            }
            return bL_Return;
        }
        private bool Fkt_Patchen(string sP_Archiv)
        {
            bool bL_Return = false;
            try
            {
                // Runs Init and, outside test mode, Patch for the freshly unpacked files and lists
                // each file's status when patching fails; exceptions are shown and logged.
                CMeldadorFile clMeldadorFile = new CMeldadorFile(sG_DownloadDir, sG_TBDir);
                clMeldadorFile.IgnoreDateTime = Cbx_Overwrite.Checked;
                int nL_Files = clMeldadorFile.Init(clLog, bG_PatchAll);
                if (nL_Files > 0)
                {
                    if (this.bG_Log)
                        clLog.Write("Fkt_Patchen", "Archiv " + sP_Archiv + " Dateien patchen");
                    if (!TestOnlyMode)
                    {
                        if (clMeldadorFile.Patch() == false)
                        {
                            if (this.bG_Log)
                                clLog.Write("DownloadFileCallback2", "Das Patchen der renmeNix Version ist fehlgeschlagen");
                            string sL_Text = "Das Patchen der renmeNix Version ist fehlgeschlagen:\r\n";
                            for (int i = 0; i < nL_Files; i++)
                            {
                                sL_Text += "Datei: " + clMeldadorFile.sG_FileArray[i] + " Status: " + clMeldadorFile.sG_FileStatus[i] + "\r\n";
                            }
                            MessageBoxShow(sL_Text);
                            if (this.bG_Log)
                                clLog.Write("Fkt_Patchen", sL_Text);
                            bL_Return = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                clLog.Write("Fkt_Patchen", "Archiv " + sP_Archiv + " " + ex.Message);
                MessageBoxShow(ex.Message);
            }

            return bL_Return;

        }

        /// <summary>
        /// Holt das TBAU-Verzeichniss aus der app.config
        /// </summary>
        /// <returns>true wenn ok</returns>
        private bool GetTbauVerzeichnis()
        {
            // Derives all working paths from the installation root. Started from the patcher
            // folder, c:\app\zusatz\patcher becomes c:\app\bin; otherwise the TBAUDIR setting plus
            // \bin is used. From c:\app\bin it yields c:\app\temp\patch for downloads,
            // c:\app\\zusatz\patcher as home and c:\app\ as root. The result comes from reading
            // renmenix.dat, and a missing download directory is created.
            bool bL_Return = true;
            try
            {
                clLog.Write("GetTbauVerzeichnis", string.Format("sG_AktDir {0}", sG_AktDir));
                if (sG_AktDir.IndexOf(STR_PATCH_VERZ) > 0)
                {
                    sG_AktDir = sG_AktDir.Replace(STR_PATCH_VERZ, @"bin");
                }
                else
                {
                    sG_AktDir = ConfigurationManager.AppSettings["TBAUDIR"];
                    if (sG_AktDir != "")
                    {
                        sG_AktDir = sG_AktDir.ToLower() + @"\bin";
                    }
                }
                if( sG_AktDir != "" )
                {
                    // Replace acts on every occurrence of the searched text in the path, not only
                    // on the last folder.
                    sG_DownloadDir = sG_AktDir.Replace(@"\bin", "") + sG_DownloadDir;
                    sG_HomeDir = sG_AktDir.Replace("bin", "") + sG_HomeDir;
                    sG_Packer = sG_AktDir + @"\arq32.exe";
                    sG_TBDir = sG_AktDir.Replace("bin", "");
                }
                clLog.Write("GetTbauVerzeichnis", string.Format("sG_AktDir {0} sG_DownloadDir {1} sG_HomeDir {2} sG_Packer {3} sG_TBDir {4}", sG_AktDir, sG_DownloadDir, sG_HomeDir, sG_Packer, sG_TBDir));
                bL_Return = (sG_AktDir == "" ? false : true);
                if (bL_Return)
                {
                    bL_Return = System.IO.File.Exists(sG_TBDir + @"\bin\renmenix.exe") || System.IO.File.Exists(sG_TBDir + @"\bin\" + sG_LockRenmenixFile);
                    bL_Return = clTbCrypt.LeseLizenzdatei(sG_TBDir + @"\bin\renmenix.dat");
                }
                if( System.IO.Directory.Exists(sG_DownloadDir) == false )
                {
                    System.IO.Directory.CreateDirectory(sG_DownloadDir);
                }
            }
            catch (Exception ex)
            {
                clLog.Write("GetTbauVerzeichnis", ex.Message);
                clLog.Write("GetTbauVerzeichnis", "sG_AktDir = " + sG_AktDir);
                MessageBoxShow(ex.Message);
            }
            return bL_Return;
        }
        /// <summary>
        /// Versionsnummer aus TP20GLOF.dll holen
        /// </summary>
        private bool GetTbauVersion()
        {
            bool bL_Return = true;
            string sL_Datei = sG_AktDir + @"\tp20glof.dll";
            if (System.IO.File.Exists(sL_Datei) == false)
            {
                sL_Datei = sL_Datei.Replace("bin", "dll");
            }
            if (System.IO.File.Exists(sL_Datei))
            {
                System.Diagnostics.FileVersionInfo fi = System.Diagnostics.FileVersionInfo.GetVersionInfo(sL_Datei);
                sG_TbauVersion = string.Format("{0}.{1}.{2}", fi.FileMajorPart, fi.FileMinorPart, fi.FileBuildPart);
            }
            else
            {
                bL_Return = false;
            }
            return bL_Return;

        }

        private void CtrlGridView_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void CtrlGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Data errors from the grid are swallowed instead of raising an exception.
            e.ThrowException = false;
        }

        private void Pb_Download_Click(object sender, EventArgs e)
        {
            // An empty Tag is normal mode. If no download is pending, the click resets the chain
            // state, unpacks leftovers, splits 90 percent of the bar among the checked entries and
            // calls GetFiles; if one is pending, CancelAsync cancels it, reaching
            // DownloadFileCallback2 as Cancelled. A non-empty Tag is leftover mode, which installs
            // the archives, restores the button, rebuilds the list and closes the form.
            CCursor clCurs = new CCursor(); 
            clLog.Write("Pb_Download_Click", "Lösche Alle Unterverzeichnisse aus dem TEMP Verzeichnis");
            // Subfolders left by earlier unpacking are removed before anything else.
            clLog.Write("Pb_Download_Click", string.Format("Löschergebnis: {0}", CDirectory.DeleteOnlySubfolders(sG_DownloadDir)));
            if (Pb_Download.Tag.ToString() == "")
            {
                if (bG_DownloadComplete)
                {
                    nG_LastRow = 0;
                    sG_AktDownloadFile = "";
                    bG_CancelDownload = false;
                    nG_LastRow = 0;
                    nG_LastProzent = 0;
                    nG_AktDownload = 0;
                    nG_MaxDownload = 0;
                    nG_ProzDownload = 0;
                    bG_CancelDownload = false;
                    SetzeStatus("Prüfe markierte Patches", 5);
                    int nL_Markiert = IsCheckedFiles();
                    if (nL_Markiert > 0)
                    {
                        SetzeStatus("Prüfe vorhandene Archive", 5);
                        if (AlteArchiveEntpacken())
                        {
                            // Integer division: 3 entries give 30 each and 7 give 12, so the bar
                            // may end short of 90.
                            nG_Inc = 90 / nL_Markiert;
                            Pb_Download.Text = STR_CANCELINSTALL;
                            GetFiles(0);
                        }
                        else
                        {
                            SetzeStatus("", -1);
                            MessageBoxShow("Beim Entpacken der vorhandenen Archive ist ein Problem aufgetreten");
                        }
                    }
                    else
                    {
                        SetzeStatus("", -1);
                        MessageBoxShow("Es wurden keine Patches ausgewählt");
                    }
                    clCurs.Hide();

                }
                else
                {
                    bG_CancelDownload = true;
                    clClient.CancelAsync();
                }
            }
            else
            {
                if (AlteArchiveEntpacken())
                {
                    Pb_Download.Text = sG_Pb_DownloadText;
                    Pb_Download.ForeColor = System.Drawing.Color.Black;
                    Pb_Download.Tag = "";
                    if (FillGridView(0) == 0)
                    {
                        MessageBoxShow("Für die installierte renmeNix Version gibt es keine neuen Patchdateien");
                        clCurs.Hide();
                    }
                    clLog.Write("Pb_Download_Click", "Close Patcher");
                    this.Close();
                }
            }
        }
        private bool Entpacken(string sP_PackerFile)
        {
            // Unpacks into the download directory with CPacker, then goes one level into each
            // subdirectory to unpack and delete nested files ending in arq or 7z. A failed nested
            // unpack marks false but continues, and a nested archive that survives deletion ends
            // that subdirectory's scan. Any exception shows a message and returns false.
            bool bL_Return = true;
            try
            {
                CPacker clP_Packer = new CPacker(clLog);
                if (clP_Packer.Entpacken(sP_PackerFile, sG_DownloadDir) != 0)
                {
                    MessageBoxShow(clP_Packer.GetError);
                    clLog.Write("Entpacken Packer error: ", string.Format("sP_PackerFile {0} sG_DownloadDir {1}", sP_PackerFile, sG_DownloadDir));
                    clLog.Write("Entpacken Packer error: ", clP_Packer.GetError);
                    bL_Return = false;
                }
                else
                {
                    DirectoryInfo clDirInfo = new DirectoryInfo(sG_DownloadDir);
                    foreach (DirectoryInfo clDir in clDirInfo.GetDirectories())
                    {
                        DirectoryInfo clInfo = new DirectoryInfo(clDir.FullName);
                        foreach (FileInfo clFile in clInfo.GetFiles())
                        {
                            if (clFile != null)
                            {
                                if (clFile.Name.EndsWith("arq") || clFile.Name.EndsWith("7z"))
                                {
                                    if (clP_Packer.Entpacken(clFile.FullName, clDir.FullName) != 0)
                                    {
                                        MessageBoxShow(clP_Packer.GetError);
                                        clLog.Write("Entpacken II", clP_Packer.GetError);
                                        bL_Return = false;
                                    }
                                    else
                                    {
                                        System.IO.File.Delete(clFile.FullName);
                                        if (System.IO.File.Exists(clFile.FullName))
                                        {
                                            bL_Return = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string sL_Hint = "Entpacken:" + ex.Message;
                MessageBoxShow(sL_Hint);
                clLog.Write("Entpacken", ex.Message);
                bL_Return = false;
            }
            return bL_Return;
        }
        private bool Entpacken_old(string sP_PackerFile)
        {
            // Runs the packer from the bin folder as a hidden process in the download directory,
            // with arguments chosen by extension. Standard output is read to the end before
            // WaitForExit, so a full output pipe cannot block the child while this thread waits.
            // Output containing CRC-32 counts as a failure and is reported to the user.
            bool bL_Return = true;
            System.Diagnostics.Process clExtern = new System.Diagnostics.Process();
            try
            {
                clExtern.StartInfo.FileName = sG_TBDir + @"\bin\" + Path.GetFileName(sG_Packer);
                clExtern.StartInfo.WorkingDirectory = sG_DownloadDir;
                if (Path.GetExtension(sP_PackerFile).ToUpper() == ".ARQ")
                {
                    clExtern.StartInfo.Arguments = ARQ_ARGS + sP_PackerFile;
                }
                else
                {
                    clExtern.StartInfo.Arguments = SIEBENZ_ARGS + sP_PackerFile;
                }
                clExtern.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                clExtern.StartInfo.UseShellExecute = false;
                clExtern.StartInfo.CreateNoWindow = true;
                clExtern.StartInfo.RedirectStandardOutput = true;
                clExtern.StartInfo.RedirectStandardError = true;
                clExtern.StartInfo.LoadUserProfile = true;
                clExtern.Start();
                string sL_Hint = clExtern.StandardOutput.ReadToEnd();
                clExtern.WaitForExit();
                if (sL_Hint.Contains("CRC-32"))
                {
                    MessageBoxShow("Die Patchdatei " + sP_PackerFile + " lässt sich nicht entpacken!!\r\nBitte melden Sie dieses Problem beim Support.");
                    if (System.IO.File.Exists(sG_DownloadDir + "\\" + sP_PackerFile))
                    {
                        System.IO.File.Delete(sG_DownloadDir + "\\" + sP_PackerFile);
                    }
                    bL_Return = false;
                }
            }
            catch (Exception ex)
            {
                string sL_Hint = "Entpacken:" + ex.Message;
                sL_Hint += " FileName: " + clExtern.StartInfo.FileName + " CWD: " + clExtern.StartInfo.WorkingDirectory + " eventuell ist der Patcker nicht über den Pfad erreichbar";
                MessageBoxShow(sL_Hint);
                clLog.Write("Entpacken", ex.Message);
                bL_Return = false;
            }
            return bL_Return;
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Releases the lock and removes unpack subfolders on every close except in /COUNT
            // mode, which never takes the lock.
            if (!CountOnlyMode)
            {
                string sL_Computername = "";
                string sL_Grund = "";
                Fkt_PatcherAktiv(false, ref sL_Computername, ref sL_Grund);
                clLog.Write("Form1_FormClosing", "Aufräumen - Lösche Alle Unterverzeichnisse aus dem TEMP Verzeichnis");
                clLog.Write("Form1_FormClosing", string.Format("Löschergebnis: {0}", CDirectory.DeleteOnlySubfolders(sG_DownloadDir)));
            }
        }

        private void CtrlListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CtrlListView.SelectedItems != null && CtrlListView.SelectedItems.Count > 0)
            {
                Anzeige((CPatchItem)CtrlListView.SelectedItems[0].Tag);
            }
        }
        private void MessageBoxShow(string sP_Message)
        {
            // The box is shown first, so the log line is written only after the user closes it.
            System.Windows.Forms.MessageBox.Show(sP_Message);
            if( bG_Log )
                clLog.Write("MessageBoxShow", sP_Message);
        }
        private DialogResult MessageBoxQuestionShow(string sP_Message, string sP_Title)
        {
            // The question is logged before it is shown; Yes is the default button.
            if( bG_Log )
                clLog.Write("MessageBoxShow", sP_Message);
            return System.Windows.Forms.MessageBox.Show(sP_Message, sP_Title
                                                                      , MessageBoxButtons.YesNo
                                                                      , MessageBoxIcon.Question
                                                                      , MessageBoxDefaultButton.Button1);
        }
        
        private void Anzeige(CPatchItem clP_PatchItem)
        {
            // Fills the detail panes: the section text in the large box, then the file name and
            // Stand in the single line.
            Dfl_MultiLine.Text = clP_PatchItem.sG_Programmabschnitt;
            Dfl_Dateibezeichnung.Text = clP_PatchItem.sG_Dateibezeichnung + " / " +clP_PatchItem.Stand;
        }

        private void LogFileToolStripDropDownButton_Click(object sender, EventArgs e)
        {
            // Opens the log in Notepad if the file exists.
            if (System.IO.File.Exists(clLog.LogFileName))
            {
                System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                cmd.StartInfo.FileName = "notepad";
                cmd.StartInfo.Arguments = clLog.LogFileName;
                cmd.Start();
            }
            else
            {
                MessageBoxShow("Es gibt noch Logdatei");
            }
        }
        private void Form1_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Ermittelt die Versionsnummer des Patchers
        /// </summary>
        /// <returns>Versionsnummer des Patchers</returns>
        private string GetAssemblyVersion()
        {
            Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string sL_Return = string.Format("{0}.{1}.{2}", executingAssembly.GetName().Version.Major, executingAssembly.GetName().Version.Minor, executingAssembly.GetName().Version.Build);
            return sL_Return;
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so Ctrl+A reaches the form even while the
            // list has focus, and it checks every entry.
            if (e.KeyCode == Keys.A && ModifierKeys == Keys.Control)
            {
                foreach (System.Object obj in CtrlListView.Items)
                {
                    ((ListViewItem)obj).Checked = true;
                }
            }
        }
        private bool FileRename(string sP_Source, string sP_NewName)
        {
            // Moves the file with FileInfo.MoveTo; a relative target resolves against the current
            // directory. Returns true only when the target exists afterwards. An exception, such
            // as a missing source or an existing target, is logged and gives false.
            bool bL_Return = false;
            clLog.Write("FileRename", string.Format("sP_Source {0} sP_NewName {1}", sP_Source, sP_NewName));
            try
            {
                FileInfo fi = new FileInfo(sP_Source);
                if (fi != null)
                {
                    fi.MoveTo(sP_NewName);
                    bL_Return = System.IO.File.Exists(sP_NewName);
                }
            }
            catch (Exception ex)
            {
                clLog.Write("FileRename", string.Format("Exception {0}", ex.Message));
            }
            clLog.Write("FileRename", string.Format("Return {0:B}", bL_Return));
            return bL_Return;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout, with list and button on the left, details on the right and the status
        /// strip below. bindingSource1 points at the typed hot_patch set that FillGridView fills,
        /// and the image keys follow the order of the MODUL constants. Pb_Download starts with an
        /// empty Tag for normal mode, and KeyPreview lets Form1_KeyDown see Ctrl+A.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.Ctrl_Status = new System.Windows.Forms.StatusStrip();
            this.Ctrl_ProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.Lbl_Statustext = new System.Windows.Forms.ToolStripStatusLabel();
            this.Ctrl_DownloadProgressbar = new System.Windows.Forms.ToolStripProgressBar();
            this.Lbl_Downloadtext = new System.Windows.Forms.ToolStripStatusLabel();
            this.LogFileToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.Lbl_TbauVerzeichnis = new System.Windows.Forms.Label();
            this.bindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.hot_patch1 = new Patcher.xsd.hot_patch();
            this.CtrlPanelOben = new System.Windows.Forms.Panel();
            this.CtrlPanelRechts = new System.Windows.Forms.Panel();
            this.CtrlPanelDetailUnten = new System.Windows.Forms.Panel();
            this.Dfl_MultiLine = new System.Windows.Forms.TextBox();
            this.CtrlPanelDetailOben = new System.Windows.Forms.Panel();
            this.Dfl_Dateibezeichnung = new System.Windows.Forms.TextBox();
            this.Lbl_Dateibezeichnung = new System.Windows.Forms.Label();
            this.CtrlSplitter = new System.Windows.Forms.Splitter();
            this.CtrlPanelLinks = new System.Windows.Forms.Panel();
            this.Cbx_Overwrite = new System.Windows.Forms.CheckBox();
            this.CtrlListView = new System.Windows.Forms.ListView();
            this.Pb_Download = new System.Windows.Forms.Button();
            this.Column1 = new System.Windows.Forms.ColumnHeader();
            this.CtrlImagelist = new System.Windows.Forms.ImageList(this.components);
            this.Ctrl_Status.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hot_patch1)).BeginInit();
            this.CtrlPanelOben.SuspendLayout();
            this.CtrlPanelRechts.SuspendLayout();
            this.CtrlPanelDetailUnten.SuspendLayout();
            this.CtrlPanelDetailOben.SuspendLayout();
            this.CtrlPanelLinks.SuspendLayout();
            this.SuspendLayout();
            // 
            // Ctrl_Status
            // 
            this.Ctrl_Status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Ctrl_ProgressBar,
            this.Lbl_Statustext,
            this.Ctrl_DownloadProgressbar,
            this.Lbl_Downloadtext,
            this.LogFileToolStripDropDownButton});
            this.Ctrl_Status.Location = new System.Drawing.Point(0, 472);
            this.Ctrl_Status.Name = "Ctrl_Status";
            this.Ctrl_Status.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.Ctrl_Status.Size = new System.Drawing.Size(941, 26);
            this.Ctrl_Status.TabIndex = 1;
            this.Ctrl_Status.Text = "statusStrip1";
            // 
            // Ctrl_ProgressBar
            // 
            this.Ctrl_ProgressBar.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Ctrl_ProgressBar.Name = "Ctrl_ProgressBar";
            this.Ctrl_ProgressBar.Size = new System.Drawing.Size(350, 20);
            // 
            // Lbl_Statustext
            // 
            this.Lbl_Statustext.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Lbl_Statustext.Name = "Lbl_Statustext";
            this.Lbl_Statustext.Size = new System.Drawing.Size(0, 21);
            // 
            // Ctrl_DownloadProgressbar
            // 
            this.Ctrl_DownloadProgressbar.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Ctrl_DownloadProgressbar.Name = "Ctrl_DownloadProgressbar";
            this.Ctrl_DownloadProgressbar.Size = new System.Drawing.Size(117, 20);
            this.Ctrl_DownloadProgressbar.Step = 1;
            this.Ctrl_DownloadProgressbar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.Ctrl_DownloadProgressbar.Visible = false;
            // 
            // Lbl_Downloadtext
            // 
            this.Lbl_Downloadtext.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Lbl_Downloadtext.Name = "Lbl_Downloadtext";
            this.Lbl_Downloadtext.Size = new System.Drawing.Size(0, 21);
            this.Lbl_Downloadtext.Visible = false;
            // 
            // LogFileToolStripDropDownButton
            // 
            this.LogFileToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.LogFileToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("LogFileToolStripDropDownButton.Image")));
            this.LogFileToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.LogFileToolStripDropDownButton.Name = "LogFileToolStripDropDownButton";
            this.LogFileToolStripDropDownButton.Size = new System.Drawing.Size(29, 24);
            this.LogFileToolStripDropDownButton.Text = "toolStripDropDownButton1";
            this.LogFileToolStripDropDownButton.Click += new System.EventHandler(this.LogFileToolStripDropDownButton_Click);
            // 
            // Lbl_TbauVerzeichnis
            // 
            this.Lbl_TbauVerzeichnis.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Lbl_TbauVerzeichnis.BackColor = System.Drawing.Color.Blue;
            this.Lbl_TbauVerzeichnis.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Lbl_TbauVerzeichnis.Font = new System.Drawing.Font("Arial", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Lbl_TbauVerzeichnis.ForeColor = System.Drawing.Color.White;
            this.Lbl_TbauVerzeichnis.Location = new System.Drawing.Point(0, 0);
            this.Lbl_TbauVerzeichnis.Name = "Lbl_TbauVerzeichnis";
            this.Lbl_TbauVerzeichnis.Size = new System.Drawing.Size(941, 39);
            this.Lbl_TbauVerzeichnis.TabIndex = 0;
            this.Lbl_TbauVerzeichnis.Text = "renmeNix-Installation";
            this.Lbl_TbauVerzeichnis.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bindingSource1
            // 
            this.bindingSource1.DataMember = "Patch";
            this.bindingSource1.DataSource = this.hot_patch1;
            // 
            // hot_patch1
            // 
            this.hot_patch1.DataSetName = "hot_patch";
            this.hot_patch1.Locale = new System.Globalization.CultureInfo("de");
            this.hot_patch1.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // CtrlPanelOben
            // 
            this.CtrlPanelOben.Controls.Add(this.CtrlPanelRechts);
            this.CtrlPanelOben.Controls.Add(this.CtrlSplitter);
            this.CtrlPanelOben.Controls.Add(this.CtrlPanelLinks);
            this.CtrlPanelOben.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CtrlPanelOben.Location = new System.Drawing.Point(0, 0);
            this.CtrlPanelOben.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlPanelOben.Name = "CtrlPanelOben";
            this.CtrlPanelOben.Size = new System.Drawing.Size(941, 472);
            this.CtrlPanelOben.TabIndex = 2;
            // 
            // CtrlPanelRechts
            // 
            this.CtrlPanelRechts.Controls.Add(this.CtrlPanelDetailUnten);
            this.CtrlPanelRechts.Controls.Add(this.CtrlPanelDetailOben);
            this.CtrlPanelRechts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CtrlPanelRechts.Location = new System.Drawing.Point(285, 0);
            this.CtrlPanelRechts.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlPanelRechts.Name = "CtrlPanelRechts";
            this.CtrlPanelRechts.Size = new System.Drawing.Size(656, 472);
            this.CtrlPanelRechts.TabIndex = 2;
            // 
            // CtrlPanelDetailUnten
            // 
            this.CtrlPanelDetailUnten.Controls.Add(this.Dfl_MultiLine);
            this.CtrlPanelDetailUnten.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CtrlPanelDetailUnten.Location = new System.Drawing.Point(0, 39);
            this.CtrlPanelDetailUnten.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlPanelDetailUnten.Name = "CtrlPanelDetailUnten";
            this.CtrlPanelDetailUnten.Size = new System.Drawing.Size(656, 433);
            this.CtrlPanelDetailUnten.TabIndex = 1;
            // 
            // Dfl_MultiLine
            // 
            this.Dfl_MultiLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Dfl_MultiLine.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Dfl_MultiLine.Location = new System.Drawing.Point(0, 0);
            this.Dfl_MultiLine.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Dfl_MultiLine.Multiline = true;
            this.Dfl_MultiLine.Name = "Dfl_MultiLine";
            this.Dfl_MultiLine.ReadOnly = true;
            this.Dfl_MultiLine.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.Dfl_MultiLine.Size = new System.Drawing.Size(656, 433);
            this.Dfl_MultiLine.TabIndex = 0;
            // 
            // CtrlPanelDetailOben
            // 
            this.CtrlPanelDetailOben.Controls.Add(this.Dfl_Dateibezeichnung);
            this.CtrlPanelDetailOben.Controls.Add(this.Lbl_Dateibezeichnung);
            this.CtrlPanelDetailOben.Dock = System.Windows.Forms.DockStyle.Top;
            this.CtrlPanelDetailOben.Location = new System.Drawing.Point(0, 0);
            this.CtrlPanelDetailOben.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlPanelDetailOben.Name = "CtrlPanelDetailOben";
            this.CtrlPanelDetailOben.Size = new System.Drawing.Size(656, 39);
            this.CtrlPanelDetailOben.TabIndex = 0;
            // 
            // Dfl_Dateibezeichnung
            // 
            this.Dfl_Dateibezeichnung.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Dfl_Dateibezeichnung.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Dfl_Dateibezeichnung.Location = new System.Drawing.Point(211, 5);
            this.Dfl_Dateibezeichnung.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Dfl_Dateibezeichnung.Name = "Dfl_Dateibezeichnung";
            this.Dfl_Dateibezeichnung.ReadOnly = true;
            this.Dfl_Dateibezeichnung.Size = new System.Drawing.Size(756, 22);
            this.Dfl_Dateibezeichnung.TabIndex = 1;
            // 
            // Lbl_Dateibezeichnung
            // 
            this.Lbl_Dateibezeichnung.AutoSize = true;
            this.Lbl_Dateibezeichnung.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Lbl_Dateibezeichnung.Location = new System.Drawing.Point(3, 9);
            this.Lbl_Dateibezeichnung.Name = "Lbl_Dateibezeichnung";
            this.Lbl_Dateibezeichnung.Size = new System.Drawing.Size(172, 16);
            this.Lbl_Dateibezeichnung.TabIndex = 0;
            this.Lbl_Dateibezeichnung.Text = "Dateibezeichnung / Stand";
            // 
            // CtrlSplitter
            // 
            this.CtrlSplitter.Location = new System.Drawing.Point(279, 0);
            this.CtrlSplitter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlSplitter.Name = "CtrlSplitter";
            this.CtrlSplitter.Size = new System.Drawing.Size(6, 472);
            this.CtrlSplitter.TabIndex = 1;
            this.CtrlSplitter.TabStop = false;
            // 
            // CtrlPanelLinks
            // 
            this.CtrlPanelLinks.Controls.Add(this.Cbx_Overwrite);
            this.CtrlPanelLinks.Controls.Add(this.CtrlListView);
            this.CtrlPanelLinks.Controls.Add(this.Pb_Download);
            this.CtrlPanelLinks.Dock = System.Windows.Forms.DockStyle.Left;
            this.CtrlPanelLinks.Location = new System.Drawing.Point(0, 0);
            this.CtrlPanelLinks.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlPanelLinks.Name = "CtrlPanelLinks";
            this.CtrlPanelLinks.Size = new System.Drawing.Size(279, 472);
            this.CtrlPanelLinks.TabIndex = 0;
            // 
            // Cbx_Overwrite
            // 
            this.Cbx_Overwrite.AutoSize = true;
            this.Cbx_Overwrite.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Cbx_Overwrite.Location = new System.Drawing.Point(0, 394);
            this.Cbx_Overwrite.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Cbx_Overwrite.Name = "Cbx_Overwrite";
            this.Cbx_Overwrite.Padding = new System.Windows.Forms.Padding(2);
            this.Cbx_Overwrite.Size = new System.Drawing.Size(279, 24);
            this.Cbx_Overwrite.TabIndex = 3;
            this.Cbx_Overwrite.Text = "Patches unabhängig von Dateidatum laden";
            this.Cbx_Overwrite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.Cbx_Overwrite.UseVisualStyleBackColor = true;
            // 
            // Pb_Download
            // 
            this.Pb_Download.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.Pb_Download.Location = new System.Drawing.Point(0, 418);
            this.Pb_Download.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Pb_Download.Name = "Pb_Download";
            this.Pb_Download.Size = new System.Drawing.Size(279, 54);
            this.Pb_Download.TabIndex = 0;
            this.Pb_Download.Tag = "";
            this.Pb_Download.Text = STR_INSTALL;
            this.Pb_Download.UseVisualStyleBackColor = true;
            this.Pb_Download.Click += new System.EventHandler(this.Pb_Download_Click);
            // 
            // CtrlListView
            // 
            this.CtrlListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.CtrlListView.CheckBoxes = true;
            this.CtrlListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Column1});
            this.CtrlListView.GridLines = true;
            this.CtrlListView.HideSelection = false;
            this.CtrlListView.Location = new System.Drawing.Point(0, 0);
            this.CtrlListView.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.CtrlListView.MultiSelect = false;
            this.CtrlListView.Name = "CtrlListView";
            this.CtrlListView.Size = new System.Drawing.Size(279, 393);
            this.CtrlListView.SmallImageList = this.CtrlImagelist;
            this.CtrlListView.TabIndex = 0;
            this.CtrlListView.UseCompatibleStateImageBehavior = false;
            this.CtrlListView.View = System.Windows.Forms.View.SmallIcon;
            this.CtrlListView.SelectedIndexChanged += new System.EventHandler(this.CtrlListView_SelectedIndexChanged);
            // 
            // Column1
            // 
            this.Column1.Text = "Anwendung";
            this.Column1.Width = 100;
            // 
            // CtrlImagelist
            // 
            this.CtrlImagelist.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("CtrlImagelist.ImageStream")));
            this.CtrlImagelist.TransparentColor = System.Drawing.Color.Transparent;
            this.CtrlImagelist.Images.SetKeyName(0, "TB_LOGO1.BMP");
            this.CtrlImagelist.Images.SetKeyName(1, "PROAVA0.BMP");
            this.CtrlImagelist.Images.SetKeyName(2, "PROCASH0.BMP");
            this.CtrlImagelist.Images.SetKeyName(3, "PROFIT0.BMP");
            this.CtrlImagelist.Images.SetKeyName(4, "PROPLAN0.BMP");
            this.CtrlImagelist.Images.SetKeyName(5, "PROPREI0.BMP");
            this.CtrlImagelist.Images.SetKeyName(6, "PROVIS0.BMP");
            this.CtrlImagelist.Images.SetKeyName(7, "PROWOCH0.BMP");
            this.CtrlImagelist.Images.SetKeyName(8, "Service0.bmp");
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(941, 498);
            this.Controls.Add(this.CtrlPanelOben);
            this.Controls.Add(this.Ctrl_Status);
            this.Controls.Add(this.Lbl_TbauVerzeichnis);
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "Form1";
            this.Text = "renmenix Patcher";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.Ctrl_Status.ResumeLayout(false);
            this.Ctrl_Status.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hot_patch1)).EndInit();
            this.CtrlPanelOben.ResumeLayout(false);
            this.CtrlPanelRechts.ResumeLayout(false);
            this.CtrlPanelDetailUnten.ResumeLayout(false);
            this.CtrlPanelDetailUnten.PerformLayout();
            this.CtrlPanelDetailOben.ResumeLayout(false);
            this.CtrlPanelDetailOben.PerformLayout();
            this.CtrlPanelLinks.ResumeLayout(false);
            this.CtrlPanelLinks.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Designer-created fields; components holds the binding source and image list, which
        /// Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip Ctrl_Status;
        private System.Windows.Forms.ToolStripStatusLabel Lbl_Statustext;
        private System.Windows.Forms.ToolStripProgressBar Ctrl_ProgressBar;
        private System.Windows.Forms.Label Lbl_TbauVerzeichnis;
        private System.Windows.Forms.BindingSource bindingSource1;
        /// <summary>
        /// Typed DataSet behind bindingSource1; FillGridView reaches it through DataSource and
        /// reads hot_patches.xml into it.
        /// </summary>
        private Patcher.xsd.hot_patch hot_patch1;
        private System.Windows.Forms.ToolStripProgressBar Ctrl_DownloadProgressbar;
        private System.Windows.Forms.ToolStripStatusLabel Lbl_Downloadtext;
        private System.Windows.Forms.Panel CtrlPanelOben;
        private System.Windows.Forms.Panel CtrlPanelLinks;
        private System.Windows.Forms.Button Pb_Download;
        private System.Windows.Forms.Panel CtrlPanelRechts;
        private System.Windows.Forms.Splitter CtrlSplitter;
        private System.Windows.Forms.ListView CtrlListView;
        private System.Windows.Forms.ColumnHeader Column1;
        private System.Windows.Forms.Panel CtrlPanelDetailOben;
        private System.Windows.Forms.Label Lbl_Dateibezeichnung;
        private System.Windows.Forms.Panel CtrlPanelDetailUnten;
        private System.Windows.Forms.TextBox Dfl_MultiLine;
        private System.Windows.Forms.TextBox Dfl_Dateibezeichnung;
        private System.Windows.Forms.ImageList CtrlImagelist;
        private System.Windows.Forms.ToolStripDropDownButton LogFileToolStripDropDownButton;
        /// <summary>
        /// Its Checked state is passed as IgnoreDateTime to every CMeldadorFile this form creates.
        /// </summary>
        private System.Windows.Forms.CheckBox Cbx_Overwrite;
    }
}
