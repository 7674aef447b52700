/*
 * Copies the updater and the files it needs to run into a temporary folder, runs it there as a
 * child process with its output captured, and checks the files it leaves. One test passes the id
 * of a short-lived process and checks that the updater waits for it, replaces a.txt with _a.txt
 * and starts the named program. The other passes bad arguments and checks that nothing is copied.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Alnotor.Tests
{
	/// <summary>
	/// Runs the built updater as its own process from a temporary folder, since it works on the
	/// folder it runs from.
	/// </summary>
	public class UpdaterTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory("updater").FullName;

		public UpdaterTests()
		{
			foreach (var name in new[] { "updater", "updater.dll", "updater.runtimeconfig.json", "updater.deps.json", "Alnotor.dll" })
				File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(dir, name));
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		string RunUpdater(params string[] args)
		{
			var info = new ProcessStartInfo(Path.Combine(dir, "updater"), args)
			{
				WorkingDirectory = dir,
				RedirectStandardOutput = true,
				StandardOutputEncoding = Encoding.UTF8
			};
			using (var proc = Process.Start(info))
			{
				string output = proc.StandardOutput.ReadToEnd();
				// A 30-second limit makes a hung updater fail the test instead of blocking it.
				Assert.True(proc.WaitForExit(30000));
				return output;
			}
		}

		[Fact]
		public void WaitsForProcessThenPromotesFilesAndStartsProgram()
		{
			File.WriteAllText(Path.Combine(dir, "a.txt"), "old");
			File.WriteAllText(Path.Combine(dir, "_a.txt"), "new");
			// The script carries the underscore prefix, so it only exists as run.sh once the
			// updater has promoted it.
			string script = Path.Combine(dir, "_run.sh");
			File.WriteAllText(script, "#!/bin/sh\necho started > \"$(dirname \"$0\")/marker\"\n");
			File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

			using (var sleep = Process.Start("sleep", "1"))
			{
				RunUpdater(sleep.Id.ToString(), "run.sh");
				Assert.True(sleep.HasExited);
			}

			Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "a.txt")));
			Assert.False(File.Exists(Path.Combine(dir, "_a.txt")));
			string marker = Path.Combine(dir, "marker");
			// The started program runs on its own, so the marker is polled for up to 10 seconds
			// (100 tries of 100 ms).
			for (int i = 0; i < 100 && !File.Exists(marker); i++)
				Thread.Sleep(100);
			Assert.True(File.Exists(marker));
		}

		[Fact]
		public void WrongArgumentsPrintMessageAndCopyNothing()
		{
			File.WriteAllText(Path.Combine(dir, "_a.txt"), "new");

			Assert.Contains("updater.exe <ID процесса> [Имя файла для запуска]", RunUpdater());
			Assert.Contains("Неправильный ID процесса: abc", RunUpdater("abc"));
			// A bad id is also logged, as an error entry, to the file named update in the
			// updater's folder.
			Assert.Contains(" ERROR\r\nADDITION TEXT:\tНеправильный ID процесса: abc\r\n", File.ReadAllText(Path.Combine(dir, "update")));

			Assert.True(File.Exists(Path.Combine(dir, "_a.txt")));
			Assert.False(File.Exists(Path.Combine(dir, "a.txt")));
		}
	}
}
