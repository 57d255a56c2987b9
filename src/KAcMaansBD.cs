/*
 * Exposes a WCF service to COM clients. KAcMaans implements IKAcMaans and Midas.IAppServer by
 * forwarding each call to a channel of ServiceReference.IKAcMaansWCF, converting COM variants such
 * as DBNull and boxed arrays into the contract's typed arrays. Set_Appserver must run first,
 * because it creates the channel and records the host and port. ProgramLogin records its input so
 * that InicializaServer can later rebuild the channel and log in again with the same data. On a
 * CommunicationException, and for some methods also on a TimeoutException, several methods call
 * InicializaServer and repeat the call once; all other errors reach the caller as COMException,
 * and Dispose closes or aborts the channel.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KAcMaansBD
{
    /// <summary>
    /// COM registration. ComVisible with an AutoDual class interface supports both early and late
    /// binding, and the ProgId lets COM clients create the object by name. The Guid is the CLSID,
    /// so changing it breaks existing registrations.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("21DDE683-E955-4F23-8144-E88A45F94783")]
    [ProgId("KAcMaansBD.KAcMaans")]
    public class KAcMaans: IKAcMaans, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel shared by every method. It is null until Set_Appserver runs and is replaced each
        /// time InicializaServer reconnects. A call made before Set_Appserver dereferences null,
        /// and the resulting NullReferenceException lands in that method's general catch and
        /// becomes a COMException.
        /// </summary>
        ServiceReference.IKAcMaansWCF com = null;
        /// <summary>
        /// Input of the last ProgramLogin call. It is stored before being cast so that
        /// InicializaServer can repeat the login with identical data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out targets for the re-login in InicializaServer; g_Txterror supplies the exception
        /// message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint recorded by Set_Appserver so that InicializaServer can rebuild the channel to
        /// the same host and port.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Handler order matters: FaultException derives from CommunicationException, so it must
        /// come first. Otherwise a service fault would trigger a reconnect and retry instead of
        /// being reported to the caller.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value, so the caller receives a null
                // variant rather than a null reference.
                if (obj == null)
                    return DBNull.Value;
                else
                    return obj;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // On a connection failure, rebuild the channel, log in again with the stored data,
                // and repeat the call once. An exception thrown by this retry is not caught by the
                // sibling handlers, so it reaches the caller with its own type rather than as a
                // COMException.
                InicializaServer();
                object obj;
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return DBNull.Value;
                else
                    return obj;
            }
            catch (TimeoutException)
            {
                // Timeouts get the same reconnect-and-retry here, unlike AS_DataRequest and
                // others, which report a timeout using MensajeInactividad.
                InicializaServer();
                object obj;
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obj == null)
                    return DBNull.Value;
                else
                    return obj;
            }
            catch (Exception e)
            {
                // Any other error keeps its type name in the message, joined directly to the text
                // with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The COM signature passes Params as a plain object, but the contract expects object[], so
        /// the value is normalized into an array before the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull becomes "" before wrapping, so the service receives the one-element array
            // {""} instead of a DBNull.
            if (Params is DBNull) Params = "";

            // An array is passed through unchanged; any other value is wrapped, so Params = 5
            // becomes {5}.
            Object[] obj;
            if (Params is object[] && !(Params is DBNull))
                obj = (object[])Params;
            else
            {
                obj = new object[1];
                obj[0] = Params;
            }

            try
            {
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // Params is reset to "" after the call, so anything the service writes back into
                // obj is not copied to the caller.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-retry as AS_ApplyUpdates, reusing the obj and CommandText
                // prepared above for the second attempt.
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DBNull Data becomes {""}; any other value must be an object[]. The cast happens before
        /// the try, so a non-array raises InvalidCastException directly to the caller, not a
        /// COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] obj;
            if (!(Data is DBNull))
                obj = (object[])Data;
            else
            {
                obj = new object[1];
                obj[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only connection failures are retried in this method.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException e)
            {
                // A timeout is not retried: the caller receives the exception type name followed
                // by MensajeInactividad.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same error pattern as AS_DataRequest: reconnect and retry once on a connection failure,
        /// and report a timeout using the inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern; any OwnerData value the service returns is passed back to the
        /// caller by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern; Row is forwarded unchanged, with no DBNull conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, this one retries nothing: a connection failure becomes a
        /// COMException carrying its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #region "Métodos públicos"

        /// <summary>
        /// Login entry point. g_data_in is stored before the cast so that InicializaServer can
        /// later repeat this login with the same input.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try, and the general
                // handler turns it into a COMException carrying only the message.
                object[] aValores = (object[])p_data_in;
                object[] resultado;

                int retorno = com.ProgramLogin(aValores, out resultado, out p_txtError);
                p_data_out = resultado;
                return retorno;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection errors and timeouts are not rethrown: the method returns 0, sets
                // p_data_out to a boxed 0, and puts the exception message in p_txtError. Because
                // InicializaServer calls this method, a failed re-login returns 0 instead of
                // throwing, and the caller's retry then runs on the new channel.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Text appended to COMException messages when a call is abandoned after a connection
        /// failure or timeout; it tells the user the inactivity time was exceeded and asks them to
        /// log in again.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then repeats the last login using
        /// g_data_in. It relies on earlier Set_Appserver and ProgramLogin calls having stored the
        /// endpoint and the login data.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            int resultado = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // A login result of 1 stops the reconnect by throwing a COMException with the returned
            // error text, so the caller's retry never runs.
            if (resultado == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// DBNull input becomes {""}; any other value must be an object[], and because the cast
        /// precedes the try, a wrong type escapes as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] aDataIN;
            if (pDataIN is DBNull)
            {
                aDataIN = new Object[1];
                aDataIN[0] = "";
            }
            else
                aDataIN = (object[])pDataIN;
            try
            {
                object[] resultado;
                int retorna = com.Generic(aDataIN, out resultado);
                pDataOUT = resultado;
                return retorna;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No retry in this method: both connection failures and timeouts report the
                // inactivity message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Query with no retry. From here on, messages join the exception type name and its text
        /// with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the program code unchanged; every error, including a connection failure, ends
        /// as a COMException with no reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array argument becomes a COMException that includes
        /// the exception type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] aDataIN = (object[])pArrPrograma;
                object[] resultado;
                com.BuscarPathProgramaArreglo(aDataIN, pStParams, pStTipUsua, pStCodUsua, out resultado);
                pDataOUT = resultado;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same shape as the methods above: the array cast and the call share one try, and there is
        /// no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                return com.GenerarRMT(aDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                com.AsignaEmpresa(aDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_ApplyUpdates, both connection failures and timeouts trigger InicializaServer and
        /// one retry. The argument is cast again in each handler because the variables declared in
        /// the try block are out of scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] aDataIN = (object[])pDataIN;
                object[] resultado;
                int retorna = com.EjecutarSQL(aDataIN, out resultado, out pStError);
                pDataOUT = resultado;
                return retorna;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] aDataIN = (object[])pDataIN;
                object[] resultado;
                int retorna = com.EjecutarSQL(aDataIN, out resultado, out pStError);
                pDataOUT = resultado;
                return retorna;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] aDataIN = (object[])pDataIN;
                object[] resultado;
                int retorna = com.EjecutarSQL(aDataIN, out resultado, out pStError);
                pDataOUT = resultado;
                return retorna;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Must be called before any other method. It records the host and port for later
        /// reconnects and replaces com with the channel produced by a new ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host; g_port = port;
            com = new ServiceWrapper<ServiceReference.IKAcMaansWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) { }

        /// <summary>
        /// Close throws on a faulted WCF channel, so a faulted channel is aborted instead; a
        /// channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // The cast relies on the WCF channel proxy also implementing IClientChannel.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.ICommunicationObject)com).Close();
            }
        }
    }

    #region "INTERFAZ"

    /// <summary>
    /// COM interface for the methods outside IAppServer. Its Guid is the IID clients bind to, so
    /// the member order and signatures here form a binary contract that callers depend on.
    /// </summary>
    [ComVisible(true)]
    [Guid("65802457-B833-4B22-9474-6F9C1F6FCD05")]
    public interface IKAcMaans
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion
}
