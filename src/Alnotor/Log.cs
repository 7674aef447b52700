using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;


namespace Alnotor
{
	/// <summary>
	/// Implements logging to text files via static API 
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Internal file path string
		/// </summary>
		static string filePath;

		/// <summary>
		/// Returns inited state 
		/// </summary>
		public static bool IsInitialized
		{ get { return isInitialized; } }

		/// <summary>
		/// Returns file path 
		/// </summary>
		public static string FilePath
		{ get { return filePath; } }

		/// <summary>
		/// Returns/sets second file path
		/// </summary>
		public static string SecondFilePath
		{
			get { return secondFilePath; }
			set { secondFilePath = value; }
		}

		/// <summary>
		/// Returns last error
		/// </summary>
		public static string LastError
		{ get { return lastError; } }


		/// <summary>
		/// Initializes logging into file
		/// </summary>
		public static void Initialize(string filePath)
		{
			lock (lockObj)
			{
				if (filePath == null || filePath.Length == 0)
					throw new ArgumentNullException("filePath");

				Log.filePath = filePath;

				//Проверим размер файла и удалим слишком большой файл... 
				var fileInfo = new FileInfo(filePath);
				if (fileInfo.Exists)
				{ 
					// A log over five million bytes is deleted when logging starts; a failed
					// delete is ignored and the old file keeps growing.
					if (fileInfo.Length > 5000000)
					{
						try
						{
							File.Delete(filePath);
						}
						catch (Exception)
						{}
					}
				}

				isInitialized = true;
			}
		}

		/// <summary>
		/// Write log with stack trace
		/// </summary>
		public static void WriteStack(string strMessage)
		{
			//Используем это для того, чтобы получить stack trace всего текущего стека вызовов
			Exception ex = ExceptionDispatchInfo.SetCurrentStackTrace(new Exception());
			string strStacktrace = strMessage + "\n" + GetStackTrace(ex, 0);
        Write(strStacktrace);
		}


		/// <summary>
		/// Writes the message to the log files
		/// </summary>
		public static void Write(string text)
		{
			// Before Initialize every write is silently dropped.
			if (!isInitialized)
				return;

			string strToLogFile = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + text;

			string strThreadAppName = null;
			try
			{
				if (!String.IsNullOrEmpty(Thread.CurrentThread.Name))
					strThreadAppName = (AppDomain.CurrentDomain.FriendlyName + "; " + Thread.CurrentThread.Name + "; ");
				else
					strThreadAppName = (AppDomain.CurrentDomain.FriendlyName + "; " + Thread.CurrentThread.ManagedThreadId + "; ");
			}
			catch
			{
				//не нужно
			}

			//в случае исключения strThreadAppName будет null
			if (strThreadAppName != null)
				strToLogFile = strThreadAppName + strToLogFile;

			// The file is reopened for append on each message, under the lock, so writes from
			// several threads never interleave within a line.
			lock (lockObj)
			{
				try
				{
					using (var outFile = new StreamWriter(filePath, true))
						outFile.WriteLine(strToLogFile);
				}
				catch
				{ }

				// The second file gets the same line only when a path has been set.
				if (!String.IsNullOrEmpty(secondFilePath))
				{
					try
					{
						using (var outFile2 = new StreamWriter(secondFilePath, true))
							outFile2.WriteLine(strToLogFile);
					}
					catch
					{ }
				}
			}
		}

		/// <summary>
		/// Writes lock timeout message to the log files
		/// </summary>
		public static void LockTimeout(string strText, Exception ex)
		{
			Log.Write(strText, ex);

			Write("Current thread ID: " + Thread.CurrentThread.ManagedThreadId);
		}

		/// <summary>
		/// Returns the name in upper case padded with tabs
		/// </summary>
		static string AddTabs(string strName)
		{
			string temp = strName.ToUpper();

			// Pads the name to two tab stops of eight: "Message:" has 8 characters, giving
			// (16-8)/8 = 1 tab; "Type:" has 5, giving 1 plus 1 for the remainder of 3, so 2 tabs.
			int tabCount = (16 - strName.Length) / 8;
			if ((16 - strName.Length) % 8 > 0) tabCount++;

			for (int i = 0; i < tabCount; i++)
			{
				temp += "\t";
			}
			return temp;
		}

