/*
 * Finds installed Windows services whose names start with "sz", lists them on the console, and
 * stops and later restarts the running ones. The szdbsrv service is handled apart from the rest.
 * getTeldevikServices must run first, because it fills the two lists the stop and start methods
 * walk, adding only services that were not stopped at that moment. Stopping takes the other
 * services down before szdbsrv, and starting brings szdbsrv up before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;


namespace RenbeLor
{
    class TeldevikServices
    {
        readonly ServiceController[] scServices;

        readonly List<ServiceController> szdbsrvServiceArray = new List<ServiceController>();
        readonly List<ServiceController> otherTeldevikServicesArray = new List<ServiceController>();




        public TeldevikServices()
        {
            
            // This snapshot is taken once; services installed later are not seen by
            // getTeldevikServices.
            scServices = ServiceController.GetServices();
        }

     

        public bool isSzdbsrvInstalled()
        {
            // Queries the service list again instead of using the snapshot; the name comparison is
            // case-sensitive.
            return ServiceController.GetServices().Any(s => s.ServiceName == "szdbsrv");
        }



        public void getTeldevikServices()
        {
            Console.WriteLine("Az alábbi szolgáltatások vannak telepítve a számítógépen:");

            // The prefix test is case-sensitive, so a service whose name starts with "SZ" is
            // skipped.
            foreach (ServiceController scTemp in scServices)
                if (scTemp.ServiceName.StartsWith("sz"))
                {
                    Console.WriteLine();
                    Console.WriteLine("  Szolgáltatás       :    {0}", scTemp.ServiceName);
                    Console.WriteLine("    Megjelenési név  :    {0}", scTemp.DisplayName);
                    Console.WriteLine("    Státusz          :    {0}", scTemp.Status);
                    if (scTemp.Status == ServiceControllerStatus.Stopped)
                    {
                        // Stopped services are printed but not collected, so the start method
                        // never starts them.
                        continue;
                    }
                    if (scTemp.ServiceName.Equals("szdbsrv"))
                    {
                        szdbsrvServiceArray.Add(scTemp);
                    }
                    else
                    {
                        otherTeldevikServicesArray.Add(scTemp);
                    }

                }
        }


        public void stopTeldevikSzervices()
        {

            Console.WriteLine("Szolgáltatások leállítása");

            // An InvalidOperationException, which ServiceController raises when a service cannot
            // be controlled, for example without administrator rights, ends the process with exit
            // code 1 after a countdown.
            for (int i = 0; i < otherTeldevikServicesArray.Count; i++)
            {
                if (otherTeldevikServicesArray[i].Status != ServiceControllerStatus.Stopped)
                {
                    Console.WriteLine(otherTeldevikServicesArray[i].DisplayName + "szolgáltatás leállítása...");

                    try
                    {
                        otherTeldevikServicesArray[i].Stop();
                        otherTeldevikServicesArray[i].WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                    catch (InvalidOperationException e)
                    {
                        Console.WriteLine(e.Message);

                        TeldevikTools.countDown("A feladat végrehajtásához Rendszergazdai jogosultság szükséges! A prgogram most kilép.", 10); 

                        Environment.Exit(1);
                    }
                }
            }

            // szdbsrv is stopped only after every other collected service has reached Stopped.
            for (int i = 0; i < szdbsrvServiceArray.Count; i++)
            {
                if (szdbsrvServiceArray[i].Status != ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        Console.WriteLine(szdbsrvServiceArray[i].DisplayName + "szolgáltatás leállítása...");

                        szdbsrvServiceArray[i].Stop();
                        szdbsrvServiceArray[i].WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                    catch (InvalidOperationException e)
                    {
                        Console.WriteLine(e.Message);
                        TeldevikTools.countDown("A feladat végrehajtásához Rendszergazdai jogosultság szükséges! A prgogram most kilép.", 10);
                        
                        Environment.Exit(1);
                    }
                }
            }
        }


        /// <summary>
        /// Runs in the reverse order of stopping. No exception is caught, so a failed start reaches
        /// the caller, and WaitForStatus without a timeout blocks until the state is reached.
        /// </summary>
        public void startTeldevikSzervices()
        {
            Console.WriteLine("Szolgáltatások indítása");

            for (int i = 0; i < szdbsrvServiceArray.Count; i++)
            {

                if (szdbsrvServiceArray[i].Status != ServiceControllerStatus.Running)
                {

                    Console.WriteLine(szdbsrvServiceArray[i].DisplayName + "szolgáltatás indítása...");

                    szdbsrvServiceArray[i].Start();
                    szdbsrvServiceArray[i].WaitForStatus(ServiceControllerStatus.Running);

                }
            }

            for (int i = 0; i < otherTeldevikServicesArray.Count; i++)
            {

                if (otherTeldevikServicesArray[i].Status != ServiceControllerStatus.Running)
                {
                    Console.WriteLine(otherTeldevikServicesArray[i].DisplayName + "szolgáltatás indítása...");

                    otherTeldevikServicesArray[i].Start();
                    otherTeldevikServicesArray[i].WaitForStatus(ServiceControllerStatus.Running);

                }

            }
        }
    }
}
