using torneTec.SessionManagerInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace torneTec.SessionManager.Licensing.Logging
{
    /// <summary>
    /// Implementation of the ILogging interface of torneTec.SessionManager.Interfaces.
    /// </summary>
    public class LogItemServer : ILogging
    {
        /// <summary>
        /// Maximal file size of the log file
        /// </summary>
        private const int MaxLogFileSize = 1000000;

        /// <summary>
        /// Minimum number of that shall remain after the size of the log file has been reduced 
        /// </summary>
        private const int MinRemainingLogItems = 500;

        #region singleton pattern

        /// <summary>
        /// Singleton pattern instance for log item server.
        /// </summary>
        private static LogItemServer instance;

        /// <summary>
        /// Guards the first creation of the instance.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Default constructor sets default information.
        /// </summary>
        private LogItemServer()
        {
            // The path is fixed when the instance is built; the directories are created here, so a
            // failure surfaces on first Instance access.
            logFilePath = DetermineTraceLogPath();
        }

        /// <summary>
        /// Determines the path of the trace log for the SSM tool environment.
        /// </summary>
        /// <remarks>The method determines the %ProgramData%\torneTec\InstallationManager directory (Windows machine) and creates it if it does not exist.</remarks>
        /// <returns>The path of the trace log.</returns>
        private string DetermineTraceLogPath()
        {
            // Under CommonApplicationData, shared by all users of the machine.
            string programDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            DirectoryInfo commonDSDirInfo = new DirectoryInfo(programDataDir);
            // CreateSubdirectory does nothing if the folder already exists, so repeated runs don't
            // fail here.
            commonDSDirInfo = commonDSDirInfo.CreateSubdirectory("torneTec");

            commonDSDirInfo = commonDSDirInfo.CreateSubdirectory("InstallationManager");

            string processName = Process.GetCurrentProcess().ProcessName;
            // The process name is in the file name, so each executable writes its own log; e.g. a
            // process "Setup" writes torneTec_InstallationManagerLog_Setup.txt.
            string traceLogPath = Path.Combine(commonDSDirInfo.FullName, @"torneTec_InstallationManagerLog_" + processName + ".txt");
            return traceLogPath;
        }


        #endregion

        /// <summary>
        /// Singleton pattern implementation for the torneTec.SessionManager.Interfaces.ILogging interface.
        /// </summary>
        public static torneTec.SessionManagerInterfaces.ILogging Instance
        {
            get
            {
                // Lazy creation under a lock, so two threads first hitting this at the same time
                // get the same instance.
                lock (instanceLock)
                {
                    return instance ?? (instance = new LogItemServer());
                }
            }
        }

        /// <summary>
        /// Optional additional log file target path.
        /// </summary>
        public string AdditionalLogFilePath
        {
            get { return additionalLogFilePath; }
            set { additionalLogFilePath = value; }
        }

        /// <summary>
        /// Optional additional log text box target.
        /// </summary>
        public System.Windows.Forms.TextBox AdditionalLogTextBox
        {
            get { return additionalLogTextBox; }
            set { additionalLogTextBox = value; }
        }

        /// <summary>
        /// Path of the log file.
        /// </summary>
        private string logFilePath;

        /// <summary>
        /// Optional additional path where a log file will be written.
        /// </summary>
        private string additionalLogFilePath;

        /// <summary>
        /// Optional text box where log information can be written in addition.
        /// </summary>
        private System.Windows.Forms.TextBox additionalLogTextBox;

        /// <summary>
        /// Generates a sequence of xml tags with general information about the process and time where the file this content is written in was created.
        /// </summary>
        /// <returns>general information about the process and time where the file this content is written in was created.</returns>
        private string GenerateLogFileInfo()
        {
            // Any failure, such as MainModule being unreadable, yields a fixed header line instead
            // of stopping logging.
            try
            {
                StringBuilder builder = new StringBuilder();
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Null if the assembly has no file version attribute; .Version then throws and the
                // fallback header is used.
                AssemblyFileVersionAttribute assemblyFileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();



                Process currentProc = Process.GetCurrentProcess();
                string mainModulePath = currentProc.MainModule.FileName;
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(mainModulePath);


                builder.Append("<LogFileInfo>");

                DateTime traceDate = DateTime.Now;

                builder.Append("\tDate=\"");
                builder.Append(traceDate.ToString("yyyy-MM-dd"));
                builder.Append("\"");

                builder.Append("\tTime=\"");
                builder.Append(traceDate.ToString("HH:mm:ss"));
                builder.Append("\"");

                builder.Append("\tProcessName=\"");
                builder.Append(currentProc.ProcessName);
                builder.Append("\"");

                builder.Append("\tMainModulePath=\"");
                builder.Append(mainModulePath);
                builder.Append("\"");

                builder.Append("\tMainModuleProductName=\"");
                builder.Append(myFileVersionInfo.ProductName);
                builder.Append("\"");

                builder.Append("\tMainModuleProductVersion=\"");
                builder.Append(myFileVersionInfo.ProductVersion);
                builder.Append("\"");

                builder.Append("\tMainModuleFileVersion=\"");
                builder.Append(myFileVersionInfo.FileVersion);
                builder.Append("\"");

                builder.Append("\tAssemblyName=\"");
                builder.Append(assembly.FullName);
                builder.Append("\"");

                builder.Append("\tAssemblyFileVersion=\"");
                builder.Append(assemblyFileVersion.Version);
                builder.Append("\"");

                // Tab-separated attributes inside one tag, one line, so trimming by </LogItem>
                // never cuts the header.
                builder.Append("\t</LogFileInfo>");
                builder.Append(Environment.NewLine);

                return builder.ToString();



            }
            catch (Exception)
            {
                // Fallback header keeps the same tag shape so the file layout stays the same.
                return "<LogFileInfo>\tAn error occurred when creating log file information.\t</LogFileInfo>" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Enabled by default; when false, WriteToLogGeneric writes nothing to any target.
        /// </summary>
        private bool enabled = true;

        /// <summary>
        /// Enable or disable written log items.
        /// </summary>
        bool ILogging.Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Writes a log entry in error format.
        /// </summary>
        /// <param name="message">This string will be written in the log file.</param>
        void ILogging.LogError(string message)
        {
            // Error items carry no exception and no user response.
            WriteToLogGeneric(message, true, null, string.Empty);
        }

        /// <summary>
        /// error chooses Error or Info; ex text is added when not null.
        /// </summary>
        void ILogging.LogException(bool error, string message, Exception ex)
        {
            WriteToLogGeneric(message, error, ex, string.Empty);
        }
        string ILogging.LogFilePath
        {
            get
            {
                return logFilePath;
            }
        }

        /// <summary>
        /// Writes a log entry in info format.
        /// </summary>
        /// <param name="message">This string will be written in the log file.</param>
        void ILogging.LogInfo(string message)
        {
            // Info items carry no exception and no user response.
            WriteToLogGeneric(message, false, null, string.Empty);
        }

        /// <summary>
        /// The user response is written only when not null or empty.
        /// </summary>
        void ILogging.LogUserResponse(string message, bool error, string userResponse)
        {
            WriteToLogGeneric(message, error, null, userResponse);
        }




        /// <summary>
        /// Writes to log generic.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="error">if set to <c>true</c> [error].</param>
        /// <param name="ex">The ex.</param>
        /// <param name="userResponse"></param>
        private void WriteToLogGeneric(string message, bool error, Exception ex, string userResponse)
        {
            try
            {
                if (enabled)
                {
                    // Checked on each write, so a deleted log is recreated with a new header.
                    FileInfo logFile = new FileInfo(logFilePath);

                    // add file info line
                    if (!logFile.Exists)
                    {
                        File.WriteAllText(logFile.FullName, GenerateLogFileInfo(), Encoding.UTF8);
                        // refresh to really get it
                        logFile.Refresh();
                    }

                    // reduce log file file size if necessary
                    if (logFile.Length > MaxLogFileSize)
                    {
                        try
                        {
                            string logText = File.ReadAllText(logFile.FullName, Encoding.UTF8);

                            MatchCollection logItemEnds = Regex.Matches(logText, "</LogItem>");

                            // Number of oldest items to drop; e.g. 1,200 closing tags leaves 700
                            // to drop and keeps the newest 500. At 500 items or fewer nothing is
                            // trimmed, even when the file is still large.
                            int numOfLogItemsToRemove = Math.Max(0, logItemEnds.Count - LogItemServer.MinRemainingLogItems);

                            if (numOfLogItemsToRemove > 0)
                            {
                                // End of the last dropped item; everything before it, including
                                // the old header, is removed.
                                int indexLastLogItem = logItemEnds[numOfLogItemsToRemove - 1].Index + "</LogItem>".Length;

                                string newLogText = logText.Remove(0, indexLastLogItem);
                                newLogText = newLogText.Trim(new char[] { '\n', '\r', ' ' });
                                newLogText += Environment.NewLine;

                                // A new header is put in front because the old one was removed
                                // with the dropped items.
                                newLogText = GenerateLogFileInfo() + newLogText;

                                // write back to file
                                File.WriteAllText(logFile.FullName, newLogText, Encoding.UTF8);
                                // refresh to really get it
                                logFile.Refresh();
                            }
                        }
                        catch (Exception)
                        {
                            // cannot reduce log file size -> not initialized correctly or is read-only or is locked
                        }
                    }




                    // Each item is one line unless an exception adds lines; trimming relies on the
                    // closing </LogItem> tag.
                    StringBuilder builder = new StringBuilder();

                    builder.Append("<LogItem>");

                    builder.Append(" Type=");
                    builder.Append(error ? "\"Error\"" : "\"Info\"");

                    DateTime traceDate = DateTime.Now;

                    builder.Append("\tDate=\"");
                    builder.Append(traceDate.ToString("yyyy-MM-dd"));
                    builder.Append("\"");

                    builder.Append("\tTime=\"");
                    builder.Append(traceDate.ToString("HH:mm:ss"));
                    builder.Append("\"");

                    builder.Append("\tProcID=\"");
                    builder.Append(Process.GetCurrentProcess().Id);
                    builder.Append("\"");

                    builder.Append("\tMessage=\"");
                    // The message is written as is, so quotes or tags in it are not escaped.
                    builder.Append(message);
                    builder.Append("\"");
                    if (!string.IsNullOrEmpty(userResponse))
                    {
                        builder.Append("\tUserResponse=\"");
                        builder.Append(userResponse);
                        builder.Append("\"");
                    }

                    if (ex != null)
                    {
                        builder.Append(Environment.NewLine);
                        builder.Append(ex);
                        builder.Append(Environment.NewLine);
                    }

                    builder.Append(" </LogItem>");
                    builder.Append(Environment.NewLine);

                    // new UTF8Encoding() writes no byte-order mark, so appended items don't add
                    // BOMs mid-file.
                    UTF8Encoding utf8Encoder = new UTF8Encoding();
                    byte[] bytes = utf8Encoder.GetBytes(builder.ToString());

                    // Opened and closed on every item, so the file isn't held open between writes.
                    using (FileStream stream = new FileStream(logFile.FullName, FileMode.Append, FileAccess.Write))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }

                    // additional log file target
                    if (!String.IsNullOrEmpty(AdditionalLogFilePath))
                    {
                        FileInfo additionalLogFile = new FileInfo(AdditionalLogFilePath);
                        // add file info line
                        if (!additionalLogFile.Exists)
                        {
                            File.WriteAllText(additionalLogFile.FullName, GenerateLogFileInfo(), Encoding.UTF8);
                            // refresh to really get it
                            additionalLogFile.Refresh();
                        }
                        // Re-checked after Refresh, so if creating the file failed nothing is
                        // appended.
                        if (additionalLogFile.Exists)
                        {
                            using (FileStream stream = new FileStream(AdditionalLogFilePath, FileMode.Append, FileAccess.Write))
                            {
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }

                    }

                    // additional log textbox target
                    if (AdditionalLogTextBox != null)
                    {
                        // Set directly from the calling thread; a call from a thread other than
                        // the text box owner throws and is swallowed by the outer catch.
                        AdditionalLogTextBox.Text += builder.ToString();
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// The log items
        /// </summary>
        IEnumerable<ILogItem> ILogging.LogItems
        {
            // Always empty; items are only written to the file, never held in memory.
            get
            {
                List<ILogItem> returnItems = new List<ILogItem>();

                return returnItems;
            }
        }

        /// <summary>
        /// Saves the log to a xml file.
        /// </summary>
        /// <param name="path">The path where the log file will be saved.</param>
        /// <returns>
        /// true if the log file has been copied.
        /// </returns>
        bool ILogging.SaveAs(string path)
        {
            try
            {
                FileInfo tmpFile = new FileInfo(logFilePath);
                // CopyTo without overwrite throws if path already exists, so false is returned and
                // the error is logged.
                tmpFile.CopyTo(path);
                return true;
            }
            catch (Exception ex)
            {
                WriteToLogGeneric("Error at method torneTec.SessionManager.Logging.LogItemServer.SaveAs.", true, ex, string.Empty);
            }

            return false;
        }

        /// <summary>
        /// Always false; there is nothing to save because every item is already on disk.
        /// </summary>
        bool ILogging.Save()
        {
            return false;
        }
    }
}
