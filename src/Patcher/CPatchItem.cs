/*
 * Holds the four text values of one patch entry. The constructor assigns through the properties,
 * so only Programmabschnitt passes through ConvertUmlaut, which turns numeric character references
 * for German umlauts and ß into the characters themselves.
 */
using System;
using System.Windows.Forms;
namespace Patcher
{
    class CPatchItem
    {
        #region Membervariablen
        /// <summary>
        /// The fields are public, so writing them directly skips the umlaut conversion that the
        /// Programmabschnitt setter applies.
        /// </summary>
        public string sG_Programmabschnitt;
        public string sG_Anwendung;
        public string sG_Dateibezeichnung;
        public string sG_Stand;

        public CPatchItem(string sP_Programmabschnitt, string sP_Anwendung, string sP_Dateibezeichnung, string sP_Stand)
        {
            // A null section text throws here, because ConvertUmlaut calls Replace on it.
            this.Programmabschnitt = sP_Programmabschnitt;
            this.Anwendung = sP_Anwendung;
            this.Dateibezeichnung = sP_Dateibezeichnung;
            this.Stand = sP_Stand;
        }
        #endregion

        #region Properties
        public string Programmabschnitt
        {
            get { return this.sG_Programmabschnitt; }
            set { this.sG_Programmabschnitt = ConvertUmlaut(value); }
        }
        public string Anwendung
        {
            get { return this.sG_Anwendung; }
            set { this.sG_Anwendung = value; }
        }
        public string Dateibezeichnung
        {
            get { return this.sG_Dateibezeichnung; }
            set { this.sG_Dateibezeichnung = value; }
        }
        public string Stand
        {
            get { return this.sG_Stand; }
            set { this.sG_Stand = value; }
        }
        #endregion

        #region private
        /// <summary>
        /// Only these seven references are replaced and anything else stays unchanged. For example,
        /// "M&amp;#252;ller &amp;#38;" becomes "Müller &amp;#38;".
        /// </summary>
        private string ConvertUmlaut(string sP_Text)
        {
            sP_Text = sP_Text.Replace("&#196;", "Ä");
            sP_Text = sP_Text.Replace("&#214;", "Ö");
            sP_Text = sP_Text.Replace("&#220;", "Ü");
            sP_Text = sP_Text.Replace("&#228;", "ä");
            sP_Text = sP_Text.Replace("&#246;", "ö");
            sP_Text = sP_Text.Replace("&#252;", "ü");
            sP_Text = sP_Text.Replace("&#223;", "ß");
            return sP_Text;
        }
        #endregion
    }
}
