/*
 * Implements three separate reversible text ciphers. The first is a byte-wise additive cipher
 * keyed by a string (Verschluesselung and Enschluesselung). The second is a character XOR against
 * a random key file (TextGenKeyFile, TextVerschluesselung, TextEntschluesselung). The third is an
 * XOR with a fixed number (EncryptDecrypt). The additive pair rebuilds its key bytes from the
 * current key string on every public call, so a key set through the constructor or CryptString
 * applies to the next call. Most bool methods report a failure by returning false and writing a
 * message, prefixed with the method name, into Error.
 */
using System;
using System.IO;
using System.Text;

public class CCrypt
{
    /// <summary>
    /// Key bytes for the additive cipher. They are rebuilt from sG_CryptString at the start of each
    /// public Verschluesselung or Enschluesselung call and applied cyclically over the input bytes.
    /// </summary>
    private byte[] cG_KonstCryptArray;
    /// <summary>
    /// Number of characters TextGenKeyFile writes. It also limits how long a text
    /// TextVerschluesselung and TextEntschluesselung can handle with that key file.
    /// </summary>
    private const int nG_Keylen = 512;
    private string sG_CryptString = "CRYPT_KEY_PLACEHOLDER";
    /// <summary>
    /// Added after the modulo on encryption and subtracted first on decryption. Both directions
    /// need the same offset, key and modulo for a byte to come back.
    /// </summary>
    private int nG_Offset = 32;
    private int nG_Modulo = 256;
    /// <summary>
    /// Used for every string-to-byte conversion in both directions, so encrypted and decrypted text
    /// pass through the same byte mapping.
    /// </summary>
    private Encoding clG_EnCode = Encoding.GetEncoding(0);
    /// <summary>
    /// Holds the last failure message. Nothing clears it on success, so check the return value
    /// before reading it.
    /// </summary>
    private string sG_Error="";
    public CCrypt()
    {
    }
    /// <summary>
    /// Replaces the key text, offset and modulo used by the additive cipher. The parameterless
    /// constructor keeps the field defaults instead.
    /// </summary>
    public CCrypt(string sP_CryptString , int nP_Offset , int nP_Modulo)
    {
        sG_CryptString= sP_CryptString;
        nG_Offset = nP_Offset;
        nG_Modulo = nP_Modulo;

    }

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

    public string CryptString
    {
        set
        {
            sG_CryptString = value;
            // The array is not replaced here. The new key text only takes effect when the next
            // public cipher call rebuilds the array.
            if (cG_KonstCryptArray != null)
            {
                cG_KonstCryptArray.Initialize();
            } 
        }
    }

    public bool Enschluesselung(string sP_Pwd, ref string sP_DeCrypt)
    {
        if (cG_KonstCryptArray != null)
        {
            cG_KonstCryptArray.Initialize();
        } 
        // Converts the current key text to bytes so the private worker sees the latest
        // CryptString.
        cG_KonstCryptArray = clG_EnCode.GetBytes(sG_CryptString);
        
        return _Enschluesselung(sP_Pwd, ref sP_DeCrypt);
    }



    private bool _Enschluesselung(string sP_Pwd, ref string sP_DeCrypt)
    {
        bool blReturn = true;
        try
        {

            int i = 0;
            byte[] bArray = clG_EnCode.GetBytes(sP_Pwd);


            byte[] bDecryptArray = new byte[bArray.Length];


            int k = 0;
            foreach (byte b in bArray)
            {
                // Wraps the key index, so a key of 3 bytes is applied as bytes 0,1,2,0,1,2 and so
                // on.
                if (k == cG_KonstCryptArray.Length)
                {
                    k = 0;
                }
                
                // Subtracts offset and key byte. C# % keeps the sign of the dividend and the byte
                // cast wraps. Example with offset 32 and modulo 256: stored 76 with key 200 gives
                // 76-32-200 = -156, -156 % 256 = -156, cast to byte 100.
                bDecryptArray[i++] = (byte)((b - nG_Offset - + cG_KonstCryptArray[k++]) % nG_Modulo);
            }


            sP_DeCrypt = clG_EnCode.GetString(bDecryptArray);
            // Success also requires a non-empty result, so an empty input returns false without
            // setting Error.
            blReturn = sP_DeCrypt.Length > 0;
        }
        catch (Exception ex)
        {
            Error = "_Enschluesselung:" + ex.Message;
            blReturn = false;
        }

        return blReturn;
    }//Enschluesselung

    public bool Verschluesselung(string sP_Text, ref string hP_String)
    {
        Encoding clLocEnCode = System.Text.Encoding.GetEncoding(0);
        if (cG_KonstCryptArray != null)
        {
            cG_KonstCryptArray.Initialize();
        } 
        // Builds the key bytes through a local encoding obtained with the same code page as
        // clG_EnCode.
        cG_KonstCryptArray = clLocEnCode.GetBytes(sG_CryptString);

        return _Verschluesselung(sP_Text, ref hP_String);
    }


