/*
 * Exposes a COM object that forwards each call from a COM client to a session-based WCF service,
 * over a channel built from a server name and port. Set_Appserver must run first, because it
 * stores the address and creates the channel that every other method calls through. ProgramLogin
 * keeps its input so that InicializaServer can rebuild the channel and log in again after a
 * communication failure. The methods turn COM-style arguments (DBNull, single values) into the
 * object arrays the service contract takes, and turn service and channel exceptions into
 * COMException. Some methods retry once after reconnecting, while others only report the error.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPrsagBD.ServiceReference;
using KactusDiscovery;

namespace KNmPrsagBD
{
    /// <summary>
    /// COM interface for the non-Midas operations; the class below implements it alongside
    /// Midas.IAppServer, whose members are the AS_ methods.
    /// </summary>
    [ComVisible(true)]
    [Guid("A62C6739-D56C-4CBD-BACB-0F2B297787F4")]
    public interface IKNmPrsag
    {
        void Set_Appserver(string servidor, string puerto);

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
    /// AutoDual exposes the class's own members to COM late- and early-bound callers in addition to
    /// the two interfaces; every member delegates to the channel in com and adds argument
    /// conversion and error mapping.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KNmPrsagBD.KNmPrsag")]
    [Guid("C8AC37FD-0050-4B32-81F9-CBE18C0F9225")]
    public class KNmPrsag : KNmPrsagBD.IKNmPrsag, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so any call made before it fails inside its try block. It
        /// is cast to IClientChannel for Abort, Close and State, so the proxy must implement that
        /// interface.
        /// </summary>
        private ServiceReference.IKNmPrsagWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, stored so InicializaServer can log in again with the
        /// same data after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the repeated login in InicializaServer; callers never read it
        /// back.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the error text of the repeated login and becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Appended to the exception type name when a timeout or lost connection is reported. The
        /// AS_ methods join the two with no separator, and the later methods put two spaces between
        /// them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmPrsag()
        {

        }

        /// <summary>
        /// Reconnects and logs in again with the saved address and login data. Callers that retry a
        /// request depend on it throwing, so that a failed login stops the request from being
        /// resent on a channel that is not logged in.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver must have run and ProgramLogin must have been called at least once
            // first. Otherwise g_servidor, g_puerto and g_data_in are null and the reconnect
            // replays empty values.
            Set_Appserver(g_servidor, g_puerto);
            // InicializaServer treats a return of 1 as a failed login. A lost connection during
            // login also returns 1 from ProgramLogin, with the network error as its text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Storing the address before the channel is built keeps InicializaServer able to replay it
        /// even if channel creation throws.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // The old channel is aborted before it is replaced, so Dispose only has to close the
            // channel held in com at that moment.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The new proxy replaces com for every later call, including the retries done after
            // InicializaServer.
            com = new ServiceWrapper<IKNmPrsagWCF>(servidor, puerto).Channel;
        }

        /// <summary>
        /// Applies a client delta through the service; a lost connection triggers one reconnect and
        /// resend, and a timeout triggers a reconnect without resending.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {

                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes as a null Variant,
                // so the client receives a null value and not an empty reference.
                return retorno == null ? DBNull.Value : retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The reconnect and the resend run inside the catch block, so an exception from
                // either one leaves the method without passing through the catches below.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retorno == null ? DBNull.Value : retorno;
            }
            catch (System.TimeoutException ex)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Fetches records; unlike AS_ApplyUpdates, both a lost connection and a timeout lead to a
        /// reconnect and one repeat of the same request.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string, which the next step wraps, so the server
            // receives a one-element array holding "".
            if (Params is DBNull)
                Params = "";
            // The contract takes ref object[], so a single value is wrapped. For example, Params =
            // 5 gives {5}, and an existing object[] is passed unchanged.
            var Param =
                (Params is object[]
                     ? (object[])Params
                     : new object[] { Params });

            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                // Params is set to "" after the call, so the array the server sent back through
                // Param is never returned to the COM caller.
                Params = "";
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Sends a custom request to a provider; a lost connection triggers one reconnect and
        /// resend, while a timeout is reported without reconnecting.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Param;
            // The cast below runs before the try block, so a Data value that is neither DBNull nor
            // object[] raises InvalidCastException to the caller without conversion to
            // COMException.
            if (!(Data is DBNull))
                Param = (object[])Data;
            else
            {
                Param = new object[1];
                Param[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the provider names; a lost connection triggers one reconnect and repeat, and a
        /// timeout is reported.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetProviderNames; OwnerData is passed by reference both times,
        /// so the value from the repeated call is the one the caller gets.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same error handling as AS_GetParams: one reconnect and repeat on a lost connection, and
        /// a report with no reconnect on a timeout.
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Runs a provider command with no reconnect or retry in any case; a lost connection is
        /// reported with the channel's own message, not the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Logs in through the service and returns the server's result code unchanged. Connection
        /// failures and timeouts come back as code 1 instead of exceptions, and other errors become
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so it is kept for InicializaServer even if
                // the login then fails.
                g_data_in = p_data_in;
                object[] returnPData;
                // p_data_in must be an object[]; any other type fails the cast, which the final
                // catch turns into a COMException.
                var returnParams = com.ProgramLogin((object[])p_data_in, out returnPData, out p_txtError);
                p_data_out = returnPData;
                return returnParams;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On failure the output is a boxed zero rather than an array, so callers have to
                // check the return code before reading it.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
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
        /// Runs a generic server operation; a lost connection is reported as inactivity with no
        /// reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrayGen;
            // DBNull becomes a one-element array holding "". Any other input must be an object[],
            // and this cast runs outside the try block.
            if (pDataIN is DBNull)
            {
                arrayGen = new object[1];
                arrayGen[0] = "";
            }
            else
                arrayGen = (object[])pDataIN;
            object[] returnPData;
            try
            {
                var returnGen = com.Generic(arrayGen, out returnPData);
                pDataOUT = returnPData;
                return returnGen;
            }
            catch (System.ServiceModel.FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time; every failure, including a lost connection, is
        /// reported without reconnecting.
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
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as BuscarFechaServidor: the program code is passed through, and any failure
        /// becomes COMException with no retry.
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

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma is cast inside the try block, so a value that is not an object[] ends up in
        /// the final catch and is reported with its exception type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] returnPData;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out returnPData);
                pDataOUT = returnPData;
            }
            catch (System.ServiceModel.FaultException ex)
            {

                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's result code unchanged; a pDataIN that is not an object[] fails its
        /// cast inside the try block and becomes COMException.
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

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as GenerarRMT, with no return value and no reconnect on any failure.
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

                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs a statement through the service and returns its code, output array and error text;
        /// a lost connection triggers one reconnect and resend.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] returnPData;
                int returnSQL = com.EjecutarSQL((object[])pDataIN, out returnPData, out pStError);

                pDataOUT = returnPData;
                return returnSQL;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A fresh returnPData is declared here because the one in the try block is out of
                // scope in the catch.
                InicializaServer();
                object[] returnPData;

                int returnSQL = com.EjecutarSQL((object[])pDataIN, out returnPData, out pStError);
                pDataOUT = returnPData;
                return returnSQL;
            }
            catch (System.TimeoutException ex)
            {
                // The server may still be running the statement or have run it, so it is not sent
                // again.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A channel in the Faulted state cannot close gracefully, and calling Close on it throws,
        /// so it is aborted instead; any other state is closed normally.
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
