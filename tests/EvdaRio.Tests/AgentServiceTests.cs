/*
 * Starts AgentService on a loopback port and calls its HTTP paths, checking that each body comes
 * from the matching event handler. It also checks that a port already in use does not make Create
 * fail.
 */
using System.Net;
using System.Net.Sockets;
using EvdaRioLib;
using Xunit;

namespace EvdaRio.Tests
{
    public class AgentServiceTests
    {
        [Fact]
        public void PathsCallTheHandlers()
        {
            // A port that was free a moment ago; Create binds it below.
            int port = Http.FreePort();
            var service = new AgentService();
            bool startResult = false;
            service.CheckState += (s, e) => e.State = ConnectState.Connected;
            service.ReadData += (s, e) => e.Data = "DATA 1";

            Assert.True(service.Create(port));
            try
            {
                Assert.Equal("Connected", Http.Body(port, "/CheckState"));
                Assert.Equal("DATA 1", Http.Body(port, "/ReadData"));
                // With no StartList handler attached, the body is "false".
                Assert.Equal("false", Http.Body(port, "/StartList"));

                // The handler reads startResult at call time, so setting it after attaching still
                // gives "true".
                service.StartList += (s, e) => e.Result = startResult;
                startResult = true;
                Assert.Equal("true", Http.Body(port, "/StartList"));

                // A path with no handler gives 404.
                Assert.Equal(404, Http.Get(port, "/Unknown").Item1);
            }
            finally
            {
                service.Destroy();
            }

            // The port is free again.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
        }

        [Fact]
        public void PortInUseDoesNotStopTheProgram()
        {
            var taken = new TcpListener(IPAddress.Loopback, 0);
            taken.Start();
            try
            {
                var service = new AgentService();
                // The port is held by the test's listener, yet Create still returns true.
                Assert.True(service.Create(((IPEndPoint)taken.LocalEndpoint).Port));
                service.Destroy();
            }
            finally
            {
                taken.Stop();
            }
        }
    }
}
