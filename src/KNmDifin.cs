/*
 * Exposes a remote application server to COM clients by forwarding each call to a sessionful WCF
 * channel held in one field. Most methods adapt COM variants to `object[]`, and DBNull becomes a
 * one-element array holding an empty string. They rethrow service faults, link failures, timeouts
 * and other errors as COMException. Set_Appserver must run first to build the channel, and
 * ProgramLogin second, because it stores the input that InicializaServer replays. A few read
 * methods reconnect through InicializaServer and repeat the call once after a dropped link. Others
 * only reconnect and throw, or throw without reconnecting.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmDifinBD.ServiceReference;
using Midas;

namespace KNmDifinBD
{
    /// <summary>
    /// The COM contract for the non-server calls; its fixed Guid is what registered COM clients
    /// bind to, so changing it or its members breaks existing callers.
    /// </summary>
    [ComVisible(true),
    Guid("5C1A5586-C742-4F1F-A1EB-1A9E73535BDC")]
    public interface IKNmDifin
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes the class members on a dual interface, so both early-bound and late-bound
    /// callers using the ProgId can reach these methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual),
    ComVisible(true),
    Guid("9BB6509D-4516-4D23-A151-E85966725E9D"),
    ProgId("KNmDifinBD.KNmDifin")]
    public class KNmDifin : IKNmDifin, IAppServer, IDisposable
    {
        #region IAppServer

        /// <summary>
        /// Null until Set_Appserver runs, and every forwarding call dereferences it; a call made
        /// earlier fails with NullReferenceException, which the general handler turns into a
        /// COMException starting with that type name.
        /// </summary>
        private IAppServerWcf com;
        /// <summary>
        /// The raw input of the last ProgramLogin call, kept so that InicializaServer can log in
        /// again with the same data on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the output and error text of the replayed login; only the error text
        /// is read, to build the exception when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The endpoint values from the last Set_Appserver call, reused when the channel is
        /// rebuilt.
        /// </summary>
        private string g_direccion;
        private string g_servicio;

        /// <summary>
        /// Text appended to the exception type name for timeouts and link failures, so the COM
        /// caller sees a prompt to log in again rather than the raw WCF message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is turned into DBNull.Value, so the COM caller receives a null
                // variant instead of an empty one.
                return (result == null) ? System.DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // before the next one or server faults would trigger a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A dropped channel is replaced and logged in again, but the update is not sent
                // again: the server may already have applied it. The same holds on a timeout.
                InicializaServer();
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                // The type name and Message are joined with no separator here, giving
                // "System.TimeoutException" followed directly by the text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params is normalised before the call: DBNull becomes "" and then [""], a scalar 5
        /// becomes [5], and an array such as [1, 2] is passed as it is. A null CommandText is sent
        /// as "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] objValue;
            if (Params is object[] && !(Params is DBNull))
            {
                objValue = (object[])Params;
            }
            else
            {
                objValue = new object[1];
                objValue[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objValue, ref OwnerData);
                // The caller's Params is reset to "" after a successful call; any values the
                // server returns through the array are not copied back to it.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After a dropped link or a timeout the channel is rebuilt, the login is replayed
                // and the read is sent once more with the same arguments. An exception from this
                // second call leaves the method unwrapped, because sibling handlers do not catch
                // it.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objValue, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objValue, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data is either DBNull, which is sent as [""], or must already be an array. The cast runs
        /// before the try, so a scalar raises InvalidCastException directly instead of a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objValue;
            if (!(Data is System.DBNull)) objValue = (object[])Data;
            else
            {
                objValue = new object[1];
                objValue[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objValue);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a dropped link is retried, once, after reconnecting. A timeout is reported
                // without rebuilding the channel.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, objValue);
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
        /// Same pattern as AS_DataRequest: one retry after a dropped link, no reconnect on timeout.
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
                // OwnerData is passed again in the state left by the failed call.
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and OwnerData go to the server unchanged; unlike the read calls, no DBNull
                // conversion is made here.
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

        /// <summary>
        /// No reconnect happens here on any failure, so after a dropped link the faulted channel
        /// stays in place until another method or Set_Appserver replaces it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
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

        #endregion
        #region IKNmDifin Miembros

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and call, so even a login that fails can
                // later be replayed by InicializaServer with the same data.
                g_data_in = p_data_in;
                // A non-array input makes this cast throw inside the try. The general handler then
                // reports it with the message only and no type name. A null input passes the cast
                // and is sent as null.
                object[] objValue = (object[])p_data_in;
                object[] objValueR;
                int result = com.ProgramLogin(objValue, out objValueR, out p_txtError);
                p_data_out = objValueR;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Link failures during login are returned, not thrown: the result is 1, as for a
                // login the server refuses, the output is the number 0, and the exception text
                // goes to p_txtError, so the replay in InicializaServer raises it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""]; any other value must be an array. The cast is outside the
        /// try, so a wrong type escapes as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objValue;
            if (pDataIN is System.DBNull)
            {
                objValue = new object[1];
                objValue[0] = "";
            }
            else
            {
                objValue = (object[])pDataIN;
            }
            try
            {
                object[] objValueR;
                int result = com.Generic(objValue, out objValueR);
                pDataOUT = objValueR;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Link failures and timeouts are reported but not retried or reconnected, so the
                // next call still uses the same channel.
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // From here on the messages put two spaces between the type name and the text, for
                // example "System.TimeoutException  " followed by Message.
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
                // The cast sits inside the try, so a non-array pArrPrograma ends up as a
                // COMException starting with "System.InvalidCastException  ".
                object[] objValue = (object[])pArrPrograma;
                object[] objValueR;
                com.BuscarPathProgramaArreglo(objValue, pStParams, pStTipUsua, pStCodUsua, out objValueR);
                pDataOUT = objValueR;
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
                // A null pDataIN passes this cast and is sent as null; a scalar fails the cast and
                // is reported through the general handler.
                object[] objValue = (object[])pDataIN;
                return com.GenerarRMT(objValue);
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
                // Like GenerarRMT, this keeps the channel as it is after a link failure or
                // timeout; only AS_ methods, ProgramLogin's caller InicializaServer and
                // EjecutarSQL rebuild it.
                object[] objValue = (object[])pDataIN;
                com.AsignaEmpresa(objValue);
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // pStError is an out parameter filled only by the server; on any exception the
                // method throws, so the caller never sees a partial result.
                object[] objValue = (object[])pDataIN;
                object[] objValueR;
                int result = com.EjecutarSQL(objValue, out objValueR, out pStError);
                pDataOUT = objValueR;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The login is replayed on a new channel, but the statement is not sent again: it
                // may already have run on the server before the link dropped or the call timed out.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
        #region " Crear el Conexión "

        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver arguments and replays the last
        /// ProgramLogin input, so it only works after both have been called once. A result of 1
        /// from the replayed login, a refusal or a dropped link, is raised as a COMException
        /// carrying its error text.
        /// </summary>
        private void InicializaServer()
        {
            //creación del objeto de servidor. 
            Set_Appserver(g_direccion, g_servicio);
            //invocación del método remoto que carga y devuelva los parámetros necesarios para la ejecución 
            //del objeto AppServer
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // The replayed login returned 1, either because the server refused it or because
                // ProgramLogin caught a link failure or timeout. The caller's original operation
                // is then abandoned with this text instead of its own error.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// The endpoint values are kept so that InicializaServer can rebuild the channel later.
        /// Calling this again aborts the previous channel before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_direccion = valueA;
            g_servicio = valueB;
            // Abort is used instead of Close because the old channel may be faulted. Close on a
            // faulted WCF channel throws, while Abort does not.
            if (com != null) ((IClientChannel)com).Abort();
            // The new channel replaces the old one for all later calls, including those that
            // triggered the reconnect through InicializaServer.
            com = new ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the current channel; calling it before Set_Appserver does nothing because the
        /// field is still null.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel must be aborted, since Close on it would throw
                // CommunicationObjectFaultedException. A healthy one is closed so its session ends
                // normally.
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
        #endregion
    }
}
