// Kindprozess der /COUNT-Tests: startet Form1 wie Program.Main und beantwortet jede MessageBox mit OK.
// Mit einer Installation als Argument setzt er den Zustand, den GetTbauVerzeichnis und ein erster Durchgang
// hinterlassen, und lässt Start wie im Wiederholungsdurchgang des Programms laufen.
using System;
using System.Reflection;
using System.Windows.Forms;

class CountChild
{
    const BindingFlags PRIVAT = BindingFlags.NonPublic | BindingFlags.Instance;

    [STAThread]
    static void Main(string[] args)
    {
        Patcher.Form1 form = new Patcher.Form1(new[] { "/COUNT" });
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                if (f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm") f.DialogResult = DialogResult.OK;
        };
        timer.Start();
        // Monos WinForms stürzt sonst beim Beenden gelegentlich in Finalizern ab (Exitcode 255)
        AppDomain.CurrentDomain.ProcessExit += (s, e) => form.Dispose();
        if (args.Length > 0)
        {
            Type t = typeof(Patcher.Form1);
            t.GetField("sG_AktDir", PRIVAT).SetValue(form, args[0] + @"\zusatz\patcher");
            t.GetMethod("GetTbauVerzeichnis", PRIVAT).Invoke(form, null);
            FieldInfo last = t.GetField("rtnLastCall", PRIVAT);
            last.SetValue(form, Enum.Parse(last.FieldType, "Repeat"));
        }
        Application.Run(form);
    }
}
