/*
 * Decides whether the add-in is licensed on this machine and keeps the resulting feature flags.
 * Stored keys from RegistryExtractor.GetKeysValue are RC2-decrypted into dash-separated byte
 * lists. Their first six bytes are checked against the Ethernet and wireless adapter addresses,
 * and later bytes carry an expiry date and flags. VerifyRegistration caches a positive answer in a
 * static flag. ValidateUserCode sets m_dateUntil, m_bourseFile, m_menusEnabled and
 * m_checkTampering as it goes, so IsBourseActivated, UseMenus and ValidateTampering reflect a key
 * only after validation has run. LogDate and ValidateTampering write and compare an encrypted
 * timestamp kept in two registry locations, plus a marker value.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Windows.Forms;
using Utilities;

public class Registration
{
    /// <summary>
    /// Created on first use of Instance. The constructor is public too, so separate instances can
    /// exist; they share only the static registered flag.
    /// </summary>
    private static Registration instance;

    /// <summary>
    /// RC2 IV and key used by both EncryptBytes and DecryptBytes; ciphertext made with one pair
    /// decrypts only with the same pair.
    /// </summary>
    private byte[] iv = new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private byte[] ke = new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private DateTime m_dateUntil;
    private bool m_menusEnabled = true;
    private bool m_checkTampering = true;
    /// <summary>
    /// The m_key* strings are ciphertext in TransformToString form. LogDate and ValidateTampering
    /// pass them through Decrypt to get registry key paths and value names.
    /// </summary>
    private string m_key1 = "94-124-84-129-198-5-131-88-155-81-148-135-246-22-13-209-179-232-69-202-40-27-142-139-196-98-159-178-7-163-74-94-206-175-179-206-241-107-11-186";
    private string m_key3 = "94-124-84-129-198-5-131-88-155-81-148-135-246-22-13-209-179-232-69-202-40-27-142-139-142-244-9-227-34-159-33-37-116-70-81-3-193-5-81-73";
    private string m_key6 = "237-99-65-152-36-21-24-159";
    private string m_key8 = "248-62-240-218-246-111-103-108-170-35-12-52-113-111-130-49";
    private string m_keyA = "72-26-196-165-194-73-189-225";
    private string m_keyB = "94-124-84-129-198-5-131-88-155-81-148-135-246-22-13-209-179-232-69-202-40-27-142-139-147-39-131-44-30-227-195-36-184-64-218-45-64-223-145-146-115-36-150-249-99-7-219-193-234-36-44-99-163-80-62-141";
                           

    /// <summary>
    /// Static, so once any instance validates a key, VerifyRegistration returns true on every
    /// instance for the rest of the process without rereading the keys.
    /// </summary>
    private static bool registered = false;

    private bool m_bourseFile = false;

    public Registration()
    {}

    public static Registration Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Registration();
            }
            return instance;
        }
    }

    public bool IsBourseActivated
    {
        get
        {
            return m_bourseFile;
        }
    }

   

    /// <summary>
    /// Starts from the first non-loopback adapter, or adapter 0 if all are loopback; with no
    /// adapters at all, interfaces[0] throws IndexOutOfRangeException. A given name switches to an
    /// adapter only if it is Ethernet and the name matches exactly, so a wireless name keeps the
    /// default adapter.
    /// </summary>
    public string GetMAC(string name = "")
    {
        byte[] bAddr = null;

        try
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface currentInterface = interfaces.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ?? interfaces[0];
            if (!name.Equals(""))
            {
                foreach (NetworkInterface nicInterface in interfaces)
                {
                    if (nicInterface != null)
                    {
                        if (nicInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                            && nicInterface.Name.Equals(name))
                        {
                            currentInterface = nicInterface;
                        }
                    }
                }
            }
            if (currentInterface != null)
            {
                bAddr = currentInterface.GetPhysicalAddress().GetAddressBytes();
            }
            return TransformToString(bAddr);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// The array is one longer than the adapter list and indexed by adapter position. Slots for
    /// adapters that are neither Ethernet nor Wi-Fi, and the final slot, stay null, so callers must
    /// skip nulls as ValidateUserCode does.
    /// </summary>
    public string[] GetMacList()
    {
        string[] values = null;

        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
        values = new string[interfaces.Length + 1];

        for (int i = 0; i <= interfaces.Length - 1; i++)
        {
            NetworkInterface nicInterface = interfaces[i];
            if (nicInterface != null)
            {
                if (nicInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    | nicInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 )
                {
                    values[i] = nicInterface.Name;
                }
            }
        }

        return values;
    }

    /// <summary>
    /// ASCII encoding turns any character above 127 into '?' before encryption.
    /// </summary>
    public String Encrypt(String PlainText)
    {
        byte[] bt = System.Text.Encoding.ASCII.GetBytes(PlainText);
        return EncryptBytes(bt);
    }

    /// <summary>
    /// Uses RC2's default CBC mode with PKCS7 padding, so the output is the input rounded up to the
    /// next multiple of 8 bytes (an 8-byte timestamp becomes 16 bytes), returned in dash-decimal
    /// text.
    /// </summary>
    public string EncryptBytes(byte[] bt)
    {
        RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider();
        ICryptoTransform desencrypt = rc2.CreateEncryptor(ke, iv);
        MemoryStream msout = new MemoryStream();
        CryptoStream csdesencr = new CryptoStream(msout,desencrypt,CryptoStreamMode.Write);
        csdesencr.Write(bt, 0, bt.Length);
        csdesencr.FlushFinalBlock();
        return TransformToString(msout.ToArray());
    }

    /// <summary>
    /// The string is built from the whole 101-byte buffer, so positions that were not filled appear
    /// as '\0' characters after the plaintext.
    /// </summary>
    public String Decrypt(String toDescrypt)
    {
        return System.Text.Encoding.ASCII.GetString(DecryptBytes(toDescrypt));
    }

    /// <summary>
    /// Reads at most 100 decrypted bytes into a 101-byte zeroed buffer. A CryptographicException,
    /// such as bad padding from the wrong key, returns the one-byte array {0}. Any other exception
    /// is caught and the partly filled buffer is returned.
    /// </summary>
    public byte[] DecryptBytes(String toDecrypt)
    {
        RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider();
        ICryptoTransform desencrypt = rc2.CreateDecryptor(ke, iv);
        MemoryStream msin = new MemoryStream(TransformToByte(toDecrypt));
        CryptoStream csdesencr = new CryptoStream(msin,desencrypt,CryptoStreamMode.Read);
        byte[] resultsByte = new byte[101];
        try
        {
            csdesencr.Read(resultsByte, 0, 100);
        }
        catch (Exception e)
        {
            if (e is CryptographicException)
            {
                return new byte[1];
            }
        }
        return resultsByte;
    }

    /// <summary>
    /// Writes each byte as an unsigned decimal followed by '-' and then drops the last dash, so {5,
    /// 200} gives "5-200". A null array, or an empty one (Substring with length -1), throws and is
    /// rethrown.
    /// </summary>
    public String TransformToString(byte[] bytes)
    {
        string result = "";
        try
        {
            Byte val = 0;

            foreach (Byte s in bytes)
            {
                val = s;
                result += Convert.ToString(val) + "-";
            }

            return result.Substring(0, result.Length - 1);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Reverses TransformToString, so "5-200" gives {5, 200}. A non-numeric or empty segment
    /// returns {0}. A value above 255 raises OverflowException, which is caught without a match, so
    /// the partly filled array is returned.
    /// </summary>
    public byte[] TransformToByte(string str)
    {
        string[] values = str.Split('-');
        byte[] results = new byte[values.Length];

        try
        {
            int x = 0;
            for (x = 0; x <= values.Length - 1; x++)
            {
                results[x] = Convert.ToByte(values[x]);
            }
        }
        catch (Exception e)
        {
            if (e is FormatException)
            {
                return new byte[1];
            }
        }
        return results;
    }

    /// <summary>
    /// Shows the key-entry form modally, hands it this instance, and returns the DialogResult the
    /// form set when it closed.
    /// </summary>
    public DialogResult ShowRegistrationForm()
    {
        Utilities.Forms.Key keyForm = new Utilities.Forms.Key();
        keyForm.Registration = this;
        keyForm.ShowDialog();
        return keyForm.DialogResult;
    }

    /// <summary>
    /// Returns the cached flag if it is already set; otherwise tries the stored keys in order and
    /// stops at the first that validates. A false result is not cached, so the next call reads the
    /// keys again. Exceptions from ValidateUserCode pass to the caller.
    /// </summary>
    public bool VerifyRegistration()
    {
        if (registered)
        {
            return registered;
        }
        string[] keys = RegistryExtractor.GetKeysValue();
        if (keys == null)
        {
            return false;
        }
        bool result = false;
        foreach (string key in keys)
        {
            try
            {
                if (key != null)
                {
                    result = ValidateUserCode(key);
                }
                if (result)
                {
                    break;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        registered = result;
        return result;
    }

    /// <summary>
    /// Defaults to true; it changes only when ValidateUserCode matches an adapter, taking byte 11
    /// of that key.
    /// </summary>
    public bool UseMenus()
    {
        return m_menusEnabled;
    }


    /// <summary>
    /// Layout of a decrypted key as read here: bytes 0–5 are checked against adapter addresses,
    /// bytes 6–7 hold the year high byte first, then month and day, then byte 10 the
    /// IsBourseActivated flag, byte 11 menus and byte 12 tamper checking. For example, year bytes 7
    /// and 228 give 7*256+228 = 2020.
    /// </summary>
    public bool ValidateUserCode(string code)
    {
        string decoded = Decrypt(code);

        bool isCorrectMac = false;
        byte[] decodedAddr = TransformToByte(decoded);
        byte[] MyMac = TransformToByte(GetMAC());
        // The key must decode to more bytes than the default adapter address has (six for
        // Ethernet), or it is rejected at once.
        if (decodedAddr.Length <= MyMac.Length)
        {
            return false;
        }
        // Every listed adapter is tried and one match is enough. Each bit set in the adapter byte
        // must also be set in the key byte, so a key byte of 255 accepts any value in that
        // position and a key byte of 0 accepts only 0.
        foreach (string s in GetMacList())
        {
            if (s != null)
            {
                MyMac = TransformToByte(GetMAC(s));
                if ((MyMac[0] & decodedAddr[0]) == MyMac[0]
                    && (MyMac[1] & decodedAddr[1]) == MyMac[1]
                    && (MyMac[2] & decodedAddr[2]) == MyMac[2]
                    && (MyMac[3] & decodedAddr[3]) == MyMac[3]
                    && (MyMac[4] & decodedAddr[4]) == MyMac[4]
                    && (MyMac[5] & decodedAddr[5]) == MyMac[5]
                    )
                {
                    isCorrectMac = true;
                }
            }
        }

        if (isCorrectMac)
        {
            byte[] dateBytes = new byte[4] { decodedAddr[6], decodedAddr[7], decodedAddr[8], decodedAddr[9] };

            if (decodedAddr.Length > 10)
            {
                if (decodedAddr[10] == 1)
                {
                    m_bourseFile = true;
                }
            }
            // These flags are set as soon as an address matches, before the expiry test, so a key
            // past its date still changes UseMenus and tamper checking.
            m_menusEnabled = (decodedAddr[11] == 1);
            m_checkTampering = (decodedAddr[12] == 1);

            Int32 year = dateBytes[0] * 256 + dateBytes[1];
            int month = dateBytes[2];
            int day = dateBytes[3];
            byte getout = decodedAddr[13];
            // An impossible year, month or day makes this constructor throw
            // ArgumentOutOfRangeException, which VerifyRegistration passes on.
            DateTime dt = new DateTime(year, month, day);
            // Adding one day makes the stored day inclusive: the key is accepted until local
            // midnight at the end of that day.
            dt = dt.AddDays(1);
            if (dt >= DateTime.Now)
            {
                m_dateUntil = dt;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// m_dateUntil is set only when ValidateUserCode succeeds on this same instance; otherwise it
    /// keeps its default DateTime.MinValue even if the static flag is true.
    /// </summary>
    public DateTime ValidUntil()
    {
        VerifyRegistration();
        return m_dateUntil;
    }

    /// <summary>
    /// Records the current time: the 8-byte FILETIME is encrypted once, the same ciphertext is
    /// written to two registry locations, and a third value is set to "True" to show that a time
    /// was logged.
    /// </summary>
    public void LogDate(DateTime dt)
    {
        byte[] bet = new byte[8];
        Buffer.BlockCopy(BitConverter.GetBytes(DateTime.Now.ToFileTime()), 0, bet, 0, 8);
        String encodedByte = EncryptBytes(bet);

        Registry.SetValue(Decrypt(m_key1), Decrypt(m_key6), encodedByte);
        Registry.SetValue(Decrypt(m_keyB), Decrypt(m_key8), encodedByte);
        Registry.SetValue(Decrypt(m_key3), Decrypt(m_keyA), "True");
    }

    /// <summary>
    /// Returns true straight away when the last matched key turned tamper checking off. If either
    /// timestamp copy is empty, the marker decides: "True" fails and anything else passes. Two
    /// copies that differ fail. Otherwise the stored time must be earlier than now, so a clock set
    /// back before the last log fails.
    /// </summary>
    public bool ValidateTampering()
    {
        if (!m_checkTampering)
        {
            return true;
        }
        String val = Registry.GetValue(Decrypt(m_key1), Decrypt(m_key6), "").ToString();
        String val2 = Registry.GetValue(Decrypt(m_keyB), Decrypt(m_key8), "").ToString();
        if (val == null || val.Equals("") || val2 == null || val2.Equals(""))
        {
            String val3 = Registry.GetValue(Decrypt(m_key3), Decrypt(m_keyA), "").ToString();
            if (val3 != null)
            {
                if (val3.Equals("True"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        if (val != null)
        {
            if (val2 != null)
            {
                if (!val.Equals(val2))
                {
                    return false;
                }					
            }
       }
        // Reads the first 8 decrypted bytes as an Int64 FILETIME, matching the layout LogDate
        // encrypts.
        DateTime regdDate = DateTime.FromFileTime(BitConverter.ToInt64(DecryptBytes(val), 0));
        if (regdDate < DateTime.Now)
        {
            return true;
        }
        return false;
	}
}
