/*
 * Reads and writes string values in a per-user registry subkey, Software\<product name>\UserData,
 * which is opened or created once when the class is first used. GetValue and SetValue catch any
 * exception and log it through Debugger.Log. A failed or absent read returns null, and a failed
 * write gives the caller no signal.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace Quavoto
{
    class RegistryManager
    {
        /// <summary>
        /// The static initializer calls GetAppUserDataRegistry, which also assigns this field while
        /// it runs; the field keeps the value that method returns.
        /// </summary>
        static RegistryKey userDataRegistry = GetAppUserDataRegistry();

        public static string GetValue(string key)
        {
            try {
                Object registryValue = userDataRegistry.GetValue(key);
                if (registryValue != null)
                {
                    // Any stored value type comes back as its ToString text.
                    return registryValue.ToString();
                }
            }
            catch (Exception e) {
                Debugger.Log("-- Registry read error -- " + e.Message);
            }
            return null;
        }

        public static void SetValue(string key, string keyValue)
        {
            try
            {
                userDataRegistry.SetValue(key, keyValue);
            }
            catch (Exception e)
            {
                Debugger.Log("-- Registry write error -- " + e.Message);
            }
        }

        static RegistryKey GetAppUserDataRegistry()
        {
            userDataRegistry = Registry.CurrentUser.OpenSubKey(@"Software\" + Application.ProductName + @"\UserData", true);

            // Add userData registry entry inside the product registry entry
            if(userDataRegistry == null)
            {
                // Reached only when UserData could not be opened. Software is opened writable, and
                // CreateSubKey opens or creates the product key and then UserData, so this also
                // works when the product key already exists.
                return Registry.CurrentUser.OpenSubKey(@"Software", true).CreateSubKey(
                    Application.ProductName, true).CreateSubKey("UserData");
            }

            return userDataRegistry;
        }
    }
}
