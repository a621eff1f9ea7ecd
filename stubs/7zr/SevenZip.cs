// Stand-in for 7-Zip's 7zr.exe, which the vendor stand-in serves as /files/7zr.exe. The program starts the
// downloaded file without a run bit, so this is a managed program: it hands its arguments on to Debian's 7zr
// (p7zip) with Windows' '\' turned into '/', and exits with 7zr's exit code.
using System.Diagnostics;
using System.Linq;

static class SevenZip
{
	static int Main(string[] args)
	{
		string arguments = string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/') + "\""));
		using (Process process = Process.Start(new ProcessStartInfo("7zr", arguments) { UseShellExecute = false }))
		{
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
