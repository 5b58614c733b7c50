/*
 * Starts server.py under python3 with its own temporary data folder and log file, and reads the
 * port from its first line of output. All web requests are then sent through it as the default
 * proxy. Put writes files into the data folder, and Dispose stops the process and deletes that
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Patcher.Tests
{
    /// <summary>Der Server-Stand-in (stubs/server/server.py) als Kindprozess mit eigenem Datenordner</summary>
    class Server : IDisposable
    {
        /// <summary>
        /// Eight random hex digits keep the data folders of separate servers apart.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "patcher-daten-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public readonly string LogFile;
        public readonly string Url;
        readonly Process clProcess;

        public Server(double chunkDelay = 0)
        {
            Directory.CreateDirectory(Data);
            LogFile = Data + ".log";
            var psi = new ProcessStartInfo("python3", string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "-u \"{0}\" --data \"{1}\" --log \"{2}\" --chunk-delay {3}", Path.Combine(Ui.ProgramDir, "server.py"), Data, LogFile, chunkDelay))
            { UseShellExecute = false, RedirectStandardOutput = true };
            clProcess = Process.Start(psi);
            // The port is the second space-separated word of the server's first output line.
            Url = "http://127.0.0.1:" + clProcess.StandardOutput.ReadLine().Split(' ')[1] + "/";
            // With this default proxy, requests to any host reach this server.
            WebRequest.DefaultWebProxy = new WebProxy(Url);
        }

        /// <summary>Legt eine Datei unter http://updates.example/pfad ab</summary>
        public string Put(string path, byte[] content)
        {
            // path is relative to Data, and missing subfolders are created.
            string file = Path.Combine(Data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return file;
        }

        public void Dispose()
        {
            // The process is stopped and awaited before its data folder is deleted.
            clProcess.Kill();
            clProcess.WaitForExit();
            Directory.Delete(Data, true);
        }
    }
}
