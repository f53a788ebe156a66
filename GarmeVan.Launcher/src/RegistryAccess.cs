/*
 * Reads and writes registry values from a full path that names its hive, and exposes the
 * clean-exit flag the launcher keeps under the current user. GetValue and SetValue both choose
 * HKLM or HKCU by searching the path text and strip the hive prefix. They then open the base key
 * in the 64-bit view on a 64-bit OS and the 32-bit view otherwise, so a 32-bit process on 64-bit
 * Windows still uses the 64-bit view. A path naming any other hive throws
 * InvalidOperationException.
 */
using Microsoft.Win32;
using System;

namespace GarmeVan.Launcher
{
    static class RegistryAccess
    {
        public static bool HasNGExitedSuccessfully
        {
            // A missing key or value yields the default 1 and so reads as true, which means a
            // first run logs no warning. The cast expects the stored value to be a DWORD, and the
            // setter writes 1 or 0 as one.
            get { return (int)GetValue(garmeVanUserRoot, "HasNGExitedSuccessfully", 1) == 1; }
            set { SetValue(garmeVanUserRoot, "HasNGExitedSuccessfully", (value) ? 1 : 0); }
        }

        public static object GetValue(string path, string valueName, object defaultValue)
        {
            object result;

            if (path.Contains("HKEY_LOCAL_MACHINE"))
            {
                // Remove drops as many leading characters as the prefix has, so the hive name must
                // begin the path. For example, "HKEY_LOCAL_MACHINE\SOFTWARE\X" becomes
                // "SOFTWARE\X".
                path = path.Remove(0, ("HKEY_LOCAL_MACHINE\\").Length);

                using (RegistryKey subKeyHive = Environment.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = subKeyHive.OpenSubKey(path))
                    {
                        // A missing subkey and a missing value both fall back to defaultValue.
                        result = (subKey != null) ? (subKey.GetValue(valueName) ?? defaultValue) : defaultValue;
                    }
                }
            }
            else if (path.Contains("HKEY_CURRENT_USER"))
            {
                path = path.Remove(0, ("HKEY_CURRENT_USER\\").Length);

                using (RegistryKey subKeyHive = Environment.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = subKeyHive.OpenSubKey(path))
                    {
                        result = (subKey != null) ? (subKey.GetValue(valueName) ?? defaultValue) : defaultValue;
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Unknown hive for path '" + path + "'.");
            }

            return result;
        }
        public static void SetValue(string path, string valueName, object value)
        {
            if (path.Contains("HKEY_LOCAL_MACHINE"))
            {
                path = path.Remove(0, ("HKEY_LOCAL_MACHINE\\").Length);

                using (RegistryKey subKeyHive = Environment.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    // A null value deletes the value. DeleteValue throws if that value does not
                    // exist, while CreateSubKey opens the key path or creates it first.
                    using RegistryKey subKey = subKeyHive.CreateSubKey(path);
                    if (value == null)
                    {
                        subKey.DeleteValue(valueName);
                    }
                    else
                    {
                        subKey.SetValue(valueName, value);
                    }
                }
            }
            else if (path.Contains("HKEY_CURRENT_USER"))
            {
                path = path.Remove(0, ("HKEY_CURRENT_USER\\").Length);

                using (RegistryKey subKeyHive = Environment.Is64BitOperatingSystem
                    ? RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                    : RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using RegistryKey subKey = subKeyHive.CreateSubKey(path);
                    if (value == null)
                    {
                        subKey.DeleteValue(valueName);
                    }
                    else
                    {
                        subKey.SetValue(valueName, value);
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Unknown hive for path '" + path + "'.");
            }
        }


        /// <summary>
        /// Contains the current-user hive name, so both accessors route it to HKCU.
        /// </summary>
        private const string garmeVanUserRoot = @"HKEY_CURRENT_USER\SOFTWARE\DRALEVIO\GarmeVan\";
    }
}
