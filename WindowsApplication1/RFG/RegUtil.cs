using Microsoft.Win32;

namespace RFG
{
    /// <summary>
    /// Reads and writes string values under HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER.
    /// </summary>
    public class RegUtil
    {
        public enum REGUTIL_KEYS
        {
            HKLM,
            HKCU
        }

        private static RegistryKey Root(REGUTIL_KEYS key)
        {
            return key == REGUTIL_KEYS.HKLM ? Registry.LocalMachine : Registry.CurrentUser;
        }

        /// <summary>
        /// Returns the stored value as a string, or defaultValue when the subkey or the value is
        /// not there.
        /// </summary>
        public string ReadFromRegistry(REGUTIL_KEYS key, string subKey, string valueName, string defaultValue)
        {
            using (RegistryKey regKey = Root(key).OpenSubKey(subKey))
            {
                if (regKey == null)
                    return defaultValue;
                return regKey.GetValue(valueName, defaultValue).ToString();
            }
        }

        /// <summary>
        /// Stores the value as a string, creating the subkey as needed.
        /// </summary>
        public void WriteToReg(REGUTIL_KEYS key, string subKey, string valueName, string value)
        {
            using (RegistryKey regKey = Root(key).CreateSubKey(subKey))
            {
                regKey.SetValue(valueName, value);
            }
        }
    }
}
