/*
 * Exposes a COM component, under a fixed ProgId, that forwards calls from COM clients to a
 * sessionful WCF channel of type IKSoCodiaWCF, turning untyped COM arguments into object arrays.
 * Set_Appserver must run first, since it creates the channel and saves the endpoint values;
 * ProgramLogin then logs in and saves its input. Several catch handlers call InicializaServer,
 * which replays both to open a fresh, logged-in channel before resending once. Server faults reach
 * the client as COMException with the fault text; most other failures carry the exception type
 * name, often followed by a fixed session-expired message instead of their own text.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KSoCodiaBD.ServiceReference;
using Midas;
using KactusDiscovery;

namespace KSoCodiaBD
{
    [ClassInterface(ClassInterfaceType.AutoDual), 
    ComVisible(true), 
    Guid("6A9F5F68-3982-47F4-B6E3-545142E5732B"), 
    ProgId("KSoCodiaBD.KSoCodia")]
    public class KSoCodia : IKSoCodia, IAppServer, IDisposable
    {
        /// <summary>
        /// The channel every forwarding method calls. It is null until Set_Appserver runs, so a
        /// forwarding call made earlier fails with NullReferenceException, which the general
        /// handlers report as COMException.
        /// </summary>
        private IKSoCodiaWCF com = null;

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer on each reconnect; it
        /// is null until the first login.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of the replayed login; g_Txterror becomes the COMException
        /// message when that login returns nonzero.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values saved by Set_Appserver so that InicializaServer can rebuild the channel
        /// without the client supplying them again.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Fixed session-expired text, reported for timeouts and, in several methods, for
        /// communication failures in place of the exception's own message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards to the server and retries once after a reconnect on CommunicationException; a
        /// failure in that retry is not caught here and reaches the client unwrapped. On
        /// TimeoutException it reconnects but does not resend, as the server may have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object v;
            try
            {
                v = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than Empty.
                if (v == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return v;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one; otherwise server-side faults would trigger a reconnect
                // and a resend.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // ErrorCount and OwnerData take their values from this second reply.
                v = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return v;
                }

            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // For example, the client sees "System.TimeoutException" followed directly by the
                // fixed text, with no separator; the timeout's own message is dropped.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // For example, a NullReferenceException becomes "System.NullReferenceException"
                // followed directly by its message, with no space between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retries once on connection loss or timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent to the server as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string and is then wrapped below, so the server receives
            // [""]; a scalar such as 5 is sent as [5].
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] parms;
            // Any non-array value, including a single scalar, is wrapped as a one-element array.
            if (Params is object[])
            {
                parms = (object[])Params;
            }
            else
            {
                parms = new object[1];
                parms[0] = Params;
            }

            object v;
            try
            {
                v = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                // On success the caller's Params comes back as an empty string; whatever the
                // server returned in parms is discarded.
                Params = "";
                return v;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                v = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return v;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // Unlike AS_ApplyUpdates, a timeout here resends the request. Both resends run
                // outside the try, so their failures reach the caller unwrapped.
                v = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return v;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parms;
            // Data must be DBNull or an object array. This cast runs before the try, so any other
            // value raises InvalidCastException directly, unlike AS_GetRecords, which wraps
            // scalars. DBNull becomes a one-element array holding an empty string.
            if (!(Data is DBNull))
            {
                parms = (object[])Data;
            }
            else
            {
                parms = new object[1];
                parms[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Resends once after reconnecting; a timeout, by contrast, is reported without
                // reconnecting.
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: reconnect and resend once on connection loss, but no
        /// reconnect on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Reconnects and resends once on connection loss; OwnerData is filled from whichever call
        /// succeeds.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through untouched; retry behaviour matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
               // No resend on any failure. A communication failure is reported with its own
               // message, and no reconnect is made.
               com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: InicializaServer calls this method, so a reconnect here would call
        /// back into itself. InicializaServer treats any nonzero return as a failed login, with
        /// p_txtError as the reason.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so InicializaServer replays this input even when this
                // login fails.
                this.g_data_in = p_data_in;
                object[] data_out;
                // p_data_in must be an object array or null. Any other type fails the cast and,
                // like every failure here, reaches the client as a COMException carrying only the
                // exception message, with no type name.
                var result = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out; 
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }
        
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIn;
            // DBNull becomes a one-element array holding an empty string. Any other non-array
            // value fails the cast before the try and escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                pDataIn = new object[1];
                pDataIn[0] = "";
            }
            else
            {
                pDataIn = (object[])pDataIN;
            }

            try
            {
                object[] pDataOut;
                var result = com.Generic(pDataIn, out pDataOut);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect on connection loss; the client gets the type name and the
                // session-expired text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Non-fault failures here and in the methods below put two spaces between the type name
        /// and the text. This method and the next four do not reconnect on any failure.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        } 

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOut;
                // The cast is inside the try, so a wrong argument type comes back as a
                // COMException naming InvalidCastException. pDataOUT is set only when the call
                // succeeds.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a non-array argument is reported through the
                // general handler.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }                
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // No result is returned; success is signalled only by the absence of an exception.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }            
        }

        /// <summary>
        /// Retries once after reconnecting on connection loss, re-casting the input each time; a
        /// failure in the retry escapes unwrapped. A timeout reconnects but does not run the statement again.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOut;
                // A non-array pDataIN fails this cast inside the try and is reported through the
                // general handler, not retried.
                var result = com.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOut;
                var result = com.EjecutarSQL((object[])pDataIN, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                // Leaves a fresh, logged-in channel for the next call, then reports the timeout
                // with the session-expired text.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, with Set_Appserver aborting the old
        /// channel, then replays the saved login. It runs inside catch handlers, so any exception
        /// it throws replaces the original error seen by the client.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_host, this.g_port);
            // ProgramLogin here can itself throw COMException on fault, communication failure or timeout,
            // which ends the retry attempt.
            if (ProgramLogin(this.g_data_in, out g_data_out, out this.g_Txterror) != 0)
            {
                // A nonzero login status aborts the reconnect, with the server's error text as the
                // message.
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// A public parameterless constructor, needed for COM clients to create the object by
        /// ProgId; no channel exists until Set_Appserver runs.
        /// </summary>
        public KSoCodia()
        {

        }

        /// <summary>
        /// Aborts the previous channel, if any, opens a new one, and saves both values for later
        /// reconnects.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built, so a later reconnect uses these values even if
            // building the channel here throws.
            this.g_host = valueA;
            this.g_port = valueB;
            if (com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // Only the wrapper's Channel is kept; the wrapper object itself is not stored.
            com = new ServiceWrapper<IKSoCodiaWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // any other state gets a graceful Close.
                if (((IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }
    }
}
