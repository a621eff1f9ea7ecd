// Stand-in for Windows' regedit.exe, started by the script stubs/bin/regedit.exe. `regedit.exe /e FILE KEY`
// writes KEY, its values and its subkeys, as Mono's Microsoft.Win32.Registry reads them, into FILE as .reg text.
// A key that does not exist writes no file and exits with 1.
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

static class RegEdit
{
	static int Main(string[] args)
	{
		string[] hiveAndPath = args[2].Split(new[] { '\\' }, 2);
		RegistryKey hive = hiveAndPath[0] == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
		using (RegistryKey key = hive.OpenSubKey(hiveAndPath[1]))
		{
			if (key == null)
			{
				Console.Error.WriteLine("regedit: the key " + args[2] + " does not exist.");
				return 1;
			}
			using (var file = new StreamWriter(args[1], false, Encoding.Unicode))
			{
				file.WriteLine("Windows Registry Editor Version 5.00");
				Export(file, key, args[2]);
			}
		}
		return 0;
	}

	static void Export(TextWriter file, RegistryKey key, string name)
	{
		file.WriteLine();
		file.WriteLine("[" + name + "]");
		foreach (string valueName in key.GetValueNames())
		{
			object value = key.GetValue(valueName);
			file.WriteLine((valueName == "" ? "@" : Quote(valueName)) + "=" + (value is int dword ? "dword:" + dword.ToString("x8") : Quote(value.ToString())));
		}
		foreach (string subKeyName in key.GetSubKeyNames())
			using (RegistryKey subKey = key.OpenSubKey(subKeyName))
				Export(file, subKey, name + "\\" + subKeyName);
	}

	static string Quote(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
}
