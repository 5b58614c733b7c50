// Kindprozess der /COUNT-Tests: beantwortet jede MessageBox mit OK. Ohne Argument startet er das Programm durch
// Program.Main. Mit einer Installation als Argument startet er Form1 selbst, setzt den Zustand, den
// GetTbauVerzeichnis und ein erster Durchgang hinterlassen, und lässt Start wie im Wiederholungsdurchgang laufen.
using System;
using System.Reflection;
using System.Windows.Forms;

class CountChild
{
    const BindingFlags PRIVAT = BindingFlags.NonPublic | BindingFlags.Instance;

    [STAThread]
    static void Main(string[] args)
    {
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in new System.Collections.ArrayList(Application.OpenForms))
                if (f.GetType().FullName == "System.Windows.Forms.MessageBox+MessageBoxForm") f.DialogResult = DialogResult.OK;
        };
        timer.Start();
        if (args.Length == 0)
        {
            typeof(Patcher.Form1).Assembly.GetType("Patcher.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { "/COUNT" } });
            return;
        }
        Patcher.Form1 form = new Patcher.Form1(new[] { "/COUNT" });
        // Monos WinForms stürzt sonst beim Beenden gelegentlich in Finalizern ab (Exitcode 255)
        AppDomain.CurrentDomain.ProcessExit += (s, e) => form.Dispose();
        Type t = typeof(Patcher.Form1);
        t.GetField("sG_AktDir", PRIVAT).SetValue(form, args[0] + @"\zusatz\patcher");
        t.GetMethod("GetTbauVerzeichnis", PRIVAT).Invoke(form, null);
        FieldInfo last = t.GetField("rtnLastCall", PRIVAT);
        last.SetValue(form, Enum.Parse(last.FieldType, "Repeat"));
        Application.Run(form);
    }
}
