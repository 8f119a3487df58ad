// Stand-in for OpenNETCF.Desktop.Communication.RAPI, the desktop wrapper of Windows' rapi.dll
// (ActiveSync) that reaches a docked Windows CE PDA. No package serves it and the PDA is hardware,
// so here the docked PDA is a folder of this machine named by the environment variable
// RAPI_DEVICE_PATH: the device is present while that folder exists, and a device path such as
// \Program Files\Reader Client\RFID_SCAN_IN.csv lies inside it. Only the members EvdaRio calls.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    public class RAPI
    {
        private const string DEVICE_PATH = "RAPI_DEVICE_PATH";

        private bool m_isConnected;

        public bool DevicePresent
        {
            get { return Root != null && Directory.Exists(Root); }
        }

        public bool Connected
        {
            get { return m_isConnected; }
        }

        public void Connect()
        {
            if (!DevicePresent)
                throw new InvalidOperationException("No device is docked");

            m_isConnected = true;
        }

        public void Disconnect()
        {
            m_isConnected = false;
        }

        public bool DeviceFileExists(string remoteFileName)
        {
            return File.Exists(GetLocalPath(remoteFileName));
        }

        public void CopyFileFromDevice(string localFileName, string remoteFileName, bool overwrite)
        {
            File.Copy(GetLocalPath(remoteFileName), localFileName, overwrite);
        }

        public void DeleteDeviceFile(string remoteFileName)
        {
            File.Delete(GetLocalPath(remoteFileName));
        }

        private static string Root
        {
            get { return Environment.GetEnvironmentVariable(DEVICE_PATH); }
        }

        private static string GetLocalPath(string remoteFileName)
        {
            string relative = remoteFileName.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            return Path.Combine(Root, relative);
        }
    }
}
