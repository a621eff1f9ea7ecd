/*
 * Appends timestamped, level-tagged lines to Renbelor.log in the folder given at construction. The
 * file is opened and closed for each message, so nothing stays buffered between calls.
 * Constructing a logger already writes one line that names its folder.
 */
using System; 
using System.IO;


namespace RenbeLor
{
    class TeldevikLogger
    {
        private readonly string logFolderPath;

        private string logFilePath;

        public TeldevikLogger(string path)
        {
            this.logFolderPath = path;
           writeLog(LogEnum.INFO, "A logfile helye: " + this.logFolderPath);

        }


        /// <summary>
        /// Each line is written as time, tab, level, tab, message and CRLF; an unrecognised level
        /// is written as UNDEFINED.
        /// </summary>
        public void writeLog(LogEnum level,string message)
        {
            string logLevel;

            switch(level)
            { 
                case LogEnum.HIBA:
                    logLevel = "HIBA";
                    break;
                case LogEnum.INFO:
                    logLevel = "INFO";
                    break;
                case LogEnum.FIGYELMEZTETES:
                    logLevel = "FIGYELMEZTETES";
                    break;
                case LogEnum.DEBUG:
                    logLevel = "DEBUG";
                    break;
                default:
                    logLevel = "UNDEFINED";
                        break;
        }


            string logFileName = "Renbelor.log";
            string logTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss: ");

            logFilePath = Path.Combine(logFolderPath, logFileName);


            string fullLogString = logTime +"\t  "+ logLevel + "\t  " + message + "\r\n";

            // The stream is closed after every message, so other logger instances using the same
            // folder can write between calls.
            using (FileStream fs = File.Exists(logFilePath) ? File.Open(logFilePath, FileMode.Append) : File.Open(logFilePath, FileMode.CreateNew))
            {

                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.Write(fullLogString);
                }

            }

        }




    

    }

   

      

}
