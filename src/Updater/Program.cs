/*
 * Waits for the process whose ID is given to exit, then, in the updater's own directory, replaces
 * each file with its copy whose name starts with an underscore and deletes that copy, and finally
 * starts the optional second argument; steps are logged to a file named "update".
 */
using Alnotor;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Updater
{
	class Program
	{
		static void Main(string[] args)
		{
      // Initialized before argument checks so a bad process ID is logged.
      Log.Initialize("update");
			if (args.Length != 1 && args.Length != 2)
			{
				Console.WriteLine("updater.exe <ID процесса> [Имя файла для запуска]");
				return;
			}

			int processId = 0;
			try
			{
				processId = Int32.Parse(args[0]);
			}
			catch (Exception ex)
			{
				var msg = "Неправильный ID процесса: " + args[0];
				Log.Write(msg, ex);
				Console.WriteLine(msg);
				return;
			}
			String fileName = null;
			if (args.Length == 2)
				fileName = args[1];

			if (processId != 0)
			{
				try
				{
					var proc = Process.GetProcessById(processId);
					if (proc != null)
					{
            Log.Write("Wait for process terminate: " + processId);
						Console.WriteLine("Ждем завершения процесса {0}...", processId);
						proc.WaitForExit();
					}
				}
				catch (Exception ex)
				{
					// GetProcessById throws when no process has that ID, such as one already
					// exited; copying still proceeds.
					Log.Write("Wait for process failed", ex);
				}
			}


      var assemblyLocation = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
			var dir = Path.GetDirectoryName(assemblyLocation);
			var files = Directory.GetFiles(dir, "_*");
			foreach (var file in files)
			{
				// Strips the leading underscore: "_app.exe" becomes "app.exe".
				string destName = Path.Combine(Path.GetDirectoryName(file), Path.GetFileName(file).Substring(1));
				if (File.Exists(destName))
					File.Delete(destName);

				Console.WriteLine("Копируем {0} в {1}", file, destName);
        Log.Write("Copy from " + file + " to " + destName);

				File.Copy(file, destName, true);
				File.Delete(file);
			}

			if (!String.IsNullOrEmpty(fileName))
			{
				// Relative names resolve against the updater's directory, not the working
				// directory.
				if (!Path.IsPathRooted(fileName))
					fileName = Path.Combine(dir, fileName);
				Process.Start(fileName);
			}
		}
	}
}
