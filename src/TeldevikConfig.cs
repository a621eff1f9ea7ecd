/*
 * Loads key=value settings from a .cfg file that sits beside the running executable and shares its
 * base name. If that file is missing, it writes the three defaults to it and uses them instead.
 * Keys match case-insensitively, so "AutoUpdate" and "autoupdate" are the same entry, and a later
 * line replaces an earlier one with that key. Every step is logged to the log file in the
 * executable's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RenbeLor
{
    class TeldevikConfig
    {
        readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// These are written to a newly created config file; values stay strings and callers parse
        /// them.
        /// </summary>
        readonly Dictionary<string, string> defaultSettings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            {"autoUpdate","true"},
            {"maxSavedDirs","20"},
            {"shutdownPC","false"}
        };


        public TeldevikConfig()
        {
            //csak az .exe filenevet és elérési utat adunk vissza
            string currentExePath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            TeldevikLogger log = new TeldevikLogger(Path.GetDirectoryName(currentExePath));

            string currentExeFolder = Path.GetDirectoryName(currentExePath);
            // For an executable at C:\Tools\RenbeLor.exe this gives RenbeLor.cfg, which the next
            // step combines into C:\Tools\RenbeLor.cfg.
            string cfgFileName = Path.GetFileNameWithoutExtension(currentExePath) + ".cfg";


            string cfgFullPath = Path.Combine(currentExeFolder, cfgFileName);

            log.writeLog(LogEnum.INFO, "-------------------Config fájl vizsgálata-------------------");

            if (File.Exists(cfgFullPath))
            {
                log.writeLog(LogEnum.INFO, "A Config fájl létezik, beállítások betöltése a fájlból\r\n" + cfgFullPath);

                foreach (string s in File.ReadAllLines(cfgFullPath))
                {
                    if (s != "")
                    {
                        log.writeLog(LogEnum.INFO, s);

                        // Splitting into at most two parts keeps any later '=' in the value, so
                        // "a=b=c" gives key "a" and value "b=c".
                        string[] tSettings = s.Split(new[] { '=' }, 2);
                        // The indexer, unlike Add, lets a repeated key overwrite the earlier
                        // value.
                        settings[tSettings[0]] = tSettings[1];
                        log.writeLog(LogEnum.INFO, "Beállító kulcs neve: " + tSettings[0] + " - Érték: " + tSettings[1]);

                    }
                    else
                    {
                        log.writeLog(LogEnum.INFO, "Üres sort találtam a config fájlban. Sor kihagyása.");
                    }
                }
            }
            else
            {
                log.writeLog(LogEnum.INFO, "A Config fájl NEM létezik. Létrehozás és feltöltés alapértelmezett értékekkel.");
                using (StreamWriter sw = new StreamWriter(File.Create(cfgFullPath)))
                {
                    foreach (KeyValuePair<string, string> s in defaultSettings)
                    {
                        log.writeLog(LogEnum.INFO, "Beállító kulcs neve: " + s.Key + " - Érték: " + s.Value);
                        sw.WriteLine(s.Key + "=" + s.Value);
                        // Defaults are only added on this branch, so when the file exists, keys it
                        // lacks get no default value.
                        settings.Add(s.Key, s.Value);
                    }
                }
            }

        }


        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller's changes are seen by this
        /// instance.
        /// </summary>
        public Dictionary<string, string> getSettings()
        {
            return settings;
        }
    }


}
