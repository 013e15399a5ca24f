/*
 * Reads one registry value by its whole path: the key path, starting with the hive's name, then a
 * backslash and the value's name. A missing key or value gives null.
 */
using Microsoft.Win32;

namespace SetupHelper.Service
{
    public static class RegistryService
    {
        public static object GetRegistryValue(string path)
        {
            var separator = path.LastIndexOf('\\');
            return Registry.GetValue(path.Substring(0, separator), path.Substring(separator + 1), null);
        }
    }
}
