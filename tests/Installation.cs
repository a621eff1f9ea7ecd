using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 6)]

namespace RenbeLor.Tests
{
	// A temporary installation made from stubs/sample and a copy of the program folder of its own (RenbeLor.cfg
	// and the log sit beside the exe), with RenbeLor.exe started through stubs/run as the README starts it.
	class Installation
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		public static readonly string Today = DateTime.Now.ToString("yyyyMMdd");
		static readonly string Temp = Path.Combine(Path.GetTempPath(), "renbelor-tests-" + Process.GetCurrentProcess().Id);

		public readonly string Work, ProgramDir;
		public string Vendor = Path.Combine(Root, "stubs/vendor");
		public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();
		public string Output;

		static Installation()
		{
			// Mono's registry: LocalMachine under MONO_REGISTRY_PATH, CurrentUser under HOME, both temporary, for the
			// processes that the tests start and for this one's LocalMachine; never the machine's own.
			System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "registry"));
			System.Environment.SetEnvironmentVariable("HOME", Path.Combine(Temp, "home"));
		}

		public Installation()
		{
			string dir = Path.Combine(Temp, Guid.NewGuid().ToString("N"));
			Work = Path.Combine(dir, "work");
			ProgramDir = Path.Combine(dir, "program");
			Directory.CreateDirectory(dir);
			Shell("cp", "-r", Path.Combine(Root, "stubs/sample"), Work);
			Shell("cp", "-r", Path.Combine(Root, "src/bin/Debug/net48"), ProgramDir);
			// A start from the README leaves its cfg and log in the build folder: each copy starts without them.
			File.Delete(Path.Combine(ProgramDir, "RenbeLor.cfg"));
			File.Delete(Path.Combine(ProgramDir, "Renbelor.log"));
			string xml = Path.Combine(Work, "szssrv.xml");
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("@WORK@", Work));
		}

		public string Log => File.ReadAllText(Path.Combine(Work, "arch/Renbelor.log"));

		public string ProgramLog => File.ReadAllText(Path.Combine(ProgramDir, "Renbelor.log"));

		public void Config(params string[] lines) => File.WriteAllLines(Path.Combine(ProgramDir, "RenbeLor.cfg"), lines);

		public int Run(string input, params string[] args)
		{
			var start = new ProcessStartInfo("bash", Quote(Path.Combine(Root, "stubs/run")) + " " + string.Join(" ", args))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			start.EnvironmentVariables["RENBELOR_EXE"] = Path.Combine(ProgramDir, "RenbeLor.exe");
			start.EnvironmentVariables["RENBELOR_WORK"] = Work;
			start.EnvironmentVariables["RENBELOR_VENDOR"] = Vendor;
			foreach (var variable in Environment)
				start.EnvironmentVariables[variable.Key] = variable.Value;
			using (Process process = Process.Start(start))
			{
				process.StandardInput.Write(input);
				process.StandardInput.Close();
				var output = process.StandardOutput.ReadToEndAsync();
				var errors = process.StandardError.ReadToEndAsync();
				Assert.True(process.WaitForExit(120000), "RenbeLor.exe has not ended in two minutes");
				Output = output.Result + errors.Result;
				return process.ExitCode;
			}
		}

		// The names in a 7z archive, as Debian's 7zr lists them.
		public static string List(string archive) => Shell("7zr", "l", archive);

		public static string Shell(string command, params string[] args)
		{
			var start = new ProcessStartInfo(command, string.Join(" ", Array.ConvertAll(args, Quote))) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, command + " failed: " + output);
				return output;
			}
		}

		public static void InOrder(string text, params string[] parts)
		{
			for (int i = 0, at = 0; i < parts.Length; at += parts[i++].Length)
				Assert.True((at = text.IndexOf(parts[i], at)) >= 0, parts[i] + " is missing after what comes before it in:\n" + text);
		}

		static string Quote(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
	}
}
