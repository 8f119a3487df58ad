using System;
using System.IO;
using System.Text;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Util;

namespace EvdaRioLib
{
    /// <summary>
    /// Records received data in a list file, one line per text, in the folder given by Path. Each
    /// Start opens a new file named after its start time, e.g. 20240105_093000.txt.
    /// </summary>
    public class ListManager : IDisposable
    {
        #region Constants

        private const string TAG = "ListManager";

        private const int INFO = 3;

        #endregion Constants

        #region Fields

        private string m_strPath;

        private StreamWriter m_Writer;

        #endregion Fields

        #region Constructors

        public ListManager()
        {
            m_strPath = string.Empty;
            m_Writer = null;

            ATrace.WriteLine(TAG, INFO, "INFO. $ListManager()");
        }

        #endregion Constructors

        #region Properties

        public string Path
        {
            get { return m_strPath; }
            set { m_strPath = value; }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// A list already open is closed first. False when the folder or the file can't be made.
        /// </summary>
        public bool Start()
        {
            Stop();

            string file = System.IO.Path.Combine(m_strPath, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");

            lock (this)
            {
                try
                {
                    Directory.CreateDirectory(m_strPath);
                    m_Writer = new StreamWriter(file, true, new UTF8Encoding(false));
                }
                catch (Exception e)
                {
                    ATrace.ErrorLine(TAG, e, "ERROR. Start() - Failed to open list [{0}]", file);
                    return false;
                }
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Start() - [{0}]", file);
            return true;
        }

        /// <summary>
        /// Does nothing while no list is open.
        /// </summary>
        public void Write(string data)
        {
            lock (this)
            {
                if (m_Writer == null)
                    return;

                try
                {
                    m_Writer.WriteLine(data);
                    m_Writer.Flush();
                }
                catch (Exception e)
                {
                    ATrace.ErrorLine(TAG, e, "ERROR. Write() - Failed to write list");
                }
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (m_Writer == null)
                    return;

                m_Writer.Close();
                m_Writer = null;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. Stop()");
        }

        /// <summary>
        /// Closes the open list and deletes the whole list folder.
        /// </summary>
        public void Delete()
        {
            Stop();
            FileUtil.DeleteDirectory(m_strPath);

            ATrace.WriteLine(TAG, INFO, "INFO. Delete() - [{0}]", m_strPath);
        }

        public void Dispose()
        {
            Stop();
        }

        #endregion Public methods
    }
}
