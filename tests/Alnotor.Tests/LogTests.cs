/*
 * Checks the static Log through the files it writes. Each test points Log at a new file in its own
 * temporary folder, writes one kind of entry and matches the file's text against the expected
 * layout. Dispose clears the second file path and deletes the folder, so no setting or file
 * outlasts a test.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Alnotor.Tests
{
	/// <summary>
	/// Tests of the static <see cref="Log"/>; being in one class, they never run in parallel.
	/// </summary>
	public class LogTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own temporary folder.
		/// </summary>
		readonly string dir = Directory.CreateTempSubdirectory("log").FullName;

		public void Dispose()
		{
			// The second file path is static and would point into the deleted folder, so it is
			// cleared before the next test runs.
			Log.SecondFilePath = "";
			Directory.Delete(dir, true);
		}

		string InitializeNew()
		{
			// A fresh name per test means a test never reads text left by another.
			string path = Path.Combine(dir, Guid.NewGuid().ToString());
			Log.Initialize(path);
			return path;
		}

		[Fact]
		public void InitializeAndWriteAppendLinesToBothFiles()
		{
			Assert.Throws<ArgumentNullException>(() => Log.Initialize(""));

			string big = Path.Combine(dir, "big");
			// A file of 5000001 bytes is deleted by Initialize, while the 5000000-character file
			// below is kept and appended to.
			File.WriteAllBytes(big, new byte[5000001]);
			Log.Initialize(big);
			Assert.False(File.Exists(big));

			string path = Path.Combine(dir, "kept");
			File.WriteAllText(path, new string('x', 5000000));
			Log.Initialize(path);
			string second = Path.Combine(dir, "second");
			Log.SecondFilePath = second;
			Log.Write("first line");

			string text = File.ReadAllText(path);
			Assert.StartsWith(new string('x', 5000000), text);
			// Whatever follows the kept 5000000 characters is the new entry, ending in a bare
			// newline.
			string line = text.Substring(5000000).TrimEnd('\n');
			// The line is the application's friendly name, a second field, then a date and a time
			// with milliseconds, then the message, separated as the pattern shows.
			Assert.Matches("^" + Regex.Escape(AppDomain.CurrentDomain.FriendlyName) + @"; [^;]+; \d\d.\d\d.\d{4} \d\d:\d\d:\d\d\.\d{3} first line$", line);
			Assert.Equal(new[] { line }, File.ReadAllLines(second));
		}

		[Fact]
		public void ExceptionReportsIndentInnerExceptions()
		{
			string path = InitializeNew();
			try
			{
				throw new InvalidOperationException("outer", new ArgumentException("inner", new FormatException("deepest")));
			}
			catch (Exception ex)
			{
				Log.Write("context", ex);
				Log.Write(ex, Log.LogType.Warning);
			}
			Log.Write("no exception", null, Log.LogType.Information);

			string log = File.ReadAllText(path);
			Assert.Contains(" ERROR\r\nADDITION TEXT:\tcontext\r\nMESSAGE:\touter\r\nTYPE:\t\tSystem.InvalidOperationException\r\n[STACK TRACE]\r\n\t\tat Alnotor.Tests.LogTests.", log);
			Assert.Contains("\r\n\t--INNER EXCEPTION--\r\n\tMESSAGE:\tinner\r\n\tTYPE:\t\tSystem.ArgumentException\r\n\t[STACK TRACE]\r\n\t[STACK TRACE]\r\n\tPARAMNAME:\tnull\r\n", log);
			Assert.Contains("\r\n\t\t--INNER EXCEPTION--\r\n\t\tMESSAGE:\tdeepest\r\n", log);
			Assert.Contains(" WARNING\r\nMESSAGE:\touter\r\n", log);
			// An Information entry given no exception writes only its text, ending in a bare
			// newline.
			Assert.Contains(" INFORMATION\r\nno exception\n", log);
		}

		[Fact]
		public void WriteStackWritesMessageAndCallersStack()
		{
			string path = InitializeNew();
			Log.WriteStack("hello");

			string log = File.ReadAllText(path);
			Assert.Contains(" hello\n[STACK TRACE]\r\n", log);
			Assert.Contains("\t\tat Alnotor.Tests.LogTests." + nameof(WriteStackWritesMessageAndCallersStack) + "()", log);
		}

		[Fact]
		public void LockTimeoutWritesReportAndThreadId()
		{
			string path = InitializeNew();
			Log.LockTimeout("lock", new TimeoutException("timed out"));

			string log = File.ReadAllText(path);
			Assert.Contains(" ERROR\r\nADDITION TEXT:\tlock\r\nMESSAGE:\ttimed out\r\n", log);
			Assert.EndsWith(" Current thread ID: " + Environment.CurrentManagedThreadId + "\n", log);
		}

		[Fact]
		public void WriteNullReferenceWritesOnlyForNull()
		{
			string path = InitializeNew();
			Assert.False(Log.WriteNullReference("text", new object(), "settings"));
			// For a non-null object nothing is written and the file is not even created.
			Assert.False(File.Exists(path));

			Assert.True(Log.WriteNullReference("text", null, "settings"));
			Assert.EndsWith(" settings == null!\n", File.ReadAllText(path));
		}
	}
}
