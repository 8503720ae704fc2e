namespace KNmCentpBD.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using Xunit;

    public class KNmCentpTests
    {
        private const string Project = "KNmCentp";

        [Fact]
        public void LoginOnALostConnectionReturnsZeroAndTheErrorText()
        {
            // Under Mono a port where nothing listens fails already in Set_Appserver, so a bare
            // socket accepts the connection and drops it before the login.
            var listener = new TcpListener(IPAddress.Loopback, 18091);
            listener.Start();
            var lost = new KNmCentp();
            lost.Set_Appserver("net.tcp://localhost:18091", Project);
            listener.AcceptTcpClient().Close();

            Assert.Equal(0, lost.ProgramLogin(new object[] { "admin", "secret" }, out var dataOut, out var error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
            listener.Stop();
        }
    }
}
