/*
 * Backs up the database folders listed in the environment's XML service nodes. When started with
 * the /install argument, it instead registers itself as a daily scheduled task and exits. Main
 * hands its logger to TeldevikFileHandler through the static Logger property before any
 * file-handler call. Without arguments, Main reads the config dictionary and may pass its own
 * bytes to UpdateSelf. If isSzdbsrvInstalled is true, it stops the services, downloads 7zr.exe,
 * archives each database into a new folder and restarts the services in a finally block. The
 * scheduled task starts the executable with no arguments, so each timed run takes the backup path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Xml;
using System.ServiceProcess;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.TaskScheduler;
using System.Reflection;

namespace RenbeLor
{
	enum LogEnum { HIBA, INFO, FIGYELMEZTETES, DEBUG };
	class Program
	{
		static void Main(string[] args)
		{
			TeldevikEnviroment szenv = new TeldevikEnviroment();
			TeldevikLogger logfile = new TeldevikLogger(szenv.RaimaArchHome);
			// Set before any TeldevikFileHandler call below, so calls such as dlFile and
			// UpdateSelf run with this logger already in place.
			TeldevikFileHandler.Logger = logfile;

			Console.WriteLine("Raima Archive home: {0}", szenv.RaimaArchHome);
			Console.WriteLine("Raima Db home: {0}", szenv.RaimaDbHome);

			logfile.writeLog(LogEnum.INFO, "-----------------------------------------------------------------");
			logfile.writeLog(LogEnum.INFO, "------------------Az RenbeLor.exe elindult----------------------");
			logfile.writeLog(LogEnum.INFO, "-----------------------------------------------------------------");
			string selfpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
			logfile.writeLog(LogEnum.INFO, "RenbeLor.exe helye: " + selfpath);
			logfile.writeLog(LogEnum.INFO, "Raima Archive home: " + szenv.RaimaArchHome);
			logfile.writeLog(LogEnum.INFO, "Raima DB home: " + szenv.RaimaDbHome);

			//Frissités lehetőségének előkészitése (preparing update)
			byte[] newexe = File.ReadAllBytes(selfpath);

			// Only the first argument is ever examined, because each pass either returns from the
			// install branch or calls Environment.Exit; for example, "/install /x" installs and
			// ignores "/x".
			foreach (var arg in args)
			{
				if (arg == "/install")
				{
					logfile.writeLog(LogEnum.INFO, "Microsoft.Win32.TaskScheduler.dll ellenőrzése.");
					string taskSchedulerDll = Path.Combine(Path.GetDirectoryName(selfpath), "Microsoft.Win32.TaskScheduler.dll");

					if (File.Exists(taskSchedulerDll))
					{
						logfile.writeLog(LogEnum.INFO, "Microsoft.Win32.TaskScheduler.dll létezik minden rendben.");
						registerRenbeLorScheduledTask(logfile);
						return;
					}
					else
					{
						try
						{
							logfile.writeLog(LogEnum.INFO, "Microsoft.Win32.TaskScheduler.dll NEM létezik. A fájl letöltése...");
							// A download failure lands in the catch below and no task is
							// registered; errors inside registerRenbeLorScheduledTask are caught
							// there and never reach this catch.
							TeldevikFileHandler.dlFile(szenv.UriTaskSchedulerDll, taskSchedulerDll);
							logfile.writeLog(LogEnum.INFO, "Microsoft.Win32.TaskScheduler.dll - A fájl letöltése sikeres...");
							registerRenbeLorScheduledTask(logfile);
						}
						catch (Exception ex)
						{
							logfile.writeLog(LogEnum.HIBA, ex.Message);

							Console.WriteLine("Hiba történt a DLL letöltése során\r\n" + ex.Message);
							TeldevikTools.countDown("A program kilép.", 10);
						}
						return;
					}
				}
				logfile.writeLog(LogEnum.HIBA, "Isermetlen parancssori praméter! a program kilép!");

				TeldevikTools.countDown("Isermetlen parancssori praméter! A program kilép.", 10);
				Environment.Exit(1);
			}

			TeldevikConfig cfg = new TeldevikConfig();

			Dictionary<string, string> conf = cfg.getSettings();

			// Boolean.Parse accepts only "true" or "false" in any letter case; a missing
			// autoUpdate key or any other value throws, and nothing here catches it.
			if (Boolean.Parse(conf["autoUpdate"]))
			{
				logfile.writeLog(LogEnum.INFO, "autoUpdate kulcs be van kapcsolva a config fájlban, a program frissítések keresése hamarosan elindul...");
				TeldevikFileHandler.UpdateSelf(newexe);
			}
			else
			{
				logfile.writeLog(LogEnum.INFO, "autoUpdate kulcs ki van kapcsolva a config fájlban, a program frissítés kihagyása...");
			}


			TeldevikServices teldevik_svc = new TeldevikServices();

			if (teldevik_svc.isSzdbsrvInstalled())
			{

				teldevik_svc.getTeldevikServices();

				logfile.writeLog(LogEnum.INFO, "---------------A mentési folyamat elkezdődött-------------------");

				logfile.writeLog(LogEnum.INFO, "Teldevik szolgátatások leállítása.");
				// Every step from here on sits inside the try whose finally calls
				// startTeldevikSzervices, so the services are restarted even if the download or
				// the loop throws.
				teldevik_svc.stopTeldevikSzervices();

				try
				{
					// A 7zip parancssori verziójának letöltése
					logfile.writeLog(LogEnum.INFO, "7zr.exe letöltése...");

					// This try has no catch, so a failed download skips the whole loop, runs the
					// finally and then leaves Main with the exception.
					TeldevikFileHandler.dlFile(szenv.Uri7zip, szenv.RaimaArchHome + @"\7zr.exe");


					logfile.writeLog(LogEnum.INFO, "Xml node-ok feldolgozása...");

					foreach (XmlNode node in szenv.DbServiceNodes)
					{
						string dbname = node.Name;
						string destination_folder;
						// The config key is the node name in lower case, so a node named "Szamla"
						// is looked up as "szamla"; a matching config entry overrides the node's
						// archivepath attribute, and only the exact, case-sensitive value "skip"
						// selects the skip branch.
						if (conf.ContainsKey(dbname.ToLower()))
						{
							destination_folder = conf[dbname.ToLower()];
						}
						else
						{
							destination_folder = node.Attributes["archivepath"].Value;
						}

						if (destination_folder != "skip")
						{
							// A node without a regdbpath attribute throws here, outside any inner
							// catch, which ends the loop for all remaining nodes.
							string regdbpath = node.Attributes["regdbpath"].Value;
							string sourceDirSize = TeldevikFileHandler.calculateDirSize(regdbpath);

							Console.ForegroundColor = ConsoleColor.Green;
							Console.WriteLine("\t{0} - ( {1} ) | DB: {2} -> MENTES: {3}", dbname, sourceDirSize, regdbpath, destination_folder);
							Console.ResetColor();
							Console.WriteLine("");

							logfile.writeLog(LogEnum.INFO, "\t" + dbname + "  -  " + sourceDirSize + "  | DB:  " + regdbpath + " ----> MENTES: " + destination_folder );

							//Megpróbálja mindenképpen feloldanni  hálózati útvonalnak a mappát
							string resolved_destination = TeldevikFileHandler.detectAndParseUNCPath(logfile, destination_folder);

							string update_folder = null;

							//Létrehozzuk a sorszámos mentéseknek mappát ha szükséges
							try
							{
								// Both steps share one try. If createDirectoryForArchive throws,
								// update_folder stays null and the node is skipped. If only
								// deleteOldSaveDirs or the maxSavedDirs parse fails, update_folder
								// is already set and compression still runs.
								update_folder = TeldevikFileHandler.createDirectoryForArchive(resolved_destination);

								TeldevikFileHandler.deleteOldSaveDirs(resolved_destination, int.Parse(conf["maxSavedDirs"]));

								logfile.writeLog(LogEnum.INFO, "Sorszámos mappa létrehozása - " + update_folder);
							}
							catch (Exception ex)
							{
								logfile.writeLog(LogEnum.HIBA, ex.Message);
								if (update_folder == null)
								{
									continue;
								}
							}

							//Tömörítés
							try
							{
								ProcessStartInfo start = new ProcessStartInfo();
								ProcessStartInfo start2 = new ProcessStartInfo();

								start.CreateNoWindow = false;
								start.UseShellExecute = false;
								start.FileName = szenv.RaimaArchHome + @"\7zr.exe";
								start.WindowStyle = ProcessWindowStyle.Hidden;
								start.LoadUserProfile = true;
								// "a" adds files to the archive and "-aoa" overwrites existing
								// files without prompting; with update_folder "D:\Ment\3" and
								// regdbpath "C:\db" the arguments become a -aoa
								// "D:\Ment\3\database.zip" "C:\db".
								start.Arguments = "a -aoa \"" + update_folder + "\\database.zip\"" + " \"" + regdbpath + "\"";

								start2.CreateNoWindow = false;
								start2.UseShellExecute = false;
								start2.FileName = szenv.RaimaArchHome + @"\7zr.exe";
								start2.WindowStyle = ProcessWindowStyle.Hidden;
								start2.LoadUserProfile = true;
								// The second archive always gets DummyXmlPath and the szdblog
								// entry under SysPath; each SysFilesToCompress path is then
								// appended quoted and followed by a space.
								start2.Arguments = "a -aoa \"" + update_folder + "\\system.zip\"" + " \"" + szenv.DummyXmlPath + "\" \"" + Path.Combine(szenv.SysPath, "szdblog") + "\" ";

								foreach (string syspaths in szenv.SysFilesToCompress)
								{
									start2.Arguments += "\"" + syspaths + "\" ";
								}

								try
								{
									logfile.writeLog(LogEnum.INFO, "Adatbázis  mappa zippelése: " + update_folder + "\\database.zip ");
									using (Process process = Process.Start(start))
									{
										process.WaitForExit(); // Waits here for the process to exit.
										// A nonzero exit code is only logged; the system archive
										// and the registry export still follow.
										if (process.ExitCode != 0)
										{
											logfile.writeLog(LogEnum.HIBA, "A 7zr.exe hibával lépett ki (kilépési kód: " + process.ExitCode + "): " + update_folder + "\\database.zip");
										}
									}

									logfile.writeLog(LogEnum.INFO, "System fájlok zippélese: " + update_folder + "\\system.zip ");
									using (Process process2 = Process.Start(start2))
									{
										process2.WaitForExit(); // Waits here for the process to exit.
										if (process2.ExitCode != 0)
										{
											logfile.writeLog(LogEnum.HIBA, "A 7zr.exe hibával lépett ki (kilépési kód: " + process2.ExitCode + "): " + update_folder + "\\system.zip");
										}
									}
								}
								catch (Exception ex)
								{
									logfile.writeLog(LogEnum.HIBA, "Kivétel történt a fájlok tömörítése során... " + ex.Message);

									Console.WriteLine(ex.Message);
									TeldevikTools.countDown("A mentési folyamat hamarosan folytatódik", 10);
								}

								try
								{
									logfile.writeLog(LogEnum.INFO, "Registry kulcsok exportálálsa.");
									szenv.exportTeldevikRegKeys(update_folder);
								}
								catch (Exception ex)
								{
									logfile.writeLog(LogEnum.HIBA, "Nem sikerült a registry kulcsok exportálálsa: " + ex.Message);
								}


							}
							catch(Exception ex)
							{
								// Handles exceptions from building the start info, such as
								// enumerating SysFilesToCompress, and moves on to the next node.
								Console.WriteLine(ex.Message);
								TeldevikTools.countDown("A mentési folyamat hamarosan folytatódik", 10);
								continue;
							}
						}
						else
						{
							Console.ForegroundColor = ConsoleColor.Green;
							Console.WriteLine("A(z)\t" + dbname + "\t mentése kihagyva, mert a config fájlban a(z)\r\n" + dbname + "=skip\tbeállítás szerepel");
							Console.ResetColor();
							Console.WriteLine("");

							logfile.writeLog(LogEnum.INFO, "A(z)\t" + dbname + "\t mentése kihagyva, mert a config fájlban a(z)\n" + dbname + "=skip\tbeállítás szerepel");
							TeldevikTools.countDown("A mentési folyamat hamarosan folytatódik", 10);
						}
					}
				}
				finally
				{
					logfile.writeLog(LogEnum.INFO, "Teldevik szolgáltatások indítása");

					teldevik_svc.startTeldevikSzervices();
				}

				//Hivatalosan is leférmentettük az adatbázist, de egyenlőre csak akkor állitja le a gépet, ha a shutdownPC kulcsszó be van kapcsolva
				bool shutdownPC = false;

				// Unlike autoUpdate, a missing shutdownPC key is tolerated and means no shutdown;
				// a present but invalid value still makes Boolean.Parse throw.
				if(conf.ContainsKey("shutdownPC"))
				{
					shutdownPC = Boolean.Parse(conf["shutdownPC"]);
				}

				if (shutdownPC)
				{
					logfile.writeLog(LogEnum.INFO, "shutdownPC kulcs BE van kapcsolva a config fájlban, a számítógép hamarosan leáll...");

					logfile.writeLog(LogEnum.INFO, "-----------------------------------------------------------------");
					logfile.writeLog(LogEnum.INFO, "---------------A mentési folyamat befejeződött-------------------");
					logfile.writeLog(LogEnum.INFO, "-----------------------------------------------------------------");

					szenv.shutdownPC();
				}
				else
				{
					logfile.writeLog(LogEnum.INFO, "shutdownPC kulcs KI van kapcsolva a config fájlban (vagy nincs megadva), a számítógép NEM fog leállni...");

					logfile.writeLog(LogEnum.INFO, "-----------------------------------------------------------------");
					logfile.writeLog(LogEnum.INFO, "---------------A mentési folyamat befejeződött-------------------");
					logfile.writeLog(LogEnum.INFO, "-----------------------------------------------------------------");

					Console.WriteLine("A mentési folyamat véget ért. A program hamarosan kilép");
				}
			}
			else
			{
				Console.WriteLine("Az szdbsrv szolgáltatás nincs telepítve a számítógépen. A porgram leáll");
				logfile.writeLog(LogEnum.FIGYELMEZTETES, "Az szdbsrv szolgáltatás nincs telepítve a számítógépen. A porgram leáll");
			}

			// Reached by both the backup path and the branch where isSzdbsrvInstalled is false.
			TeldevikTools.countDown("Kilépés: ", 10);
		}


		/// <summary>
		/// Replaces any task of the same name with a daily task that runs this executable without
		/// arguments at the highest run level, at a time of day read from the console; failures are
		/// logged and printed, not rethrown.
		/// </summary>
		private static void registerRenbeLorScheduledTask (TeldevikLogger logf )
		{
			try
			{
				bool taskEnabled = true;
				string taskName = "RenbeLor.exe - számlázó program mentés";

				TaskService ts = new TaskService();

				//Az ütemezett feladat törlése, ha létezik
				ts.RootFolder.DeleteTask(taskName, false);


				// Létrehozunk egy új ütemezett feladatot
				TaskDefinition td = ts.NewTask();

				td.Settings.Enabled = taskEnabled;
				td.RegistrationInfo.Description = "Példa Kft. és Minta Kft. által készített számlázó programok mentési folyamata.";
				td.Principal.RunLevel = TaskRunLevel.Highest;

				td.Actions.Add(new ExecAction(
					System.Reflection.Assembly.GetExecutingAssembly().Location,
					null,
					Environment.CurrentDirectory));

                int hours = -1;
                int minutes = -1;
				string time_of_day = "";

				while (hours <0 || hours>23 || minutes <0 || minutes>59) {

					Console.Clear();
					Console.WriteLine("RenbeLor.exe regisztrálása ütemezett feladatként!");
					Console.WriteLine("Kérem adja meg milyen időpontban fusson a mentési folyamt pl.: 23:05 : ");

					time_of_day = Console.ReadLine();

					// Input without a colon, such as "2305", leaves one element, so reading index
					// 1 throws and the catch below reprompts; a null line from closed input throws
					// on Split and goes to the outer catch.
					String [] hours_minutes = time_of_day.Split(new char[] { ':' });

					try
					{
						// If hours parses but minutes does not, minutes keeps its previous value,
						// so the range check decides whether to ask again; "24:00" parses cleanly
						// but fails that check and reprompts without an error message.
						hours = int.Parse(hours_minutes[0]);
						minutes = int.Parse(hours_minutes[1]);
					}
					catch
					{
						Console.WriteLine("kérem írja be helyesen az időtpontot");
						TeldevikTools.countDown("Próbálja újra", 4);
					}

				}

				// Create a trigger that will fire the task at this time every day
				DailyTrigger dt = new DailyTrigger(1);
				// The raw input is parsed again, and a time-only string yields today's date at
				// that time, which becomes the first firing that DailyTrigger(1) repeats every
				// day; a parse failure here falls to the outer catch.
				DateTime dt2 = DateTime.Parse(time_of_day);
				dt.StartBoundary = dt2;
				td.Triggers.Add (dt);

				ts.RootFolder.RegisterTaskDefinition(
					taskName, td);

				logf.writeLog(LogEnum.INFO, 
				 "Ütemezett feladat rögzítése: \n Név: " + taskName     + " \n Futtatás: Minden nap " + time_of_day);
				
				logf.writeLog(LogEnum.INFO, "Ütemezett feladat sikeresen regisztrálva, a program kilép.");

				Console.WriteLine("Ütemezett feladat rögzítése: \r\n \tNév: " + taskName
				+ "\r\n \tFuttatás: Minden nap " + time_of_day);
				Thread.Sleep(4000);

			}
			catch (Exception ex)
			{
				// Write logs about error
				logf.writeLog(LogEnum.HIBA, "Ütemezett feladat regisztrálása nem sikerült: " + ex.Message);
				Console.WriteLine("Ütemezett feladat regisztrálása nem sikerült: " + ex.Message);
			}
		}

	}
}
