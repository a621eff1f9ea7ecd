// Stand-in for the Windows Task Scheduler, as the TaskScheduler package's Microsoft.Win32.TaskScheduler shows it.
// A registered task is a text file named after the task in the folder Tasks of the working folder, which stands
// in for the Windows system folder (Windows keeps its tasks under System32\Tasks), holding what was registered.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
	public enum TaskRunLevel { LUA, Highest }

	public class TaskService
	{
		public TaskFolder RootFolder { get; } = new TaskFolder();

		public TaskDefinition NewTask() => new TaskDefinition();
	}

	public class TaskFolder
	{
		const string Store = "Tasks";

		public void DeleteTask(string path, bool exceptionOnNotExists) => File.Delete(Path.Combine(Store, path));

		public void RegisterTaskDefinition(string path, TaskDefinition definition)
		{
			var lines = new List<string>
			{
				"Name=" + path,
				"Description=" + definition.RegistrationInfo.Description,
				"Enabled=" + definition.Settings.Enabled,
				"RunLevel=" + definition.Principal.RunLevel
			};
			foreach (ExecAction action in definition.Actions)
				lines.AddRange(new[] { "Path=" + action.Path, "Arguments=" + action.Arguments, "WorkingDirectory=" + action.WorkingDirectory });
			foreach (DailyTrigger trigger in definition.Triggers)
				lines.AddRange(new[] { "DaysInterval=" + trigger.DaysInterval, "StartBoundary=" + trigger.StartBoundary.ToString("s") });
			Directory.CreateDirectory(Store);
			File.WriteAllLines(Path.Combine(Store, path), lines);
		}
	}

	public class TaskDefinition
	{
		public TaskSettings Settings { get; } = new TaskSettings();

		public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

		public TaskPrincipal Principal { get; } = new TaskPrincipal();

		public List<ExecAction> Actions { get; } = new List<ExecAction>();

		public List<DailyTrigger> Triggers { get; } = new List<DailyTrigger>();
	}

	public class TaskSettings
	{
		public bool Enabled { get; set; }
	}

	public class RegistrationInfo
	{
		public string Description { get; set; }
	}

	public class TaskPrincipal
	{
		public TaskRunLevel RunLevel { get; set; }
	}

	public class ExecAction
	{
		public ExecAction(string path, string arguments, string workingDirectory)
		{
			Path = path;
			Arguments = arguments;
			WorkingDirectory = workingDirectory;
		}

		public string Path { get; }

		public string Arguments { get; }

		public string WorkingDirectory { get; }
	}

	public class DailyTrigger
	{
		public DailyTrigger(short daysInterval) => DaysInterval = daysInterval;

		public short DaysInterval { get; }

		public DateTime StartBoundary { get; set; }
	}
}
