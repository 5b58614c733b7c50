/*
 * Fixed dialog that shows the license text and serial number and lets the user choose where
 * patches are loaded from: the internet source or the local binding environment. Internet is
 * preselected. When the binding path is null or empty, that option is disabled and labelled "nicht
 * gefunden", so only Internet remains. The caller reads the choice afterwards through
 * Entwicklungsumgebung.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Patcher
{
    /// <summary>
    /// Auswahl der Patchquelle bei der eigenen Entwicklerlizenz: Internet oder Bindeumgebung
    /// </summary>
    class FrmEntwicklung : Form
    {
        private Label Lbl_Lizenz = new Label();
        private RadioButton Rb_Internet = new RadioButton();
        private RadioButton Rb_Bindeumgebung = new RadioButton();
        private Button Pb_Ok = new Button();

        public FrmEntwicklung(string sP_Lizenzinformation, string sP_Seriennummer, string sP_Internet, string sP_Bindeumgebung)
        {
            this.Text = "Patcher Entwicklung - Patches laden aus";
            this.ClientSize = new Size(460, 170);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            Lbl_Lizenz.Text = "Lizenz: " + sP_Lizenzinformation + "\r\nSeriennummer: " + sP_Seriennummer;
            Lbl_Lizenz.SetBounds(12, 12, 436, 40);
            Rb_Internet.Text = "Internet: " + sP_Internet;
            Rb_Internet.Checked = true;
            Rb_Internet.SetBounds(12, 60, 436, 24);
            Rb_Bindeumgebung.Text = "Bindeumgebung: " + (string.IsNullOrEmpty(sP_Bindeumgebung) ? "nicht gefunden" : sP_Bindeumgebung);
            // DevelopmentTests checks this with an empty path: the button must then be disabled.
            Rb_Bindeumgebung.Enabled = !string.IsNullOrEmpty(sP_Bindeumgebung);
            Rb_Bindeumgebung.SetBounds(12, 90, 436, 24);
            Pb_Ok.Text = "OK";
            Pb_Ok.DialogResult = DialogResult.OK;
            Pb_Ok.SetBounds(363, 130, 85, 28);
            this.Controls.AddRange(new Control[] { Lbl_Lizenz, Rb_Internet, Rb_Bindeumgebung, Pb_Ok });
            this.AcceptButton = Pb_Ok;
        }

        /// <summary>
        /// true: Patches aus der Bindeumgebung, false: aus dem Internet
        /// </summary>
        public bool Entwicklungsumgebung
        {
            // Read straight from the radio button; since Rb_Internet starts checked, this stays
            // false unless the user switched.
            get { return Rb_Bindeumgebung.Checked; }
        }
    }
}
