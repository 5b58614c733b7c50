/*
 * Reads and writes a license file made of a header, a body and a trailer. The body holds four
 * fields joined by sG_Trenner. Verschluesselung encrypts the body with the first key and the
 * header and trailer with the second key through CCrypt, then writes them in that order.
 * LeseLizenzdatei reads the file, and Enschluesselung skips the header by its plain length,
 * decrypts the rest with the first key, cuts the trailer by length and splits the fields into the
 * four properties. Rechte is parsed as an integer bit mask that the Freigabe properties test
 * against the nMBM constants.
 */
using System;
using System.IO;
using System.Text;

class CTbCrypt
{
    private const string sG_TBCryptString1 = "TB_CRYPT_KEY_1_PLACEHOLDER";
    private const string sG_TBCryptString2 = "TB_CRYPT_KEY_2_PLACEHOLDER";
    /// <summary>
    /// Header text. When reading, only its length is used, because Enschluesselung skips that many
    /// characters without comparing them.
    /// </summary>
    private const string sG_Vorspann = "Geben Sie bitte einen Dateinamen ohne Umlaute und Sonderzeichen an!";
    /// <summary>
    /// Trailer text. When reading, only its length is used, to cut that many characters off the end
    /// of the decrypted text.
    /// </summary>
    private const string sG_Nachspann = "iX4²¶Å+Ê{Ì";
    /// <summary>
    /// Separator for both joining and splitting the four fields, so no field value may contain this
    /// character.
    /// </summary>
    private char sG_Trenner = 'Ì';


    //MBMFIT_Editionen
    private const int nMBM_ProFit = 0x0002; //Doppelte Buchführung im Gewerbe, Handwerk, Freiberufler
    /// <summary>
    /// Bit values that the Freigabe properties test against the integer parsed from Rechte.
    /// </summary>
    private const int nMBM_ProCash = 0x0010; //Einnahmen/Ausgabenrechnung im Gewerbe, Handwerk, Freiberufler
    private const int nMBM_ProWoche = 0x0040; //Lohnscheckverarbeitung
    private const int nMBM_ProVis = 0x0008; //Turtleerweiterung für Grafiken
    private const int nMBM_ProPreis = 0x0080;  //  Freischaltung Angebotskalkulation in Projekte
    private const int nMBM_ProAVA = 0x0400;  //  Freischaltung der Abschlagsrechnung
    private const int nMBM_ProPlan = 0x0100; //Projektplanung ohne Angebotskalkulation
    private const int nMBM_Service = 0x8000;


    //Fieldnames der TB_Lizenz
    private string sG_Lizenzinformation = "";
    /// <summary>
    /// Second body field. The Freigabe properties read it as a decimal integer.
    /// </summary>
    private string sG_Rechte = "";
    private string sG_Benutzeranzahl = "";
    private string sG_Seriennummer = "";
    private string sG_Error = "";

    public string Error
    {
        get
        {
            return sG_Error;
        }
        set
        {
            sG_Error = value;
        }
    }

    /// <summary>
    /// Lies und Entschüsselt die Lizenz Datei
    /// </summary>
    /// <returns>True OK</returns>
    public bool LeseLizenzdatei(string sP_File)
    {
        bool b_Return = false;

        try
        {

            FileInfo clLoc_File = new FileInfo(sP_File);
            Byte[] bInput = new Byte[clLoc_File.Length];
            FileStream file = clLoc_File.OpenRead();
            // Reads the whole file into one buffer sized from the file length.
            file.Read(bInput, 0, (int) clLoc_File.Length);
            file.Close();

            // Turns the raw bytes into a string with the code page 0 encoding before decryption.
            b_Return = Enschluesselung(Encoding.GetEncoding(0).GetString(bInput));
        }
        catch (UnauthorizedAccessException ex1)
        {
            b_Return = false;
            Error = "LeseLizenzdatei: " + sP_File + " ist schreibgeschützt:" + ex1.Message; 
        }
        catch (DirectoryNotFoundException ex1)
        {
            b_Return = false;
            Error = "LeseLizenzdatei: " + sP_File + " Pfad ist ungültig" + ex1.Message;
        }
        catch (IOException ex1)
        {
            b_Return = false;
            Error = "LeseLizenzdatei: " + sP_File + " Die Datei ist bereits geöffnet" + ex1.Message;
        }
        catch (Exception ex)
        {
            b_Return = false;
            Error = "LeseLizenzdatei:" + ex.Message;
        }

        return b_Return;

    }//LeseLizenzdatei


