/*
 * Tests the /COUNT exit codes, log rotation and the log button, and the two crypt classes. /COUNT
 * runs in a separate mono process compiled from CountChild.cs so that its exit code can be read.
 * BuildCountChild must run before RunCountChild, because it writes countchild.exe and its config
 * into the program folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>/COUNT, Patcher.log, CCrypt und CTbCrypt (NOTES Jobs 12, 15, 16, 17)</summary>
    public class ModeTests
    {
        /// <summary>Baut den Kindprozess tests/child/CountChild.cs mit der Konfiguration für inst</summary>
        static void BuildCountChild(Installation inst)
        {
            // mcs compiles CountChild.cs against Patcher.exe; a nonzero exit code fails the test
            // before the config is written.
            string dir = Ui.ProgramDir;
            var mcs = Process.Start(new ProcessStartInfo("mcs", "-nologo -r:Patcher.exe -r:System.Windows.Forms.dll -out:countchild.exe CountChild.cs") { WorkingDirectory = dir, UseShellExecute = false });
            mcs.WaitForExit();
            Assert.Equal(0, mcs.ExitCode);
            // The child takes the patcher's own config with /tmp/renmenix replaced by this
            // installation's folder, so that the child works on it.
            File.WriteAllText(Path.Combine(dir, "countchild.exe.config"),
                File.ReadAllText(Path.Combine(dir, "Patcher.exe.config")).Replace("/tmp/renmenix", inst.Dir));
        }

        static int RunCountChild(Installation inst, bool behind)
        {
            // With behind set, the installation folder is passed as an argument and the child sets
            // up Form1 itself; without it, the child goes through Program.Main.
            using (Process p = Process.Start(new ProcessStartInfo("mono", "countchild.exe" + (behind ? " " + inst.Dir : "")) { WorkingDirectory = Ui.ProgramDir, UseShellExecute = false }))
            {
                // A child that hangs fails the test after 60 seconds instead of blocking it.
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void CountExitsWith2WithoutLicenceAndWithTheNumberOfPatchesBehindIt()
        {
            using (var inst = new Installation())
            {
                BuildCountChild(inst);
                // durch Program.Main; Monos Absturz in Finalizern beim Beenden (Exitcode 255) kommt nicht in jedem Lauf
                for (int i = 0; i < 5; i++)
                    Assert.Equal(2, RunCountChild(inst, false));
                // Without a licence every run exits with 2, and the log records the call error.
                Assert.Contains("Errorlevel Fehler beim Aufruf", Ui.Log);
                // One catalog patch whose file bin/fehlt.dll is absent gives exit code 1; an empty
                // catalog gives 0.
                Katalog.Write(inst, Katalog.Patch("renmenix", "basis01.7z", "bin/fehlt.dll", DateTime.Now));
                Assert.Equal(1, RunCountChild(inst, true));
                Katalog.Write(inst);
                Assert.Equal(0, RunCountChild(inst, true));
            }
        }

        [Fact]
        public void LogRotatesPastOneMegabyteAndTheButtonOpensItInNotepad()
        {
            using (var inst = new Installation())
            {
                Directory.SetCurrentDirectory(inst.Dir);
                // The log is one character over 1 000 000, so the next write moves it to
                // Patcher.bak unchanged and starts a new Patcher.log.
                File.WriteAllText("Patcher.log", new string('x', 1000001));
                new CLog().Write("Test", "neu");
                Assert.Equal(1000001, new FileInfo("Patcher.bak").Length);
                Assert.Contains("Test neu", File.ReadAllText("Patcher.log"));

                // A shell script named notepad, put first on PATH, copies whatever file it
                // receives to geoeffnet.txt, which shows what the button opened.
                File.WriteAllText(inst["notepad"], "#!/bin/sh\ncp \"$1\" \"" + inst["geoeffnet.txt"] + "\"\n");
                Process.Start("chmod", "+x " + inst["notepad"]).WaitForExit();
                string path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", inst.Dir + ":" + path);
                using (Form1 form = Ui.NewForm())
                {
                    Priv.Get<ToolStripDropDownButton>(form, "LogFileToolStripDropDownButton").PerformClick();
                    // The open happens asynchronously, so the test pumps messages until the copy
                    // appears.
                    Ui.PumpUntil(() => File.Exists(inst["geoeffnet.txt"]));
                    Assert.Contains("Patcherstart", File.ReadAllText(inst["geoeffnet.txt"]));
                }
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void CCryptGivesTheTextBackAndRefusesAMissingOrUnwritableKeyFile()
        {
            using (var inst = new Installation())
            {
                var crypt = new CCrypt();
                string verschluesselt = "", klar = "";
                // Round trip without a key file: the ciphertext differs from the input and
                // decrypts back to it.
                Assert.True(crypt.Verschluesselung("Lizenz Müller 4711", ref verschluesselt));
                Assert.NotEqual("Lizenz Müller 4711", verschluesselt);
                Assert.True(crypt.Enschluesselung(verschluesselt, ref klar));
                Assert.Equal("Lizenz Müller 4711", klar);

                string key = inst["schluessel.txt"];
                // The key file holds exactly 512 uppercase letters; writing it into a missing
                // folder fails with an Error that starts with WriteKeyToFile:.
                Assert.True(crypt.TextGenKeyFile(key));
                Assert.Matches("^[A-Z]{512}$", File.ReadAllText(key));
                Assert.False(crypt.TextGenKeyFile(inst["fehlt/schluessel.txt"]));
                Assert.StartsWith("WriteKeyToFile:", crypt.Error);
                Assert.True(crypt.TextVerschluesselung("Geheimer Text", ref verschluesselt, key));
                Assert.NotEqual("Geheimer Text", verschluesselt);
                Assert.True(crypt.TextEntschluesselung(verschluesselt, ref klar, key));
                Assert.Equal("Geheimer Text", klar);
                // A missing key file makes decryption fail with an Error that starts with
                // ReadKeyFromFile:.
                Assert.False(crypt.TextEntschluesselung(verschluesselt, ref klar, inst["fehlt.txt"]));
                Assert.StartsWith("ReadKeyFromFile:", crypt.Error);

                // Applying EncryptDecrypt twice returns the original text.
                Assert.Equal("Geheimer Text", crypt.EncryptDecrypt(crypt.EncryptDecrypt("Geheimer Text")));
            }
        }

        [Fact]
        public void CTbCryptModuleFlagsFromRechteAndRefusedLicenceFiles()
        {
            // Rechte is read as a number of flag bits; 2 sets only FreigabeProProFit.
            var tb = new CTbCrypt { Rechte = "2" };
            Assert.Equal(new[] { true, false, false, false, false, false, false },
                new[] { tb.FreigabeProProFit, tb.FreigabeProProCash, tb.FreigabeProProWoche, tb.FreigabeProProVis, tb.FreigabeProProPreis, tb.FreigabeProProAVA, tb.FreigabeProProPlan });
            // The OR of the seven bit values sets every module flag, and text that is not a number
            // clears them.
            tb.Rechte = (0x0002 | 0x0010 | 0x0040 | 0x0008 | 0x0080 | 0x0400 | 0x0100).ToString();
            Assert.True(tb.FreigabeProProFit && tb.FreigabeProProCash && tb.FreigabeProProWoche && tb.FreigabeProProVis && tb.FreigabeProProPreis && tb.FreigabeProProAVA && tb.FreigabeProProPlan);
            tb.Rechte = "keine Zahl";
            Assert.False(tb.FreigabeProProFit || tb.FreigabeProProPlan);

            using (var inst = new Installation())
            {
                // A missing licence file fails, and a file that is too short fails at decryption.
                Assert.False(tb.LeseLizenzdatei(inst["bin/renmenix.dat"]));
                File.WriteAllText(inst["bin/renmenix.dat"], "zu kurz");
                Assert.False(tb.LeseLizenzdatei(inst["bin/renmenix.dat"]));
                Assert.StartsWith("Enschluesselung:", tb.Error);
            }
        }
    }
}
