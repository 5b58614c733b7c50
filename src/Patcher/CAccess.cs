/*
 * Logs the current Windows account and every access rule of a directory. It returns whether the
 * rules for the users group grant the needed write rights. GetAccessControl returns null when the
 * platform lacks access-control support, and LogPermissions then logs that and returns true.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Policy;
using System.IO;
using System.Security.AccessControl;

namespace Patcher
{
  class CAccess
  {
    public static bool LogPermissions(CLog clLog, string sP_Dir)
    {
      bool blRc = true;

      System.Security.Principal.WindowsIdentity wi;
      wi = System.Security.Principal.WindowsIdentity.GetCurrent();
      clLog.Write("LogPermissions", string.Format("I am: {0}", wi.Name.ToString()));

      clLog.Write("LogPermissions", string.Format(
        "Berechtigungen für : {0}", sP_Dir));
      DirectorySecurity ds = GetAccessControl(sP_Dir);
      if (ds == null)
      {
        clLog.Write("LogPermissions", "Berechtigungen werden auf diesem Betriebssystem nicht unterstützt");
        return blRc;
      }
      // Includes both explicit and inherited rules, with identities as account names.
      foreach (FileSystemAccessRule ar in
      ds.GetAccessRules(
      true,
      true,
      typeof(System.Security.Principal.NTAccount)))
      {
        // Only identities equal to "users" or "benutzer", ignoring case, affect the result. All
        // others are only logged.
        if (ar.IdentityReference.Value.Equals("users", StringComparison.OrdinalIgnoreCase)
          || ar.IdentityReference.Value.Equals("benutzer", StringComparison.OrdinalIgnoreCase))
        {
          // A right counts as missing here only when none of its bits is set, while the log line
          // shows whether all its bits are set. One missing right makes the result false, but the
          // loop keeps logging.
          if ((ar.FileSystemRights & FileSystemRights.CreateFiles) == 0
            || (ar.FileSystemRights & FileSystemRights.Write) == 0
            || (ar.FileSystemRights & FileSystemRights.Modify) == 0
            || (ar.FileSystemRights & FileSystemRights.WriteData) == 0)
          {
            blRc = false;

          }
        }
        clLog.Write("LogPermissions", string.Format(
"Identity : {0} CreateFiles {1:b} Modify {2:b} Write {3:b} WriteData {4:b}",
          ar.IdentityReference.Value,
          ((ar.FileSystemRights & FileSystemRights.CreateFiles) ==
            FileSystemRights.CreateFiles),
            ((ar.FileSystemRights & FileSystemRights.Modify) ==
            FileSystemRights.Modify),
            ((ar.FileSystemRights & FileSystemRights.Write) ==
            FileSystemRights.Write),
            ((ar.FileSystemRights & FileSystemRights.WriteData) ==
            FileSystemRights.WriteData)));
      }

      return blRc;
    }

    /// <summary>
    /// Berechtigungen des Verzeichnisses, null wenn das Betriebssystem sie nicht kennt (Mono)
    /// </summary>
    public static DirectorySecurity GetAccessControl(string sP_Dir)
    {
      try
      {
        // Only PlatformNotSupportedException is turned into null. Other exceptions reach the
        // caller.
        return Directory.GetAccessControl(sP_Dir);
      }
      catch (PlatformNotSupportedException)
      {
        return null;
      }
    }

  }
}