    private bool Enschluesselung(string sP_Pwd)
    {
        bool b_rc = true;
        try
        {
            // Decryption parameters are the first key, offset 30 and modulo 226.
            CCrypt cRsa = new CCrypt(sG_TBCryptString1, 30, 226);

            Encoding clLoc_EC = Encoding.GetEncoding(0);
            string sLoc_Text = "";

            // Substring skips the header. A file shorter than the header throws here, which ends
            // in false with Error set.
            if (cRsa.Enschluesselung(sP_Pwd.Substring(sG_Vorspann.Length), ref sLoc_Text))
            {
                Byte[] bArray = clLoc_EC.GetBytes(sLoc_Text);
                // Drops the trailer by re-encoding and keeping the first Length minus
                // trailer-length bytes. This matches characters to bytes only when each character
                // encodes to one byte.
                sLoc_Text = clLoc_EC.GetString(bArray, 0, sLoc_Text.Length - sG_Nachspann.Length);


                int nCount = 0;
                string[] sSplitLine = sLoc_Text.Split(sG_Trenner);
                // nCount follows i, so parts 0 to 3 fill the four properties and further parts are
                // ignored. With fewer parts, the remaining properties keep their earlier values.
                for (int i = 0; i < sSplitLine.Length; i++, nCount++)
                {
                    string sInhalt = sSplitLine[i];
                    switch (nCount)
                    {
                        case 0:
                            Lizenzinformation = sInhalt;
                            break;
                        case 1:
                            Rechte = sInhalt;
                            break;
                        case 2:
                            Benutzeranzahl = sInhalt;
                            break;
                        case 3:
                            Seriennummer = sInhalt;
                            break;
                    }
                }//for
            }//Enschluesselung
            else
            {
                b_rc = false;
            }


        }
        catch (Exception ex)
        {
            b_rc = false;
            Error = "Enschluesselung:" + ex.Message;
        }

        return b_rc;
    }//Enschluesselung


    /// <summary>
    /// Verschlüsselung des P0-Strings aufgrund der Eingabe im TB/CASH Deamon
    /// </summary>
    /// <param name="sP_File"></param>
    /// <returns></returns>
    public bool Verschluesselung(string sP_File)
    {
        bool blReturn = true;

        try
        {
            // Encrypts the body with the first key, offset 30 and nMBM_ProPlan as the modulo.
            CCrypt cRsa = new CCrypt(sG_TBCryptString1, 30, nMBM_ProPlan);
            
            // Joins the four fields in the order Enschluesselung expects them.
            string sLoc_Text = Lizenzinformation + sG_Trenner + Rechte + sG_Trenner + Benutzeranzahl + sG_Trenner + Seriennummer;
            string sLoc_Verschluesselt = "";

            if (cRsa.Verschluesselung(sLoc_Text, ref sLoc_Verschluesselt))
            {
                string sVorspann = "";
                // Switching the key takes effect because CCrypt rebuilds its key bytes on each
                // Verschluesselung call.
                cRsa.CryptString = sG_TBCryptString2;
                if (cRsa.Verschluesselung(sG_Vorspann, ref sVorspann))
                {
                    string sNachspann = "";
                    if (cRsa.Verschluesselung(sG_Nachspann, ref sNachspann))
                    {
                        Encoding clLoc_EC = Encoding.GetEncoding(0);

                        FileInfo clLoc_File = new FileInfo(sP_File);
                        FileStream file = clLoc_File.OpenWrite();
                        // Writes sVorspann.Length bytes. This equals the encoded byte count only
                        // when each character encodes to one byte, and the same holds for the next
                        // two writes.
                        file.Write(clLoc_EC.GetBytes(sVorspann), 0, sVorspann.Length);
                        file.Write(clLoc_EC.GetBytes(sLoc_Verschluesselt), 0, sLoc_Verschluesselt.Length);
                        file.Write(clLoc_EC.GetBytes(sNachspann), 0, sNachspann.Length);

                        file.Close();
                    }
                    else
                    {
                        blReturn = false;
                    }
                }
                else
                {
                    blReturn = false;
                }
            }
            else
            {
                blReturn = false;
            }

        }
        catch (UnauthorizedAccessException ex1)
        {
            blReturn = false;
            // This exception and DirectoryNotFoundException go to the console instead of Error.
            Console.WriteLine("Verschluesselung:" + sP_File + " ist schreibgeschützt:" + ex1.Message); 
        }
        catch (System.IO.DirectoryNotFoundException ex1)
        {
            blReturn = false;
            Console.WriteLine("Verschluesselung:" + sP_File + " Pfad ist ungültig" + ex1.Message);
        }
        catch (Exception ex)
        {
            blReturn = false;
            Error = "Verschluesselung:" + sP_File + " " + ex.Message;
        }

        return blReturn;
    }//Verschluesselung


