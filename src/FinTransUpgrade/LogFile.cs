/*
 * Keeps a plain text log of upgrade actions. Opening a file writes a Start line with the local
 * time, WriteToLog appends and flushes single lines, and the end call writes summary counts and an
 * End line and then closes the file. GetLogFileName, directly or through
 * GetLogfileName_with_DateTime, has to run before any write because it creates the StreamWriter.
 * Nothing can be written after the end call until a file is opened again. The counters are public
 * properties that are reset at each start.
 */
using System;
using System.IO;

namespace FinTransUpgrade
{
	/// <summary>
	/// This class encapsulates a log file which records the
	/// actions taken during the upgrade, with start and end times
	/// and summary counts.
	/// </summary>
	
	public class LogFile
	{
		// Object Fields //
        StreamWriter log;       
		/// <summary>
		/// Full name of the file that was opened, ending in ".log". exString holds the message of
		/// the last failed open.
		/// </summary>
		string logName;
		string exString;
		int processed;
		int errno;
		int total;
		/// <summary>
		/// Reporting interval, which GetProgress sets from the number of digits in total.
		/// </summary>
		int progress;
		int updateno;
		int folderno;
		
		public	LogFile()
		{	// Constructor ///			
			logName = "";
			exString = "";
			processed = 0;
			errno = 0;
			updateno = 0;
			folderno = 0;
			total = 0;
			progress = 1;
		}
		// Fields and Properties ///
		public string LogName
		{
			get {return logName;}
			set {logName = value.Trim();}
		}
		
		public string ExString
		{
			get {return exString;}
			set {exString = value.Trim();}
		}
		
		public int Errno
		{
			get {return errno;}
			set {errno = value;}
		}
		
		public int Processed
		{
			get {return processed;}
			set {processed = value;}
		}
		
		public int Total
		{
			get {return total;}
			set {total = value;}
		}
		
		public int Progress
		{
			get { return progress; }
            set { progress = value; }
		}
		
		public int Updateno
		{
			get {return updateno;}
			set {updateno = value;}
		}
		
		public int Folderno
		{
			get {return folderno;}
			set {folderno = value;}
		}
            
		// methods ///
		public string GetLogfileName_with_DateTime(string fileName)
		{	// Add datetime to the log file name ///
		//	Get the DateTime and append to the log filename //
			DateTime dt;
			dt = DateTime.Now;
			string dformat = "yyyyMMddHHmmss";
			string dts = dt.ToString (dformat);
			
			string fLog = "";
			char[] chSeparator = new char[] {'.'};
			string newFileName = "";
			
			// Puts a yyyyMMddHHmmss local timestamp before the last dot-separated part, so
			// "upgrade.txt" becomes "upgrade_<stamp>.txt". GetLogFileName then replaces that last
			// part with ".log".
			string[] origFileName = fileName.Split(chSeparator);
			for(int x=0; x<origFileName.Length; x++) 
			{
				if (x == origFileName.Length-1)
					newFileName = "_" + dts + "." + origFileName[x];
				else
					newFileName = origFileName[x];
				
				fLog = fLog + newFileName;
			}
			
			// Returns an empty string on success, and otherwise a message with the log name and
			// the exception text.
			if (GetLogFileName(fLog,"Folder"))
				return "";
			else
				return "Cannot create log file - " + LogName + " - " + ExString;
		}
							
		/// <summary>
		/// Replaces the last dot-separated part with ".log", so "upgrade_&lt;stamp&gt;.txt" becomes
		/// "upgrade_&lt;stamp&gt;.log". The file opens in append mode, so earlier content is kept,
		/// and a Start line is written. On failure it stores the message in exString and returns
		/// false.
		/// </summary>
		public bool GetLogFileName(string fileName, string type)
		{	
			logName = "";
			char[] chSeparator = new char[] {'.'};
			string newFileName;
			
			string[] origFileName = fileName.Split(chSeparator);
			for(int x=0; x<origFileName.Length; x++) 
			{
				newFileName = origFileName[x];
				// make sure it has a .log extension //
				if (x == origFileName.Length-1)
					newFileName = ".log";
				
				logName = logName + newFileName;
			}
			// open file //
			try 
			{
				log = new StreamWriter(logName, true);
				// Write start //
				WriteStartEndToLog(true, type, string.Empty);
				
				return true;
			} 
			catch (Exception e) 
			{ 
				exString = e.Message;
                return false;
			}
		}
		
		
		public void WriteStartEndToLog(bool start, string type, string message)
		{
			if (start) 
			{
				// Resets the counters at each start, but not total or progress.
				folderno = 0; updateno = 0; errno = 0; processed = 0;
                DateTime dt = DateTime.Now;
                log.WriteLine("Start : " + dt.ToString("f"));
				log.Flush();
				return;
			}
			
			// Write out the counts //
			if (!type.Equals(string.Empty)) 
			{
				// write out message //			
				log.WriteLine(message);
				// The count lines are written only when type is non-empty, but the End line and
				// closing the writer always happen.
				log.WriteLine(processed.ToString() + " " + type + " processed"); 
				log.WriteLine(errno.ToString() + " " + type + " with unlinked payments"); 
				log.WriteLine(updateno.ToString() + " " + type + " with a balance difference"); 
			}
			DateTime dt2 = DateTime.Now;
			log.WriteLine("End : " + dt2.ToString("f"));
			log.Flush();
			log.Close();
		}
		
		public void WriteToLog(string message) 
		{
			log.WriteLine(message);
			log.Flush();
		}
		
		public void GetProgress()
		{
			// Chooses the interval from the digit count of total: 7 gives 1, 250 gives 10, and
			// 12000 gives 100.
			switch (System.Convert.ToString(total).Length)
			{
				case 0 : {progress = 1; break;}
				case 1 : {progress = 1; break;}
				case 2 : {progress = 5; break;}
				case 3 : {progress = 10; break;}
				case 4 : {progress = 50; break;}
				default : {progress = 100; break;}
			}
		}
	}
}
