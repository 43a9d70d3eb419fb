/*
 * Tests KSoCodia against an in-process Server hosted on a free loopback port. The constructor
 * picks the port, clears the server's static stores and opens the host, and Dispose releases the
 * client and then aborts the host after each test. Each test calls Connect or LogIn first, then
 * checks the client's results and what the server recorded in Server.Received. Server.Delay and a
 * shortened channel timeout make one call time out, and RestartHost drops the connection while
 * keeping Server.Packets, which lets the tests cover reconnection. Errors are expected to reach
 * the caller as COMException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KSoCodiaBD;
using Xunit;

public class KSoCodiaTests : IDisposable
{
    private readonly int port;
    private ServiceHost host;
    private readonly KSoCodia codia = new KSoCodia();

    public KSoCodiaTests()
    {
        // Port 0 makes the system choose a free port. The listener is stopped at once so that
        // Server.Open can bind the same number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Packets and Received are static, so they are shared by every test; they are cleared here
        // so that data and records from an earlier test cannot satisfy a later assertion.
        Server.Packets.Clear();
        Server.Received.Clear();
        host = Server.Open(port);
    }

    public void Dispose()
    {
        // The client is disposed before the host is aborted.
        codia.Dispose();
        host.Abort();
    }

    private void Connect()
    {
        codia.Set_Appserver("localhost", port.ToString());
    }

    private void LogIn()
    {
        Connect();
        object dataOut;
        string error;
        // The server accepts any non-empty user name, so these credentials only need a first item
        // that is not empty.
        Assert.Equal(0, codia.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
    }

    private void RestartHost()
    {
        // Received is cleared but Packets is kept, so any ProgramLogin recorded after the restart
        // must come from the client logging in again.
        host.Close();
        Server.Received.Clear();
        host = Server.Open(port);
    }

    // The next call answers after the channel's timeout.
    private void SlowNextCall()
    {
        // Reads the private field named com by reflection. If that field is renamed, GetField
        // returns null and this line throws NullReferenceException.
        var channel = (IContextChannel)typeof(KSoCodia).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(codia);
        channel.OperationTimeout = TimeSpan.FromMilliseconds(500);
        // A 2000 ms delay is well past the 500 ms timeout. Log takes the value with
        // Interlocked.Exchange and sets it back to 0, so only the next call is slowed.
        Server.Delay = 2000;
    }

    // One test a job.

    [Fact]
    public void ConnectAndClose()
    {
        Connect();
        codia.ActualizarSalidas("PROG01");
        codia.Dispose();
        Assert.Throws<COMException>(() => codia.ActualizarSalidas("PROG02"));
        // Received keeps only the last call of each operation, so finding PROG01 here shows that
        // PROG02 never reached the server.
        Assert.Equal("PROG01", Server.Received["ActualizarSalidas"][0]);
    }

    [Fact]
    public void LogIn_ReturnsUserAndSession()
    {
        Connect();
        object dataOut;
        string error;
        Assert.Equal(0, codia.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
        var data = (object[])dataOut;
        Assert.Equal("ana", data[0]);
        Assert.False(string.IsNullOrEmpty((string)data[1]));
        SlowNextCall();
        // The timed-out call is expected to surface as COMException, not as a nonzero result.
        Assert.Throws<COMException>(() => codia.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
    }

    [Fact]
    public void Generic_EchoesData()
    {
        LogIn();
        object dataOut;
        Assert.Equal(2, codia.Generic(new object[] { "ping", 7 }, out dataOut));
        Assert.Equal(new object[] { "ping", 7 }, (object[])dataOut);
    }

    [Fact]
    public void BuscarFechaServidor_ReturnsServerClock()
    {
        LogIn();
        // The server runs on the same machine, so its clock must lie within a minute of the local
        // one.
        Assert.InRange(codia.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_ReachesServer()
    {
        LogIn();
        codia.ActualizarSalidas("PROG01");
        Assert.Equal(new object[] { "PROG01" }, Server.Received["ActualizarSalidas"]);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_ReturnsPathPerProgram()
    {
        LogIn();
        object dataOut;
        codia.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "programas", "A", "ana", out dataOut);
        // Path.Combine is used so that the expected separator matches the platform the server runs
        // on.
        Assert.Equal(new object[] { Path.Combine("programas", "nomina"), Path.Combine("programas", "personal") }, (object[])dataOut);
    }

    [Fact]
    public void GenerarRMT_ReturnsItemCount()
    {
        LogIn();
        Assert.Equal(3, codia.GenerarRMT(new object[] { "rmt", 2026, 12 }));
    }

    [Fact]
    public void AsignaEmpresa_ReachesServer()
    {
        LogIn();
        codia.AsignaEmpresa(new object[] { "EMP01" });
        // Log received the array as one value, so item 0 is the whole array.
        Assert.Equal(new object[] { "EMP01" }, (object[])Server.Received["AsignaEmpresa"][0]);
    }

    [Fact]
    public void EjecutarSQL_ReturnsStatement()
    {
        LogIn();
        object dataOut;
        string error;
        Assert.Equal(0, codia.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1" }, (object[])dataOut);
        SlowNextCall();
        Assert.Throws<COMException>(() => codia.EjecutarSQL(new object[] { "select 2" }, out dataOut, out error));
    }

    [Fact]
    public void DatasetRead()
    {
        Server.Packets["clientes"] = new byte[] { 1, 2, 3 };
        Server.Packets["pedidos"] = new byte[] { 4 };
        LogIn();
        int recsOut;
        object owner = "dueño", sqlParams = "activo";
        // Provider names come back sorted and joined by commas, taken from the packets stored
        // above.
        Assert.Equal("clientes,pedidos", codia.AS_GetProviderNames());
        Assert.Equal("dueño", codia.AS_GetParams("clientes", ref owner));
        Assert.Equal(new byte[] { 1, 2, 3 }, codia.AS_GetRecords("clientes", -1, out recsOut, 0, "select", ref sqlParams, ref owner));
        // After the call, sqlParams is expected to hold an empty string, whatever was passed in.
        Assert.Equal("", sqlParams);
        Assert.Equal("fila", codia.AS_RowRequest("clientes", "fila", 0, ref owner));
        Assert.Equal("dato", codia.AS_DataRequest("clientes", new object[] { "dato", "otro" }));
    }

    [Fact]
    public void DatasetSave()
    {
        LogIn();
        int errorCount;
        object owner = "dueño", sqlParams = "activo";
        codia.AS_ApplyUpdates("clientes", new byte[] { 5, 6 }, 0, out errorCount, ref owner);
        Assert.Equal(0, errorCount);
        Assert.Equal(new byte[] { 5, 6 }, Server.Packets["clientes"]);
        SlowNextCall();
        // After a call times out, the next call below is still expected to reach the server.
        Assert.Throws<COMException>(() => codia.AS_ApplyUpdates("clientes", new byte[] { 7 }, 0, out errorCount, ref owner));
        codia.AS_Execute("clientes", "update clientes", ref sqlParams, ref owner);
        // Server.Received holds the provider, command, parameters and owner, in that order.
        Assert.Equal(new object[] { "clientes", "update clientes", "activo", "dueño" }, Server.Received["AS_Execute"]);
    }

    [Fact]
    public void Reconnect_LogsInAgainAndRetries()
    {
        Server.Packets["clientes"] = new byte[] { 9, 8 };
        LogIn();
        RestartHost();
        int recsOut;
        object owner = "dueño", sqlParams = "activo";
        // The server was restarted, so this call is expected to succeed only after the client logs
        // in again on its own, using the stored packet.
        Assert.Equal(new byte[] { 9, 8 }, codia.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref sqlParams, ref owner));
        // The login that arrived after the restart carried the credentials from the first LogIn.
        Assert.Equal(new object[] { "ana", "clave" }, (object[])Server.Received["ProgramLogin"][0]);
    }

    // Rules and error paths.

    [Fact]
    public void Faults_ReachCallerAsCOMException()
    {
        // No host or port has been set yet, so even this call is expected to fail.
        Assert.Throws<COMException>(() => codia.BuscarFechaServidor());
        LogIn();
        int recsOut;
        object owner = "", sqlParams = "";
        var ex = Assert.Throws<COMException>(() => codia.AS_GetRecords("nada", -1, out recsOut, 0, "", ref sqlParams, ref owner));
        // The text of the FaultException thrown by the server is expected to become the exception
        // message.
        Assert.Equal("Unknown provider: nada", ex.Message);
    }

    [Fact]
    public void RefusedLogin_ReturnsServerText()
    {
        Connect();
        object dataOut;
        string error;
        Assert.NotEqual(0, codia.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
        Assert.Equal("Login refused: no user name", error);
    }

    [Fact]
    public void NullsBecomeDBNullAndEmptyStrings()
    {
        LogIn();
        int errorCount, recsOut;
        object owner = "", dataOut, sqlParams = DBNull.Value;
        // The server returns null, and the client is expected to return DBNull.Value in its place.
        Assert.Same(DBNull.Value, codia.AS_ApplyUpdates("clientes", new byte[] { 1 }, 0, out errorCount, ref owner));
        codia.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref sqlParams, ref owner);
        Assert.Equal("", sqlParams);
        // Item 4 is Params, which shows that the DBNull parameters arrived as a one-item array
        // holding an empty string.
        Assert.Equal(new object[] { "" }, (object[])Server.Received["AS_GetRecords"][4]);
        codia.Generic(DBNull.Value, out dataOut);
        Assert.Equal(new object[] { "" }, (object[])Server.Received["Generic"][0]);
    }

    [Fact]
    public void MegabytePacket_PassesBothWays()
    {
        LogIn();
        // A packet of 1 << 20 = 1048576 bytes, cycling through 0 to 255. It passes only because
        // the binding settings raise the message size and reader quotas above their defaults.
        var packet = Enumerable.Range(0, 1 << 20).Select(i => (byte)i).ToArray();
        int errorCount, recsOut;
        object owner = "", sqlParams = "";
        codia.AS_ApplyUpdates("grande", packet, 0, out errorCount, ref owner);
        Assert.Equal(packet, codia.AS_GetRecords("grande", -1, out recsOut, 0, "", ref sqlParams, ref owner));
    }

    [Fact]
    public void LostConnection_AS_ExecuteDoesNotReconnect()
    {
        LogIn();
        RestartHost();
        object owner = "", sqlParams = "";
        Assert.Throws<COMException>(() => codia.AS_Execute("clientes", "update clientes", ref sqlParams, ref owner));
        // Unlike AS_GetRecords, AS_Execute is expected to fail without logging in again, so no
        // login is recorded.
        Assert.False(Server.Received.ContainsKey("ProgramLogin"));
    }
}
