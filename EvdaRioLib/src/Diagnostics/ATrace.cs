/*
 * Buffers log messages from any thread in a queue and has one background thread write them to the
 * trace, to subscribed listeners and to a daily log file. StartUp must run first: it sets the log
 * directory, file prefix and queue, then starts LogThread, which opens the file and drains the
 * queue. Each public Write, WriteLine and ErrorLine overload formats its text and calls
 * EnqueueLog, which filters by level and either queues the item or, with no log thread, writes it
 * at once. Shutdown stops the thread only after the remaining items are written and the file is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

using EvdaRioLib.Util;


namespace EvdaRioLib.Diagnostics
{
    public static class ATrace
    {
        #region CONST

        private const string TAG = "ATrace";

        private const string LINE = "\r\n";

        /// <summary>
        /// Milliseconds LogThread sleeps when the queue is empty, so a message can wait up to this
        /// long before it is written.
        /// </summary>
        private const int IDLE_TIME = 300;

        private const string SEPARATOR = "=======================================================================================================================";

        #endregion


        #region MEMBER

        /// <summary>
        /// Time the current file was opened; WriteLog compares its Day with each item's Day to
        /// start a new file, e.g. an item stamped on the 6th after a file opened on the 5th.
        /// </summary>
        private static DateTime m_LastTime;

        /// <summary>
        /// Shared by all callers and the log thread and locked on itself; it stays null until
        /// StartUp creates it.
        /// </summary>
        private static Queue<LogItem> m_Queue = null;

        private static Thread m_LogThread = null;

        /// <summary>
        /// Set true by StartUp before the log thread starts and cleared by Shutdown; the thread
        /// drains the queue and exits once it is false.
        /// </summary>
        private static bool m_isAlive = false;

        /// <summary>
        /// Log directory, resolved against the directory of the assembly passed to StartUp.
        /// </summary>
        private static string m_strLogPath = string.Empty;

        /// <summary>
        /// File name prefix taken from that assembly's file name without extension.
        /// </summary>
        private static string m_strLogFilePrefix = string.Empty;

        /// <summary>
        /// Null while no file is open, in which case WriteLog skips file output but still traces
        /// and notifies listeners.
        /// </summary>
        private static StreamWriter m_Writer = null;

        /// <summary>
        /// Completion callback for listener calls, created once on first use and then reused.
        /// </summary>
        private static AsyncCallback m_fnEndOutputLog = null;

        /// <summary>
        /// Threshold: items with a level above it are dropped, so the default of 3 keeps levels 0
        /// to 3.
        /// </summary>
        private static int m_nLevel = 3;

        #endregion


        public delegate void OutputLogEventHandler(string msg);

        public static event OutputLogEventHandler OutputLog;

        public static int Level
        {
            get { return m_nLevel; }
            set { m_nLevel = value; }
        }


        #region METHOD

        /// <summary>
        /// The file is opened by the log thread, not here; a relative path ends up under the
        /// assembly's directory.
        /// </summary>
        public static void StartUp(Assembly assembly, string path)
        {
            m_LastTime = DateTime.Now;
            m_strLogPath = Path.Combine(Path.GetDirectoryName(assembly.Location), path);
            m_strLogFilePrefix = Path.GetFileNameWithoutExtension(assembly.Location);
            m_Queue = new Queue<LogItem>();
            m_isAlive = true;

            m_LogThread = new Thread(new ThreadStart(LogThread));
            m_LogThread.Start();
        }

        /// <summary>
        /// Clearing the flag lets LogThread leave its loop, and Join waits until the queue is
        /// drained and the file closed. With the thread reference cleared afterwards, later
        /// messages go straight to WriteLog, and only to the trace and listeners.
        /// </summary>
        public static void Shutdown()
        {
            if (m_LogThread != null)
            {
                m_isAlive = false;
                m_LogThread.Join();
            }
            m_LogThread = null;
        }

        /// <summary>
        /// WriteLine adds a line break after the message; the Write overloads below do not.
        /// </summary>
        public static void WriteLine(string tag, int level, string msg)
        {
            EnqueueLog(tag, level, null, msg, true);
        }

        public static void WriteLine(string tag, int level, string format, object arg1)
        {
            // Formatting runs on the caller's thread and before the level check, so it happens
            // even for messages that are then dropped.
            WriteLine(tag, level, string.Format(format, arg1));
        }

        public static void WriteLine(string tag, int level, string format, object arg1, object arg2)
        {
            WriteLine(tag, level, string.Format(format, arg1, arg2));
        }

        public static void WriteLine(string tag, int level, string format, object arg1, object arg2, object arg3)
        {
            WriteLine(tag, level, string.Format(format, arg1, arg2, arg3));
        }

        public static void WriteLine(string tag, int level, string format, params object[] args)
        {
            WriteLine(tag, level, string.Format(format, args));
        }

        public static void Write(string tag, int level, string msg)
        {
            EnqueueLog(tag, level, null, msg, false);
        }

        public static void Write(string tag, int level, string format, object arg1)
        {
            Write(tag, level, string.Format(format, arg1));
        }

        public static void Write(string tag, int level, string format, object arg1, object arg2)
        {
            Write(tag, level, string.Format(format, arg1, arg2));
        }

        public static void Write(string tag, int level, string format, object arg1, object arg2, object arg3)
        {
            Write(tag, level, string.Format(format, arg1, arg2, arg3));
        }

        public static void Write(string tag, int level, string format, params object[] args)
        {
            Write(tag, level, string.Format(format, args));
        }

        /// <summary>
        /// Errors use level 0, so they are dropped only if Level is set below zero.
        /// </summary>
        public static void ErrorLine(string tag, string msg)
        {
            EnqueueLog(tag, 0, null, msg, true);
        }

        public static void ErrorLine(string tag, string format, object arg1)
        {
            ErrorLine(tag, string.Format(format, arg1));
        }

        public static void ErrorLine(string tag, string format, object arg1, object arg2)
        {
            ErrorLine(tag, string.Format(format, arg1, arg2));
        }

        public static void ErrorLine(string tag, string format, object arg1, object arg2, object arg3)
        {
            ErrorLine(tag, string.Format(format, arg1, arg2, arg3));
        }

        public static void ErrorLine(string tag, string format, params object[] args)
        {
            ErrorLine(tag, string.Format(format, args));
        }

        /// <summary>
        /// The exception's message and stack trace are written on lines after the text.
        /// </summary>
        public static void ErrorLine(string tag, Exception e, string msg)
        {
            EnqueueLog(tag, 0, e, msg, true);
        }

        public static void ErrorLine(string tag, Exception e, string format, object arg1)
        {
            ErrorLine(tag, e, string.Format(format, arg1));
        }

        public static void ErrorLine(string tag, Exception e, string format, object arg1, object arg2)
        {
            ErrorLine(tag, e, string.Format(format, arg1, arg2));
        }

        public static void ErrorLine(string tag, Exception e, string format, object arg1, object arg2, object arg3)
        {
            ErrorLine(tag, e, string.Format(format, arg1, arg2, arg3));
        }

        public static void ErrorLine(string tag, Exception e, string format, params object[] args)
        {
            ErrorLine(tag, e, string.Format(format, args));
        }

        /// <summary>
        /// Before StartUp the queue is still null, and the direct branch below avoids locking it;
        /// that branch writes on the caller's thread.
        /// </summary>
        private static void EnqueueLog(string tag, int level, Exception e, string msg, bool isLine)
        {
            if (level > m_nLevel)
            {
                return;
            }

            LogItem item = new LogItem(tag, e, msg, isLine);

            //! 로그 스레드가 없으면 바로 출력
            if (m_LogThread == null)
            {
                WriteLog(item);
                return;
            }

            lock (m_Queue)
            {
                m_Queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Names the file prefix_yyyyMMdd.log after the current day and writes a start banner with
        /// the version of the assembly that holds ATrace. Returns false on any failure, leaving
        /// m_LastTime unchanged.
        /// </summary>
        private static bool OpenLogFile()
        {
            DateTime now = DateTime.Now;
            string strFile = Path.Combine(m_strLogPath,
                    string.Format("{0}_{1}.log", m_strLogFilePrefix, now.ToString("yyyyMMdd")));
            DirectoryInfo dirInfo = new DirectoryInfo(m_strLogPath);
            FileInfo fileInfo = new FileInfo(strFile);

            try
            {
                // A directory failure is only traced; opening the stream then fails and the outer
                // catch returns false.
                try
                {
                    if (!dirInfo.Exists)
                    {
                        Directory.CreateDirectory(m_strLogPath);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("{0} {1} ERROR. ATrace.OpenLogFile() - Failed to create directory\r\n{2}\r\n{3}",
                            DateTime.Now.ToString("HH:mm:ss.fff"), TAG, ex.Message, ex.StackTrace));
                }

                if (fileInfo.Exists)
                {
                    m_Writer = new StreamWriter(new FileStream(strFile, FileMode.Append), Encoding.UTF8);
                }
                else
                {
                    m_Writer = new StreamWriter(new FileStream(strFile, FileMode.Create), Encoding.UTF8);
                }

                m_Writer.WriteLine();
                m_Writer.WriteLine(SEPARATOR);
                m_Writer.WriteLine(string.Format("+++ Start Log [{0}] [{1}] +++",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), AssemUtil.GetVersion()));
                m_Writer.WriteLine(SEPARATOR);
                m_Writer.Flush();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0} {1} ERROR. ATrace.OpenLogFile()\r\n{2}\r\n{3}",
                        DateTime.Now.ToString("HH:mm:ss.fff"), TAG, ex.Message, ex.StackTrace));
                return false;
            }

            // Set only after a successful open, so the rollover check counts from this file.
            m_LastTime = now;
            return true;
        }

        /// <summary>
        /// Writes an end banner and closes the writer; m_Writer is cleared even when closing
        /// throws, so file output stops.
        /// </summary>
        private static void CloseLogFile()
        {
            if (m_Writer == null)
            {
                return;
            }

            try
            {
                m_Writer.WriteLine(SEPARATOR);
                m_Writer.WriteLine(string.Format("+++ End Log [{0}] [{1}] +++",
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), AssemUtil.GetVersion()));
                m_Writer.WriteLine(SEPARATOR);
                m_Writer.Flush();
                m_Writer.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0} {1} ERROR. ATrace.CloseLogFile() - [{2}]\r\n{3}",
                        DateTime.Now.ToString("HH:mm:ss.fff"), TAG, ex.Message, ex.StackTrace));
            }

            m_Writer = null;
        }

        /// <summary>
        /// Builds "HH:mm:ss.fff [tag] message" from the item's own time, plus exception details
        /// when present, and sends it to the trace, each listener and the open file in that order.
        /// </summary>
        private static void WriteLog(LogItem item)
        {
            string strLog = string.Empty;

            if (item.Exception == null)
            {
                strLog = string.Format("{0} [{1}] {2}{3}",
                        item.Time.ToString("HH:mm:ss.fff"), item.Tag, item.Message, item.IsLine ? LINE : "");
            }
            else
            {
                strLog = string.Format("{0} [{1}] {2}\r\n{3}\r\n{4}{5}",
                        item.Time.ToString("HH:mm:ss.fff"), item.Tag, item.Message,
                        item.Exception.Message, item.Exception.StackTrace, item.IsLine ? LINE : "");
            }

            Trace.Write(strLog);

            // A local copy keeps the list fixed if a listener unsubscribes between the null check
            // and the loop.
            OutputLogEventHandler outputLog = OutputLog;
            if (outputLog != null)
            {
                if (m_fnEndOutputLog == null)
                {
                    m_fnEndOutputLog = new AsyncCallback(EndOutputLog);
                }
                // Listeners run asynchronously on pool threads, so a slow handler does not hold up
                // the log thread. BeginInvoke takes a single handler, so each gets its own call.
                foreach (OutputLogEventHandler handler in outputLog.GetInvocationList())
                {
                    // The handler itself is the async state, so EndOutputLog can call EndInvoke on
                    // the same delegate.
                    handler.BeginInvoke(strLog, m_fnEndOutputLog, handler);
                }
            }

            if (m_Writer != null)
            {
                //! 날짜가 바뀌면 새 파일
                if (m_LastTime.Day != item.Time.Day)
                {
                    // If the new file cannot be opened, m_Writer stays null, this item is not
                    // written to a file, and no later item reopens one.
                    CloseLogFile();
                    if (!OpenLogFile())
                    {
                        return;
                    }
                }

                try
                {
                    m_Writer.Write(strLog);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("{0} {1} ERROR. ATrace.OutputLog({2})\r\n{3}\r\n{4}",
                            DateTime.Now.ToString("HH:mm:ss.fff"), TAG, item.ToString(), ex.Message, ex.StackTrace));
                    // After a failed write the file is closed and, since reopening happens only
                    // while m_Writer is set, file output stays off.
                    CloseLogFile();
                }
            }
        }

        private static void EndOutputLog(IAsyncResult ar)
        {
            // A listener that fails, e.g. a view closed meanwhile, is only traced: an exception
            // left on a pool thread would end the process.
            try
            {
                ((OutputLogEventHandler)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0} {1} ERROR. ATrace.EndOutputLog()\r\n{2}\r\n{3}",
                        DateTime.Now.ToString("HH:mm:ss.fff"), TAG, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// If the first open fails, the thread still runs without a file, and messages go only to
        /// the trace and to listeners.
        /// </summary>
        private static void LogThread()
        {
            LogItem item = null;

            // A failed open may leave a writer half set up; closing it clears m_Writer so WriteLog
            // skips the file.
            if (!OpenLogFile())
            {
                CloseLogFile();
            }

            // One item is written per pass, and the thread sleeps only when the queue is empty, so
            // a backlog is written without pauses.
            while (m_isAlive)
            {
                if (m_Queue.Count > 0)
                {
                    lock (m_Queue)
                    {
                        item = m_Queue.Dequeue();
                    }
                    WriteLog(item);
                }
                else
                {
                    Thread.Sleep(IDLE_TIME);
                }
            }

            //! 남은 로그 출력
            while (m_Queue.Count > 0)
            {
                lock (m_Queue)
                {
                    item = m_Queue.Dequeue();
                }
                WriteLog(item);
            }

            // Closing after the drain puts the end banner after the last message.
            CloseLogFile();
        }

        #endregion


        /// <summary>
        /// One queued message; its time is taken when it is created, so the written stamp and the
        /// day rollover follow the call time, not the write time.
        /// </summary>
        private class LogItem
        {
            private DateTime m_Time;

            private string m_strTag;

            private Exception m_Exception;

            private string m_strMsg;

            private bool m_isLine;

            public LogItem(string tag, Exception e, string msg, bool line)
            {
                m_Time = DateTime.Now;
                m_strTag = tag;
                m_Exception = e;
                m_strMsg = msg;
                m_isLine = line;
            }

            public DateTime Time
            {
                get { return m_Time; }
            }

            public string Tag
            {
                get { return m_strTag; }
            }

            public Exception Exception
            {
                get { return m_Exception; }
            }

            public string Message
            {
                get { return m_strMsg; }
            }

            public bool IsLine
            {
                get { return m_isLine; }
            }

            /// <summary>
            /// Used only in the trace message when writing to the file fails.
            /// </summary>
            public override string ToString()
            {
                return string.Format("[{0}], [{1}], [{2}], [{3}], [{4}]",
                        m_Time.ToString("HH:mm:ss.fff"),
                        m_strTag,
                        m_Exception == null ? "" : m_Exception.Message,
                        m_strMsg,
                        m_isLine ? "TRUE" : "FALSE");
            }
        }
    }
}
