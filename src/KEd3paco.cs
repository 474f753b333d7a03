/*
 * Exposes a session-bound WCF service to COM. Most methods turn COM variants into object arrays,
 * call the channel held in com, and rethrow WCF failures as COMException. Set_Appserver has to run
 * first, because it saves the server and port and builds the channel. ProgramLogin then saves its
 * input. With those saved values, InicializaServer can rebuild the channel and replay the login,
 * and some methods then repeat their call once. Each method decides for itself whether it retries,
 * whether a timeout also retries, and whether a failure comes back as the code 1 or as an
 * exception.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KEd3pacoBD.ServiceReference;

namespace KEd3pacoBD
{
    /// <summary>
    /// AutoDual builds a class interface over every public member, so COM callers reach the AS_
    /// methods and Dispose even though IKEd3paco does not declare them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6A37FEAC-B897-4F1E-83D9-8D7D36CAA2B5")]
    [ProgId("KEd3pacoBD.KEd3paco")]
    public class KEd3paco : IKEd3paco, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. A call made before then raises NullReferenceException,
        /// and the catch-all handlers turn it into a COMException.
        /// </summary>
        IKEd3pacoWCF com;

        /// <summary>
        /// g_data_in keeps the input of the latest ProgramLogin so InicializaServer can send it
        /// again. g_data_out only receives the output of that replayed login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror carries the error text of a failed replay into the COMException. g_servidor
        /// and g_puerto hold the address last passed to Set_Appserver.
        /// </summary>
        string g_Txterror, g_servidor, g_puerto;

        /// <summary>
        /// Appended after the exception type name for communication and timeout failures, either
        /// directly or after two spaces, so the caller sees this fixed text and not the WCF
        /// message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Activating the object through its ProgId needs a public parameterless constructor. The
        /// channel is built later, by Set_Appserver.
        /// </summary>
        public KEd3paco()
        {

        }
        /// <summary>
        /// Only the catch handlers call this. It replaces com with a new channel to the saved
        /// address and sends the saved login input on it.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel before building the new one, so Close is never
            // tried on the broken channel.
            Set_Appserver(g_servidor, g_puerto);
            // The replayed login reports communication failures as 1 too, so a reconnect whose login
            // fails stops here.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // Because this is thrown inside the caller's catch handler, it leaves that method
                // at once and skips the method's other handlers.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Each call aborts the old channel and opens a new one. Under SessionMode.Required, this
        /// also starts a new server session.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            // Abort is used because it neither waits nor throws, even when the channel is faulted.
            if (com != null) ((ICommunicationObject)com).Abort();

            // Dispose and this method cast the result to ICommunicationObject and IClientChannel,
            // so Channel must return a WCF client channel.
            com = new ServiceWrapper<IKEd3pacoWCF>(pStServidor, pStPuerto).Channel;
        }


        /// <summary>
        /// It retries once after a communication error. The retry is not guarded, so a second
        /// failure reaches COM as a raw .NET exception. A timeout is not retried, since the server
        /// may already have applied the update.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which COM receives as a Null variant rather
                // than Empty.
                if (obj == null) return DBNull.Value;

                return obj;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // first. A server fault is reported by its message and never causes a reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obj == null) return DBNull.Value;

                return obj;
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull turns into "" and then into a one-element array. So DBNull reaches the
            // service as [""], a scalar 5 as [5], and an existing object[] goes through unchanged.
            if (Params is DBNull) Params = "";

            object[] pParams;

            if (Params is object[])
                pParams = (object[])Params;
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                // On success the caller's Params always comes back as "". Whatever the service
                // wrote into pParams through the ref parameter is dropped.
                Params = "";

                return obj;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The reconnect and the repeated call both run inside this handler, so a failure
                // of the second attempt is not turned into a COMException.
                InicializaServer();

                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                Params = "";

                return obj;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and sends the same
                // request once more.
                InicializaServer();

                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);

                Params = "";

                return obj;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pParams;

            // Data must be DBNull or an object[], and the cast runs before the try. Any other type
            // therefore throws InvalidCastException without being wrapped. DBNull becomes [""].
            if (Data is DBNull == false)
                pParams = (object[])Data;
            else
            {
                pParams = new object[1];
                pParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pParams);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once after a reconnect. A timeout is not retried, and a failed retry
                // reaches the caller unwrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pParams);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Uses the same single reconnect and retry. With no arguments, nothing has to be
                // rebuilt before the second call.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // OwnerData is passed by reference to both attempts, so the caller gets the value
                // from the attempt that succeeds.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Row and OwnerData are sent again unchanged after the reconnect. A timeout is
                // reported rather than retried.
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the AS_ reads above, a communication error here causes no reconnect. It
                // is reported with the WCF message itself.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// It returns the service result. On a network error or timeout it returns 1 with the
        /// message in p_txtError instead of throwing, and sets p_data_out to the integer 0, not an
        /// array.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so the input of a login that then fails is still what a
                // later reconnect sends.
                g_data_in = p_data_in;

                // A non-array input throws InvalidCastException, and the catch-all below turns it
                // into a COMException carrying only its message.
                object[] pData = (object[])p_data_in;

                object[] pDataOut;

                int aux = com.ProgramLogin(pData, out pDataOut, out p_txtError);

                p_data_out = pDataOut;

                return aux;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Server faults still throw. Only network failures and timeouts are folded into
                // the return code.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }


        /// <summary>
        /// Metodo generico para consumir procedimientos con multiples parámetros
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;

            // DBNull becomes [""]. Any other non-array throws InvalidCastException in the else
            // branch, which is outside the try and so not wrapped.
            if (pDataIN is DBNull)
            {
                pData = new object[1];
                pData[0] = "";
            }
            else
                pData = (object[])pDataIN;

            try
            {
                object[] pDatOUT;

                int aux = com.Generic(pData, out pDatOUT);

                pDataOUT = pDatOUT;

                return aux;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // There is no reconnect here. com stays as it is until Set_Appserver or a method
                // that reconnects replaces it.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns>DateTime</returns>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                // The server's DateTime is returned as received. Every failure is wrapped, with
                // two spaces between the type name and the text, and none is retried.
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Actualiza las salidas del programa
        /// </summary>
        /// <param name="pStCodProg">Código del programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code goes to the service unchanged, and there is no reconnect on any
                // failure.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Busca el path del programa
        /// </summary>
        /// <param name="pArrPrograma">Array con los datos del programa</param>
        /// <param name="pStParams">Cadena con los parametros y su valor a asignar</param>
        /// <param name="pStTipUsua">Tipo de usuario: ADMIN o EMPLE</param>
        /// <param name="pStCodUsua">Código del Usuario</param>
        /// <param name="pDataOUT">Array de retorno con los datos del programa como parametros(path, usuario y clave)</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException naming InvalidCastException.
                object[] pArray = (object[])pArrPrograma;
                object[] pDatOUT;

                com.BuscarPathProgramaArreglo(pArray, pStParams, pStTipUsua, pStCodUsua, out pDatOUT);


                // pDataOUT is only assigned on success. Every failure path throws, so the out
                // value never needs a default.
                pDataOUT = pDatOUT;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Generar RMT con los datos enviados
        /// </summary>
        /// <param name="pDataIN">Array con los parametros para generar el RMT</param>
        /// <returns>Integer 1 ó 0</returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;

                // The service's integer is returned unchanged, and no failure leads to a
                // reconnect.
                return com.GenerarRMT(pData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Asigna la empresa en el servidor
        /// </summary>
        /// <param name="pDataIN">Trae el codigo de la empresa</param>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] pData = (object[])pDataIN;

                // InicializaServer replays only the login and not this call, so a channel rebuilt
                // later by another method's retry does not have it sent again.
                com.AsignaEmpresa(pData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta una sentencia SQL
        /// </summary>
        /// <param name="pDataIN">Trae el codigo sql</param>
        /// <param name="pDataOUT">Retorna los datos de la ejecución</param>
        /// <param name="pStError">detalle del error del sql</param>
        /// <returns>Integer 1 ó 0</returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // A communication error triggers one reconnect and retry. The input is cast again in the
            // handler because the try-block locals are out of scope there. A timeout is not retried,
            // since the server may already have executed the statement.
            try
            {
                object[] pData = (object[])pDataIN;
                object[] pDatOUT;

                int resul = com.EjecutarSQL(pData, out pDatOUT, out pStError);

                pDataOUT = pDatOUT;

                return resul;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] pData = (object[])pDataIN;
                object[] pDatOUT;

                int resul = com.EjecutarSQL(pData, out pDatOUT, out pStError);

                pDataOUT = pDatOUT;

                return resul;
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIn;
                object[] pDatOUT;

                // Unlike EjecutarSQL, both a communication error and a timeout reconnect and
                // repeat this call once.
                int resul = com.Progreso(pData, out pDatOUT, out pStError);

                pDataOut = pDatOUT;

                return resul;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                object[] pData = (object[])pDataIn;
                object[] pDatOUT;

                int resul = com.Progreso(pData, out pDatOUT, out pStError);

                pDataOut = pDatOUT;

                return resul;
            }
            catch (TimeoutException)
            {
                // The timeout retry is not guarded either, so a second failure leaves as a raw
                // .NET exception.
                InicializaServer();

                object[] pData = (object[])pDataIn;
                object[] pDatOUT;

                int resul = com.Progreso(pData, out pDatOUT, out pStError);

                pDataOut = pDatOUT;

                return resul;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Procesar mirrors ProgramLogin: network errors and timeouts return 1 with the message and
        /// a pDataOut of 0, and are not retried.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pData = (object[])pDataIn;
                object[] pDatOUT;

                // The input is cast inside the try, so a non-array pDataIn is wrapped by the
                // catch-all with its type name.
                int resul = com.Procesar(pData, out pDatOUT, out pStError);

                pDataOut = pDatOUT;

                return resul;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// public method for disposing the service channel, normally
        /// called from implementing client typically
        /// using a try ... finally clause
        /// </summary>
        public void Dispose()
        {
            // A faulted channel has to be aborted, because Close on it would throw.
            if (com != null)
            {
                // The cast assumes com is still the channel that Set_Appserver stored. Dispose
                // does not reset com, so the object keeps that reference afterwards.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }
}
