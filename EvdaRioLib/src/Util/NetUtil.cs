using System;
using System.Net.NetworkInformation;
using EvdaRioLib.Diagnostics;

namespace EvdaRioLib.Util
{
    public class NetUtil
    {
        #region Constants

        private const string TAG = "NetUtil";

        #endregion // Constants

        #region Public methods

        /// <summary>
        /// The MAC of the local interface that holds the address, as hex pairs joined by ':', e.g.
        /// "00:1A:2B:3C:4D:5E". Empty when no interface holds it.
        /// </summary>
        public static string GetMacAddress(string ip)
        {
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var addr in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (addr.Address.ToString() != ip)
                            continue;

                        byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                        return BitConverter.ToString(mac).Replace('-', ':');
                    }
                }
            }
            catch (Exception e)
            {
                ATrace.ErrorLine(TAG, e, "ERROR. GetMacAddress([{0}]) - Failed to find interface", ip);
            }

            return string.Empty;
        }

        #endregion // Public methods
    }
}
