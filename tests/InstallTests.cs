/*
 * Tests patch installation: files placed under temp/patch are compared by write time with the
 * installation's bin folder and then copied in, either through the form's Fkt_Patchen or through
 * CMeldadorFile directly. Each test builds a throwaway Installation and writes target and patch
 * files with write times set around one fixed moment. It then runs the patch step and checks file
 * contents, the log and the message texts. The form tests take their form from Ui.Behind with that
 * installation. The cases are overwrite rules, rollback when a swap fails, /TEST mode, and
 * installing leftover archives from the download button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Patches installieren mit CMeldadorFile, vorhandene Archive (NOTES Jobs 10, 11, 12 /TEST)</summary>
    public class InstallTests
    {
        /// <summary>
        /// Fixed reference time. Patch files carry it exactly, and targets are set a day before, a
        /// day after or equal, so each outcome depends only on these offsets.
        /// </summary>
        static readonly DateTime ZEIT = new DateTime(2026, 11, 30, 10, 0, 0);

        [Fact]
        public void NewerPatchReplacesOlderIsKeptEqualIsDeletedAndBoxTakesAll()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // neu.txt's target is a day older than its patch, alt.txt's is a day newer, and
                // gleich.txt's is equal. The asserts below expect, in that order: replaced; kept
                // with a log line; kept with the patch copy deleted.
                inst.Write("bin/neu.txt", "ziel", ZEIT.AddDays(-1));
                inst.Write("bin/alt.txt", "ziel", ZEIT.AddDays(1));
                inst.Write("bin/gleich.txt", "ziel", ZEIT);
                inst.Write("temp/patch/bin/neu.txt", "patch", ZEIT);
                inst.Write("temp/patch/bin/alt.txt", "patch", ZEIT);
                inst.Write("temp/patch/bin/gleich.txt", "patch", ZEIT);
                inst.Write("temp/patch/bin/unter/extra.txt", "patch", ZEIT);

                // No archive of this name is written here, so the run works on the files already
                // placed in temp/patch; Cbx_Overwrite is still unchecked.
                Priv.Call<bool>(form, "Fkt_Patchen", "archiv.7z");
                Assert.Equal("patch", File.ReadAllText(inst["bin/neu.txt"]));
                Assert.Equal("ziel", File.ReadAllText(inst["bin/alt.txt"]));
                Assert.Contains(@"bin\alt.txt Zieldatei ist neuer als Patchdatei", Ui.Log);
                Assert.Equal("ziel", File.ReadAllText(inst["bin/gleich.txt"]));
                // When the times are equal, the patch copy is removed from temp/patch instead of
                // being installed.
                Assert.False(File.Exists(inst["temp/patch/bin/gleich.txt"]));
                // extra.txt has no target, so it is copied and its subfolder bin/unter is created.
                Assert.Equal("patch", File.ReadAllText(inst["bin/unter/extra.txt"]));
                // No file ending in #cop may remain anywhere under bin after a successful run; the
                // rollback test uses that suffix for the temporary copy.
                Assert.Empty(Directory.GetFiles(inst["bin"], "*#cop", SearchOption.AllDirectories));

                // With Cbx_Overwrite checked, a second run installs alt.txt even though its target
                // is newer.
                Priv.Get<CheckBox>(form, "Cbx_Overwrite").Checked = true;
                Priv.Call<bool>(form, "Fkt_Patchen", "archiv.7z");
                Assert.Equal("patch", File.ReadAllText(inst["bin/alt.txt"]));
            }
        }

        [Fact]
        public void CopyDirWithoutTrailingSeparatorFindsTheNewerTargetsInFolders()
        {
            using (var inst = new Installation())
            {
                inst.Write("bin/alt.txt", "ziel", ZEIT.AddDays(1));
                inst.Write("bin/unter/alt.txt", "ziel", ZEIT.AddDays(1));
                inst.Write("temp/patch/bin/alt.txt", "patch", ZEIT);
                inst.Write("temp/patch/bin/unter/alt.txt", "patch", ZEIT);
                // The patch folder is given without a trailing backslash, and both targets, one of
                // them in a subfolder, are newer than their patch copies; Init must return 0 for
                // this layout.
                Assert.Equal(0, new CMeldadorFile(inst.Dir + @"\temp\patch", inst.Dir).Init(new CLog(), false));
            }
        }

        [Fact]
        public void FailedRenameRollsBackAndReportsEveryFile()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                inst.Write("bin/b.txt", "ziel", ZEIT.AddDays(-1));
                // A directory at bin/b.txt#cop blocks the temporary copy for b.txt, so swapping
                // that file must fail.
                Directory.CreateDirectory(inst["bin/b.txt#cop"]);
                inst.Write("temp/patch/bin/b.txt", "patch", ZEIT);
                Priv.Call<bool>(form, "Fkt_Patchen", "archiv.7z");
                Assert.Contains(Ui.Messages, m => m.StartsWith("Das Patchen der renmeNix Version ist fehlgeschlagen:")
                    && m.Contains(@"Datei: bin\b.txt Status: Originalfile: kann nicht ausgetauscht werden"));
                // The original target survives the failed swap.
                Assert.Equal("ziel", File.ReadAllText(inst["bin/b.txt"]));

                inst.Write("bin/a.txt", "ziel", ZEIT.AddDays(-1));
                inst.Write("temp/patch/bin/a.txt", "patch", ZEIT);
                var meldador = new CMeldadorFile(inst["leer"], inst.Dir);
                meldador.Init(new CLog(), false); // setzt nur das Log; die Reihenfolge geben AddFile vor
                meldador.PatchDir = inst.Dir + @"\temp\patch";
                // a.txt is added first, so it is swapped before b.txt fails; the asserts then show
                // that a.txt was rolled back.
                meldador.AddFile(@"bin\a.txt");
                meldador.AddFile(@"bin\b.txt");
                Assert.False(meldador.Patch());
                // sG_FileStatus follows AddFile order: entry 0 is the rolled-back a.txt and entry
                // 1 is b.txt, whose swap failed.
                Assert.Equal(new[] { "Originalfile: nicht ausgetauscht" }, meldador.sG_FileStatus.Take(1));
                Assert.StartsWith("Originalfile: kann nicht ausgetauscht werden", meldador.sG_FileStatus[1]);
                Assert.Equal("ziel", File.ReadAllText(inst["bin/a.txt"]));
                // After the rollback neither the patched content nor the temporary copy remains.
                Assert.False(File.Exists(inst["bin/a.txt#cop"]));
            }
        }

        [Fact]
        public void TestModeTakesNoLockAndInstallsNothing()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst, "0", "/TEST"))
            {
                // In /TEST mode the lock call still reports success but writes no
                // patcheraktiv.txt.
                Assert.True(Priv.Call<bool>(form, "Fkt_SperrePatcher"));
                Assert.False(File.Exists(inst["bin/patcheraktiv.txt"]));
                inst.Write("bin/neu.txt", "ziel", ZEIT.AddDays(-1));
                inst.Write("temp/patch/bin/neu.txt", "patch", ZEIT);
                // Patching in test mode leaves the older target unchanged.
                Priv.Call<bool>(form, "Fkt_Patchen", "archiv.7z");
                Assert.Equal("ziel", File.ReadAllText(inst["bin/neu.txt"]));
            }
        }

        [Fact]
        public void LeftoverArchivesTurnTheButtonRedAndAreInstalledFromIt()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                inst.Write("bin/hilfe.txt", "alt", ZEIT.AddDays(-10));
                // rest.7z lies in temp/patch, and a catalog entry names it for bin/hilfe.txt,
                // whose installed copy is ten days older than ZEIT.
                Archive.Build(inst["temp/patch/rest.7z"], ZEIT, "bin/hilfe.txt=neu");
                Katalog.Write(inst, Katalog.Patch("renmenix", "rest.7z", "bin/hilfe.txt", ZEIT));
                // rtnLastCall is set to the Repeat member of its own enum type, parsed from the
                // field's runtime type, so Start runs as a repeat pass.
                Priv.Set(form, "rtnLastCall", Enum.Parse(Priv.Get<object>(form, "rtnLastCall").GetType(), "Repeat"));
                Priv.Call<object>(form, "Start");
                Button pb = Priv.Get<Button>(form, "Pb_Download");
                Assert.Equal("vorhandene Archive installieren", pb.Text);
                // A leftover archive changes the button's text and turns it red.
                Assert.Equal(Color.Red, pb.ForeColor);

                // The click installs from the archive, deletes it from temp/patch and from the
                // installation root, reports that there are no new patch files, and hides the
                // form.
                pb.PerformClick();
                Assert.Equal("neu", File.ReadAllText(inst["bin/hilfe.txt"]));
                Assert.False(File.Exists(inst["temp/patch/rest.7z"]));
                Assert.False(File.Exists(inst["rest.7z"]));
                Assert.Contains("Für die installierte renmeNix Version gibt es keine neuen Patchdateien", Ui.Messages);
                Assert.False(form.Visible);
            }
        }
    }
}
