using Alnotor;
using System;

namespace LogExample
{
	/// <summary>
	/// Writes one entry of each kind that <see cref="Log"/> offers to the file given first.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("LogExample <файл журнала>");
				return;
			}

			Log.Initialize(args[0]);
			Log.Write("Plain message");

			try
			{
				throw new InvalidOperationException("Outer failure", new ArgumentException("Inner cause"));
			}
			catch (Exception ex)
			{
				Log.Write("Exception report", ex);
				Log.Write(ex, Log.LogType.Warning);
				Log.LockTimeout("Lock timeout", ex);
			}
			Log.Write("Information without an exception", null, Log.LogType.Information);

			Log.WriteStack("Stack of Main");
			Log.WriteNullReference(null, null, "settings");
			Console.WriteLine("Журнал записан в {0}", args[0]);
		}
	}
}
