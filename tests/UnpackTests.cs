/*
 * Tests CPacker.Entpacken for .7z and .arq, the error texts for damaged or missing archives and
 * for a missing 7z.dll, batch extraction through 7z.exe, CheckAndCopy, and the form's unpacking of
 * nested archives. The tests set the current directory to Ui.ProgramDir so the unpackers are
 * found, or to the installation folder to hide them, and switch it back afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Entpacken von .7z (C7z, SevenZipSharp) und .arq (CCrusher, crush32) (NOTES Job 9)</summary>
    public class UnpackTests
    {
        /// <summary>
        /// Fixed write time that every unpacked file must keep exactly.
        /// </summary>
        static readonly DateTime ZEIT = new DateTime(2025, 5, 6, 7, 8, 10);

        [Theory]
        [InlineData("patch.7z")]
        [InlineData("patch.arq")]
        public void ArchiveIsUnpackedWithFoldersAndFileTimes(string name)
        {
            using (var inst = new Installation())
            {
                Directory.SetCurrentDirectory(Ui.ProgramDir);
                string archive = Archive.Build(inst["temp/" + name], ZEIT, "bin/hilfe/text.txt=inhalt");
                var packer = new CPacker(new CLog());
                // 0 means success; the folder structure and the archived write time must both
                // survive.
                Assert.Equal(0, packer.Entpacken(archive, inst.Dir + @"\temp\patch"));
                Assert.Equal("inhalt", File.ReadAllText(inst["temp/patch/bin/hilfe/text.txt"]));
                Assert.Equal(ZEIT, File.GetLastWriteTime(inst["temp/patch/bin/hilfe/text.txt"]));
            }
        }

        [Fact]
        public void DamagedOrMissingArchivesAndMissing7zDllReportTheirErrors()
        {
            using (var inst = new Installation())
            {
                Directory.SetCurrentDirectory(Ui.ProgramDir);
                // -mx=0 stores the data uncompressed, so flipping one byte damages the content.
                string archive = Archive.SevenZip(inst["temp/kaputt.7z"], inst["bin"], "-mx=0");
                byte[] bytes = File.ReadAllBytes(archive);
                bytes[33] ^= 0xFF; // gepackte Daten beginnen nach dem 32 Byte langen Kopf
                File.WriteAllBytes(archive, bytes);
                var packer = new CPacker(new CLog());
                // A damaged archive returns 2 with a message saying the archive is corrupt.
                Assert.Equal(2, packer.Entpacken(archive, inst["temp/patch"]));
                Assert.Equal("Das Archiv " + archive + " ist korrupt", packer.GetError);

                // A missing .arq returns nonzero, and GetError then holds the text "file does not
                // exist".
                Assert.NotEqual(0, packer.Entpacken(inst.Dir + @"\temp\fehlt.arq", inst.Dir + @"\temp\patch"));
                Assert.Equal("file does not exist", packer.GetError);
                packer = new CPacker(new CLog());
                Assert.Equal(2, packer.Entpacken(inst.Dir + @"\temp\fehlt.7z", inst.Dir + @"\temp\patch"));
                Assert.Equal("Das Archiv " + inst.Dir + @"\temp\fehlt.7z wurde nicht gefunden", packer.GetError);

                Directory.SetCurrentDirectory(inst.Dir); // ohne 7z.dll
                // A valid archive still fails with 2, and nothing is extracted, when 7z.dll is not
                // in the current directory.
                Assert.Equal(2, packer.Entpacken(Archive.Build(inst["temp/gut.7z"], ZEIT, "a.txt=a"), inst["temp/patch"]));
                Assert.StartsWith("Die 7z.dll wurde nicht im Verzeichnis", packer.GetError);
                Assert.False(File.Exists(inst["temp/patch/a.txt"]));
                Directory.SetCurrentDirectory(Ui.ProgramDir);
            }
        }

        [Fact]
        public void BatchUnpackingWith7zExeExtractsIntoTheDestinationAndReportsFailures()
        {
            using (var inst = new Installation())
            {
                // EntpackenBATCH looks for 7z.exe in the current directory, so the first call
                // returns 1.
                Directory.SetCurrentDirectory(inst.Dir);
                string archive = Archive.Build(inst["temp/patch.7z"], ZEIT, "bin/text.txt=inhalt");
                var sz = new C7z(new CLog());
                Assert.Equal(1, sz.EntpackenBATCH(archive, inst["temp/patch"])); // kein 7z.exe im Programmordner
                // With the system 7z linked in as 7z.exe, the files land in the destination, not
                // next to the archive.
                Process.Start("ln", "-s /usr/bin/7z " + inst["7z.exe"]).WaitForExit();
                Assert.Equal(0, sz.EntpackenBATCH(archive, inst["temp/patch"]));
                Assert.Equal("inhalt", File.ReadAllText(inst["temp/patch/bin/text.txt"]));
                Assert.False(File.Exists(inst["temp/bin/text.txt"]));
                // Overwriting the archive with plain text makes extraction fail with a nonzero
                // result.
                File.WriteAllText(archive, "kein Archiv");
                Assert.NotEqual(0, sz.EntpackenBATCH(archive, inst["temp/patch"]));
                Directory.SetCurrentDirectory(Ui.ProgramDir);
            }
        }

        [Fact]
        public void CheckAndCopyTakesNewerFilesWithSubfoldersAndKeepsNewerTargets()
        {
            using (var inst = new Installation())
            {
                // CheckAndCopy copies from dir\temp into dir. The older target is replaced, the
                // newer one is kept, and new files and subfolders are added; the temp folder is
                // then removed.
                inst.Write("neu.txt", "ziel", ZEIT.AddDays(-1));
                inst.Write("aktuell.txt", "ziel", ZEIT.AddDays(1));
                inst.Write("temp/neu.txt", "patch", ZEIT);
                inst.Write("temp/aktuell.txt", "patch", ZEIT);
                inst.Write("temp/frisch.txt", "patch", ZEIT);
                inst.Write("temp/unter/tief.txt", "patch", ZEIT);
                Assert.Equal(0, new CPacker(new CLog()).CheckAndCopy(inst.Dir));
                Assert.Equal("patch", File.ReadAllText(inst["neu.txt"]));
                Assert.Equal("ziel", File.ReadAllText(inst["aktuell.txt"]));
                Assert.Equal("patch", File.ReadAllText(inst["frisch.txt"]));
                Assert.Equal("patch", File.ReadAllText(inst["unter/tief.txt"]));
                Assert.False(Directory.Exists(inst["temp"]));
            }
        }

        [Fact]
        public void Form1UnpacksNestedArchivesIntoTheirFolderAndDeletesThem()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // innen.arq is built under quelle/bin and then packed into aussen.7z from quelle,
                // so the outer archive contains a nested archive.
                string inner = Archive.Build(inst["quelle/bin/innen.arq"], ZEIT, "daten/tief.txt=tief");
                string outer = Archive.Build(inst["temp/patch/aussen.7z"], ZEIT, "bin/oben.txt=oben");
                Archive.SevenZip(outer, inst["quelle"]);

                // The inner archive is unpacked into its own folder bin and then deleted.
                Assert.True(Priv.Call<bool>(form, "Entpacken", inst.Dir + @"\temp\patch\aussen.7z"));
                Assert.Equal("oben", File.ReadAllText(inst["temp/patch/bin/oben.txt"]));
                Assert.Equal("tief", File.ReadAllText(inst["temp/patch/bin/daten/tief.txt"]));
                Assert.False(File.Exists(inst["temp/patch/bin/innen.arq"]));
            }
        }
    }
}
