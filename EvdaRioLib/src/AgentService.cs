/*
 * Turns the host's service calls into public events. Create hands this object to a HostManager and
 * runs that manager's Listen method on its own thread. Each IHostService method then raises the
 * matching event with a fresh argument object and returns whatever the handlers wrote into it.
 * With no subscriber, a call falls back to Disconnected, an empty string or false. Destroy asks
 * the host to stop only while the listen thread is still running, then waits for that thread to
 * end.
 */
using System;
using System.Threading;
using EvdaRioLib.Arguments;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Interface.Host;

namespace EvdaRioLib
{
    public class AgentService : IHostService
    {
        #region Constants

        private const string TAG = "AgentService";

        private const int INFO = 3;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Created by Create; Destroy calls Stop on it only while the listen thread is alive.
        /// </summary>
        private HostManager m_Host;

        /// <summary>
        /// Runs m_Host.Listen; while it is null, Destroy knows there is nothing to stop.
        /// </summary>
        private Thread m_SvcThread;

        #endregion

        #region Events

        /// <summary>
        /// Subscribers answer by setting State on the shared argument. The value left after all
        /// handlers have run is returned, so with several subscribers the last write wins.
        /// </summary>
        public event EventHandler<CheckStateEventArgs> CheckState;

        public event EventHandler<CheckStateEventArgs> Connect;

        public event EventHandler<CheckStateEventArgs> Disconnect;

        /// <summary>
        /// A handler supplies text through Data; without one, ReadData returns an empty string.
        /// </summary>
        public event EventHandler<ReadDataEventArgs> ReadData;

        /// <summary>
        /// The list events report success through Result, which stays false unless a handler sets
        /// it.
        /// </summary>
        public event EventHandler<ResultEventArgs> StartList;

        public event EventHandler<ResultEventArgs> StopList;

        public event EventHandler<ResultEventArgs> DeleteList;

        #endregion Events

        #region Constructors

        public AgentService()
        {
            m_Host = null;
            m_SvcThread = null;

            ATrace.WriteLine(TAG, INFO, "INFO. $AgentService()");
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Always returns true; a failure while building the manager or starting the thread
        /// surfaces as an exception instead.
        /// </summary>
        public bool Create(int port)
        {
            m_Host = new HostManager(this, port);
            m_SvcThread = new Thread(m_Host.Listen);
            m_SvcThread.Start();

            ATrace.WriteLine(TAG, INFO, "INFO. Create({0})", port);
            return true;
        }

        public void Destroy()
        {
            // Destroy before Create has nothing to stop and returns quietly.
            if (m_SvcThread == null)
                return;

            // Stop is only sent to a running host. Join then blocks until Listen has returned,
            // which is immediate for a thread that already finished.
            if (m_SvcThread.IsAlive)
                m_Host.Stop();

            m_SvcThread.Join();

            ATrace.WriteLine(TAG, INFO, "INFO. Destroy()");
        }

        #endregion Public methods

        #region IHostService implementation

        ConnectState IHostService.CheckState()
        {
            // Disconnected is the answer when nobody subscribed. A handler that leaves State
            // untouched yields the same value through the argument's default.
            var result = ConnectState.Disconnected;

            if (CheckState != null)
            {
                var e = new CheckStateEventArgs();
                CheckState(this, e);

                result = e.State;
            }

            return result;
        }

        ConnectState IHostService.Connect()
        {
            var result = ConnectState.Disconnected;

            if (Connect != null)
            {
                var e = new CheckStateEventArgs();
                Connect(this, e);

                result = e.State;
            }

            return result;
        }

        ConnectState IHostService.Disconnect()
        {
            var result = ConnectState.Disconnected;

            if (Disconnect != null)
            {
                var e = new CheckStateEventArgs();
                Disconnect(this, e);

                result = e.State;
            }

            return result;
        }

        string IHostService.ReadData()
        {
            string result = string.Empty;

            if (ReadData != null)
            {
                var e = new ReadDataEventArgs();
                ReadData(this, e);

                result = e.Data;
            }

            return result;
        }

        bool IHostService.StartList()
        {
            // False when no handler is attached; StopList and DeleteList follow the same pattern.
            bool result = false;

            if (StartList != null)
            {
                var e = new ResultEventArgs();
                StartList(this, e);

                result = e.Result;
            }

            return result;
        }

        bool IHostService.StopList()
        {
            bool result = false;

            if (StopList != null)
            {
                var e = new ResultEventArgs();
                StopList(this, e);

                result = e.Result;
            }

            return result;
        }

        bool IHostService.DeleteList()
        {
            bool result = false;

            if (DeleteList != null)
            {
                var e = new ResultEventArgs();
                DeleteList(this, e);

                result = e.Result;
            }

            return result;
        }

        #endregion IHostService implementation
    }
}
