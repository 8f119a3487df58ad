using System;
using System.Text;

namespace EvdaRioLib.Util
{
    public class StringUtil
    {
        #region Public methods

        /// <summary>
        /// Makes control characters readable for the trace: CR and LF become \r and \n, any other
        /// character under 0x20 becomes \xHH. A null text gives an empty string.
        /// </summary>
        public static string GetDebug(string text)
        {
            StringBuilder result = new StringBuilder();

            if (text == null)
                return string.Empty;

            foreach (char c in text)
            {
                if (c == '\r')
                    result.Append("\\r");
                else if (c == '\n')
                    result.Append("\\n");
                else if (c < 0x20)
                    result.AppendFormat("\\x{0:X02}", (int)c);
                else
                    result.Append(c);
            }

            return result.ToString();
        }

        public static string GetDump(byte[] data)
        {
            if (data == null)
                return string.Empty;

            return GetDump(data, 0, data.Length);
        }

        /// <summary>
        /// Two uppercase hex digits per byte, separated by spaces, e.g. {0x0A, 0xFF} gives
        /// "0A FF".
        /// </summary>
        public static string GetDump(byte[] data, int offset, int length)
        {
            StringBuilder result = new StringBuilder();

            for (int i = offset; i < (offset + length); i++)
            {
                if (i > offset)
                    result.Append(' ');

                result.AppendFormat("{0:X02}", data[i]);
            }

            return result.ToString();
        }

        #endregion // Public methods
    }
}
