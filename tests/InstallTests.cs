/*
 * Runs RenbeLor.exe with /install, feeds the backup time on standard input and compares the task
 * file that RegisterTaskDefinition writes under the work folder's Tasks.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace RenbeLor.Tests
{
	public class InstallTests
	{
		const string TaskName = "RenbeLor.exe - számlázó program mentés";

		[Fact]
		public void Install_RefusesWrongTimes_AndReplacesTheDailyTask()
		{
			var install = new Installation();
			string task = Path.Combine(install.Work, "Tasks", TaskName);
			Directory.CreateDirectory(Path.GetDirectoryName(task));
			// An existing task with the same name must be replaced, not kept.
			File.WriteAllText(task, "Name=old");

			// Neither 25:70 nor "abc" is accepted, so the prompt appears three times before 23:05
			// is taken.
			Assert.Equal(0, install.Run("25:70\nabc\n23:05\n", "/install"));

			Assert.Equal(3, Regex.Matches(install.Output, "Kérem adja meg milyen időpontban").Count);
			Assert.Contains("kérem írja be helyesen az időtpontot", install.Output);
			// The lines must match exactly and in order, with StartBoundary as today's date at
			// 23:05:00 in sortable "s" form.
			Assert.Equal(new[]
			{
				"Name=" + TaskName,
				"Description=Példa Kft. és Minta Kft. által készített számlázó programok mentési folyamata.",
				"Enabled=True",
				"RunLevel=Highest",
				"Path=" + Path.Combine(install.ProgramDir, "RenbeLor.exe"),
				"Arguments=",
				"WorkingDirectory=" + install.Work,
				"DaysInterval=1",
				"StartBoundary=" + DateTime.Today.ToString("yyyy-MM-dd") + "T23:05:00"
			}, File.ReadAllLines(task));
			Assert.Contains("Microsoft.Win32.TaskScheduler.dll létezik minden rendben.", install.Log);
			Assert.Contains("Ütemezett feladat sikeresen regisztrálva", install.Log);
		}

		[Fact]
		public void Install_WithoutTheDll_DownloadsIt()
		{
			var install = new Installation();
			string dll = Path.Combine(install.ProgramDir, "Microsoft.Win32.TaskScheduler.dll");
			// Deleting the DLL forces /install to download it before registering.
			File.Delete(dll);

			Assert.Equal(0, install.Run("23:05\n", "/install"));

			Assert.True(File.Exists(dll));
			Assert.Contains("Microsoft.Win32.TaskScheduler.dll - A fájl letöltése sikeres", install.Log);
			Assert.True(File.Exists(Path.Combine(install.Work, "Tasks", TaskName)));
		}
	}
}
