/*
 * Manages one active reader connection at a time. ConnectSerial and ConnectNetwork build a device,
 * attach it (closing any earlier one and subscribing to its events), then start it. Device events
 * pass through handlers that drop anything not from the current device. State changes update State
 * and are raised again. Received text is appended to a locked buffer, DataReceived fires, and Read
 * drains the buffer.
 */
using System;
using System.Text;
using EvdaRioLib.Arguments;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Interface.Device;

namespace EvdaRioLib
{
    /// <summary>
    /// Holds the one reader device in use. It keeps the state the device last reported and
    /// collects the text it pushes until Read takes it.
    /// </summary>
    public class DeviceManager
    {
        #region Constants

        private const string TAG = "DeviceManager";

        private const int INFO = 3;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Null while nothing is attached. Only Attach sets it and only Close clears it, and the
        /// event handlers compare each sender against it.
        /// </summary>
        private Device m_Device;

        private ConnectState m_State;

        /// <summary>
        /// Shared between the device's threads in Device_ReadData and callers of Read, so every
        /// access takes a lock on this builder.
        /// </summary>
        private StringBuilder m_Buffer;

        #endregion Fields

        #region Events

        public event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        public event EventHandler DataReceived;

        #endregion Events

        #region Constructors

        public DeviceManager()
        {
            m_Device = null;
            m_State = ConnectState.Disconnected;
            m_Buffer = new StringBuilder();

            ATrace.WriteLine(TAG, INFO, "INFO. $DeviceManager()");
        }

        #endregion Constructors

        #region Properties

        public ConnectState State
        {
            get { return m_State; }
        }

        #endregion Properties

        #region Public methods

        public bool ConnectSerial(string portName)
        {
            var device = new SerialDevice();
            // Attaching before Connect means events raised during connecting are already caught.
            // If Connect fails, the new device stays attached until the next Close or connect.
            Attach(device);

            if (!device.Connect(portName))
            {
                ATrace.ErrorLine(TAG, "ERROR. ConnectSerial([{0}]) - Failed to connect device", portName);
                return false;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. ConnectSerial([{0}])", portName);
            return true;
        }

        /// <summary>
        /// True means the attempt started; Connected or Disconnected follows through
        /// ConnectStateChanged.
        /// </summary>
        public bool ConnectNetwork(string addr, int port, string password, bool reconnect)
        {
            var device = new NetworkDevice(reconnect);
            Attach(device);

            if (!device.Connect(addr, port, password))
            {
                ATrace.ErrorLine(TAG, "ERROR. ConnectNetwork([{0}], {1}) - Failed to connect device", addr, port);
                return false;
            }

            ATrace.WriteLine(TAG, INFO, "INFO. ConnectNetwork([{0}], {1})", addr, port);
            return true;
        }

        public void Close()
        {
            Device device = m_Device;
            if (device == null)
                return;

            // The device is let go before it closes: what it reports from its own threads while
            // closing is dropped, since the caller may be waiting for those threads to end.
            m_Device = null;
            device.Close();

            // The device's own Disconnected report is dropped because m_Device is already null, so
            // it is raised here instead. The check prevents a second Disconnected when the state
            // is already Disconnected.
            if (m_State != ConnectState.Disconnected)
                OnConnectStateChanged(new ConnectStateChangedEventArgs(ConnectState.Disconnected));
            ATrace.WriteLine(TAG, INFO, "INFO. Close()");
        }

        /// <summary>
        /// Returns the text received since the last Read and clears it.
        /// </summary>
        public string Read()
        {
            lock (m_Buffer)
            {
                string data = m_Buffer.ToString();
                // Reading and clearing happen under one lock, so text appended between the two
                // steps can't be lost.
                m_Buffer.Length = 0;
                return data;
            }
        }

        #endregion Public methods

        #region Private methods

        private void Attach(Device device)
        {
            // Detaches and closes any earlier device first. Later events from that device still
            // arrive but fail the sender check.
            Close();

            device.ConnectStateChanged += Device_ConnectStateChanged;
            device.ReadData += Device_ReadData;
            m_Device = device;
        }

        private void OnConnectStateChanged(ConnectStateChangedEventArgs e)
        {
            // The state is stored before handlers run, so a handler that reads State sees the new
            // value.
            m_State = e.State;

            var handler = ConnectStateChanged;
            if (handler != null)
                handler(this, e);
        }

        private void Device_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            // Drops reports from devices that were closed or replaced.
            if (sender != m_Device)
                return;

            OnConnectStateChanged(e);
        }

        private void Device_ReadData(object sender, ReadDataEventArgs e)
        {
            if (sender != m_Device)
                return;

            lock (m_Buffer)
            {
                m_Buffer.Append(e.Data);
            }

            // The event carries no text. Handlers call Read, which may return text from several
            // pushes joined together. The event is raised outside the lock, so a Read on another
            // thread isn't blocked while handlers run.
            var handler = DataReceived;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion Private methods
    }
}
