/*
 * Carries a ConnectState from an event handler back to the code that raised the event. It starts
 * as Disconnected, so an argument no handler touched reports no connection, and ToString prints
 * just the state name.
 */
using System;

namespace EvdaRioLib.Arguments
{
    public class CheckStateEventArgs : EventArgs
    {
        private ConnectState m_State;

        public CheckStateEventArgs()
        {
            m_State = ConnectState.Disconnected;
        }

        public ConnectState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public override string ToString()
        {
            return string.Format("{0}", m_State);
        }
    }
}
