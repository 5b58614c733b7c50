/*
 * Tests of developer mode against a binding environment built as real folders under the program
 * directory. Symbolic links with backslash names are added because Mono's path mapping treats the
 * relative paths once as a single name and once as folders. The constructor writes a one-patch
 * catalogue, a matching 7z archive and an older installed file. Dispose removes folders and links
 * and resets the dialog answer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Entwicklermodus mit FrmEntwicklung und der Bindeumgebung (NOTES Job 13). Die Bindeumgebung liegt im
    /// Programmordner unter U:/patch_beta/. Mono mit MONO_IOMAP nimmt ihre relativen Pfade bei Directory.Exists und
    /// File.Exists als einen Namen ("u:\patch_beta\xml\"), bei File.Copy als Ordner: die Namen verweisen auf die Ordner.</summary>
    public class DevelopmentTests : IDisposable
    {
        static readonly DateTime ZEIT = new DateTime(2026, 11, 30, 10, 0, 0);
        /// <summary>
        /// The link names the constructor creates; Dispose hands them to rm together with the real
        /// folder.
        /// </summary>
        const string NAMEN = @"'u:\patch_beta\xml\' 'u:\patch_beta\patches\' 'U:\patch_beta\xml\12.3.4' 'U:\patch_beta\xml\12.3.4\hot_patches.xml'";
        /// <summary>
        /// The version folder 12.3.4 matches the file version carried by the installation's
        /// tp20glof.dll, which GetTbauVersion reads in Ui.Behind.
        /// </summary>
        static readonly string XML = Path.Combine(Ui.ProgramDir, "U:/patch_beta/xml/12.3.4/hot_patches.xml");
        static readonly string ARCHIV = Path.Combine(Ui.ProgramDir, "U:/patch_beta/patches/12.3.4/basis01.7z");
        readonly Installation inst = new Installation();

        public DevelopmentTests()
        {
            // mkdir -p builds the real tree; each ln -s adds a backslash-named entry that points
            // into it.
            Shell(@"mkdir -p U:/patch_beta/xml/12.3.4 U:/patch_beta/patches/12.3.4 && ln -s U:/patch_beta/xml 'u:\patch_beta\xml\'"
                + @" && ln -s U:/patch_beta/patches 'u:\patch_beta\patches\' && ln -s U:/patch_beta/xml/12.3.4 'U:\patch_beta\xml\12.3.4'"
                + @" && ln -s U:/patch_beta/xml/12.3.4/hot_patches.xml 'U:\patch_beta\xml\12.3.4\hot_patches.xml'");
            File.WriteAllText(XML, Katalog.Xml(Katalog.Patch("renmenix", "basis01.7z", "bin/hilfe.txt", ZEIT)));
            File.Copy(Archive.Build(inst["quelle.7z"], ZEIT, "bin/hilfe.txt=aus der Bindeumgebung"), ARCHIV, true);
            // The installed file is dated ten days before the patch, so the patch counts as newer
            // and gets listed.
            inst.Write("bin/hilfe.txt", "alt", ZEIT.AddDays(-10));
        }

        public void Dispose()
        {
            Shell("rm -rf U: " + NAMEN);
            inst.Dispose();
            Ui.OnDialog = f => f.DialogResult = DialogResult.No;
        }

        static void Shell(string command)
        {
            // Backslashes are doubled because the command is wrapped in double quotes for sh -c,
            // where a single backslash would escape the next character.
            var psi = new System.Diagnostics.ProcessStartInfo("sh", "-c \"" + command.Replace("\\", "\\\\") + "\"") { WorkingDirectory = Ui.ProgramDir, UseShellExecute = false };
            System.Diagnostics.Process.Start(psi).WaitForExit();
        }

        Form1 DeveloperForm()
        {
            Form1 form = Ui.Behind(inst);
            // The tests rely on this serial number and license text to put the form into developer
            // mode.
            CTbCrypt tb = Priv.Get<CTbCrypt>(form, "clTbCrypt");
            tb.Seriennummer = "0000123456";
            tb.Lizenzinformation = "NORLELIN Entwicklung";
            return form;
        }

        [Fact]
        public void StartTakesTheSourceChosenInTheDialog()
        {
            File.Copy(XML, inst["zusatz/patcher/hot_patches.xml"]);
            foreach (bool bindeumgebung in new[] { false, true })
            {
                using (Form1 form = DeveloperForm())
                {
                    Ui.OnDialog = f =>
                    {
                        if (f is FrmEntwicklung)
                        {
                            // The handler runs from the dialog-answer timer while FrmEntwicklung
                            // is modal; checking one radio button unchecks the other.
                            Priv.Get<RadioButton>(f, bindeumgebung ? "Rb_Bindeumgebung" : "Rb_Internet").Checked = true;
                            Ui.Click(f, "OK");
                        }
                    };
                    // rtnLastCall has a private enum type, so its value is built with Enum.Parse
                    // on the field's runtime type.
                    Priv.Set(form, "rtnLastCall", Enum.Parse(Priv.Get<object>(form, "rtnLastCall").GetType(), "Repeat"));
                    Priv.Call<object>(form, "Start");
                    Assert.Equal(bindeumgebung, Priv.Get<bool>(form, "bG_Entwicklung"));
                    // The chosen source is expected to show up in the window title.
                    Assert.Contains(bindeumgebung ? "aus der Bindeumgebung" : "aus dem Internet", form.Text);
                }
            }
            // An empty binding path must leave that option disabled.
            Assert.False(Priv.Get<RadioButton>(new FrmEntwicklung("NORLELIN", "0000", "http://updates.example/", ""), "Rb_Bindeumgebung").Enabled);
        }

        [Fact]
        public void CatalogueAndArchiveComeFromTheShareAndAreInstalled()
        {
            using (Form1 form = DeveloperForm())
            {
                Priv.Set(form, "bG_Entwicklung", true);
                // With bG_Entwicklung set, the catalogue is expected to come from the share rather
                // than from a server.
                Assert.True(Priv.Call<bool>(form, "DownloadPatchXml"));
                Assert.Equal(1, Priv.Call<int>(form, "FillGridView", 0));
                Button pb = Ui.DownloadButton(form);
                pb.PerformClick();
                Assert.Equal("aus der Bindeumgebung", File.ReadAllText(inst["bin/hilfe.txt"]));
                // After installing, the copy under temp/patch is expected to be removed.
                Assert.False(File.Exists(inst["temp/patch/basis01.7z"]));
            }
        }

        [Fact]
        public void MissingVersionFolderOnTheShareIsReportedAndTheButtonStillWorks()
        {
            using (Form1 form = DeveloperForm())
            {
                Priv.Set(form, "bG_Entwicklung", true);
                // A version without a folder on the share makes DownloadPatchXml fail and report
                // the missing directory.
                Priv.Set(form, "sG_TbauVersion", "9.9.9");
                Assert.False(Priv.Call<bool>(form, "DownloadPatchXml"));
                Assert.Contains(@"Das Verzeichnis U:\patch_beta\xml\9.9.9 konnte nicht gefunden werden - Abbruch", Ui.Messages);

                // das Fenster bleibt danach offen (Start setzt im Entwicklermodus bG_DownloadComplete), die Liste leer
                Priv.Set(form, "bG_DownloadComplete", true);
                Priv.Get<Button>(form, "Pb_Download").PerformClick();
                Assert.Contains("Es wurden keine Patches ausgewählt", Ui.Messages);
            }
        }
    }
}
