using System;

namespace EvdaRioLib.Arguments
{
    /// <summary>
    /// Result starts as false, which is what the host gets if a handler leaves it unset.
    /// </summary>
    public class ResultEventArgs : EventArgs
    {
        private bool m_Result;

        public ResultEventArgs()
        {
            m_Result = false;
        }

        public bool Result
        {
            get { return m_Result; }
            set { m_Result = value; }
        }
    }
}