    private bool _Verschluesselung(string sP_Text, ref string hP_String)
    {
        bool blReturn = true;
        try
        {


            // Cleared first, so a failure leaves an empty string instead of the caller's previous
            // value.
            hP_String = "";




            int i = 0;
            int cx = 0;
            byte[] bArray = clG_EnCode.GetBytes(sP_Text);


            byte[] bCryptArray = new byte[bArray.Length];



            foreach (byte b in bArray)
            {

                if (i >= cG_KonstCryptArray.Length)
                {
                    i = 0;
                }
                
                // Adds key byte and text byte, reduces modulo nG_Modulo, then adds the offset.
                // Example with offset 32 and modulo 256: text 100 with key 200 gives 300 % 256 =
                // 44, plus 32 = 76, which the line in _Enschluesselung turns back into 100.
                bCryptArray[cx++] = (byte)(+nG_Offset + (cG_KonstCryptArray[i++] + b) % nG_Modulo);
            }


            // The encrypted bytes are turned back into a string. Decryption recovers them only if
            // this encoding maps each produced byte to a character and back unchanged.
            hP_String = clG_EnCode.GetString(bCryptArray);
            

        }
        catch (Exception ex)
        {
            Error = "_Verschluesselung:" + ex.Message;
            blReturn = false;
        }

        return blReturn;
    }//Verschluesselung

    /// <summary>
    /// Writes the key text to the file through a StreamWriter, which replaces existing content.
    /// DirectoryNotFoundException and PathTooLongException derive from IOException, so they must
    /// stay above its catch to keep their own messages.
    /// </summary>
    private bool WriteKeyToFile(string sP_KeyString, string sP_FileName)
    {
        bool blReturn = true;

        try
        {
            using (StreamWriter  clLoc_SW = new StreamWriter (sP_FileName))
            {
                clLoc_SW.Write(sP_KeyString);
            }
        }
        catch (UnauthorizedAccessException ex1)
        {
            blReturn = false;
            Error = "WriteKeyToFile:" + sP_FileName + " ist schreibgeschützt:" + ex1.Message;  
        }
        catch (DirectoryNotFoundException ex1)
        {
            blReturn = false;
            Error = "WriteKeyToFile:" + sP_FileName + " ist ungültig" + ex1.Message;
        }
        catch (ArgumentException ex1)
        {
            blReturn = false;
            Error = "WriteKeyToFile:" + sP_FileName + " ist eine leere Zeichenfolge oder enthält den Namen eines Systemgeräts " + ex1.Message ;
        }
        catch (System.IO.PathTooLongException ex1)
        {
            blReturn = false;
            Error = "WriteKeyToFile:" + sP_FileName + " ist ungültig" + ex1.Message;
        }
        catch (System.IO.IOException ex1)
        {
            blReturn = false;
            Error = "WriteKeyToFile:" + sP_FileName + " enthält eine falsche oder ungültige Syntax für den Dateinamen, Verzeichnisnamen oder die Datenträgerbezeichnung" + ex1.Message;
        }
        catch (System.Security.SecurityException ex1)
        {
            blReturn = false;
            Error = "WriteKeyToFile:" + sP_FileName + " Der Aufrufer verfügt nicht über die erforderliche Berechtigung" + ex1.Message;
        }
        catch (Exception ex)
        {
            Error = "WriteKeyToFile:" + sP_FileName + " " + ex.Message;
            blReturn = false;
        }

        return blReturn;
    }

    /// <summary>
    /// Generates nG_Keylen random characters with the cryptographic random generator and stores
    /// them through WriteKeyToFile. The file can then serve TextVerschluesselung and
    /// TextEntschluesselung.
    /// </summary>
    public bool TextGenKeyFile(string sP_FileName)
    {
        bool blReturn = true;
        try
        {
            string sLoc_Text = "";
            int nLoc_LowerCase = 65;
            int nLoc_UpperCase = 90;
            int nLoc_Random = 0;
            using (System.Security.Cryptography.RandomNumberGenerator clLoc_Random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] bLoc_Buffer = new byte[4];

                for (int nRzy = 1; nRzy <= nG_Keylen; nRzy++)
                {
                    clLoc_Random.GetBytes(bLoc_Buffer);
                    // Maps four random bytes to a fraction in [0, 1) by dividing the unsigned
                    // value by 2^32.
                    double dLoc_Value = BitConverter.ToUInt32(bLoc_Buffer, 0) / (uint.MaxValue + 1.0);
                    // Scales the fraction to 26 steps and shifts by 65, giving codes 65 to 90. For
                    // example, 0.5 gives 13 + 65 = 78, and a value just below 1 gives 90.
                    nLoc_Random = (int)((nLoc_UpperCase - nLoc_LowerCase + 1) * dLoc_Value + nLoc_LowerCase);
                    sLoc_Text = sLoc_Text + ((char)(nLoc_Random)).ToString();
                }
            }

            blReturn = WriteKeyToFile(sLoc_Text, sP_FileName);
        }
        catch (Exception ex)
        {
            Error = "TextGenKeyFile:" + ex.Message;
            blReturn = false;
        }

