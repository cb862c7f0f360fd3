/*
 * Reads and writes add-in values in the registry and keeps license keys in user settings. Registry
 * access opens the 32-bit view of a hive chosen by an integer (0 current user, 1 local machine,
 * and 2 classes root for reads) and works under gRegPath. License keys are saved as a single
 * newline-separated string in Settings.registration_keys. The getters split that string, and
 * AddKeyValue and SetKeyValue join it back and save it. aKey wraps one key string as an object
 * with a RegistrationKey property.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Windows.Forms;
using Utilities.Properties;
using System.Security.Principal;

namespace Utilities
{

    public class aKey
    {
        public string RegistrationKey { get; set; }

        public aKey(string number)
        {
            this.RegistrationKey = number;
        }
    }

    public static class RegistryExtractor
    {

        public static int gRegistryType = 1;
        /// <summary>
        /// Subkey used by both SetRegistryValue and GetRegistryValue; changing it moves every
        /// value, including the paths Constants reads at startup.
        /// </summary>
        public static string gRegPath = "SOFTWARE\\Belvevel Actuaire Inc.\\";
        public static string gkeyPath = "SOFTWARE\\Belvevel Actuaire Inc.\\";

        /// <summary>
        /// True only when the current Windows token holds the Administrators role; under UAC a
        /// process that is not elevated reports false.
        /// </summary>
        public static bool hasAdminRights()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Creates the company subkey if needed and stores the value as REG_SZ, so a non-string
        /// object is saved in its string form. Local-machine writes (1) without admin rights show a
        /// message and return false. Any regtype other than 0 or 1 leaves regsubkey null, and
        /// CreateSubKey then throws NullReferenceException.
        /// </summary>
        public static bool SetRegistryValue(int regtype, string regvalueNm, object regvalue)
        {
            RegistryKey regsubkey = null;
            switch (regtype)
            {
                case 0:
                    regsubkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    break;
                case 1:
                    regsubkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    break;
                default:
            break;
         }
         if (regtype == 1 && !hasAdminRights())
         {
            MessageBox.Show("You need to run Excel as an Administrator to perform this action.","Admin Privileges needed");
            regsubkey.Dispose();
            return false;
         }
         using (regsubkey)
         using (RegistryKey companyKey = regsubkey.CreateSubKey(gRegPath))
         {
            companyKey.SetValue(regvalueNm,regvalue,RegistryValueKind.String);
         }
         return true;
      }

        /// <summary>
        /// Returns the value as a string, or "" when the value is absent (GetValue's default). A
        /// missing company key, or an unknown regtype that leaves regsubkey null, also gives ""
        /// through the caught NullReferenceException. Other errors, such as access denial, are
        /// rethrown.
        /// </summary>
        public static object GetRegistryValue(int regtype, string regvalueNm)
        {
            object regvalue = null;
            RegistryKey regsubkey = null;
            switch (regtype)
            {
                case 0:
                    regsubkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    break;
                case 1:
                    regsubkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    break;
                case 2:
                    regsubkey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                    break;
            }
            try
            {
                using (regsubkey)
                using (RegistryKey companyKey = regsubkey.OpenSubKey(gRegPath,false))
                {
                    regvalue = companyKey.GetValue(regvalueNm, "").ToString();
                }
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException)
                {
                    regvalue = "";
                }
                else
                {
                    throw;
                }
            }
            return regvalue;
        }

        /// <summary>
        /// Splits on '\n', so one key saved with a trailing newline gives {key, ""} and the default
        /// empty setting gives {""}. Null is returned only when the setting itself is null.
        /// </summary>
        public static String[] GetKeysValue()
        {
            string[] regvalue = null;

            try
            {
                regvalue = Utilities.Properties.Settings.Default.registration_keys.Split('\n');
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException)
                {
                    regvalue = null;
                }
            }            

            return regvalue;
        }

        public static List<aKey> GetKeysValueAsListOfAKey()
        {
            string[] regvalue = null;

            try
            {
                // Unlike the string-list version, empty segments are kept, so "k1\n" gives two
                // aKey entries and the second is empty.
                regvalue = Utilities.Properties.Settings.Default.registration_keys.Split('\n');
                if (regvalue == null)
                {
                    return new List<aKey>();
                }
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException)
                {
                    regvalue = null;
                }
            }

            List<aKey> keys = new List<aKey>();

            foreach (string s in regvalue)
            {
                keys.Add(new aKey(s));
            }
            return keys;
        }

        public static List<string> GetKeysValueAsListOfString()
        {
            string[] regvalue = null;

            try
            {
                regvalue = Utilities.Properties.Settings.Default.registration_keys.Split('\n');
                if (regvalue == null)
                {
                    return new List<string>();
                }
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException)
                {
                    regvalue = null;
                }
            }

            List<string> keys = new List<string>(regvalue);

            // Remove deletes only the first "" it finds: "k1\n" becomes ["k1"], but "\n\nk1" still
            // keeps one empty string.
            keys.Remove("");

            return keys;
        }

        /// <summary>
        /// When no keys are stored, the key gets a trailing newline, so "a" is saved as "a\n", the
        /// same form SetKeyValue uses for one key. Otherwise it is appended after '\n', so stored
        /// "a\n" plus "b" becomes "a\nb". A failed save returns false.
        /// </summary>
        public static bool AddKeyValue(string key)
        {
            List<string> listOfKeys = GetKeysValueAsListOfString();

            if (listOfKeys.Count == 0)
            {
                key = key + "\n";
            }
            listOfKeys.Add(key);
            try
            {
                Utilities.Properties.Settings.Default.registration_keys = String.Join("\n", listOfKeys);
                Utilities.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces every stored key. A single key is saved with a trailing newline, and several
        /// are joined by '\n' without one.
        /// </summary>
        public static bool SetKeyValue(string[] keys)
        {
            string key = String.Join("\n", keys);
            try
            {
                if (keys.Length == 1)
                {
                    key = keys[0] + "\n";
                }

                Utilities.Properties.Settings.Default.registration_keys = key;
                Utilities.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes, under a current-user subkey, each value whose name starts with regvalueNm and
        /// whose data equals regvalue by object.Equals, so the types must match. A missing subkey
        /// leaves rkey null and the resulting exception is rethrown.
        /// </summary>
        public static void RmvSpecRegValue(String SubKeyNm, String regvalueNm, object regvalue)
        {
            try
            {
                using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey(SubKeyNm, true))
                {
                    foreach (string s in rkey.GetValueNames())
                    {
                        if (s.StartsWith(regvalueNm) & object.Equals(rkey.GetValue(s), regvalue))
                        {
                            rkey.DeleteValue(s, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

}
