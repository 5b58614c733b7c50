using System;
using System.Windows.Forms;

namespace Patcher
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form1 form = new Form1(args);
            // Monos WinForms stürzt sonst beim Beenden gelegentlich in Finalizern ab (Exitcode 255)
            AppDomain.CurrentDomain.ProcessExit += (s, e) => form.Dispose();
            Application.Run(form);
        }
    }
}