        return blReturn;
    }

    /// <summary>
    /// Reads the whole file into sP_KeyText, which is cleared first so a failure returns an empty
    /// string. FileNotFoundException and DirectoryNotFoundException come before the IOException
    /// catch that would otherwise take them.
    /// </summary>
    private bool ReadKeyFromFile(string sP_FileName, ref string sP_KeyText)
    {
        bool blReturn = true;
        sP_KeyText = "";
        try
        {
            using (StreamReader clLoc_SR = new StreamReader(sP_FileName))
            {
                sP_KeyText = clLoc_SR.ReadToEnd();
            }
        }
        catch (System.ArgumentException ex1)
        {
            blReturn = false;
            Error = "ReadKeyFromFile:" + sP_FileName + " ist eine leere Zeichenfolge oder enthält den Namen eines Systemgeräts " + ex1.Message;
        }
        catch (System.IO.FileNotFoundException ex1)
        {
            blReturn = false;
            Error = "ReadKeyFromFile:" + sP_FileName + " Die Datei kann nicht gefunden werden " + ex1.Message;
        }
        catch (System.IO.DirectoryNotFoundException ex1)
        {
            blReturn = false;
            Error = "ReadKeyFromFile:" + sP_FileName + " Der angegebene Pfad ist ungültig. Dies ist z. B. der Fall, wenn das Laufwerk des Pfads nicht zugeordnet ist " + ex1.Message;
        }
        catch (System.IO.IOException ex1)
        {
            blReturn = false;
            Error = "ReadKeyFromFile:" + sP_FileName + " enthält eine falsche oder ungültige Syntax für den Dateinamen, Verzeichnisnamen oder die Datenträgerbezeichnung " + ex1.Message;
        }
        catch (System.Exception ex1)
        {
            blReturn = false;
            Error = "ReadKeyFromFile:" + ex1.Message;
        }

        return blReturn;
    }


    /// <summary>
    /// XORs character i of the text with character i of the key file, so the output is exactly as
    /// long as the input. A text longer than the key file makes sCryptText[i] throw, which ends in
    /// false with Error set. Example: key 'A' (65) with text 'a' (97) gives 32.
    /// </summary>
    public bool TextVerschluesselung(string sP_Klartext, ref string sP_Verschluesselt, string sP_FileName)
    {
        bool blReturn = true;

        try
        {
            int nKlartextChar = 0;
            int nCryptChar=0;
            string sCryptText = "";
            sP_Verschluesselt = "";

            if (ReadKeyFromFile(sP_FileName, ref sCryptText))
            {
                for (int i = 0; i < sP_Klartext.Length; i++)
                {
                    char cLoc_Char = sCryptText[i];
                    nKlartextChar = (int)(sP_Klartext[i]);
                    nCryptChar = cLoc_Char ^ nKlartextChar;
                    sP_Verschluesselt = sP_Verschluesselt + ((char)(nCryptChar)).ToString();
                }
            }
            else
            {
                blReturn = false;
            }
        }
        catch (Exception ex)
        {
            blReturn = false;
            Error = "TextVerschluesselung:" + ex.Message;
        }

        return blReturn;
    }

    /// <summary>
    /// Applies the same per-position XOR as TextVerschluesselung. XOR undoes itself, so 65 ^ 32
    /// gives back 97 ('a') with the same key file.
    /// </summary>
    public bool TextEntschluesselung(string sP_Verschluesselt, ref string sP_Klartext, string sP_FileName)
    {
        bool blReturn = true;

        try
        {
            int nCryptChar = 0;
            int nKlartextChar;
            string sCryptText = "";
            sP_Klartext = "";

            if (ReadKeyFromFile(sP_FileName, ref sCryptText))
            {
                for (int i = 0; i < sP_Verschluesselt.Length; i++)
                {
                    char cLoc_Char = sCryptText[i];
                    nCryptChar = sP_Verschluesselt[i];
                    nKlartextChar = cLoc_Char ^ nCryptChar;
                    sP_Klartext = sP_Klartext + ((char)(nKlartextChar)).ToString();
                }
            }
            else
            {
                blReturn = false;
            }
        }
        catch (Exception ex)
        {
            blReturn = false;
            Error = "TextEntschluesselung:" + ex.Message;
        }

        return blReturn;
    }

    /// <summary>
    /// XORs every UTF-16 character with 129, so one call encrypts and a second call restores the
    /// text. Example: 'A' (65) becomes 194, and 194 ^ 129 gives 65 again.
    /// </summary>
    public string EncryptDecrypt(string textToEncrypt)
    {
        int key = 129;// can be any number

        StringBuilder inSb = new StringBuilder(textToEncrypt);
        StringBuilder outSb = new StringBuilder(textToEncrypt.Length);
        char c;
        for (int i = 0; i < textToEncrypt.Length; i++)
        {
            c = inSb[i];
            c = (char)(c ^ key);
            outSb.Append(c);
        }
        return outSb.ToString();

    }



}
