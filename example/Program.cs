// The data-access client's part: calls KSoCodia through its COM interfaces, IKSoCodia and IAppServer.
// Arguments: host port user password.
using System;
using System.Linq;
using KSoCodiaBD;
using Midas;

class Program
{
    /// <summary>
    /// Renders a value for the console: DBNull as the word DBNull, an object array as its items
    /// rendered the same way inside braces, and anything else by string concatenation, so null
    /// gives an empty string; for example { "ana", { 1, DBNull } } prints as {ana, {1, DBNull}}.
    /// </summary>
    static string Show(object value)
    {
        var array = value as object[];
        if (value is DBNull) return "DBNull";
        return array == null ? value + "" : "{" + string.Join(", ", array.Select(Show)) + "}";
    }

    static void Main(string[] args)
    {
        var codia = new KSoCodia();
        IKSoCodia client = codia;
        IAppServer appServer = codia;
        // Needs at least four command-line arguments, because args[0] to args[3] are indexed
        // without a check; host and port are set before any other call.
        client.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        var login = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut) + " " + error);
        // A nonzero result means the login was refused, and the object is still disposed before
        // returning.
        if (login != 0)
        {
            codia.Dispose();
            return;
        }

        Console.WriteLine("Generic: " + client.Generic(new object[] { "ping", 1 }, out dataOut) + " " + Show(dataOut));
        Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
        client.ActualizarSalidas("PROG01");
        Console.WriteLine("ActualizarSalidas: sent PROG01");
        client.BuscarPathProgramaArreglo(new object[] { "nomina", "personal" }, "programas", "A", args[2], out dataOut);
        Console.WriteLine("BuscarPathProgramaArreglo: " + Show(dataOut));
        Console.WriteLine("GenerarRMT: " + client.GenerarRMT(new object[] { "rmt", 2026, 12 }));
        client.AsignaEmpresa(new object[] { "EMP01" });
        Console.WriteLine("AsignaEmpresa: sent EMP01");
        Console.WriteLine("EjecutarSQL: " + client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error) + " " + Show(dataOut) + " " + error);

        int errorCount, recsOut;
        // These are object variables because they travel by ref, so each call may replace them and
        // the next call receives whatever the previous one left.
        object ownerData = "owner", sqlParams = "activo = 1";
        var packet = new byte[] { 1, 2, 3, 4 };
        Console.WriteLine("AS_ApplyUpdates: " + Show(appServer.AS_ApplyUpdates("clientes", packet, 0, out errorCount, ref ownerData)) + " errors " + errorCount);
        appServer.AS_Execute("clientes", "update clientes set activo = 1", ref sqlParams, ref ownerData);
        Console.WriteLine("AS_Execute: sent update clientes set activo = 1");
        Console.WriteLine("AS_GetProviderNames: " + appServer.AS_GetProviderNames());
        Console.WriteLine("AS_GetParams: " + appServer.AS_GetParams("clientes", ref ownerData));
        // Resets the parameters, which AS_Execute may have changed, so that AS_GetRecords receives
        // DBNull rather than the filter text.
        sqlParams = DBNull.Value;
        // The cast throws InvalidCastException if the result is anything other than a byte array.
        var records = (byte[])appServer.AS_GetRecords("clientes", -1, out recsOut, 0, "", ref sqlParams, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + string.Join(" ", records));
        Console.WriteLine("AS_RowRequest: " + appServer.AS_RowRequest("clientes", "fila 1", 0, ref ownerData));
        Console.WriteLine("AS_DataRequest: " + appServer.AS_DataRequest("clientes", new object[] { "dato" }));
        codia.Dispose();
        Console.WriteLine("Dispose: done");
    }
}
