/*
 * Drives a serial port as a Device. Connect opens the port at 115200 baud with UTF-8 and reports
 * Connecting, then Connected; on failure it closes again and returns false. Incoming bytes arrive
 * through the port's DataReceived event. They have control bytes blanked to spaces, are decoded by
 * a stateful UTF-8 decoder and are passed on with PushReadData. Any send or receive failure is
 * reported as Disconnected without closing the port. Close detaches the handler, closes the port
 * and reports Disconnected.
 */
using System;
using System.IO.Ports;
using System.Text;
using EvdaRioLib.Diagnostics;
using EvdaRioLib.Util;

namespace EvdaRioLib.Interface.Device
{
    internal class SerialDevice : Device
    {
        #region Constants

        private const string TAG = "SerialDevice";

        private const int INFO = 3;

        private const int IODUMP = 4;

        #endregion Constants

        #region Fields

        private SerialPort m_Port;

        /// <summary>
        /// Built once, so Close removes the same delegate that Connect added and reconnects do not
        /// stack handlers.
        /// </summary>
        private SerialDataReceivedEventHandler m_fnDataReceived;

        /// <summary>
        /// Keeps the bytes of a character that a read splits until the next read completes it.
        /// </summary>
        private Decoder m_Decoder;

        #endregion Fields

        #region Constructors

        public SerialDevice()
        {
            m_Port = null;
            m_fnDataReceived = new SerialDataReceivedEventHandler(Port_DataReceived);
            m_Decoder = Encoding.UTF8.GetDecoder();
        }

        #endregion Constructors

        #region Public methods

        public bool Connect(string portName)
        {
            OnConnectStateChanged(ConnectState.Connecting);

            try
            {
                m_Port = new SerialPort(portName);
                m_Port.BaudRate = 115200;
                m_Port.Encoding = Encoding.UTF8;
                // If Open throws, Close still detaches this handler and reports Disconnected. A
                // failed Connect therefore goes from Connecting straight to Disconnected and never
                // to Connected.
                m_Port.DataReceived += m_fnDataReceived;
                m_Port.Open();
            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. Connect([{0}]) - Failed to connect serial port", portName);
                Close();
                return false;
            }

            OnConnectStateChanged(ConnectState.Connected);
            ATrace.WriteLine(TAG, INFO, "INFO. Connect([{0}])", portName);

            return true;
        }

        public override void Close()
        {
            // With nothing open, a repeated Close raises no further Disconnected change.
            if (m_Port == null)
                return;

            m_Port.DataReceived -= m_fnDataReceived;

            // Errors from closing are swallowed so that the field is still cleared and
            // Disconnected is still reported.
            try
            {
                m_Port.Close();
            }
            catch(Exception)
            {

            }
            
            m_Port = null;

            OnConnectStateChanged(ConnectState.Disconnected);
            ATrace.WriteLine(TAG, INFO, "INFO. Close()");
        }

        public override void Write(string data)
        {
            // Called before Connect or after Close, m_Port is null and the resulting exception
            // lands in the catch, which reports Disconnected. After a send failure the port itself
            // stays open.
            try
            {
                m_Port.Write(data);
                ATrace.WriteLine(TAG, IODUMP, "SEND. [{0}]", StringUtil.GetDebug(data));

            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. Write([{0}]) - Failed to send data", StringUtil.GetDebug(data));
                OnConnectStateChanged(ConnectState.Disconnected);
            }
        }

        #endregion // Public methods

        #region Event handler

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int nSize = 0;
                byte[] data = new byte[MAX_BUFFER];
                string strData = string.Empty;

                // Reads whatever is buffered, up to MAX_BUFFER bytes; zero bytes means there is
                // nothing to push.
                if ((nSize = m_Port.Read(data, 0, data.Length)) <= 0)
                    return;

                // Only bytes inside the read range are replaced, in place; ReplaceAll returns the
                // same array.
                data = HexUtil.ReplaceAll(data, 0, nSize, CONTROLCHARS, (byte)' ');
                // GetCharCount leaves the decoder state untouched and GetChars then consumes it,
                // so an incomplete trailing sequence is held back. For example, a three-byte
                // character split two and one yields no char on the first read and the whole char
                // on the next.
                char[] chars = new char[m_Decoder.GetCharCount(data, 0, nSize)];
                strData = new string(chars, 0, m_Decoder.GetChars(data, 0, nSize, chars, 0));

                ATrace.WriteLine(TAG, IODUMP, "RECV. [{0}]", StringUtil.GetDebug(strData));
                PushReadData(strData);
            }
            catch (Exception ex)
            {
                // A failed read is reported as Disconnected, but the port and its handler stay in
                // place.
                ATrace.ErrorLine(TAG, ex, "ERROR. Port_DataReceived() - Failed to receive data");
                OnConnectStateChanged(ConnectState.Disconnected);
            }
        }

        #endregion // Event handler
    }
}