		/// <summary>
		/// Gets the indent placed at the message's beginning
		/// </summary>
		/// <param name="nIndent">Defines how many tabs will be before the token</param>
		/// <returns>String of tabs</returns>
		static string GetIndent(int nIndent)
		{
			string result = "";
			for (int i = 0; i < nIndent; i++)
			{
				result += "\t";
			}
			return result;
		}

		/// <summary>
		/// Appends the information about the exception to the message
		/// </summary>
		/// <returns>The message with exception information</returns>
		private static string AddIndentedInfo(string strMessage, Exception ex, int nIndent)
		{
			string strIndent = GetIndent(nIndent);
			// These are skipped in the reflection pass below because they are written separately
			// or, for InnerException, walked by the caller.
			string[] exceptionPublicPropsNames = {
									"Message"
									,"Type"
									,"Source"
									,"TargetSite"
									,"StackTrace"
									//Следующие свойства, если их записывать - зацикливают метод Write и в итоге - Bus error
									,"InnerException"
								};

			ArrayList excludeNames = new ArrayList(exceptionPublicPropsNames);



			#region MESSAGE IS NOT NULL

			/************************************/
			/*MESSAGE IS NOT NULL               */
			/************************************/
			if (!String.IsNullOrEmpty(ex.Message))
			{
				strMessage = strMessage + strIndent + AddTabs("Message:") + ex.Message + "\r\n";
			}


			#endregion

			#region TYPE

			/************************************/
			/*TYPE                              */
			/************************************/
			if (!String.IsNullOrEmpty(ex.GetType().FullName))
				strMessage = strMessage + strIndent + AddTabs("Type:") + ex.GetType().FullName + "\r\n";

			#endregion

			#region STACKTRACE

			/************************************/
			/*STACKTRACE                        */
			/************************************/
			strMessage += GetStackTrace(ex, nIndent);

			#endregion

			#region PROPERTIES COLLECTION


			// Every other public property of the concrete exception type is written, so derived
			// exceptions add their own fields; properties whose string form is empty are left out.
			PropertyInfo[] infoList = ex.GetType().GetProperties();
			foreach (PropertyInfo pi in infoList)
			{
				if (excludeNames.Contains(pi.Name))
					continue;

				// A null value is written as the text "null" rather than skipped.
				string currentInfo = ConvertToString(pi.GetValue(ex, null));
				if (String.IsNullOrEmpty(currentInfo))
					continue;

				strMessage = strMessage + strIndent + AddTabs(pi.Name + ":") + currentInfo + "\r\n";

			}

			#endregion

			strMessage += "\r\n";

			return strMessage;
		}



		/// <summary>
		/// Returns a string representing the object
		/// </summary>
		/// <param name="value">Object which string representation is required</param>
		/// <returns>String representing the object</returns>
		static string ConvertToString(object value)
		{
			if (value == null)
				return "null";
			else if (value is System.Net.HttpWebResponse)
			{
				var webResponse = value as System.Net.HttpWebResponse;
				return string.Format("Server: {0}, StatusCode: {1},Description: {2}",webResponse.Server, webResponse.StatusCode,webResponse.StatusDescription); 
			}
			return value.ToString();
		}

		/// <summary>
		/// Gets stack trace from the exception
		/// </summary>
		/// <param name="ex">Exception to get stack trace from</param>
		/// <param name="nIndent">Number of tabs before each line</param>
		/// <returns>Stack trace test representation</returns>
		static string GetStackTrace(Exception ex, int nIndent)
		{
			string result = "";

			string strIndent = GetIndent(nIndent);

			result = result + strIndent + "[STACK TRACE]\r\n";

			// An exception that was never thrown has no stack trace, so only the two markers are
			// written.
			if (ex.StackTrace != null)
			{
				//Делим stacktrace на фразы. Стэктрэйс идет через \r\n, так что заранее знаем, что надо.


				string[] stackTraceParts = ex.StackTrace.Split(new char[] { '\r', '\n' });
				foreach (string p in stackTraceParts)
				{
					if (String.IsNullOrEmpty(p))
						continue;

					// Trimming with null removes all leading whitespace before the fixed indent is
					// added.
					string s = p.TrimStart(null);					
					result = result + strIndent + "\t\t" + s + "\r\n";
				}
			}


			result = result + strIndent + "[STACK TRACE]\r\n";

			return result;
		}


