/*
 * Exposes a session-based remote service to COM clients by forwarding each call over one shared
 * channel held in com and turning failures into COMException. Set_Appserver must run first: it
 * saves the address and service name and builds the channel. ProgramLogin then keeps its input in
 * g_data_in. After some communication failures, InicializaServer uses that saved input to build a
 * new channel, repeat the login and retry the call once. Which failures trigger that retry differs
 * by method; every other failure reaches the COM caller as a COMException. Dispose releases
 * whatever channel is current.
 */
using System;
using System.Runtime.InteropServices;

namespace Kactus.GapsoBridge
{
    /// <summary>
    /// ProgId lets COM clients create the object by name, and AutoDual exposes every public member
    /// of the class, including the IAppServer members, through a generated dual interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3913E938-006D-429A-8EC7-4734D8C1C463")]
    [ProgId("KBpGapsoBD.KBpGapso")]
    public class GapsoComBridge : Midas.IAppServer, IGapsoComBridge, IDisposable
    {

        /// <summary>
        /// Channel used by every forwarding method; Set_Appserver replaces it, including during a
        /// reconnect, so it always points at the most recent channel.
        /// </summary>
        ServiceReference.IGapsoService com;
        /// <summary>
        /// Fixed inactivity text that replaces the exception message when a timeout, and in some
        /// methods a communication failure, is reported.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in holds the input of the last ProgramLogin call so a reconnect can replay it;
        /// g_data_out only receives the replayed login's output.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// The address and service name saved by Set_Appserver, plus the error text from a replayed
        /// login.
        /// </summary>
        string g_Txterror, g_direccion, g_servicio;

