/*
 * Tests of the patch list built from hot_patches.xml: which modules appear for given rights, and
 * the rule that a patch must be newer than the installed file unless /PATCHALL is passed. They
 * also cover how the selected first entry's details are shown and how the answers in
 * Dlg_NoPatchAvailable steer Fkt_Verteilung. Each test builds a throwaway installation, a form via
 * Ui.Behind and a catalogue via Katalog.Write.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Patchliste (NOTES Job 7): Modulfilter, Datumsregel, Anzeige, Dlg_NoPatchAvailable</summary>
    public class CatalogueTests
    {
        static string[] Listed(Form1 form)
        {
            // Encodes each row as text:ImageIndex, e.g. "profit:3", so one array comparison checks
            // order and icon together.
            return Priv.Get<ListView>(form, "CtrlListView").Items.Cast<ListViewItem>().Select(i => i.Text + ":" + i.ImageIndex).ToArray();
        }

        [Fact]
        public void OnlyPurchasedAndUnknownModulesAreListedWithIconAndDetails()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst, "2"))
            {
                DateTime dt = DateTime.Now;
                Katalog.Write(inst,
                    Katalog.Patch("profit", "profit01.7z", @"bin/profit.dll", dt, "&amp;#220;bersicht f&amp;#252;r &amp;#196;nderungen"),
                    Katalog.Patch("procash", "procash01.7z", @"bin/procash.dll", dt),
                    Katalog.Patch("zusatzmodul", "zusatz01.7z", @"bin/zusatz.dll", dt),
                    Katalog.Patch("patcher", "patcher01.7z", @"bin/patcher.dll", dt));

                // With rights "2", four patches go in and two are expected out: procash and
                // patcher are dropped, while profit and zusatzmodul remain.
                Assert.Equal(2, Priv.Call<int>(form, "FillGridView", 0));
                Assert.Equal(new[] { "profit:3", "zusatzmodul:0" }, Listed(form));
                Assert.True(Priv.Get<ListView>(form, "CtrlListView").Items[0].Selected);
                // The entity-escaped section text must arrive unescaped in the multiline box of
                // the selected first row.
                Assert.Equal("Übersicht für Änderungen", Priv.Get<TextBox>(form, "Dfl_MultiLine").Text);
                Assert.Equal("profit01.7z Text / 01.12.2026", Priv.Get<TextBox>(form, "Dfl_Dateibezeichnung").Text);
            }
        }

        [Fact]
        public void PatchIsListedOnlyIfNewerThanInstalledFileUnlessPatchAll()
        {
            using (var inst = new Installation())
            {
            DateTime dt = DateTime.Now.AddDays(-10);
            using (Form1 form = Ui.Behind(inst))
            {
                // Both installed files share one timestamp ten days back; neu's patch is a day
                // newer, alt's a day older, and rtx targets a file that does not exist.
                inst.Write("bin/neu.dll", "x", dt);
                inst.Write("bin/alt.dll", "x", dt);
                Katalog.Write(inst,
                    Katalog.Patch("neu", "neu.7z", "bin/neu.dll", dt.AddDays(1)),
                    Katalog.Patch("alt", "alt.7z", "bin/alt.dll", dt.AddDays(-1)),
                    Katalog.Patch("rtx", "rtx.7z", "bin/fehlt.rtx", dt.AddDays(1)));

                // Only neu is expected; the patch for the absent file is not listed either.
                Assert.Equal(1, Priv.Call<int>(form, "FillGridView", 0));
                Assert.Equal(new[] { "neu:0" }, Listed(form));

            }
            // A fresh form with /PATCHALL also lists alt despite its older date, still without
            // rtx.
            using (Form1 form = Ui.Behind(inst, "0", "/PATCHALL"))
            {
                Assert.Equal(2, Priv.Call<int>(form, "FillGridView", 0));
                Assert.Equal(new[] { "neu:0", "alt:0" }, Listed(form));
            }
            }
        }

        [Fact]
        public void NoPatchDialogClosesOnNoAndShowsAllPatchesAgainOnYes()
        {
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                DateTime dt = DateTime.Now.AddDays(-10);
                inst.Write("bin/alt.dll", "x", dt);
                Katalog.Write(inst, Katalog.Patch("alt", "alt.7z", "bin/alt.dll", dt.AddDays(-1)));

                Ui.OnDialog = f => Ui.Click(f, "Nein");
                // Answering No: Fkt_Verteilung is expected to return true with the list left
                // empty.
                Assert.True(Priv.Call<bool>(form, "Fkt_Verteilung", false));
                Assert.Empty(Listed(form));

                Ui.OnDialog = f => Ui.Click(f, "Ja");
                // Answering Yes: the call returns false and the list fills later through the
                // message loop, hence PumpUntil; bG_PatchAll is expected to stay false.
                Assert.False(Priv.Call<bool>(form, "Fkt_Verteilung", false));
                Ui.PumpUntil(() => Listed(form).Length == 1);
                Assert.False(Priv.Get<bool>(form, "bG_PatchAll"));
                // Restores the default answer, because Ui.OnDialog is static and shared by all
                // later tests.
                Ui.OnDialog = f => f.DialogResult = DialogResult.No;
            }
        }
    }
}
