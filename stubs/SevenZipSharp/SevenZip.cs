// Stand-in für SevenZipSharp (die .NET-Hülle um 7-Zips 7z.dll), die NuGet nicht anbietet.
// Nur die Member, die Patcher.C7z aufruft; Lesen und Entpacken übernimmt SharpCompress.
using System;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Crypto;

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

        /// <summary>Liest jeden Eintrag ganz und prüft seine CRC-32; false, wenn das Archiv beschädigt ist.</summary>
        public bool Check()
        {
            try
            {
                foreach (IArchiveEntry entry in archive.Entries)
                {
                    if (!entry.IsDirectory)
                    {
                        using (var stream = entry.OpenEntryStream())
                        using (var crc = new Crc32Stream(System.IO.Stream.Null))
                        {
                            stream.CopyTo(crc);
                            if (entry.Crc != 0 && crc.Crc != (uint)entry.Crc)
                            {
                                return false;
                            }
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
            System.IO.Directory.CreateDirectory(directory);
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
