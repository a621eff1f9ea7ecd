// Stand-in for the Windows Service Control Manager, as System.ServiceProcess.ServiceController shows it.
// The machine's services are the lines of services.tsv in the working folder, which stands in for the
// Windows system folder: name, display name and status (Running or Stopped), separated by tabs.
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus { Stopped = 1, Running = 4 }

	public class ServiceController
	{
		const string StoreFile = "services.tsv";

		ServiceController(string[] line)
		{
			ServiceName = line[0];
			DisplayName = line[1];
		}

		public string ServiceName { get; }

		public string DisplayName { get; }

		public ServiceControllerStatus Status =>
			(ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Lines().First(l => l[0] == ServiceName)[2]);

		public static ServiceController[] GetServices() =>
			File.Exists(StoreFile) ? Lines().Select(l => new ServiceController(l)).ToArray() : new ServiceController[0];

		public void Stop() => SetStatus(ServiceControllerStatus.Stopped);

		public void Start() => SetStatus(ServiceControllerStatus.Running);

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			while (Status != desiredStatus)
				Thread.Sleep(250);
		}

		static string[][] Lines() => File.ReadAllLines(StoreFile).Where(l => l != "").Select(l => l.Split('\t')).ToArray();

		void SetStatus(ServiceControllerStatus status) =>
			File.WriteAllLines(StoreFile, Lines().Select(l => string.Join("\t", l[0], l[1], l[0] == ServiceName ? status.ToString() : l[2])));
	}
}