        /// <summary>
        /// Does nothing, so com stays null until Set_Appserver runs; earlier calls fail with a
        /// NullReferenceException inside their try block, which the general handler turns into a
        /// COMException.
        /// </summary>
        public GapsoComBridge()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the saved address and replays the saved login. The service
        /// contract requires a session, so a new channel needs a new login before the retried call.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_direccion, g_servicio);
            // A result of 1 is treated as a failed login. ProgramLogin returns 0 when it catches a
            // communication error or timeout, so those cases fall through without throwing, and
            // the retry that follows runs on the new channel.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_direccion = valueA;
            g_servicio = valueB;
            // Only the wrapper's Channel is kept; it replaces com for every later call.
            KactusDiscovery.ServiceWrapper<ServiceReference.IGapsoService> wrap = new KactusDiscovery.ServiceWrapper<ServiceReference.IGapsoService>(valueA, valueB);
            com = wrap.Channel;
        }

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException must be caught before CommunicationException because it derives from
            // it; swapping the clauses would send service faults into the reconnect path.
            try
            {
                var temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // instead of an empty reference.
                return temp == null ? DBNull.Value : temp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and retries once. An exception thrown here is not handled by the
                // sibling catch clauses, so it leaves the method without being turned into a
                // COMException.
                InicializaServer();
                var temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return temp == null ? DBNull.Value : temp;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                var temp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return temp == null ? DBNull.Value : temp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like the other IAppServer members, it retries after both communication errors and
        /// timeouts, and it also normalises the COM arguments before the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A Null variant is replaced by an empty string so it still produces a one-element
            // array below.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] prms;
            // An array is forwarded as is. Any other value is wrapped: Params = 5 becomes {5}, and
            // DBNull becomes {""}.
            if (Params is object[])
            {
                prms = (object[])Params;
            }
            else
            {
                prms = new object[1];
                prms[0] = Params;
            }
            try
            {
                object restemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                // After a successful call the caller's Params is set to an empty string, so values
                // the service writes back into prms are not returned.
                Params = "";
                return restemp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object restemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return restemp;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object restemp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);
                Params = "";
                return restemp;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retries only after a communication error; a timeout is reported with the inactivity
        /// text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] prms;
            // The cast runs before the try block, so a Data value that is neither DBNull nor an
            // object array raises InvalidCastException straight to the caller. DBNull is sent as
            // {""}.
            if (!(Data is DBNull))
            {
                prms = (object[])Data;
            }
            else
            {
                prms = new object[1];
                prms[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, prms);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, prms);
            }
            catch (System.TimeoutException ex)
            {
                // The exception type name is joined to the inactivity text with no separator, for
                // example "System.TimeoutException" followed directly by the message.
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect-and-retry on a communication error, with
        /// the inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards OwnerData by reference so changes the service makes to it reach the COM caller;
        /// retry rules match AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retry rules match AS_DataRequest, with OwnerData also passed back by reference.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a communication error returns its own message and a timeout returns
        /// the inactivity text, both as COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion


        #region IGapsoComBridge Members

        /// <summary>
        /// Returns the service's login result and keeps the input so InicializaServer can replay it
        /// later.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input is kept even if the login then fails; a
                // later reconnect replays this value.
                g_data_in = p_data_in;
                object[] arrResult;
                // The input must be an object array; any other value throws InvalidCastException,
                // which the general handler reports as a COMException.
                int restemp = com.ProgramLogin((object[])p_data_in, out arrResult, out p_txtError);
                p_data_out = arrResult;
                return restemp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication errors and timeouts do not throw here. They return 0, set
                // p_data_out to a boxed integer 0 and copy the exception message into p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Same input normalisation as AS_DataRequest, but with no reconnect: both communication
        /// errors and timeouts are reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            // DBNull becomes {""}. Any non-array value fails the cast outside the try block and
            // reaches the caller uncaught.
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
            {
                pData = (object[])pDataIN;
            }
            try
            {
                object[] arrResult;
                int restemp = com.Generic(pData, out arrResult);
                pDataOUT = arrResult;
                return restemp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// From here on, the messages put two spaces between the exception type name and the text,
        /// unlike the IAppServer members.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect; every failure becomes a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program argument must be an object array; the service's output array is returned
        /// boxed in pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrResult;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrResult);
                pDataOUT = arrResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes through the service's integer result; the input must be an object array.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// No result; the input must be an object array, and failures follow the same mapping as
        /// BuscarFechaServidor.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only member outside IAppServer that reconnects and retries once after both
        /// communication errors and timeouts. pStError comes straight from the service.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arrResult;
            int respuesta;
            try
            {
                respuesta = com.EjecutarSQL((object[])pDataIN, out arrResult, out pStError);
                pDataOUT = arrResult;
                return respuesta;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {                
                // The retry casts pDataIN again, so the caller's array is resent unchanged on the
                // new channel.
                InicializaServer();
                respuesta = com.EjecutarSQL((object[])pDataIN, out arrResult, out pStError);
                pDataOUT = arrResult;
                return respuesta;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                respuesta = com.EjecutarSQL((object[])pDataIN, out arrResult, out pStError);
                pDataOUT = arrResult;
                return respuesta;
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect; it returns the service's result, output array and error text.
        /// </summary>
        public int PNmCalRango(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arrResult;
                int restemp = com.PNmCalRango((object[])pDataIn, out arrResult, out pStError);
                pDataOut = arrResult;
                return restemp;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        

        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel cannot be closed cleanly, so it is aborted. Any other state
                // gets an orderly Close. Both casts rely on com being a generated client channel.
                if (((System.ServiceModel.IClientChannel)com).State != System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.ICommunicationObject)com).Close();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
            }
        }

       
    }

    /// <summary>
    /// COM-visible interface for the operations outside IAppServer. Its Guid and member order
    /// define the interface that COM clients bind to, so changing either affects existing clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("6FF9BDFF-8C4F-4A1A-8AEF-1656246FE169")]
    public interface IGapsoComBridge
    {
        /// <summary>
        /// Must be called before the other members, since it creates the channel they use.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Call after Set_Appserver and before calls that may reconnect, because its input is what
        /// a reconnect replays.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int PNmCalRango(object pDataIn, out object pDataOut, out string pStError);
    }
}