		public static void Write(string additionText, Exception exp)
		{
			Write(additionText, exp, LogType.Error);
		}


		/// <summary>
		/// Writes a message to the log if the object is null
		/// </summary>
		/// <param name="additionText">Context text written before the null message</param>
		/// <param name="obj">Object to check</param>
		/// <param name="objName">Name of the object written to the log</param>
		public static bool WriteNullReference(string additionText, object obj, string objName)
		{
			if (obj == null)
			{
				additionText = (String.IsNullOrEmpty(additionText) ? "" : additionText + ": ") + String.Format("{0} == null!", objName);
				Write(additionText);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the given text to the log file
		/// </summary>
		public static void Write(string additionText, Exception exp, LogType logType)
		{
			string resultStr = "";
      int nIndent = 0;

			switch (logType)
			{
				case LogType.Warning:
					resultStr = "WARNING";
					break;
				case LogType.Information:
					resultStr = "INFORMATION";
					break;
				case LogType.Error:
				default:
					resultStr = "ERROR";
					break;
			}
			resultStr += "\r\n";

			// Without an exception the header line is followed directly by the text; with one, the
			// text gets its own labelled line.
			if (exp != null)
			{
				if (!String.IsNullOrEmpty(additionText))
				{
					resultStr = resultStr + "ADDITION TEXT:\t" + additionText + "\r\n";
				}

				resultStr = AddIndentedInfo(resultStr, exp, nIndent);

				Exception inner = exp.InnerException;

				// Each inner exception is indented one tab deeper than its outer one, so a chain
				// of three gives indents 0, 1 and 2.
				while (inner != null)
				{
					nIndent++;
					resultStr = resultStr + GetIndent(nIndent) + "--INNER EXCEPTION--\r\n";
					resultStr = AddIndentedInfo(resultStr, inner, nIndent);
					inner = inner.InnerException;
				}

				Write(resultStr);
			}
			else
				Write(resultStr + additionText);
		}

		public static void Write(Exception exp)
		{
			Write(string.Empty, exp, LogType.Error);
		}

		public static void Write(Exception exp, LogType logType)
		{
			Write(string.Empty, exp, logType);
		}

		/// <summary>
		/// Types of logging messages
		/// </summary>
		public enum LogType {
			/// <summary>
			/// Error type
			/// </summary>
			Error = 0,
			/// <summary>
			/// Warning type
			/// </summary>
			Warning = 1,
			/// <summary>
			/// Information type
			/// </summary>
			Information = 2,
			/// <summary>
			/// Error type
			/// </summary>
			Err = 0,
			/// <summary>
			/// Warning type
			/// </summary>
			Warn = 1,
			/// <summary>
			/// Information type
			/// </summary>
			Info = 2
		};
		
		private static bool isInitialized = false;

		private static string secondFilePath = "";
		private static string lastError = "";

		private static bool writeMessages = false;

		private static object lockObj = new object();

    /// <summary>
    ///  Sets the path to files with messages
    /// </summary>
    public static string MessagesPath
    {
      get { return messagesPath; }
      set {
        // A null path is stored as an empty string so readers never see null.
        if (value == null)
          messagesPath = string.Empty;
        else
          messagesPath = value; 
      }
    }
    private static string messagesPath = string.Empty;

		/// <summary>
		/// Defines if the log messages are to be written
		/// </summary>
		public static bool WriteMessages
		{
			get { return writeMessages; }
			set { writeMessages = value; }
		}

  }

}
