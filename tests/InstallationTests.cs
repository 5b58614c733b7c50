/*
 * Tests locating the installation from the patcher's folder, reading the product version from
 * tp20glof.dll, and the lock file bin/patcheraktiv.txt, which refuses a second computer. Each call
 * is made on the form by name, and the result is read back from its private fields.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Installation finden, Version, Sperre (NOTES Jobs 2 bis 4)</summary>
    public class InstallationTests
    {
        [Fact]
        public void GetTbauVerzeichnisTurnsPatcherFolderIntoBinAndRefusesMissingLicence()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.NewForm())
            {
                // sG_AktDir points to a patcher folder two levels below the root;
                // GetTbauVerzeichnis rewrites it to bin and sets sG_TBDir to the root with a
                // trailing backslash.
                Priv.Set(form, "sG_AktDir", inst.Dir + @"\zusatz\patcher");
                // It returns false because no licence file exists, yet by then both folders are
                // set and temp/patch has been created.
                Assert.False(Priv.Call<bool>(form, "GetTbauVerzeichnis"));
                Assert.Equal(inst.Dir + @"\bin", Priv.Get<string>(form, "sG_AktDir"));
                Assert.Equal(inst.Dir + @"\", Priv.Get<string>(form, "sG_TBDir"));
                Assert.True(Directory.Exists(inst["temp/patch"]));
                // The refusal reason comes from clTbCrypt's Error, which starts with the name of
                // the method that failed.
                Assert.StartsWith("LeseLizenzdatei", Priv.Get<CTbCrypt>(form, "clTbCrypt").Error);
            }
        }

        [Fact]
        public void GetTbauVersionReadsBinThenDllFolder()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // Ui.Behind has already read the version from bin/tp20glof.dll.
                Assert.Equal("12.3.4", Priv.Get<string>(form, "sG_TbauVersion"));
                Directory.CreateDirectory(inst["dll"]);
                // Moving the DLL to dll and clearing the version exercises the fallback folder;
                // once the DLL is deleted, GetTbauVersion returns false.
                File.Move(inst["bin/tp20glof.dll"], inst["dll/tp20glof.dll"]);
                Priv.Set(form, "sG_TbauVersion", "");
                Assert.True(Priv.Call<bool>(form, "GetTbauVersion"));
                Assert.Equal("12.3.4", Priv.Get<string>(form, "sG_TbauVersion"));
                File.Delete(inst["dll/tp20glof.dll"]);
                Assert.False(Priv.Call<bool>(form, "GetTbauVersion"));
            }
        }

        [Fact]
        public void LockIsTakenForThisComputerAndReleasedOnClose()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // A leftover archive and an unpacked folder are placed so the test can check which
                // of them survives closing.
                inst.Write("temp/patch/alt.7z", "archiv", DateTime.Now);
                inst.Write("temp/patch/bin/x.txt", "entpackt", DateTime.Now);
                Assert.True(Priv.Call<bool>(form, "Fkt_SperrePatcher"));
                // The lock file holds this computer's name, and renmenix.exe stays in place while
                // the lock is held.
                Assert.Equal(SystemInformation.ComputerName, File.ReadAllText(inst["bin/patcheraktiv.txt"]).Trim());
                Assert.True(File.Exists(inst["bin/renmenix.exe"]));

                // Closing deletes the lock and the unpacked temp/patch/bin but keeps the
                // downloaded .7z archive.
                form.Close();
                Assert.False(File.Exists(inst["bin/patcheraktiv.txt"]));
                Assert.False(Directory.Exists(inst["temp/patch/bin"]));
                Assert.True(File.Exists(inst["temp/patch/alt.7z"]));
            }
        }

        [Fact]
        public void LockOfAnotherComputerIsRefused()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // A lock naming another computer, followed by a line break, makes the call fail
                // with a message naming that computer and leaves renmenix.exe untouched.
                File.WriteAllText(inst["bin/patcheraktiv.txt"], "ANDERERPC\r\n");
                Assert.False(Priv.Call<bool>(form, "Fkt_SperrePatcher"));
                Assert.Contains("Der Patcher ist bereits am Computer ANDERERPC aktiv.", Ui.Messages);
                Assert.True(File.Exists(inst["bin/renmenix.exe"]));
            }
        }
    }
}
