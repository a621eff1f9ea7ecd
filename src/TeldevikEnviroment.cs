/*
 * Gathers facts about the installed server software from the registry layout and from szssrv.xml
 * in the system folder, for a backup run to use. When the process runs as 32-bit on 64-bit
 * Windows, the constructor picks the 32-bit system folder and the WOW6432Node registry keys. It
 * then lists which known system files exist and reads the archive and database home folders from
 * the XML. Finally it saves a copy of that XML, with every dbstartcheck attribute set to the same
 * value, into the archive home. Callers read the results through the properties, export the
 * registry keys to .reg files or shut the machine down.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace RenbeLor
{

    class TeldevikEnviroment
    {

        readonly bool is64bit;
        string sysPath;
        

        readonly List<string> possibelSysFiles;
        List<string> sysFilesToCompress;
        readonly string raimaArchHome;
        readonly string szssrvXmlName;
        readonly string szssrvXmlPath;
        string dummyXmlPath;

        readonly XmlDocument szssrvXmlDoc;
        readonly XmlNodeList dbServiceNodes;

        readonly string raimaDbHome;



        readonly string szsregkey;
        readonly string indasregkey;
        readonly string szsdbcliregkey;

        string uri7zip = "http://vendor.example/files/7zr.exe";
        string uriTaskSchedulerDll = "http://vendor.example/files/backup/Microsoft.Win32.TaskScheduler.dll";





        public TeldevikEnviroment()
        {
            // PROCESSOR_ARCHITEW6432 is only set for a 32-bit process on 64-bit Windows, so a
            // 64-bit process leaves this flag false.
            is64bit = !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));

            if (is64bit)
            {
                // SystemX86 is the 32-bit system folder, which matches the WOW6432Node keys chosen
                // here.
                sysPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                szsregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\3TELDEVIK";
                indasregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\INDAS";
                szsdbcliregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\SZDBCLIENTS";

            }
            else
            {
                sysPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                szsregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\3TELDEVIK";
                indasregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\INDAS";
                szsdbcliregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\SZDBCLIENTS";
            }




            // Every candidate is listed here; entries that do not exist as files are filtered out
            // by checkAvailableFiles below.
            possibelSysFiles = new List<string>
            {
                 sysPath+"\\szsbasecenter.dll", 
                 sysPath+"\\sz7jobs.dll", 
                 sysPath + "\\libcurl.dll",
                 sysPath + "\\libcrypto-1_1.dll",
                 sysPath + "\\libssl-1_1.dll",
                 sysPath + "\\navia.dll",
                 sysPath + "\\atikb32.dll",    
                 sysPath+"\\szdblog", 
                 sysPath+"\\szdbsrv.exe", 
                 "$dummyXmlPath",
                 sysPath + "\\szgtw.exe",
                 sysPath + "\\szgtw.xml",
                 sysPath + "\\szwebsrv.exe",
                 sysPath + "\\szwebsrv.xml",
            };


            // The list is built once here; files that appear later are not picked up unless the
            // property is set.
            sysFilesToCompress = checkAvailableFiles(possibelSysFiles);


            szssrvXmlName = "szssrv.xml";
            szssrvXmlPath = Path.Combine(sysPath, szssrvXmlName); 

            szssrvXmlDoc = new XmlDocument();
            // Load throws if the file is missing or malformed, so the whole constructor fails in
            // that case.
            szssrvXmlDoc.Load(szssrvXmlPath);


            // Expects a root element serverparams with a child szssrv that carries archivehome and
            // dbhome attributes; a missing node or attribute throws NullReferenceException.
            XmlNode szssrvNode = szssrvXmlDoc.SelectSingleNode("serverparams").SelectSingleNode("szssrv");

            raimaArchHome = szssrvNode.Attributes["archivehome"].Value;
            
         



            raimaDbHome = szssrvNode.Attributes["dbhome"].Value;

            // This XPath matches every element anywhere in the document that has a dbstartcheck
            // attribute.
            dbServiceNodes = szssrvXmlDoc.SelectNodes("//*[@dbstartcheck]");


            // Each matched attribute receives this same value.
            string dbStartCheckTrueValue = "1111111111";

            // The copy keeps the name szssrv.xml but is placed in the archive home folder.
            dummyXmlPath = Path.Combine(raimaArchHome, szssrvXmlName);

            foreach (XmlNode node in dbServiceNodes)
            {
                var nodeName = node.Name;
                // The element is looked up again by name under serverparams/databases. Each
                // matched element must therefore also exist there, otherwise SelectSingleNode
                // returns null and this line throws.
                szssrvXmlDoc.SelectSingleNode("serverparams/databases/" + nodeName).Attributes["dbstartcheck"].Value = dbStartCheckTrueValue;
            }





            // Only the copy in the archive home is written; the szssrv.xml in the system folder
            // stays unchanged.
            SzssrvXmlDoc.Save(dummyXmlPath);



        }




        /// <summary>
        /// Returns the paths for which File.Exists is true, in input order. File.Exists is false
        /// for directories, so a folder path is dropped.
        /// </summary>
        private List<string> checkAvailableFiles(List<string> filesWithPathArray)
        {



            var retVal = new List<string>();


            foreach (string s in filesWithPathArray)
            {
                if (File.Exists(s))
                {
                    retVal.Add(s);
                }
            }

            return retVal;

        }





        /// <summary>
        /// Runs regedit /e to export the key RegKey into the .reg file SavePath and blocks until
        /// regedit exits. Both values are quoted so that paths with spaces survive.
        /// </summary>
        void ExportKey(string RegKey, string SavePath)
        {


            var regKeyPath = "\"" + SavePath + "\"";
            var regKeyToExport = "\"" + RegKey + "\"";


            Process exportProcess = new Process();

            try
            {
                exportProcess.StartInfo.FileName = "regedit.exe";
                exportProcess.StartInfo.UseShellExecute = false;


                exportProcess = Process.Start("regedit.exe", "/e " + regKeyPath + " " + regKeyToExport);

                // Process.Start may return null, which is why the null-conditional is used.
                exportProcess?.WaitForExit();

  

            }
            finally
            {
                exportProcess?.Dispose();
            }

        }



        /// <summary>
        /// Writes three .reg files into path, one for each key chosen in the constructor.
        /// </summary>
        public void exportTeldevikRegKeys(string path)
        {
            ExportKey(szsregkey, path + "\\3szs.reg");
            ExportKey(indasregkey, path + "\\Indas.reg");
            ExportKey(szsdbcliregkey, path + "\\Szsdbcli.reg");

        }


        public void shutdownPC()
        {

            // /s shuts down, /f forces open applications closed and /t 0 removes the delay.
            Process.Start(new ProcessStartInfo("shutdown", "/s /f /t 0")
            {
                CreateNoWindow = true,
                UseShellExecute = false

            });

        }





        #region GET/SET methods

        public XmlNodeList DbServiceNodes => dbServiceNodes;

        public XmlDocument SzssrvXmlDoc => szssrvXmlDoc;

        public string Uri7zip { get => uri7zip; set => uri7zip = value; }
        public string RaimaArchHome => raimaArchHome;

        public List<string> SysFilesToCompress { get => sysFilesToCompress; set => sysFilesToCompress = value; }
        public string SysPath { get => sysPath; set => sysPath = value; }
        public string DummyXmlPath { get => dummyXmlPath; set => dummyXmlPath = value; }
        public string UriTaskSchedulerDll { get => uriTaskSchedulerDll; set => uriTaskSchedulerDll = value; }
        public string RaimaDbHome => raimaDbHome;

        #endregion

    }

}
