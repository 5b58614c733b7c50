/*
 * Changes machine-wide security settings. SetRecht runs the .NET 2.0 CasPol tool to grant
 * FullTrust to everything under the current drive root and returns a German status text or an
 * exception message. SetEnabledLinked sets the EnableLinkedConnections policy value to 1 in HKLM
 * and logs failures through CLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Patcher
{
	class CRechte
	{
		public string SetRecht()
		{
			String sRecht = "";
			try
			{
				String lPfadCasPol = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Microsoft.NET\\Framework\\v2.0.50727\\CasPol.exe";
				String lCurrentRoot = Path.GetPathRoot(Directory.GetCurrentDirectory()).TrimEnd('\\');
				if (File.Exists(lPfadCasPol))
				{
					Process myP = new Process();
					myP.StartInfo.FileName = @lPfadCasPol;
					// -q suppresses the confirmation prompt, -m targets machine policy, and -ag
					// 1.2 adds a URL-matched FullTrust code group under group 1.2.
					myP.StartInfo.Arguments = " -q -m -ag 1.2 -url file:" + lCurrentRoot + "/* FullTrust";
					myP.Start();
					// Waiting ensures the policy has been written before the restart message is
					// returned.
					myP.WaitForExit();
					sRecht = "Die Rechte wurden neu gesetzt. Bitte starten Sie das Programm erneut";
				}
				else
					sRecht = "Das Programm CasPol.exe konnte nicht gefunden werden - Die Rechte wurden nicht gesetzt";
			}
			catch (Exception ex)
			{
				sRecht = ex.Message;
			}

			return sRecht;

		}
		public static bool SetEnabledLinked()
		{
			bool setEnabledLinkedConnections = false;
			try
			{
				using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\System", true))
				{
					bool neu = true;

					if ( subKey != null)
					{
						Object vSetValue = subKey.GetValue("EnableLinkedConnections");
						if (vSetValue!=null)
							neu = Convert.ToDecimal(vSetValue) != 1 ? true : false;
					}

					// The value is written even when it already equals 1.
					subKey.SetValue("EnableLinkedConnections", 1, RegistryValueKind.DWord);

					Console.WriteLine(String.Format(@"SetEnabledLinked Value set"));
				}
			}
			catch (Exception ef1)
			{
				CLog clog = new CLog();
				clog.Write(@"SetEnabledLinked",
					String.Format(@"Warning : {0}", ef1.Message));
			}
			return setEnabledLinkedConnections;
		}
	}
}
