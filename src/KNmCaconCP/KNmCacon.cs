/*
 * Exposes a COM-visible object whose methods forward each call to a session-based WCF service
 * through the channel held in com, turning the loosely typed COM arguments into the object arrays
 * the contract expects. Set_Appserver must run first to create the channel, and ProgramLogin
 * should follow, since it records the login data that InicializaServer later replays to rebuild
 * the session. Some methods, on a CommunicationException or TimeoutException, reconnect and log in
 * again through InicializaServer and then repeat the call once; the others report the failure.
 * Failures that reach COM are rethrown as COMException, and Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices; 
using KactusDiscovery;
using System.ServiceModel; 

namespace KNmCaconBD
{
    /// <summary>
    /// AutoDual makes COM generate a dual interface from the public members, so clients can call
    /// them both late-bound through IDispatch and early-bound through the vtable.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("40019D9F-AFFC-4342-B839-273EBBD04E4C")]
    [ProgId("KNmCaconBD.KNmCacon")]
    
    public class KNmCacon : IKNmCacon, Midas.IAppServer, System.IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so a call made before that fails with
        /// NullReferenceException, which the general catch turns into a COMException.
        /// </summary>
        ServiceReference.IKNmCaconWCF com;

        /// <summary>
        /// Last login input, kept so InicializaServer can replay the same ProgramLogin after the
        /// connection is lost.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of that replayed login; it is not read afterwards.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused when reconnecting.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Fixed user-facing text placed after the exception type name when a call fails on a
        /// timeout or, in the later methods, on a communication error.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmCacon() { }

        /// <summary>
        /// Rebuilds the channel from the stored server and port and repeats the stored login. Only
        /// a return value of 1 counts as failure here; ProgramLogin returns 0 when its own service
        /// call hits a communication or timeout error, so that case does not throw and the caller's
        /// retry goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores the address so InicializaServer can reconnect to the same endpoint later.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            // Each call builds a new channel, so a reconnect replaces com for every later call on
            // this object.
            com = new ServiceWrapper<ServiceReference.IKNmCaconWCF>(pStServidor, pStPuerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) { }
        
        /// <summary>
        /// FaultException must be caught before CommunicationException because it derives from it;
        /// in the other order, server-side faults would trigger a reconnect and retry instead of
        /// being reported.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller sees a Null variant rather
                // than an Empty one.
                return result != null ? result : DBNull.Value;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer(); object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return result != null ? result : DBNull.Value; }
            catch (System.TimeoutException)
            { InicializaServer(); object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); return result != null ? result : DBNull.Value; }
            catch (System.Exception ex)
            {
                // Any other exception, such as a NullReferenceException when no channel exists, is
                // reported as its full type name followed directly by its message, with no
                // separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// The contract takes the parameters as a ref object[], so a single value is wrapped in a
        /// one-element array: DBNull becomes "" and then [""], 5 becomes [5], and an existing array
        /// is passed as is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] vParams;
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";
            if ((Params is object[]) && !(Params is System.DBNull))
                vParams = (object[])Params;
            else
            {
                vParams = new object[1];
                vParams[0] = Params;
            }

            try
            {
                // The retry in the catch blocks reuses the same vParams and ref OwnerData as this
                // first attempt.
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData);
                // Params is reset to "" after the call, so parameter values the service hands back
                // in vParams are not returned to the COM caller.
                Params = "";
                return res;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer(); object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData); Params = ""; return res; }
            catch (System.TimeoutException)
            { InicializaServer(); object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref vParams, ref OwnerData); Params = ""; return res; }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data is cast before the try block, so a value that is neither DBNull nor an object array
        /// raises InvalidCastException to the caller without being wrapped in a COMException.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] vData;

            if (!(Data is System.DBNull))
                vData = (object[])Data;
            else
            {
                vData = new object[1];
                vData[0] = "";
            }

            try
            {
                // An exception thrown by the retry inside the catch leaves the method as its own
                // type, since nothing catches exceptions raised inside a catch block.
                return com.AS_DataRequest(ProviderName, vData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer(); return com.AS_DataRequest(ProviderName, vData); }
            catch (System.TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried; it is
                // reported with the fixed Message text instead of the exception's own message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a communication error but reports a timeout, the same
        /// pattern as AS_DataRequest, AS_GetParams and AS_RowRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer(); return com.AS_GetProviderNames(); }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref, so the retry after a reconnect sends whatever value
                // the failed first attempt left in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
                
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
    
        /// <summary>
        /// Row and OwnerData go to the service unchanged; no DBNull or array conversion is applied
        /// here.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            { InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Does not reconnect on any error: a communication failure is reported with the
        /// exception's message, a timeout with the fixed Message text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Records the input before calling the service so InicializaServer can replay it; the
        /// input must be an object array, otherwise the cast fails and the general catch rethrows
        /// its message as a COMException.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] vParams = (object[])p_data_in;
                object[] xDataOut;
                int xReturn = com.ProgramLogin(vParams, out xDataOut, out p_txtError);
                // The service's array is returned to COM boxed as an object.
                p_data_out = xDataOut;
                return xReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout failures are not thrown: the method returns 0, with
                // the exception message as error text and the boxed integer 0 as output, which
                // InicializaServer does not treat as a failed login.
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
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""]; any other non-array input fails the cast, which sits
        /// outside the try. No error is retried here, and communication and timeout failures are
        /// both reported with the fixed Message text.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] vParams;
            if (pDataIN is System.DBNull)
            {
                vParams = new object[1];
                vParams[0] = "";
            }
            else
                vParams = (object[])pDataIN;

            try
            {
                object[] xDataOut;
                int xReturn = com.Generic(vParams, out xDataOut);
                pDataOUT = xDataOut;
                return xReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's DateTime unchanged. From here on the error texts put two spaces
        /// between the type name and the message, and of the methods below only EjecutarSQL
        /// reconnects.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array; the cast sits inside the try, so a wrong type
        /// reaches COM as a COMException naming System.InvalidCastException. The service's array is
        /// returned through pDataOUT as an object.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] vParams = (object[])pArrPrograma;
                object[] xDataOut;
                com.BuscarPathProgramaArreglo(vParams, pStParams, pStTipUsua, pStCodUsua, out xDataOut);
                pDataOUT = xDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array argument is reported as a
                // COMException that starts with System.InvalidCastException.
                object[] vParams = (object[])pDataIN;
                return com.GenerarRMT(vParams);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast rule as GenerarRMT; nothing comes back from the service, so errors
                // surface only as a COMException.
                object[] vParams = (object[])pDataIN;
                com.AsignaEmpresa(vParams);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and repeats the query once on either a communication error or a timeout. The
        /// retry repeats the cast because the first attempt's locals are scoped to the try block.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            try
            {
                object[] vParams = (object[])pDataIN;
                object[] xDataOut;
                int xReturn = com.EjecutarSQL(vParams, out xDataOut, out pStError);
                pDataOUT = xDataOut;
                return xReturn;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // InicializaServer throws a COMException if the replayed login returns 1, and in
                // that case the query is not repeated.
                InicializaServer();
                object[] vParams = (object[])pDataIN;
                object[] xDataOut;
                int xReturn = com.EjecutarSQL(vParams, out xDataOut, out pStError);
                pDataOUT = xDataOut;
                return xReturn;
            }
            
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] vParams = (object[])pDataIN;
                object[] xDataOut;
                int xReturn = com.EjecutarSQL(vParams, out xDataOut, out pStError);
                pDataOUT = xDataOut;
                return xReturn;
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
        /// otherwise Close ends the session. Only the channel in com is released.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
