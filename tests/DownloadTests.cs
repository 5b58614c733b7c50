/*
 * Tests of the network side using a Server helper: the self-update version check and fetching a
 * new patcher from a 7z archive or a plain exe. They also cover catalogue download with the flags
 * for a missing version and an unreachable server, and a retry after a dropped connection. The
 * last two tests install a marked archive with a log entry and cancel a running download by
 * pressing the button again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Patcher.Tests
{
    /// <summary>Selbstaktualisierung, Katalog, Archive laden, Abbruch, Log-Service (NOTES Jobs 5, 6, 8, 14)</summary>
    public class DownloadTests
    {
        static readonly DateTime ZEIT = new DateTime(2026, 11, 30, 10, 0, 0);

        [Fact]
        public void VersionCheckBothWaysAndNewPatcherFromArchiveOrExe()
        {
            using (var server = new Server())
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                string upd = Path.Combine(Ui.ProgramDir, "patcherupd.exe");
                File.Delete(upd);
                // With version.txt at 1.0.0, DownloadPatchVersion returns true and also places
                // SevenZipSharp.dll in zusatz/patcher.
                server.Put("daten/renmeNix/Patcher/version.txt", System.Text.Encoding.ASCII.GetBytes("1.0.0\r\n"));
                server.Put("daten/renmeNix/Patcher/SevenZipSharp.dll", new byte[] { 1, 2, 3 });
                object[] args = { false };
                Assert.True(Priv.Call<bool>(form, "DownloadPatchVersion", args));
                Assert.True(File.Exists(inst["zusatz/patcher/SevenZipSharp.dll"]));

                server.Put("daten/renmeNix/Patcher/version.txt", System.Text.Encoding.ASCII.GetBytes("9.0.0\r\n"));
                // With 9.0.0 it returns false and sets its ref argument, which reflection writes
                // back into args[0].
                Assert.False(Priv.Call<bool>(form, "DownloadPatchVersion", args));
                Assert.True((bool)args[0]);

                // The 7z archive is tried first; its Patcher.exe entry is expected to land as
                // patcherupd.exe in the program directory.
                Archive.Build(Path.Combine(server.Data, "daten/renmeNix/Patcher/Patcher.7z"), ZEIT, "Patcher.exe=aus 7z");
                Assert.True(Priv.Call<bool>(form, "DownloadPatcher"));
                Assert.Equal("aus 7z", File.ReadAllText(upd));
                File.Delete(upd);

                // Without the archive, the plain Patcher.exe is taken instead.
                File.Delete(Path.Combine(server.Data, "daten/renmeNix/Patcher/Patcher.7z"));
                server.Put("daten/renmeNix/Patcher/Patcher.exe", System.Text.Encoding.ASCII.GetBytes("exe"));
                Assert.True(Priv.Call<bool>(form, "DownloadPatcher"));
                Assert.Equal("exe", File.ReadAllText(upd));
                File.Delete(upd);
            }
        }

        [Fact]
        public void CatalogueIsDownloadedMissingVersionSets404NoServerSetsNoInternet()
        {
            using (var server = new Server())
            using (var inst = new Installation())
            {
                server.Put("daten/renmeNix/12.3.4/hot_patches.xml", System.Text.Encoding.UTF8.GetBytes(Katalog.Xml()));
                using (Form1 form = Ui.Behind(inst))
                {
                    Assert.True(Priv.Call<bool>(form, "DownloadPatchXml"));
                    Assert.True(File.Exists(inst["zusatz/patcher/hot_patches.xml"]));
                    // No catalogue under 12.3.5: the failure sets bG_404 but leaves bG_NoInternet
                    // false.
                    Priv.Set(form, "sG_TbauVersion", "12.3.5");
                    Assert.False(Priv.Call<bool>(form, "DownloadPatchXml"));
                    Assert.True(Priv.Get<bool>(form, "bG_404"));
                    Assert.False(Priv.Get<bool>(form, "bG_NoInternet"));
                }
                // Binding to port 0 and stopping again yields a loopback port with nothing
                // listening, so every request through the proxy there is refused.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // This sets the process-wide default proxy, which then applies to every later
                // request in the same run.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
                using (Form1 form = Ui.Behind(inst))
                {
                    // A refused connection is expected to set bG_NoInternet.
                    Assert.False(Priv.Call<bool>(form, "DownloadPatchXml"));
                    Assert.True(Priv.Get<bool>(form, "bG_NoInternet"));
                }
            }
        }

        [Fact]
        public void AfterARetryThatSucceededTheNextDownloadIsTriedAgain()
        {
            // Server, der die erste Verbindung ohne Antwort schließt und danach einen leeren Katalog liefert
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int verbindungen = 0;
            // A background thread, so a blocked AcceptTcpClient cannot keep the process alive;
            // listener.Stop raises SocketException, which ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            // The first connection is closed without any reply, forcing the client
                            // to retry.
                            if (++verbindungen == 1) continue;
                            var reader = new StreamReader(client.GetStream());
                            // Skips the request headers up to the blank line before answering.
                            while (reader.ReadLine() != "") { }
                            byte[] body = System.Text.Encoding.UTF8.GetBytes(Katalog.Xml());
                            // Connection: close plus Content-Length lets the client read the whole
                            // body without chunked encoding.
                            byte[] head = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: " + body.Length + "\r\n\r\n");
                            client.GetStream().Write(head, 0, head.Length);
                            client.GetStream().Write(body, 0, body.Length);
                        }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                Priv.Set(form, "sG_SourcePatchDir", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
                Assert.True(Priv.Call<bool>(form, "DownloadPatchXml"));
                // Two connections: the dropped one plus one successful retry.
                Assert.Equal(2, verbindungen);
                Assert.True(Priv.Call<bool>(form, "DownloadPatchXml"));
                // Exactly one new connection shows the next download is attempted normally after
                // the earlier retry.
                Assert.Equal(3, verbindungen);
            }
            listener.Stop();
        }

        [Fact]
        public void ButtonDownloadsMarkedArchiveInstallsItAndLogsTheDownload()
        {
            using (var server = new Server())
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // The installed file is older than the patch date, so the patch is listed.
                inst.Write("bin/hilfe.txt", "alt", ZEIT.AddDays(-10));
                Archive.Build(Path.Combine(server.Data, "daten/renmeNix/12.3.4/basis01.7z"), ZEIT, "bin/hilfe.txt=neu");
                Katalog.Write(inst, Katalog.Patch("renmenix", "basis01.7z", "bin/hilfe.txt", ZEIT));
                Assert.Equal(1, Priv.Call<int>(form, "FillGridView", 0));
                Button pb = Ui.DownloadButton(form);

                pb.PerformClick();
                // After a successful install the form is expected to hide itself; the pump waits
                // for that.
                Ui.PumpUntil(() => !form.Visible);
                Assert.Equal("neu", File.ReadAllText(inst["bin/hilfe.txt"]));
                Assert.False(File.Exists(inst["temp/patch/basis01.7z"]));
                // The last line of the server log is tab-separated. Fields 0, 1, 3 and 4 must be
                // version, archive name, empty and DOWNLOAD, and field 2 a time within five
                // minutes of now.
                string[] eintrag = File.ReadAllLines(server.LogFile).Last().Split('\t');
                Assert.Equal(new[] { "12.3.4", "basis01.7z", "", "DOWNLOAD" }, new[] { eintrag[0], eintrag[1], eintrag[3], eintrag[4] });
                Assert.True(DateTime.Now - DateTime.Parse(eintrag[2]) < TimeSpan.FromMinutes(5));
            }
        }

        [Fact]
        public void PressingTheButtonAgainCancelsTheDownload()
        {
            using (var server = new Server(0.05))
            using (var inst = new Installation())
            using (Form1 form = Ui.Behind(inst))
            {
                // Two million zero bytes keep the transfer running long enough for a second click
                // mid-download.
                server.Put("daten/renmeNix/12.3.4/gross.7z", new byte[2000000]);
                Katalog.Write(inst, Katalog.Patch("renmenix", "gross.7z", "bin/fehlt.dll", ZEIT));
                Assert.Equal(1, Priv.Call<int>(form, "FillGridView", 0));
                Button pb = Ui.DownloadButton(form);

                pb.PerformClick();
                // While downloading, the button carries the cancel caption.
                Assert.Equal("Installation abbrechen", pb.Text);
                // Waits until the partial file exists and the log reports the load, so the second
                // click really hits a running download.
                Ui.PumpUntil(() => File.Exists(inst["temp/patch/gross.7z"]) && Ui.Log.Contains("Datei gross.7z wird geladen"));
                pb.PerformClick();
                Ui.PumpUntil(() => Ui.Messages.Contains("Der Patchvorgang wurde vom Benutzer abgebrochen."));
                // Cancelling removes the partial archive and restores the original caption.
                Assert.False(File.Exists(inst["temp/patch/gross.7z"]));
                Assert.Equal("ausgewählte Patches laden und installieren", pb.Text);
            }
        }
    }
}