    public string Lizenzinformation
    {
        get
        {
            return sG_Lizenzinformation;
        }
        set
        {
            sG_Lizenzinformation = value;
        }
    }

    public string Rechte
    {
        get
        {
            return sG_Rechte;
        }
        set
        {
            sG_Rechte = value;
        }
    }

    public string Benutzeranzahl
    {
        get
        {
            return sG_Benutzeranzahl;
        }
        set
        {
            sG_Benutzeranzahl = value;
        }
    }

    public string Seriennummer
    {
        get
        {
            return sG_Seriennummer;
        }
        set
        {
            sG_Seriennummer = value;
        }
    }


    /// <summary>
    /// True only when Seriennummer is non-empty and starts with "0000".
    /// </summary>
    public bool IsNorlelinLizenz
    {
        get
        {
            if (String.IsNullOrEmpty(Seriennummer))
            {
                return false;
            }

            return Seriennummer.StartsWith("0000");
        }
    }

    public bool FreigabeProProFit
    {
        get
        {
            int nMBMSoftware = 0;
            // A failed parse leaves 0, so an empty or non-numeric Rechte makes every Freigabe
            // property false. Example: "18" is 0x12, which sets the ProFit bit 0x0002.
            int.TryParse(this.Rechte, out nMBMSoftware);
            return (nMBMSoftware & nMBM_ProFit) == nMBM_ProFit;
        }
    }

    public bool FreigabeProProCash
    {
        get
        {
            int nMBMSoftware = 0;
            int.TryParse(this.Rechte, out nMBMSoftware);
            // Same test for bit 0x0010. For example, Rechte "18" includes it, so this returns
            // true.
            return (nMBMSoftware & nMBM_ProCash) == nMBM_ProCash;
        }
    }

    public bool FreigabeProProWoche
    {
        get
        {
            int nMBMSoftware = 0;
            int.TryParse(this.Rechte, out nMBMSoftware);
            // Same test for bit 0x0040.
            return (nMBMSoftware & nMBM_ProWoche) == nMBM_ProWoche;
        }
    }

    public bool FreigabeProProVis
    {
        get
        {
            int nMBMSoftware = 0;
            int.TryParse(this.Rechte, out nMBMSoftware);
            // Same test for bit 0x0008.
            return (nMBMSoftware & nMBM_ProVis) == nMBM_ProVis;
        }
    }

    public bool FreigabeProProPreis
    {
        get
        {
            int nMBMSoftware = 0;
            int.TryParse(this.Rechte, out nMBMSoftware);
            // Same test for bit 0x0080.
            return (nMBMSoftware & nMBM_ProPreis) == nMBM_ProPreis;
        }
    }

    public bool FreigabeProProAVA
    {
        get
        {
            int nMBMSoftware = 0;
            int.TryParse(this.Rechte, out nMBMSoftware);
            // Same test for bit 0x0400. For example, Rechte "1024" returns true.
            return (nMBMSoftware & nMBM_ProAVA) == nMBM_ProAVA;
        }
    }

    public bool FreigabeProProPlan
    {
        get
        {
            int nMBMSoftware = 0;
            int.TryParse(this.Rechte, out nMBMSoftware);
            // Same test for bit 0x0100.
            return (nMBMSoftware & nMBM_ProPlan) == nMBM_ProPlan;
        }
    }
}
