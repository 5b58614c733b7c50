// Stand-in für SevenZipSharp (die .NET-Hülle um 7-Zips 7z.dll), die NuGet nicht anbietet.
// Nur die Member, die Patcher.C7z aufruft; Lesen und Entpacken übernimmt SharpCompress.
using System;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZip
{
    public class SevenZipBase
    {
        /// <summary>Pfad der nativen 7z.dll; SharpCompress braucht sie nicht, er wird nur gemerkt.</summary>
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(string archiveFullName)
        {
            archive = ArchiveFactory.Open(archiveFullName);
        }

        /// <summary>Liest jeden Eintrag ganz (mit CRC-Prüfung); false, wenn das Archiv beschädigt ist.</summary>
        public bool Check()
        {
            try
            {
                foreach (IArchiveEntry entry in archive.Entries)
                {
                    if (!entry.IsDirectory)
                    {
                        using (var stream = entry.OpenEntryStream())
                        {
                            stream.CopyTo(System.IO.Stream.Null);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Entpackt alle Einträge mit ihren Ordnern und Änderungszeiten nach directory.</summary>
        public void ExtractArchive(string directory)
        {
            var options = new ExtractionOptions { ExtractFullPath = true, Overwrite = true, PreserveFileTime = true };
            foreach (IArchiveEntry entry in archive.Entries)
            {
                if (!entry.IsDirectory)
                {
                    entry.WriteToDirectory(directory, options);
                }
            }
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
