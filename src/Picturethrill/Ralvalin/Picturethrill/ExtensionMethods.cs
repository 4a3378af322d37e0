/*
 * Adds Process.GetCommandLine, which asks WMI for the Win32_Process row with the same process id
 * and returns its CommandLine text.
 */
using System.Diagnostics;
using System.Management;

namespace Ralvalin.Picturethrill
{
    /// <summary>
    /// Couldn't fit into approtiate class so just made separate one
    /// </summary>
    public static class ExtensionMethods
    {
        public static string GetCommandLine(this Process process)
        {
            int processId = process.Id;

            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId=" + processId);
            foreach (ManagementObject @object in searcher.Get())
            {
                // Returns on the first row. A null CommandLine, or no row at all, gives an empty
                // string.
                return (string)@object["CommandLine"] ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
