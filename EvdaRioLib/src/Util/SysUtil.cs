using System;
using System.Text;
using System.Windows.Forms;

namespace EvdaRioLib.Util
{
    public class SysUtil
    {
        #region Public methods

        /// <summary>
        /// Types the text into the window that has the focus. Characters SendKeys reads as
        /// commands are sent in braces, so they are typed as they are.
        /// </summary>
        public static void SendKeyMessage(string data)
        {
            StringBuilder keys = new StringBuilder();

            foreach (char c in data)
            {
                if ("+^%~(){}[]".IndexOf(c) >= 0)
                    keys.Append('{').Append(c).Append('}');
                else
                    keys.Append(c);
            }

            SendKeys.SendWait(keys.ToString());
        }

        #endregion // Public methods
    }
}
