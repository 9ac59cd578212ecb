using Microsoft.Win32;

namespace dravovio
{
    /// <summary>
    /// Settings of the client's Outlook integration, under the key that STUserProps.CallbackNumber
    /// reads.
    /// </summary>
    class RegistryData
    {
        /// <summary>
        /// True when the DWORD DoNotWalkSharedFolders is non-zero; false when the key or the value
        /// is missing.
        /// </summary>
        public static bool DoNotWalkSharedFolders
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EvroTro\\Client\\Outlook\\"))
                {
                    return key != null && (int)key.GetValue("DoNotWalkSharedFolders", 0) != 0;
                }
            }
        }
    }
}
