/*
 * Unpacks 7z archives in two ways. EntpackenBATCH runs 7z.exe from the current directory as a
 * hidden process and returns its exit code. Entpacken uses the SevenZipSharp extractor with the
 * 7z.dll path fixed at construction. Both write errors to the CLog given to the constructor and
 * keep the last message for GetError.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Patcher
{
  class C7z
  {
    private CLog clLog;
    private const string PACKEREXE = "7z.exe";
    private string sG_Error = "";
    private string sG_7zPath = "";
    public C7z(CLog clP_Log)
    {
      clLog = clP_Log;
      // Taken from the current directory at construction, so a later directory change does not
      // move it.
      sG_7zPath = System.IO.Directory.GetCurrentDirectory() + @"\7z.dll";
    }

    public string GetError
    {
      get
      {
        return sG_Error;
      }
    }

    public int EntpackenBATCH(string sP_Filename, string sP_Destination)
    {
      int nRet = 0;
      try
      {
        using (Process pr = new Process())
        {
          pr.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          pr.StartInfo.FileName = System.IO.Directory.GetCurrentDirectory() + @"\" + PACKEREXE;
          clLog.Write("Entpacken", string.Format("7z Exe: {0}", pr.StartInfo.FileName));
          pr.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(sP_Filename);
          // x extracts with paths, -r recurses, -y answers every prompt with yes, and -o sets the
          // target folder. The archive path is lowercased.
          pr.StartInfo.Arguments = "x -r -y \"" + sP_Filename.ToLower() + "\" -o\"" + sP_Destination + "\"";
          pr.Start();
          pr.WaitForExit();
          // Returns the exit code of 7z.exe. An exception while starting or waiting returns 1
          // instead.
          nRet = pr.ExitCode;
        }
      } 
      catch(Exception ex)
      {
        sG_Error = ex.Message;
        clLog.Write("C7z", ex.Message);
        nRet = 1;
      }

      return nRet;
    }

    /// <summary>
    /// Returns 0 after extraction. It returns 2 when the archive or the dll is missing or Check
    /// fails, and 1 on an exception.
    /// </summary>
    public int Entpacken(string sP_Filename, string sP_Destination)
    {
      int nRet = 0;
      try
      {
        
        if (System.IO.File.Exists(sP_Filename))
        {
          if (System.IO.File.Exists(sG_7zPath))
          {
            SevenZip.SevenZipBase.SetLibraryPath(sG_7zPath);

            using (var za = new SevenZip.SevenZipExtractor(sP_Filename))
            {
                // Tests the archive first, so a corrupt archive is reported and nothing is
                // extracted.
                if (za.Check())
                {
                    za.ExtractArchive(sP_Destination);
                }
                else
                {
                    sG_Error = string.Format(
                        "Das Archiv {0} ist korrupt", sP_Filename);
                    clLog.Write(GetType().Name, sG_Error);
                    nRet = 2;
                }
            }
          }
          else
          {
            sG_Error = string.Format(
              "Die 7z.dll wurde nicht im Verzeichnis {0} gefunden", sG_7zPath);
            clLog.Write(GetType().Name, sG_Error);
            nRet = 2;
          }
        }
        else
        {
          sG_Error = string.Format(
            "Das Archiv {0} wurde nicht gefunden", sP_Filename);
          clLog.Write(GetType().Name, sG_Error);
          nRet = 2;
        }
      }
      catch (Exception ex)
      {
        sG_Error = string.Format(
          "Felder beim Entpacken von {0}{1}Exception: {2}",
          sP_Filename, Environment.NewLine, ex.Message);
        clLog.Write(GetType().Name, ex.Message);
        nRet = 1;
      }
      return nRet;
    }

  }
}
