using System;
using EvdaRioLib.Arguments;

namespace EvdaRioLib.Interface.Device
{
    /// <summary>
    /// Base of the reader transports. A device reports its link through ConnectStateChanged and
    /// hands each text it receives up through ReadData.
    /// </summary>
    internal abstract class Device
    {
        #region Constants

        /// <summary>
        /// Bytes taken by one serial read.
        /// </summary>
        protected const int MAX_BUFFER = 4096;

        /// <summary>
        /// The C0 control bytes 0x00-0x1F, turned into spaces before received data is decoded.
        /// </summary>
        protected static readonly byte[] CONTROLCHARS =
        {
            0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F,
            0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F
        };

        #endregion Constants

        #region Events

        public event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        public event EventHandler<ReadDataEventArgs> ReadData;

        #endregion Events

        #region Public methods

        public abstract void Close();

        public abstract void Write(string data);

        #endregion Public methods

        #region Protected methods

        protected void OnConnectStateChanged(ConnectState state)
        {
            OnConnectStateChanged(new ConnectStateChangedEventArgs(state));
        }

        protected void OnConnectStateChanged(ConnectState state, string error)
        {
            OnConnectStateChanged(new ConnectStateChangedEventArgs(state, error));
        }

        /// <summary>
        /// Raises ReadData with one decoded text frame received from the device.
        /// </summary>
        protected void PushReadData(string data)
        {
            var handler = ReadData;
            if (handler == null)
                return;

            var e = new ReadDataEventArgs();
            e.Data = data;
            handler(this, e);
        }

        #endregion Protected methods

        #region Private methods

        private void OnConnectStateChanged(ConnectStateChangedEventArgs e)
        {
            var handler = ConnectStateChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion Private methods
    }
}
