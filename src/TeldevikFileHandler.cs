/*
 * Static helpers for a backup run: creating a dated archive folder, measuring a folder's size,
 * pruning old backup folders beyond a limit, downloading files, updating the running executable
 * from a web server, and turning a mapped drive path into its network path.
 * createDirectoryForArchive and calculateDirSize log through the shared static Logger.
 * deleteOldSaveDirs and UpdateSelf create their own loggers, and detectAndParseUNCPath takes one
 * as a parameter. Some failures end the process through Environment.Exit instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace RenbeLor
{
    class TeldevikFileHandler
    {

        /// <summary>
        /// Used by createDirectoryForArchive and calculateDirSize, so it must be assigned before
        /// either one logs.
        /// </summary>
        static private TeldevikLogger _logger;

        internal static TeldevikLogger Logger
        {
            get => _logger;
            set => _logger = value;
        }




        public static string createDirectoryForArchive(string path)
        {

            // Constructing this reads szssrv.xml and writes its copy as a side effect, and throws
            // if that file cannot be read.
            TeldevikEnviroment teldevikEnviroment = new TeldevikEnviroment();

            int i = 0;
            string dirDate = DateTime.Now.ToString("yyyyMMdd");
            string dirPath = dirDate;
           

            // For a day stamp D this tries D, then D_1, D_2 and so on, and takes the first name
            // with no existing folder under path.
            while (Directory.Exists(Path.Combine(path, dirPath)))
            {
                i++;
                dirPath = dirDate + "_" + i.ToString();
            }
            try
            {


                _logger.writeLog(LogEnum.DEBUG, "Mappa lérehozása." + dirPath);

                Directory.CreateDirectory(Path.Combine(path, dirPath));
            }
            catch (Exception e)
            {
                _logger.writeLog(LogEnum.HIBA, "Nem sikerült létrehozni a dátumos mappát." + e.Message);
                // The exception is rethrown after logging, so the caller still sees the original
                // error.
                throw;
            }
            return Path.Combine(path, dirPath);
        }


        public static string calculateDirSize(string path)
        {
            string szResult = "";
            try
            {
                var dir = new DirectoryInfo(path);

                // Sums file lengths in all subfolders; the double keeps fractions through the
                // divisions below.
                double len = dir.EnumerateFiles("*", SearchOption.AllDirectories).Sum
                (fi => fi.Length);


                string[] sizes = { "B", "KB", "MB", "GB", "TB" }; int order = 0;

                // Divides by 1024 until the value drops under 1024 or TB is reached; for example,
                // 1,572,864 bytes becomes 1536 KB, then 1.5 MB, formatted as "1.50 MB".
                while (len >= 1024 && order < sizes.Length - 1)
                {
                    order++;
                    len /= 1024;
                }


                szResult = String.Format("{0:0.00} {1}", len, sizes[order]);


            }
            catch (DirectoryNotFoundException)
            {
                Console.WriteLine("calculateDirSize - A megadott könyvtár nem létezik: " + path);
                _logger.writeLog(LogEnum.HIBA, "calculateDirSize - A megadott könyvtár nem létezik: " + path);
                // The process ends here with an exit code, so the caller never gets a result for a
                // missing folder.
                Environment.Exit((int)ExitCodes.DIRECTORY_NOT_FOUND);
            }
            catch (Exception e)
            {
                Console.WriteLine("Hiba történt a metódus futtatása során: calculateDirSize /r/n " + e.Message);
                _logger.writeLog(LogEnum.HIBA, "Hiba történt a metódus futtatása során: calculateDirSize /r/n " + e.Message);
                Environment.Exit((int)ExitCodes.OTHER_EXCETION);
            }


            return szResult;
        }



        /// <summary>
        /// Keeps at most maxDirCount subfolders of path by deleting the oldest by creation time,
        /// together with their contents. Files directly in path are not counted, and this method's
        /// log goes to path's own log file.
        /// </summary>
        public static void deleteOldSaveDirs(string path, int maxDirCount)
        {

            DirectoryInfo rootDir = new DirectoryInfo(path);

            DirectoryInfo[] di = rootDir.GetDirectories();

            int currentDirCount = di.Length;


            TeldevikLogger log = new TeldevikLogger(path);

            log.writeLog(LogEnum.INFO, "--------------------- Mentések karbantartása ---------------------");

            if (currentDirCount > maxDirCount)
            {

                log.writeLog(LogEnum.INFO, "A mentési útvonalon " + path + " több mentés található. \r\n Megengedett mentések száma: " + maxDirCount + "  Jelenlegi mentések száma: " + currentDirCount);



                //mappák rendezése időbélyeg szerinti kiterjedő sorrendbe

                bool swapped = true;
                // Bubble sort with early exit: each outer pass moves the newest remaining folder
                // to the end, and a pass with no swap stops the loop.
                for (int i = di.Length - 1; i >= 0 & swapped; i--)
                {
                    swapped = false;
                    for (int j = 0; j < i; j++)
                    {
                        if (di[j].CreationTimeUtc > di[j + 1].CreationTimeUtc)
                        {
                            (di[j], di[j + 1]) = (di[j + 1], di[j]);

                            swapped = true;
                        }
                    }
                }


                // After sorting, the oldest folders come first; for example, 23 folders with a
                // limit of 20 delete indexes 0, 1 and 2.
                for (int i = 0; i < currentDirCount - maxDirCount; i++)
                {

                    string deleteFullPath = di[i].FullName;


                    log.writeLog(LogEnum.INFO, "A következő mappa törlése: " + deleteFullPath);


                    // Passing true deletes the folder recursively, with all files and subfolders.
                    System.IO.Directory.Delete(deleteFullPath, true);




                }

            }
            else
            {

                log.writeLog(LogEnum.INFO, "A mentési útvonalon " + path + " kevesebb mentés található. \r\n Megengedett mentések száma: " + maxDirCount + "  Jelenlegi mentések száma: " + currentDirCount + "  NINCS SZÜKSÉG TÖRLÉSRE");

            }
            log.writeLog(LogEnum.INFO, "--------------------- Mentések karbantartásának vége ---------------------");

        }




        /// <summary>
        /// Downloads uri to destination. A failure is printed and followed by a ten-second
        /// countdown, and then the method returns normally, so a missing file is the only sign of
        /// failure.
        /// </summary>
        public static void dlFile(string uri, string destination)
        {

            WebClient wc = new WebClient();

            try {

                wc.DownloadFile(uri, destination);
            }

            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);

                TeldevikTools.countDown("A mentési folyamat hamarosan folytatódik", 10);

            }
            wc.Dispose();
           
        }

        /// <summary>
        /// Compares the running executable's file version with a version string fetched from the
        /// server. When the server's is higher, it replaces the executable and ends the process;
        /// otherwise it logs and returns. The buffer argument is only overwritten on the Unix/macOS
        /// branch.
        /// </summary>
        public static void UpdateSelf(byte[] buffer)
        {
            string currentExePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // The Version constructor throws if FileVersion is null or not a dotted number.
            Version thisAppVersion = new Version(FileVersionInfo.GetVersionInfo(currentExePath).FileVersion);
            TeldevikLogger log = new TeldevikLogger(Path.GetDirectoryName(currentExePath));


            log.writeLog(LogEnum.INFO, "---------------RenbeLor Updater indul-------------------");

            log.writeLog(LogEnum.INFO, "Verziók vizsgálata");
            log.writeLog(LogEnum.INFO, "Aktuális programverzió: " + thisAppVersion);


            WebClient wc = new WebClient();

            Version upstreamVersion = null;

            try
            {

                upstreamVersion = new Version(wc.DownloadString("http://vendor.example/files/backup/RenbeLor.ver"));
                log.writeLog(LogEnum.INFO, "A felhőben lévő programverzió: " + upstreamVersion);

            }
            catch (WebException)
            {
                log.writeLog(LogEnum.FIGYELMEZTETES, "A felhőben lévő programverzió: NEM KÉRHETŐ LE SZERVERRŐL! Valószínűleg nincs internetkapcsolat!");
            }


            // Version compares component by component, so 1.10 counts as newer than 1.9.
            if (upstreamVersion != null && upstreamVersion > thisAppVersion)
            {
                log.writeLog(LogEnum.INFO, "Frissítés szükséges'");

                // On these platforms the running file is overwritten in place and restarted, and
                // this process exits after half a second.
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    buffer = wc.DownloadData("http://vendor.example/files/backup/RenbeLor.exe");
                    File.WriteAllBytes(currentExePath, buffer);
                    Process.Start(currentExePath);
                    Thread.Sleep(500);
                    Environment.Exit(0);
                }
                else
                {

                    log.writeLog(LogEnum.INFO, "Legújabb verzió letöltése");


                    // The download is saved beside the executable with the same base name and a
                    // .new extension, for example RenbeLor.new.
                    wc.DownloadFile("http://vendor.example/files/backup/RenbeLor.exe", Path.Combine(Path.GetDirectoryName(currentExePath), Path.GetFileNameWithoutExtension(currentExePath)) + ".new");
                    string currentExeName = Path.GetFileName(currentExePath);

                    string batchfileName = Path.Combine(Path.GetDirectoryName(currentExePath), Path.GetFileNameWithoutExtension(currentExePath));

                    Console.WriteLine("A program frissítése szükséges. A program automatikusan bezárul a frissítés alatt...");

               
                    TeldevikTools.countDown("A folyamat hamarosan folytatódik...", 10);

                   
                    // The script waits a second, kills the running executable by image name, and
                    // moves the .new file over it. It then deletes itself and starts the updated
                    // executable. Windows will not overwrite a running .exe, which is why the swap
                    // is left to a separate process.
                    using (var batchfile = new StreamWriter(
                        File.Create(batchfileName + "Update.bat")))
                    {
                        batchfile.WriteLine("@ECHO OFF");
                        batchfile.WriteLine("TIMEOUT /t 1 /nobreak > NUL");
                        batchfile.WriteLine("TASKKILL /IM \"{0}\" > NUL", currentExeName);
                        batchfile.WriteLine("MOVE \"{0}\" \"{1}\"",batchfileName + ".new", currentExePath);
                        batchfile.WriteLine("DEL \"%~f0\" & START \"\" /B \"{0}\"", currentExePath);
                    }



                    Process.Start(new ProcessStartInfo(batchfileName + "Update.bat")
                    {
                        CreateNoWindow = false,
                        UseShellExecute = false,
                        WorkingDirectory = Path.GetDirectoryName(currentExePath)
                    });



                    log.writeLog(LogEnum.INFO, "RenbeLor.exe Programfájl cseréje");
                    log.writeLog(LogEnum.INFO, "---------------RenbeLor Updater befejeződött-------------------");


                    // The process exits right after starting the script, while the script is still
                    // in its one-second wait, so the kill and move find the file released.
                    Environment.Exit(0);

                }

            }
            else
            {

                string logMessage = "Frissítés nem szükséges.";

                // A null version means the server gave no answer, so the log says the run goes on
                // with the current version rather than that no update is needed.
                if (upstreamVersion == null)
                {
                    logMessage = "A mentési folyamat folytatódik a jelenlegi programverzióval.";

                }


                log.writeLog(LogEnum.INFO, logMessage);
                log.writeLog(LogEnum.INFO, "---------------RenbeLor Updater befejeződött-------------------");


            }
            wc.Dispose();



        }



        /// <summary>
        /// Looks up the network path recorded for the path's drive letter under
        /// HKEY_CURRENT_USER\Network and swaps it in for the drive. If none is found, archDbPath is
        /// returned unchanged. The first character is taken as the drive letter, so the path must
        /// not be empty.
        /// </summary>
        public static string detectAndParseUNCPath(TeldevikLogger _logger, string archDbPath)
        {
            string UNCArchDbPath = "";

            string driveLetter = char.ToString(archDbPath[0]);
            


            string remotePath = null;

            _logger.writeLog(LogEnum.INFO, "UNC elérési út ellenőrzése");

            try
            {
                // A missing Network or drive-letter subkey makes OpenSubKey return null; the next
                // dereference then throws NullReferenceException, which is caught and logged as an
                // unmapped drive.
                using (var network = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Network"))
                using (var drive = network.OpenSubKey(driveLetter))
                {
                    remotePath = drive.GetValue("RemotePath").ToString();
                }

            }
            catch (NullReferenceException e)
            {
                _logger.writeLog(LogEnum.INFO, "Subkey nem létezik vagy nem mappelt meghajtó - "+e.Message);

            }catch(Exception e1)
            {
                _logger.writeLog(LogEnum.INFO, "Ismerelen hiba történt a HKEY_CURRENT_USER\\Network ellenőrzése közben" +"\r\n"+ e1.Message);
            }



            if (!String.IsNullOrEmpty(remotePath))
            {
                _logger.writeLog(LogEnum.INFO, "UNC eleresi ut parszolasa a mappelt meghajtohoz (" + driveLetter + ")");
                _logger.writeLog(LogEnum.INFO, driveLetter + ": ---> " + remotePath);


                int j = 0;

                // Replaces the first segment, the drive such as "Z:", with remotePath and appends
                // the other segments, each followed by a backslash. With RemotePath R, Z:\Arch\Db
                // becomes R\Arch\Db\, so this branch always ends in a backslash.
                foreach (string s in archDbPath.Split('\\'))
                {
                    if (j == 0)
                    {
                        
                        UNCArchDbPath = remotePath + "\\";
                        j++;
                    }
                    else
                    {
                        UNCArchDbPath = UNCArchDbPath + s + "\\";
                    }

                }

            }
            else
            {
                _logger.writeLog(LogEnum.INFO, "Az archiválás útvonala nem UNC, tovább...");

                UNCArchDbPath = archDbPath;
            }

            return UNCArchDbPath;
        }



    }
}
