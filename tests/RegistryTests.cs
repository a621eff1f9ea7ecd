/*
 * Covers run behaviour that depends on the registry: .reg exports through regedit, mapped-drive
 * destinations read from CurrentUser's Network keys, and shutdownPC. Keys go into Mono's registry
 * under the temporary MONO_REGISTRY_PATH that Installation sets, so the separate RenbeLor process
 * reads the same values.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace RenbeLor.Tests
{
	public class RegistryTests
	{
		static void SetValue(string path, string name, object value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
			{
				key.SetValue(name, value);
				// Flushes so the value is written out before another process reads the store.
				key.Flush();
			}
		}

		[Fact]
		public void BackupRun_ExportsTheRegistryKeysThatExist()
		{
			var install = new Installation();
			install.Config("autoUpdate=false", "maxSavedDirs=20");
			SetValue(@"SOFTWARE\3TELDEVIK", "Verzio", "7.1");
			SetValue(@"SOFTWARE\3TELDEVIK\Adatbazis", "Port", 5432);
			SetValue(@"SOFTWARE\INDAS", "Ut", @"C:\INDAS");
			SetValue(@"SOFTWARE\WOW6432Node\3TELDEVIK", "Verzio", "7.2 (32 bit)");

			Assert.Equal(0, install.Run(""));
			// The second run lands in Today_1, and there the export is expected to come from
			// WOW6432Node.
			install.Environment["PROCESSOR_ARCHITEW6432"] = "AMD64";
			Assert.Equal(0, install.Run(""));

			foreach (string database in new[] { "ELSO", "MASODIK" })
			{
				string folder = Path.Combine(install.Work, "mentes", database, Installation.Today);
				string szs = File.ReadAllText(Path.Combine(folder, "3szs.reg"));
				Assert.StartsWith("Windows Registry Editor Version 5.00", szs);
				Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\3TELDEVIK]\n\"Verzio\"=\"7.1\"", szs);
				// 5432 is 0x1538, and regedit writes dwords as eight hex digits.
				Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\3TELDEVIK\\Adatbazis]\n\"Port\"=dword:00001538", szs, StringComparison.OrdinalIgnoreCase);
				Assert.Contains("\"Ut\"=\"C:\\\\INDAS\"", File.ReadAllText(Path.Combine(folder, "Indas.reg")));
				// No Szsdbcli key was created, and regedit writes no file for a key that does not
				// exist.
				Assert.False(File.Exists(Path.Combine(folder, "Szsdbcli.reg")));

				string wow = File.ReadAllText(Path.Combine(folder + "_1", "3szs.reg"));
				Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\3TELDEVIK]\n\"Verzio\"=\"7.2 (32 bit)\"", wow);
				// No INDAS key exists under WOW6432Node, so the second run has no Indas.reg.
				Assert.False(File.Exists(Path.Combine(folder + "_1", "Indas.reg")));
			}
		}

		[Fact]
		public void DestinationOnMappedDrive_GoesToTheDrivesRemotePath()
		{
			var install = new Installation();
			string share = Path.Combine(install.Work, "share");
			Directory.CreateDirectory(share);
			// This process's Mono fixed its CurrentUser store before HOME was set: a Mono of its own writes it.
			Installation.Shell("csharp", "-e", "using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Network\\Z\")) key.SetValue(\"RemotePath\", \"" + share + "\");");
			// Z: maps to share through the Network\Z RemotePath value, while MASODIK keeps its
			// default destination.
			install.Config("autoUpdate=false", "maxSavedDirs=20", @"ELSO=Z:\mentes");

			Assert.Equal(0, install.Run(""));

			Assert.True(File.Exists(Path.Combine(share, "mentes", Installation.Today, "database.zip")));
			Assert.Contains("Z: ---> " + share, install.Log);
			Assert.True(File.Exists(Path.Combine(install.Work, "mentes/MASODIK", Installation.Today, "database.zip")));
			Assert.DoesNotContain("shutdown stand-in", install.Output);
		}

		[Fact]
		public void ShutdownPcTrue_ShutsDownAfterTheServicesStart()
		{
			var install = new Installation();
			install.Config("autoUpdate=false", "maxSavedDirs=20", "shutdownPC=true");

			Assert.Equal(0, install.Run(""));

			// Shutdown comes only after the web service has started again.
			Installation.InOrder(install.Output, "SZ web szerverszolgáltatás indítása", "shutdown stand-in: the PC would shut down now (/s /f /t 0)");
		}
	}
}
