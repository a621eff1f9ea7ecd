/*
 * Serves a newer RenbeLor.exe and its version file from the test's own vendor folder, then checks
 * that the run replaces the exe in the program folder and that the new exe carries out the backup.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RenbeLor.Tests
{
	public class UpdateTests
	{
		[Fact]
		public void NewerVersionServed_ReplacesTheExe_AndTheNewOneRunsTheBackup()
		{
			var install = new Installation();
			// A vendor folder of the test's own leaves stubs/vendor untouched, and only 7zr.exe is
			// copied so archiving still works.
			install.Vendor = Path.Combine(install.Work, "../vendor");
			Directory.CreateDirectory(Path.Combine(install.Vendor, "files/backup"));
			File.Copy(Path.Combine(Installation.Root, "stubs/vendor/files/7zr.exe"), Path.Combine(install.Vendor, "files/7zr.exe"));
			File.WriteAllText(Path.Combine(install.Vendor, "files/backup/RenbeLor.ver"), "1.1.0.0");
			string newer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "newer/RenbeLor.exe");
			File.Copy(newer, Path.Combine(install.Vendor, "files/backup/RenbeLor.exe"));

			Assert.Equal(0, install.Run(""));

			string exe = Path.Combine(install.ProgramDir, "RenbeLor.exe");
			Assert.Equal("1.1.0.0", FileVersionInfo.GetVersionInfo(exe).FileVersion);
			Assert.Equal(File.ReadAllBytes(newer), File.ReadAllBytes(exe));
			Installation.InOrder(install.ProgramLog, "Aktuális programverzió: 1.0.0.0", "Frissítés szükséges", "Aktuális programverzió: 1.1.0.0", "Frissítés nem szükséges.");
			Assert.True(File.Exists(Path.Combine(install.Work, "mentes/ELSO", Installation.Today, "database.zip")));
		}
	}
}
