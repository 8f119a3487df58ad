/*
 * Checks GlobalData's static settings: how the COM name is cut from a port's display name, and
 * that SaveData followed by LoadData gives every setting back. The settings are static and kept
 * beyond memory, so these tests change shared state, which is why the assembly runs its tests one
 * at a time.
 */
using EvdaRio.Data;
using Xunit;

namespace EvdaRio.Tests
{
    public class GlobalDataTests
    {
        /// <summary>
        /// The COM name in brackets at the end is returned; with no brackets the result is empty.
        /// </summary>
        [Theory]
        [InlineData("USB Serial Port (COM3)", "COM3")]
        [InlineData("USB Serial Port", "")]
        public void GetSerialPortCutsTheComName(string name, string port)
        {
            GlobalData.PortName = name;
            Assert.Equal(port, GlobalData.GetSerialPort());
        }

        [Fact]
        public void SaveThenLoadGivesEverySettingBack()
        {
            // Each value differs from the one set in the second block, so a setting that is not
            // saved or not loaded fails its assert.
            GlobalData.Method = ConnectionMethod.Network;
            GlobalData.PortName = "USB Serial Port (COM7)";
            GlobalData.Address = "127.0.0.1";
            GlobalData.Port = 4100;
            GlobalData.Password = "9876";
            GlobalData.IsKeyboard = true;
            GlobalData.IsAutoReconnect = false;
            GlobalData.Path = "/tmp/evdario-list";
            GlobalData.LocalPath = "/tmp/evdario-local";
            // Backslashes must come back as they are.
            GlobalData.RemotePath = @"\Temp\Reader";
            GlobalData.SaveData();

            // Overwritten in memory, so the asserts can pass only if LoadData reads back the saved
            // values.
            GlobalData.Method = ConnectionMethod.SerialPort;
            GlobalData.PortName = GlobalData.Address = GlobalData.Password = "";
            GlobalData.Port = 0;
            GlobalData.IsKeyboard = false;
            GlobalData.IsAutoReconnect = true;
            GlobalData.Path = GlobalData.LocalPath = GlobalData.RemotePath = "/";
            GlobalData.LoadData();

            Assert.Equal(ConnectionMethod.Network, GlobalData.Method);
            Assert.Equal("USB Serial Port (COM7)", GlobalData.PortName);
            Assert.Equal("127.0.0.1", GlobalData.Address);
            Assert.Equal(4100, GlobalData.Port);
            Assert.Equal("9876", GlobalData.Password);
            Assert.True(GlobalData.IsKeyboard);
            Assert.False(GlobalData.IsAutoReconnect);
            Assert.Equal("/tmp/evdario-list", GlobalData.Path);
            Assert.Equal("/tmp/evdario-local", GlobalData.LocalPath);
            Assert.Equal(@"\Temp\Reader", GlobalData.RemotePath);
        }
    }
}
