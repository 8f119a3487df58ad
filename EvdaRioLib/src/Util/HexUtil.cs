/*
 * Static helpers that convert between hex text and bytes, search one byte array for another and
 * replace byte values in place. Conversion failures are caught and logged, returning null or an
 * empty string. Find and ReplaceAll have no catch, so bad arguments throw to the caller.
 */
using System;
using System.Text;
using EvdaRioLib.Diagnostics;

namespace EvdaRioLib.Util
{
    public class HexUtil
    {
        #region Constants

        private const string TAG = "HexUtil";

        #endregion // Constants

        #region Public methods

        public static byte[] ToArray(string hex)
        {
            byte[] result = null;

            try
            {
                // An odd-length string is padded on the right, so "ABC" becomes "ABC0" and yields
                // 0xAB, 0xC0. A non-hex pair or null input returns null.
                if ((hex.Length % 2) != 0)
                    hex += "0";

                result = new byte[hex.Length / 2];

                for (int i = 0; i < hex.Length; i += 2)
                {
                    result[(i / 2)] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. ToArray([{0}]) - Failed to convert data", hex);
                return null;
            }

            return result;
        }

        public static string ToString(byte[] data)
        {
            StringBuilder result = new StringBuilder();

            try
            {
                // Two uppercase digits per byte, so {0x0A, 0xFF} gives "0AFF". Null data falls
                // into the catch and yields an empty string.
                foreach (var b in data)
                    result.AppendFormat("{0:X02}", b);
            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. ToString() - Failed to convert data");
                return string.Empty;
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns the first index at or after start where comp occurs in dest, else -1. For dest
        /// {1,2,3,2,3}, start 2 and comp {2,3}, end is 3 and the match is at 3. An empty comp
        /// matches at start.
        /// </summary>
        public static int Find(byte[] dest, int start, byte[] comp)
        {
            bool result = true;

            if ((dest.Length + start) < comp.Length)
                return -1;

            int end = (dest.Length - comp.Length);
            for (int s = start; s <= end; s++)
            {
                result = true;

                for (int i = 0; i < comp.Length; i++)
                    result &= (dest[s + i] == comp[i]);

                if (result)
                    return s;
            }

            return -1;
        }

        /// <summary>
        /// Modifies data in place and returns the same array.
        /// </summary>
        public static byte[] ReplaceAll(byte[] data, byte find, byte ch)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == find)
                    data[i] = ch;
            }

            return data;
        }

        /// <summary>
        /// Only indices from offset to offset+length-1 are examined. Each byte equal to any value
        /// in finds becomes ch, in place, and the same array is returned.
        /// </summary>
        public static byte[] ReplaceAll(byte[] data, int offset, int length, byte[] finds, byte ch)
        {
            for (int i = offset; i < (offset + length); i++)
            {
                for (int j = 0; j < finds.Length; j++)
                {
                    if (data[i] == finds[j])
                        data[i] = ch;
                }
            }

            return data;
        }

        #endregion // Public methods
    }
}
