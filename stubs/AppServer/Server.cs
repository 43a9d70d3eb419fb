// Plain stand-in for the application server, which is another program and not to be had here.
// It hosts the contract IKSoCodiaWCF on net.tcp://localhost:{port}/IKSoCodiaWCF and answers each
// call from what it received; it runs no SQL and holds data packets in memory only.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using KSoCodiaBD.ServiceReference;

namespace AppServer
{
    // Without this, Mono's WCF sends every fault with a generic text in place of the reason thrown.
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Server : IKSoCodiaWCF
    {
        /// <summary>Data packets by provider name, one store for all sessions.</summary>
        public static readonly ConcurrentDictionary<string, object> Packets = new ConcurrentDictionary<string, object>();

        /// <summary>What the last call of each operation received, by operation name.</summary>
        public static readonly ConcurrentDictionary<string, object[]> Received = new ConcurrentDictionary<string, object[]>();

        /// <summary>Milliseconds that the next call waits before it answers, so that a test can make the client time out.</summary>
        public static int Delay;

        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("Listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens a host of this class on the port, with the binding settings of ServiceWrapper.</summary>
        public static ServiceHost Open(int port)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            var host = new ServiceHost(typeof(Server));
            host.AddServiceEndpoint(typeof(IKSoCodiaWCF), binding, "net.tcp://localhost:" + port + "/IKSoCodiaWCF");
            host.Open();
            return host;
        }

        private static void Log(string operation, params object[] values)
        {
            Received[operation] = values;
            Console.WriteLine(operation + " " + string.Join(" ", values.Select(Describe)));
            Thread.Sleep(Interlocked.Exchange(ref Delay, 0));
        }

        private static string Describe(object value)
        {
            if (value == null) return "null";
            if (value is byte[]) return "byte[" + ((byte[])value).Length + "]";
            if (value is object[]) return "{" + string.Join(", ", ((object[])value).Select(Describe)) + "}";
            return value.ToString();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object packet;
            if (!Packets.TryGetValue(ProviderName, out packet))
            {
                throw new FaultException("Unknown provider: " + ProviderName);
            }
            RecsOut = 0;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data);
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            return string.Join(",", Packets.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", (object)pDataIN);
            var user = (string)pDataIN[0];
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Login refused: no user name";
                return 1;
            }
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)System.IO.Path.Combine(pStParams, program.ToString())).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("EjecutarSQL", (object)pDataIN);
            var statement = (string)pDataIN[0];
            if (string.IsNullOrEmpty(statement))
            {
                pDataOUT = null;
                pStError = "Empty SQL statement";
                return 1;
            }
            pDataOUT = new object[] { statement };
            pStError = "";
            return 0;
        }
    }
}
