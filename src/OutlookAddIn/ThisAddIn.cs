/*
 * Reads the portal address from the 64-bit registry view when Outlook starts the add-in, and uses
 * it to build the client kept in `dataSourceClient`. The registry helpers extend `RegistryKey` and
 * call advapi32 directly. Each public extension turns the key's hive name into a predefined
 * handle. A private helper then opens the subkey with the 64-bit view flag, reads, writes or
 * deletes one value, and closes the handle in a `finally` block. If the subkey cannot be opened,
 * reads return null and writes and deletes return without doing anything. A separate comparer
 * treats Outlook items as equal when their Subject text matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using OutlookAddInForPortal.DataSource;

namespace OutlookAddIn
{
    /// <summary>
    /// The add-in that Outlook loads; on startup it connects to the portal named in the registry.
    /// </summary>
    public class ThisAddIn
    {
        /// <summary>
        /// Set only by `ThisAddIn_Startup`, so it is null until startup has run.
        /// </summary>
        internal IDataSourceClient dataSourceClient;

        public void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // The 64-bit view is read explicitly, so a 32-bit Outlook process reads the same
            // `PortalUrl` as a 64-bit one. The result is null if the subkey cannot be opened, and
            // the client is built with whatever comes back.
            string portalUrl = Registry.LocalMachine.GetValueWOW64(@"SOFTWARE\OutlookAddInForPortal", "PortalUrl");
            dataSourceClient = new DataSourceClient(portalUrl);
        }
    }

    /// <summary>
    /// WOW64 registry key access helper
    /// </summary>
    static class RegistryWOW64
    {
        /* For 64bit Registry Key Operations */
        [DllImport("Advapi32.dll")]
        private static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult);

        /// <summary>
        /// Registry handles are carried as `int` across these imports and are closed here once a
        /// helper has finished with them.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern uint RegCloseKey(int hKey);

        /// <summary>
        /// This overload declares no CharSet, so it marshals as ANSI and fills a `StringBuilder`;
        /// `GetRegKey64` uses it.
        /// </summary>
        [DllImport("advapi32.dll")]
        static extern int RegQueryValueEx(
            int hKey, string lpValueName, int lpReserved, ref Microsoft.Win32.RegistryValueKind lpType, System.Text.StringBuilder lpData, ref uint lpcbData);

        /// <summary>
        /// ANSI write overload; the byte count passed with it is computed in `SetRegKey64`.
        /// </summary>
        [DllImport("advapi32.dll")]
        static extern int RegSetValueEx(
    int hKey, string lpValueName, int lpReserved, Microsoft.Win32.RegistryValueKind lpType, System.Text.StringBuilder lpData, uint lpcbData);

        /// <summary>
        /// This Unicode byte-array overload is used by `GetRegKey64AsByteArray`, so string data
        /// arrives as UTF-16 bytes.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(
                          int hKey, string lpValueName,
              int lpReserved, ref Microsoft.Win32.RegistryValueKind lpType, [System.Runtime.InteropServices.Out] byte[] lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegDeleteValue(
            IntPtr hKey,
            string lpValueName);

        /// <summary>
        /// Returns a string value from the 64Bit view of the registry
        /// </summary>
        public static string GetValueWOW64(this Microsoft.Win32.RegistryKey key, string subKey, string valueName, Microsoft.Win32.RegistryValueKind lpType = Microsoft.Win32.RegistryValueKind.Unknown)
        {
            UIntPtr inHive = GetRegHiveFromString(key.Name);
            // `lpType` is passed by value into `GetRegKey64`, so the kind the query reports never
            // reaches the caller.
            return GetRegKey64(inHive, subKey, RegSAM.WOW64_64Key, valueName, lpType);
        }


        public static object GetValueWOW642(this Microsoft.Win32.RegistryKey key, string subKey, string valueName, Microsoft.Win32.RegistryValueKind lpType)
        {
            UIntPtr inHive = GetRegHiveFromString(key.Name);
            byte[] result = GetRegKey64AsByteArray(inHive, subKey, RegSAM.WOW64_64Key, valueName);
            // A missing key is reported as null, as GetValueWOW64 does.
            if (result == null)
            {
                return null;
            }
            // The caller's `lpType` picks the conversion; the kind stored in the registry is not
            // consulted. For example, 4 bytes read as `DWord` become an `Int32`.
            switch (lpType)
            {
                case Microsoft.Win32.RegistryValueKind.DWord:
                    return BitConverter.ToInt32(result, 0);
                case Microsoft.Win32.RegistryValueKind.QWord:
                    return BitConverter.ToInt64(result, 0);
                case Microsoft.Win32.RegistryValueKind.String:
                    // The Unicode form of the query returns string data as UTF-16.
                    string val = Encoding.Unicode.GetString(result);
                    // Removes the terminating NUL and any embedded ones: the 6 bytes of "ab\0"
                    // decode to "ab".
                    return val.Replace("\0", String.Empty);
                default:
                    // Any other kind returns the raw bytes unchanged.
                    return result;
            }
        }

        public static void SetValueWOW64(this Microsoft.Win32.RegistryKey key, string subKey, string valueName, object value, Microsoft.Win32.RegistryValueKind lpType = Microsoft.Win32.RegistryValueKind.String)
        {
            UIntPtr inHive = GetRegHiveFromString(key.Name);
            SetRegKey64(inHive, subKey, RegSAM.WOW64_64Key, valueName, value, lpType);
        }

        public static void DeleteValueWOW64(this Microsoft.Win32.RegistryKey key, string subKey, string valueName)
        {
            UIntPtr inHive = GetRegHiveFromString(key.Name);
            DeleteValue64(inHive, subKey, RegSAM.WOW64_64Key, valueName);
        }

        /// <summary>
        /// Access flags for `RegOpenKeyEx`. `WOW64_64Key` forces the 64-bit view whatever the
        /// process bitness, `WOW64_32Key` forces the 32-bit view, and `WOW64_Res` is both bits
        /// together.
        /// </summary>
        private enum RegSAM
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            WOW64_Res = 0x0300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        /// <summary>
        /// Predefined Windows hive handles, passed to `RegOpenKeyEx` in place of an opened key.
        /// </summary>
        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        private static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);

        private static string GetRegKey64(UIntPtr inHive, String inKeyName, RegSAM in32or64key, String inPropertyName, Microsoft.Win32.RegistryValueKind lpType)
        {
            int hkey = 0;
            try
            {
                // The subkey is opened for query only, with the view flag ORed in. Any nonzero
                // status is treated as not found.
                if (RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out hkey) != 0)
                {
                    // key not found
                    return null;
                }
                // The buffer size is given in bytes, and the `StringBuilder` capacity matches it
                // at 1024.
                uint lpcbData = 1024;

                System.Text.StringBuilder result = new System.Text.StringBuilder(1024);

                // The status of the query is not checked, so the text returned is whatever the
                // buffer holds afterwards.
                RegQueryValueEx(hkey, inPropertyName, 0, ref lpType, result, ref lpcbData);
                return result.ToString();
            }
            finally
            {
                // `hkey` stays 0 if opening failed, so only a handle that was actually opened is
                // closed.
                if (hkey != 0)
                {
                    RegCloseKey(hkey);
                }
            }
        }

        private static byte[] GetRegKey64AsByteArray(UIntPtr inHive, String inKeyName, RegSAM in32or64key, String inPropertyName)
        {
            int hkey = 0;
            try
            {
                if ((RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out hkey)) != 0)
                {
                    // key not found
                    return null;
                }
                Microsoft.Win32.RegistryValueKind lpType = new Microsoft.Win32.RegistryValueKind();
                // The first query is a sizing pass. Windows writes the value's real byte size into
                // `lpcbData`, even when it is larger than this 1000-byte buffer.
                uint lpcbData = 1000;
                byte[] result = new byte[1000];
                RegQueryValueEx(hkey, inPropertyName, 0, ref lpType, result, ref lpcbData);
                // The second query reads into an array of exactly that size, so a `DWORD` value
                // comes back as 4 bytes.
                result = new byte[lpcbData];
                RegQueryValueEx(hkey, inPropertyName, 0, ref lpType, result, ref lpcbData);
                return result;
            }
            finally
            {
                if (hkey != 0)
                {
                    RegCloseKey(hkey);
                }
            }
        }

        private static void SetRegKey64(UIntPtr inHive, String inKeyName, RegSAM in32or64key, String inPropertyName, object Value, Microsoft.Win32.RegistryValueKind lpType)
        {
            int hkey = 0;
            try
            {
                // Opens with `Write` access. If the open fails, the method returns without
                // reporting it.
                if ((RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.Write | (int)in32or64key, out hkey)) != 0)
                {
                    return;
                }
                // Every value is written as the text of `ToString()`, whatever `lpType` says.
                System.Text.StringBuilder lpData = new System.Text.StringBuilder(Value != null ? Value.ToString() : null);
                // The length is in bytes of the marshalled ANSI text, not in characters.
                uint lpcbData = (uint)Encoding.Default.GetByteCount(lpData.ToString());
                // With `lpcbData` as computed above, "abc" is written with a length of 3.
                RegSetValueEx(hkey, inPropertyName, 0, lpType, lpData, lpcbData);
            }
            finally
            {
                if (hkey != 0)
                {
                    RegCloseKey(hkey);
                }
            }
        }

        private static void DeleteValue64(UIntPtr inHive, String keyName, RegSAM in32or64key, String propertyName)
        {
            int hkey = 0;
            try
            {
                // If the subkey cannot be opened the method returns quietly, but a failed delete
                // on an opened key throws.
                if ((RegOpenKeyEx(inHive, keyName, 0, (int)RegSAM.Write | (int)in32or64key, out hkey)) != 0)
                {
                    return;
                }
                var errorCode = RegDeleteValue((IntPtr)hkey, propertyName);
                if (errorCode != 0) //Failed
                {
                    // The Win32 error code becomes the exception's native error, with its system
                    // message.
                    throw new Win32Exception((int)errorCode);
                }

            }
            finally
            {
                if (hkey != 0)
                {
                    RegCloseKey(hkey);
                }
            }
        }

        /// <summary>
        /// Compares against `RegistryKey.Name`, so this only matches a root hive key such as
        /// `Registry.LocalMachine`. Any other name yields `UIntPtr.Zero` instead of a predefined
        /// handle.
        /// </summary>
        private static UIntPtr GetRegHiveFromString(String inString)
        {
            if (inString == "HKEY_LOCAL_MACHINE")
            {
                return HKEY_LOCAL_MACHINE;
            }
            else if (inString == "HKEY_CURRENT_USER")
            {
                return HKEY_CURRENT_USER;
            }
            return UIntPtr.Zero;
        }

    }

    /// <summary>
    /// Lets LINQ set operations such as `Distinct` treat items with the same Subject text as
    /// duplicates.
    /// </summary>
    public class OutlookItemSubjectComparer : IEqualityComparer<OutlookItem>
    {
        // Items are equal if their subject is equal
        public bool Equals(OutlookItem x, OutlookItem y)
        {
            // Covers two references to the same item, and also the case where both arguments are
            // null.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Apart from the same reference, an item with a null Subject equals nothing, including
            // another item with a null Subject.
            if (x == null || y == null || x.Subject == null || y.Subject == null)
            {
                return false;
            }

            return x.Subject == y.Subject;
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.
        public int GetHashCode(OutlookItem obj)
        {
            // Check whether the object is null
            if (obj == null || obj.Subject == null)
            {
                // Null items and items with null subjects share hash 0; these are never equal to
                // each other, which is allowed.
                return 0;
            }

            // Get hash code for the Subject field if it is not null.
            int hashSubject = obj.Subject == null ? 0 : obj.Subject.GetHashCode();

            int hashEnityId = obj.Subject.GetHashCode();

            return hashSubject ^ hashEnityId;
        }
    }

}
