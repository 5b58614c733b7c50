/*
 * Modal question shown when no patch qualifies. It appends to the caller's text the question
 * whether all patches should be listed regardless of file date. It reports the answer only through
 * DialogResult: Yes from Pb_Ja, No from Pb_Nein. It is fixed in size, centred on its parent, and
 * has no minimize or maximize box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Patcher
{
    /// <summary>
    /// Hinweis, dass keine (weiteren) Patches vorliegen. Ja = alle Patches unabhängig vom Dateidatum erneut anzeigen,
    /// Nein = Patcher beenden.
    /// </summary>
    class Dlg_NoPatchAvailable : Form
    {
        private Label Lbl_Text = new Label();
        private Button Pb_Ja = new Button();
        private Button Pb_Nein = new Button();

        public Dlg_NoPatchAvailable(string sP_Text)
        {
            this.Text = "renmeNix Patcher";
            this.ClientSize = new Size(460, 150);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            Lbl_Text.Text = sP_Text + "\r\n\r\nSollen alle Patches unabhängig vom Dateidatum angezeigt werden?";
            Lbl_Text.SetBounds(12, 12, 436, 90);
            Pb_Ja.Text = "Ja";
            Pb_Ja.DialogResult = DialogResult.Yes;
            Pb_Ja.SetBounds(268, 110, 85, 28);
            Pb_Nein.Text = "Nein";
            Pb_Nein.DialogResult = DialogResult.No;
            Pb_Nein.SetBounds(363, 110, 85, 28);
            this.Controls.AddRange(new Control[] { Lbl_Text, Pb_Ja, Pb_Nein });
            // Enter and Escape both answer No, so a stray key press never brings up the full list.
            this.AcceptButton = Pb_Nein;
            this.CancelButton = Pb_Nein;
        }
    }
}
