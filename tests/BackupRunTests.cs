/*
 * Starts RenbeLor.exe end to end on a fresh Installation for each test and checks what it leaves
 * behind: the services file, the dated archive folders and their 7z listings, the cfg beside the
 * exe, the two logs and the console output. BackupRunTests covers runs that finish, and
 * ErrorPathTests covers runs that stop early, skip a database or fail part-way. Each Fact changes
 * only its own copy of the sample files or cfg before Run and reads files afterwards, so no test
 * depends on another.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace RenbeLor.Tests
{
	public class BackupRunTests
	{
		[Fact]
		public void BackupRun_WithDefaultSettings_SavesEachDatabaseAndRestartsServices()
		{
			var install = new Installation();
			string services = Path.Combine(install.Work, "services.tsv");
			// An extra service that is already Stopped, so the test can check that the run starts
			// only the services it stopped itself.
			File.AppendAllText(services, "szgtw\tSZ gateway\tStopped\n");

			// Empty input and no arguments take the plain backup path, not /install.
			Assert.Equal(0, install.Run(""));

			string output = install.Output;
			// Installation deletes RenbeLor.cfg, so the run writes one with these defaults, in
			// this order.
			Assert.Equal(new[] { "autoUpdate=true", "maxSavedDirs=20", "shutdownPC=false" }, File.ReadAllLines(Path.Combine(install.ProgramDir, "RenbeLor.cfg")));
			Assert.Contains("Szolgáltatás       :    szwebsrv", output);
			// The stops and starts nest: web stops before database, database starts before web.
			Installation.InOrder(output, "SZ web szerverszolgáltatás leállítása", "SZ adatbázis szerverszolgáltatás leállítása", "SZ adatbázis szerverszolgáltatás indítása", "SZ web szerverszolgáltatás indítása");
			// The file is rewritten line by line in its original order, so both stopped services
			// are back to Running and the appended gateway line stays Stopped.
			Assert.Equal(new[] { "szdbsrv\tSZ adatbázis szerver\tRunning", "szwebsrv\tSZ web szerver\tRunning", "szgtw\tSZ gateway\tStopped" }, File.ReadAllLines(services));
			Assert.DoesNotContain("SZ gatewayszolgáltatás indítása", output);
			// The check covers the copy of szssrv.xml under arch, not the one in the work folder.
			Assert.All(XDocument.Load(Path.Combine(install.Work, "arch/szssrv.xml")).Root.Element("databases").Elements(),
				database => Assert.Equal("1111111111", database.Attribute("dbstartcheck").Value));
			// Each pair is a database name and a path that its database.zip must list.
			foreach (var saved in new[] { new[] { "ELSO", "ELSO/vevo.dat" }, new[] { "MASODIK", "MASODIK/szamla.dat" } })
			{
				// Folders are named mentes/<database>/<yyyyMMdd>, and Today is taken once for the
				// whole test process.
				string folder = Path.Combine(install.Work, "mentes", saved[0], Installation.Today);
				// List returns 7zr's printed listing, so this is a substring check on that text.
				Assert.Contains(saved[1], Installation.List(Path.Combine(folder, "database.zip")));
				Assert.Contains("szssrv.xml", Installation.List(Path.Combine(folder, "system.zip")));
			}
			// Log is arch/Renbelor.log in the work folder, while ProgramLog is the log beside the
			// exe.
			Assert.Contains("7zr.exe letöltése", install.Log);
			Assert.Contains("Adatbázis  mappa zippelése: " + Path.Combine(install.Work, "mentes/MASODIK", Installation.Today), install.Log);
			Assert.Contains("A mentési folyamat befejeződött", install.Log);
			Assert.Contains("Frissítés nem szükséges.", install.ProgramLog);
			Assert.DoesNotContain("shutdown stand-in", output);
			// With shutdownPC=false the run ends with the exit countdown and no shutdown.
			Assert.Contains("Kilépés: 10 9 8", output);
		}

		[Fact]
		public void SameDayRun_AddsNumberedFolder_AndOldestArePrunedToMaxSavedDirs()
		{
			var install = new Installation();
			// autoUpdate is off so no update is attempted, and maxSavedDirs=3 keeps three folders.
			install.Config("autoUpdate=false", "maxSavedDirs=3");
			string destination = Path.Combine(install.Work, "mentes/ELSO");
			string[] earlier = { "20200101", "20200102", "20200103", "20200104", Installation.Today };
			// Write times of -10 to -6 days follow the array order, and today's folder already
			// exists, so the run must choose Today_1.
			for (int i = 0; i < earlier.Length; i++)
				Directory.SetLastWriteTimeUtc(Directory.CreateDirectory(Path.Combine(destination, earlier[i])).FullName, System.DateTime.UtcNow.AddDays(i - 10));

			Assert.Equal(0, install.Run(""));

			// Six folders are pruned to the three newest by write time, at -7 days, -6 days and
			// now: 20200104, Today and Today_1.
			Assert.Equal(new[] { "20200104", Installation.Today, Installation.Today + "_1" }, Directory.GetDirectories(destination).Select(Path.GetFileName).OrderBy(name => name));
			Assert.True(File.Exists(Path.Combine(destination, Installation.Today + "_1/database.zip")));
		}

		[Fact]
		public void Config_SkipsOneDatabase_AndSendsAnotherToItsOwnDestination()
		{
			var install = new Installation();
			string other = Path.Combine(install.Work, "other/path");
			// The blank line should produce the empty-line message, and the lower-case "elso"
			// still has to match ELSO.
			install.Config("autoUpdate=false", "maxSavedDirs=20", "", "elso=skip", "MASODIK=" + other);

			Assert.Equal(0, install.Run(""));

			Assert.Contains("A(z)\tELSO\t mentése kihagyva", install.Output);
			// ELSO is skipped and MASODIK goes elsewhere, so mentes is never made.
			Assert.False(Directory.Exists(Path.Combine(install.Work, "mentes")));
			Assert.True(File.Exists(Path.Combine(other, Installation.Today, "database.zip")));
			Assert.Contains("Üres sort találtam a config fájlban", install.ProgramLog);
			Assert.Contains("autoUpdate kulcs ki van kapcsolva", install.Log);
			// With autoUpdate off, no request for RenbeLor.ver may reach the vendor.
			Assert.DoesNotContain("RenbeLor.ver", File.ReadAllText(Path.Combine(install.Work, "vendor.log")));
		}
	}

	public class ErrorPathTests
	{
		[Fact]
		public void UnknownArgument_LogsAndExitsWithCode1()
		{
			var install = new Installation();

			Assert.Equal(1, install.Run("", "/unknown"));

			// The expected text is matched exactly as the program writes it.
			Assert.Contains("Isermetlen parancssori praméter", install.Log);
			Assert.False(Directory.Exists(Path.Combine(install.Work, "mentes")));
		}

		[Fact]
		public void MissingDatabaseFolder_EndsTheRunWithCode1()
		{
			var install = new Installation();
			// Without MASODIK's folder, the size calculation has nothing to measure and ends the
			// run.
			Directory.Delete(Path.Combine(install.Work, "db/MASODIK"), true);

			Assert.Equal(1, install.Run(""));

			Assert.Contains("calculateDirSize - A megadott könyvtár nem létezik: " + Path.Combine(install.Work, "db/MASODIK"), install.Log);
		}

		[Fact]
		public void DatabaseWithoutArchivePath_StartsTheServicesAgainBeforeTheRunFails()
		{
			var install = new Installation();
			string xml = Path.Combine(install.Work, "szssrv.xml");
			// Removes the archivepath attribute whose value ends in MASODIK.
			File.WriteAllText(xml, Regex.Replace(File.ReadAllText(xml), " archivepath=\"[^\"]*MASODIK\"", ""));

			Assert.NotEqual(0, install.Run(""));

			// The run fails with a NullReferenceException, but only after the web service has
			// started again.
			Installation.InOrder(install.Output, "SZ web szerverszolgáltatás indítása", "NullReferenceException");
			// Neither service may be left Stopped.
			Assert.DoesNotContain("Stopped", File.ReadAllText(Path.Combine(install.Work, "services.tsv")));
		}

		[Fact]
		public void ArchiveFolderThatCannotBeMade_SkipsItsDatabase_AndArchiverErrorsAreLogged()
		{
			var install = new Installation();
			string file = Path.Combine(install.Work, "file");
			File.WriteAllText(file, "");
			Directory.Delete(Path.Combine(install.Work, "szdblog"), true);
			// The path runs through a regular file, so the dated folder cannot be made and ELSO is
			// skipped.
			install.Config("autoUpdate=false", "maxSavedDirs=20", "ELSO=" + Path.Combine(file, "mentes"));

			Assert.Equal(0, install.Run(""));

			Assert.Contains("Nem sikerült létrehozni a dátumos mappát", install.Log);
			// Only MASODIK's database folder gets zipped.
			Assert.Single(Regex.Matches(install.Log, "Adatbázis  mappa zippelése"));
			// With szdblog deleted, the test expects system.zip to fail with 7zr's exit code 1,
			// and the program joins that name on with a backslash.
			Assert.Contains("A 7zr.exe hibával lépett ki (kilépési kód: 1): " + Path.Combine(install.Work, "mentes/MASODIK", Installation.Today) + "\\system.zip", install.Log);
		}

		[Fact]
		public void NoSzdbsrvService_BacksUpNothing()
		{
			var install = new Installation();
			// Leaves only the web service, so no szdbsrv entry exists.
			File.WriteAllText(Path.Combine(install.Work, "services.tsv"), "szwebsrv\tSZ web szerver\tRunning\n");

			Assert.Equal(0, install.Run(""));

			Assert.Contains("Az szdbsrv szolgáltatás nincs telepítve a számítógépen", install.Output);
			Assert.False(Directory.Exists(Path.Combine(install.Work, "mentes")));
		}
	}
}
