namespace KNmCentpBD.Tests
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Xunit;

    /// <summary>
    /// Drives KNmCentp as the COM client does, against the stand-in application server opened on
    /// localhost for each test.
    /// </summary>
    public class KNmCentpTests : IDisposable
    {
        /// <summary>
        /// Every test host binds this fixed port. That works because xUnit runs the tests of one
        /// class one after another.
        /// </summary>
        private const string Address = "net.tcp://localhost:18090";
        private const string Project = "KNmCentp";
        /// <summary>
        /// This is the text that follows the exception type name, with no separator, when a
        /// procedure call fails after a server restart.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private ServiceHost host = AppServer.Program.Open(Address, Project, "admin", "secret");
        private readonly KNmCentp bridge = new KNmCentp();

        public KNmCentpTests()
        {
            this.bridge.Set_Appserver(Address, Project);
        }

        public void Dispose()
        {
            // This closes whichever host is current, including one that Restart reopened.
            this.host.Close();
        }

        [Fact]
        public void LoginGivesTheUserOrTheRefusal()
        {
            Assert.Equal(0, this.bridge.ProgramLogin(new object[] { "admin", "secret" }, out var dataOut, out var error));
            Assert.Equal(new object[] { "admin" }, (object[])dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, this.bridge.ProgramLogin(new object[] { "admin", "wrong" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Login refused for user admin", error);
        }

        [Fact]
        public void LoginOnALostConnectionReturnsZeroAndTheErrorText()
        {
            // Under Mono a port where nothing listens fails already in Set_Appserver, so a bare
            // socket accepts the connection and drops it before the login.
            var listener = new TcpListener(IPAddress.Loopback, 18091);
            listener.Start();
            var lost = new KNmCentp();
            // Set_Appserver succeeds here because the listener accepts the connection. The
            // accepted socket is then closed at once, so the login meets a dropped connection.
            lost.Set_Appserver("net.tcp://localhost:18091", Project);
            listener.AcceptTcpClient().Close();

            // Even then the return is 0. The failure shows only as a boxed 0 in dataOut and a
            // non-empty error text.
            Assert.Equal(0, lost.ProgramLogin(new object[] { "admin", "secret" }, out var dataOut, out var error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
            listener.Stop();
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            this.LogIn();
            object owner = "owner";
            var packet = new byte[] { 1, 2, 3 };
            Assert.Equal(DBNull.Value, this.bridge.AS_ApplyUpdates("Employees", packet, 0, out var errors, ref owner));
            Assert.Equal(0, errors);

            // A null CommandText and a DBNull Params are sent as "" and { "" }.
            object parameters = DBNull.Value;
            Assert.Equal(packet, this.bridge.AS_GetRecords("Employees", -1, out var records, 0, null, ref parameters, ref owner));
            Assert.Equal(1, records);
            Assert.Equal("", parameters);

            // The names arrive joined with semicolons. The static store may also hold providers
            // from other tests, such as Restart, so the test checks only that Employees is among
            // them.
            Assert.Contains("Employees", ((string)this.bridge.AS_GetProviderNames()).Split(';'));
            Assert.Equal("owner", this.bridge.AS_GetParams("Employees", ref owner));
            Assert.Equal("row", this.bridge.AS_RowRequest("Employees", "row", 1, ref owner));
            Assert.Equal("data", this.bridge.AS_DataRequest("Employees", new object[] { "data" }));
            this.bridge.AS_Execute("Employees", "UPDATE employees SET active = 0", ref parameters, ref owner);
            Assert.Equal("UPDATE employees SET active = 0", owner);
        }

        [Fact]
        public void ProceduresAndQueriesGiveBackTheirData()
        {
            this.LogIn();
            var input = new object[] { "SELECT name FROM employees WHERE code = :code", "E01" };
            // Each of the three calls returns the input's length, 2 here, and echoes the input
            // array as its output.
            Assert.Equal(2, this.bridge.Generic(input, out var generic));
            Assert.Equal(input, (object[])generic);
            Assert.Equal(2, this.bridge.EjecutarSQL(input, out var rows, out var error));
            Assert.Equal(input, (object[])rows);
            Assert.Equal("", error);
            Assert.Equal(2, this.bridge.Divipol(input, out var places, out error));
            Assert.Equal(input, (object[])places);
        }

        [Fact]
        public void ServerDateIsTheServerClock()
        {
            this.LogIn();
            Assert.InRange(this.bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCallsReachTheServer()
        {
            this.LogIn();
            this.bridge.ActualizarSalidas("NM001");
            this.bridge.AsignaEmpresa(new object[] { "1" });
            this.bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "admin", out var paths);
            Assert.Equal(2, ((object[])paths).Length);
            Assert.Equal(3, this.bridge.GenerarRMT(new object[] { "a", "b", "c" }));

            // A string passed where the bridge expects an array fails inside the bridge. The
            // COMException message then starts with the exception type name followed by two
            // spaces.
            var exception = Assert.Throws<COMException>(() => this.bridge.GenerarRMT("a"));
            Assert.StartsWith("System.InvalidCastException  ", exception.Message);
        }

        [Fact]
        public void CallBeforeLoginGivesTheServerFault()
        {
            // The server fault's message reaches the caller unchanged.
            var exception = Assert.Throws<COMException>(() => this.bridge.GenerarRMT(new object[] { "a" }));
            Assert.Equal("GenerarRMT needs a login first", exception.Message);
        }

        [Fact]
        public void AfterARestartQueriesReconnectAndProceduresReportInactivity()
        {
            this.LogIn();
            object owner = null;
            this.bridge.AS_ApplyUpdates("Restart", new byte[] { 7 }, 0, out _, ref owner);

            this.Restart();
            // After a restart, new sessions start logged out. So this query passing means the
            // bridge reconnected and logged in again by itself.
            Assert.Equal(1, this.bridge.EjecutarSQL(new object[] { "SELECT 1" }, out var rows, out _));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])rows);

            this.Restart();
            object parameters = "";
            // A provider call recovers the same way and still finds the packet stored before the
            // first restart.
            Assert.Equal(new byte[] { 7 }, this.bridge.AS_GetRecords("Restart", -1, out _, 0, "", ref parameters, ref owner));

            this.Restart();
            // A procedure call does not recover: it fails with the timeout type name followed by
            // the inactivity text.
            var exception = Assert.Throws<COMException>(() => this.bridge.Generic(new object[] { "PRC" }, out _));
            Assert.Equal("System.TimeoutException" + Inactivity, exception.Message);
        }

        [Fact]
        public void CallAfterDisposeFails()
        {
            this.LogIn();
            this.bridge.Dispose();
            // Once the bridge is disposed, a call throws a COMException.
            Assert.Throws<COMException>(() => this.bridge.BuscarFechaServidor());
        }

        private void LogIn()
        {
            Assert.Equal(0, this.bridge.ProgramLogin(new object[] { "admin", "secret" }, out _, out _));
        }

        /// <summary>
        /// This closes the current host and opens a new one on the same address, which ends the
        /// session the bridge held.
        /// </summary>
        private void Restart()
        {
            this.host.Close();
            this.host = AppServer.Program.Open(Address, Project, "admin", "secret");
        }
    }
}
