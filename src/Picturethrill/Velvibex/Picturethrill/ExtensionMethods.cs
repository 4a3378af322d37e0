/*
 * Looks up a process's full command line through WMI by querying Win32_Process for its id. It
 * returns the first row's CommandLine, or an empty string when WMI returns no row or no command
 * line.
 */
namespace Velvibex.Picturethrill
{
	using System.Diagnostics;
	using System.Management;

	public static class ExtensionMethods
	{
		public static string GetCommandLine (this Process process)
		{
			int processId = process.Id;
			var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId=" + processId);
			foreach (ManagementObject mo in searcher.Get())
			{
				return (string)mo["CommandLine"] ?? string.Empty;
			}
			
			return string.Empty;
		}
	}
}
