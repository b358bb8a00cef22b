using SolviRel.Infrastructure;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SolviRel.Tests
{
    public class InfrastructureTests
    {
        public class Sample : PropertyChangedBase
        {
            public bool Flag { get; set; }
        }

        [Fact]
        public void FindNextAvailableTCPPortSkipsAPortThatAListenerHolds()
        {
            // Port 0 makes the system choose a free port, so the test needs no fixed number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            Assert.True(NetworkHelper.FindNextAvailableTCPPort(port) > port);

            // Once the listener stops, the same port counts as free again.
            listener.Stop();
            Assert.Equal(port, NetworkHelper.FindNextAvailableTCPPort(port));
        }

        [Fact]
        public void StartExternalCommandHandsOnBothStreamsAndKeepsTheProcess()
        {
            Process process = null;
            string result = null;

            // Needs sh on the path; stderr is written so it must reach the result too.
            ExternalHelper.StartExternalCommand("sh", "-c \"echo out; echo error: device offline >&2\"", ref process, r => result = r);

            Assert.Contains("out", result);
            Assert.Contains("error: device offline", result);
            Assert.True(process.HasExited);
        }

        [Fact]
        public void StartExternalCommandGivesAnEmptyStringWhenTheProgramCannotStart()
        {
            string result = null;

            // A program that cannot start must yield an empty string rather than an exception.
            ExternalHelper.StartExternalCommand("./no-such-program", "connect 127.0.0.1:62001", r => result = r);

            Assert.Equal(string.Empty, result);
        }

        [Fact]
        public void NotifyPropertyChangedRaisesTheSelectedPropertysName()
        {
            var sample = new Sample();
            string raised = null;
            sample.PropertyChanged += (s, e) => raised = e.PropertyName;

            sample.NotifyPropertyChanged(p => p.Flag);

            Assert.Equal("Flag", raised);
        }
    }
}
