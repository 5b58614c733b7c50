/*
 * Scaffolding for driving the real Form1 in process. Priv reaches private members by reflection,
 * and Installation lays out a throwaway install folder. Ui creates the form without its start
 * timer and answers every modal dialog from one repeating WinForms timer, while Archive builds 7z
 * or zip archives and Katalog writes hot_patches.xml. Ui's Messages, OnDialog and timer are static
 * for the whole run, so tests that change OnDialog set it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Patcher;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Zugriff auf private Felder und Methoden des echten Codes</summary>
    static class Priv
    {
        /// <summary>
        /// Covers members of any visibility, instance or static, in one lookup.
        /// </summary>
        const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object o, string name)
        {
            Type t = o.GetType();
            FieldInfo f = t.GetField(name, ALL);
            // Falls back to a property when no field of that name exists.
            return (T)(f != null ? f.GetValue(o) : t.GetProperty(name, ALL).GetValue(o));
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, ALL).SetValue(o, value);
        }

        public static T Call<T>(object o, string name, params object[] args)
        {
            // Picks the first method with that name and argument count, so overloads are told
            // apart only by parameter count; Invoke copies ref results back into args.
            return (T)o.GetType().GetMethods(ALL).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);
        }
    }

    /// <summary>Eine renmeNix-Installation in einem Ordner in Kleinschreibung, ohne Lizenzdatei</summary>
    class Installation : IDisposable
    {
        /// <summary>
        /// Eight hex characters of a fresh GUID give each instance its own lower-case folder under
        /// the temp path.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "renmenix-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public Installation()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "bin"));
            Directory.CreateDirectory(Path.Combine(Dir, "zusatz", "patcher"));
            File.WriteAllText(Path.Combine(Dir, "bin", "renmenix.exe"), "renmenix");
            // Dateiversion 12.3.4 wie der Stand-in stubs/installation/tp20glof.cs
            File.Copy(Path.Combine(Ui.ProgramDir, "Patcher.Tests.dll"), Path.Combine(Dir, "bin", "tp20glof.dll"));
        }

        /// <summary>
        /// Backslashes become slashes so Windows-style relative paths also resolve on Unix.
        /// </summary>
        public string this[string relative] { get { return Path.Combine(Dir, relative.Replace('\\', '/')); } }

        public string Write(string relative, string text, DateTime time)
        {
            return WriteFile(this[relative], text, time);
        }

        /// <summary>Schreibt die Datei samt Ordnern mit der Änderungszeit time</summary>
        public static string WriteFile(string file, string text, DateTime time)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            // The time is set after writing, since writing would otherwise leave the current time
            // on the file.
            File.SetLastWriteTime(file, time);
            return file;
        }

        public void Dispose()
        {
            // An IOException during cleanup is swallowed so a file still held open cannot fail the
            // test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>Der echte Form1 mit dem Zustand, den GetTbauVerzeichnis ohne Lizenz hinterlässt</summary>
    static class Ui
    {
        public static readonly string ProgramDir = Path.GetDirectoryName(typeof(Form1).Assembly.Location);
        public static readonly List<string> Messages = new List<string>();
        static Timer clBoxTimer;
        /// <summary>Antwort auf einen eigenen Dialog des Patchers (Dlg_NoPatchAvailable, FrmEntwicklung)</summary>
        public static Action<Form> OnDialog = f => f.DialogResult = DialogResult.No;

        /// <summary>Form1 wie vom Programm erzeugt und angezeigt, ohne dass sein Start-Timer Start() aufruft</summary>
        public static Form1 NewForm(params string[] args)
        {
            Form1 form = new Form1(args);
            // The start timer is stopped before Show so Start never runs by itself; tests call its
            // steps directly.
            StopStartTimer(form);
            form.Show();
            AnswerMessageBoxes();
            return form;
        }

        /// <summary>GetTbauVerzeichnis aus inst\zusatz\patcher (ohne Lizenz false), dann Version und Rechte</summary>
        public static Form1 Behind(Installation inst, string rechte = "0", params string[] args)
        {
            Form1 form = NewForm(args);
            // Points the form's working folder at the installation's zusatz\patcher, written with
            // a backslash as on Windows.
            Priv.Set(form, "sG_AktDir", inst.Dir + @"\zusatz\patcher");
            // Without a license file GetTbauVerzeichnis is expected to return false; the tests
            // build on the state it leaves.
            Assert.False(Priv.Call<bool>(form, "GetTbauVerzeichnis"));
            Assert.True(Priv.Call<bool>(form, "GetTbauVersion"));
            // The rights string defaults to "0"; callers pass others, e.g. "2" in CatalogueTests.
            Priv.Get<CTbCrypt>(form, "clTbCrypt").Rechte = rechte;
            return form;
        }

        static void StopStartTimer(Form1 form)
        {
            // Mono's X11 backend keeps timers in private lists: one for timers without a queue,
            // and one per message queue.
            Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            var lists = new List<IList> { (IList)x11.GetField("unattached_timer_list", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) };
            foreach (object queue in ((Hashtable)x11.GetField("MessageQueues", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Values)
                lists.Add((IList)queue.GetType().GetField("timer_list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queue));
            foreach (Timer t in lists.SelectMany(l => l.Cast<object>()).OfType<Timer>().ToList())
            {
                Delegate tick = Priv.Get<Delegate>(t, "Tick");
                // Only timers whose Tick calls this form's OnTimerStart are stopped; others,
                // including the dialog-answer timer, keep running.
                if (tick != null && tick.GetInvocationList().Any(d => d.Target == form && d.Method.Name == "OnTimerStart"))
                    t.Stop();
            }
        }

        /// <summary>Schließt jede MessageBox (OK / Ja) und merkt sich ihren Text</summary>
        static void AnswerMessageBoxes()
        {
            // One timer serves the whole run; later calls return at once.
            if (clBoxTimer != null) return;
            clBoxTimer = new Timer { Interval = 100 };
            clBoxTimer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Message boxes are recognised by Mono's internal type name; their text is
                    // added to Messages, then YesNo boxes get Yes and all others OK.
                    if (f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm")
                    {
                        Messages.Add(Priv.Get<string>(f, "msgbox_text"));
                        f.DialogResult = Priv.Get<MessageBoxButtons>(f, "msgbox_buttons") == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK;
                    }
                    else if (f.Modal && OnDialog != null)
                    {
                        // Any other modal form goes to OnDialog, which either sets its
                        // DialogResult or clicks one of its buttons.
                        OnDialog(f);
                    }
                }
            };
            clBoxTimer.Start();
        }

        /// <summary>Die Schaltfläche, wie Start sie bei gefüllter Liste hinterlässt (keine vorhandenen Archive, kein Download aktiv)</summary>
        public static Button DownloadButton(Form1 form)
        {
            Button pb = Priv.Get<Button>(form, "Pb_Download");
            // Sets the two fields the tests rely on for that state, so a click can follow without
            // running Start.
            pb.Tag = "";
            Priv.Set(form, "bG_DownloadComplete", true);
            return pb;
        }

        /// <summary>Verarbeitet Nachrichten, bis die Bedingung gilt</summary>
        public static void PumpUntil(Func<bool> done, int seconds = 30)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                // Fails the test once the limit passes instead of hanging.
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "Zeitüberschreitung");
                // DoEvents lets timers, including the dialog-answer timer, and UI callbacks run
                // while waiting.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>Startet Patcher.exe als eigenen Prozess; gibt den Exitcode zurück</summary>
        public static int RunPatcher(string args, int seconds = 60)
        {
            var psi = new ProcessStartInfo("mono", "Patcher.exe " + args) { WorkingDirectory = ProgramDir, UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                // On timeout the process is killed before throwing, so no stray patcher keeps
                // running.
                if (!p.WaitForExit(seconds * 1000)) { p.Kill(); throw new TimeoutException("Patcher.exe " + args); }
                return p.ExitCode;
            }
        }

        /// <summary>Klickt im Dialog die Schaltfläche mit dem Text</summary>
        public static void Click(Form f, string text)
        {
            // First throws when no button carries that text.
            f.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// Reads Patcher.log from the program directory afresh on every access.
        /// </summary>
        public static string Log { get { return File.ReadAllText(Path.Combine(ProgramDir, "Patcher.log"), System.Text.Encoding.UTF8); } }
    }
}

namespace Patcher.Tests
{
    /// <summary>Baut Testarchive: .7z mit dem 7z-Programm, .arq als Zip (der crush32-Stand-in liest, was libarchive liest)</summary>
    static class Archive
    {
        /// <summary>Archiv (.7z oder .arq) aus Dateien "pfad=inhalt", alle mit der Änderungszeit time</summary>
        public static string Build(string archive, DateTime time, params string[] files)
        {
            // A temporary source tree is filled, archived and deleted again.
            string dir = Path.Combine(Path.GetTempPath(), "patcher-quelle-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string f in files)
                Installation.WriteFile(Path.Combine(dir, f.Split('=')[0]), f.Split('=')[1], time);
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            // Any name not ending in .7z is built as a zip archive.
            if (archive.EndsWith(".7z")) SevenZip(archive, dir); else Arq(archive, dir);
            Directory.Delete(dir, true);
            return archive;
        }

        public static string SevenZip(string archive, string sourceDir, string options = "")
        {
            // Runs 7z inside the source folder and adds "." so entries are stored relative to it;
            // -y answers prompts, -bd turns off the progress indicator.
            var psi = new ProcessStartInfo("7z", "a -bd -y " + options + " \"" + archive + "\" .") { WorkingDirectory = sourceDir, UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // Output is drained before waiting so a full pipe cannot block 7z.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return archive;
        }

        public static string Arq(string archive, string sourceDir)
        {
            // CreateFromDirectory throws if the target file already exists.
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceDir, archive);
            return archive;
        }
    }
}

namespace Patcher.Tests
{
    /// <summary>Schreibt einen Patchkatalog hot_patches.xml</summary>
    static class Katalog
    {
        public static string Patch(string anwendung, string archiv, string datei, DateTime aenddat, string abschnitt = "Abschnitt")
        {
            // aenddat uses the sortable "s" format; patchfile and zielpfad are the file name and
            // folder of datei, e.g. "bin/hilfe.txt" gives hilfe.txt and bin.
            return "<Patch><Anwendung>" + anwendung + "</Anwendung><ProgrammAbschnitt>" + abschnitt + "</ProgrammAbschnitt><DateiBezeichnung>"
                + archiv + " Text</DateiBezeichnung><Stand>01.12.2026</Stand><Patchfile><patchfile>" + Path.GetFileName(datei)
                + "</patchfile><zielpfad>" + Path.GetDirectoryName(datei) + "</zielpfad><aenddat>" + aenddat.ToString("s") + "</aenddat></Patchfile></Patch>";
        }

        public static string Xml(params string[] patches)
        {
            // With no patches this yields an empty hot_patch root, the catalogue the retry test
            // serves.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><hot_patch>" + string.Concat(patches) + "</hot_patch>";
        }

        public static void Write(Installation inst, params string[] patches)
        {
            // Overwrites the catalogue in zusatz/patcher, where the form looks after Ui.Behind.
            File.WriteAllText(inst["zusatz/patcher/hot_patches.xml"], Xml(patches));
        }
    }
}
