/*
 * Relays a COM client's calls to a session-based WCF service and turns replies and failures into
 * forms COM can take. Set_Appserver records the address and project and opens the channel,
 * ProgramLogin records its input, and InicializaServer uses both to open a fresh channel and log
 * in again before a resend. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL resend once after
 * communication loss or timeout. AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest resend only after communication loss, and the remaining calls never resend.
 * Variant inputs are cast or wrapped into object[] for the contract, and server faults pass only
 * their message to a COMException.
 */
namespace KNmCentpBD
{
    using Midas;
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KNmCentpBD.ServiceReference;
    using KactusDiscovery;

    /// <summary>
    /// COM-visible bridge that forwards each call over its WCF channel. Server faults and
    /// other failures reach the COM client as COMException. Some calls reconnect and retry once on
    /// communication loss or timeout. Set_Appserver must run before any other call, because channel
    /// stays null until then.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("6D9B25F3-79FF-4B3F-B7B8-806356F42BA7"), ProgId("KNmCentpBD.KNmCentp")]
    public class KNmCentp : IKNmCentp, IAppServer, IDisposable
    {
        /// <summary>
        /// Set_Appserver is the only place this is assigned. Every method calls through it
        /// directly, so a call made before Set_Appserver fails with NullReferenceException, which
        /// the general catch of that method turns into a COMException.
        /// </summary>
        private ICentpServiceContract channel;
        /// <summary>
        /// Input of the most recent ProgramLogin call, kept so InicializaServer can log in again
        /// with the same data on a new channel. It is null until ProgramLogin has been called.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the login replayed by InicializaServer. Nothing in this class
        /// reads it back.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Receives the error text of the replayed login. It becomes the message of the
        /// COMException thrown when that login returns 1.
        /// </summary>
        private string g_txtError;
        /// <summary>
        /// This field and the next hold the arguments of the last Set_Appserver call, so
        /// InicializaServer can build a replacement channel to the same address and project.
        /// </summary>
        private string g_address;
        private string g_project;

        /// <summary>
        /// Sends a delta to the named provider and reports failed records through ErrorCount. A
        /// null reply is returned as DBNull.Value, so the COM client gets DBNull rather than a null
        /// reference, and both resend paths apply the same mapping.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // ahead of the next one. Otherwise a server-side fault would trigger a reconnect
                // and resend instead of reaching the client with the server's message.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, replays the last login, then resends once. The resend runs
                // inside the catch block and outside the try, so if it fails again its exception
                // leaves the method as is, not as a COMException. The same holds for every resend
                // in this class.
                this.InicializaServer();
                return this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
            catch (TimeoutException)
            {
                this.InicializaServer();
                return this.channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
			}
            catch (Exception exception)
            {
                // Any other failure reaches COM with the exception type name joined to its message
                // with no separator.
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string, on the first call and on the resend
            // alike.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            // The contract takes Params as object[]. An array passes as is and any other value is
            // wrapped. For example, 5 becomes { 5 }, a DBNull (already turned into "") becomes {
            // "" }, and null becomes { null }.
            object[] paramArray = Params as object[] ?? new object[] { Params };
            try
            {
                var recordset = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                // The caller's Params is always reset to "" after a successful call. Values the
                // server writes back into paramArray are not copied to it.
                Params = "";
                return recordset;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The resend reuses the already converted CommandText and paramArray, so both
                // attempts send the same arguments.
                var recordset = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
				Params = "";
				return recordset;
			}
            catch (TimeoutException)
            {
                this.InicializaServer();
                var recordset = this.channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return recordset;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // DBNull becomes a one-element array holding an empty string, and any other value is
            // cast. An array passes through and null is sent as null. A non-array throws
            // InvalidCastException here, before the try, so it leaves the method as that exception
            // rather than as a COMException.
            object[] dataArray = Data is DBNull ? new object[] { "" } : (object[])Data;
            try
            {
                return this.channel.AS_DataRequest(ProviderName, dataArray);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects through InicializaServer and resends the same dataArray once.
                this.InicializaServer();
                return this.channel.AS_DataRequest(ProviderName, dataArray);
            }
            catch (TimeoutException exception)
            {
                // Here a timeout is not retried. The COM message is the exception type name
                // followed by the fixed inactivity text in InactivityMessage, not the original message.
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_DataRequest. Communication loss reconnects and resends
        /// once, and a timeout becomes the exception type name followed directly by the inactivity
        /// text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.channel.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Uses the same reconnect and timeout handling as AS_GetProviderNames. On a resend,
        /// OwnerData is passed again by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without any conversion. The failure handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ calls, nothing is resent here. Communication loss becomes a
        /// COMException carrying only the original message, without the type name. Params and
        /// OwnerData go to the contract unchanged, with none of the wrapping done in AS_GetRecords.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so even a login that then fails is the one
                // InicializaServer will replay later.
                this.g_data_in = p_data_in;
                // The cast accepts only object[] or null. Any other value throws
                // InvalidCastException, which the last catch converts.
                var r = this.channel.ProgramLogin((object[])p_data_in, out var aux, out p_txtError);
                p_data_out = aux;
                return r;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Communication loss and timeout do not throw here. They return 0, set p_data_out
                // to a boxed 0 and put the exception message in p_txtError. Inside
                // InicializaServer this 0 does not match the failure code 1, so the reconnect goes
                // on and the original call is resent.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                // Unlike most other methods, this general catch drops the exception type name and
                // passes only the message.
                throw new COMException(exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            // A DBNull input is sent as { "" }. The cast also runs before the try, so a non-array
            // leaves the method as InvalidCastException.
            object[] dataInArray = pDataIN is DBNull ? new object[] { "" } : (object[])pDataIN;
            try
            {
                var r = this.channel.Generic(dataInArray, out var aux);
                pDataOUT = aux;
                return r;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // There is no reconnect here. Communication loss and timeout both produce the type
                // name followed directly by the inactivity text, which asks the user to log in
                // again.
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// This method, the four after it and Divipol share one shape. None of them resends. Each
        /// non-fault message is the exception type name, two spaces, then either the inactivity
        /// text or the original message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.channel.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.channel.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma is reported through
                // the general catch as a COMException. pDataOUT is assigned only on success,
                // because every failure path throws.
                this.channel.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out var aux);
				pDataOUT = aux;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The server's integer result is returned unchanged. A non-array pDataIN fails the
                // cast inside the try and becomes a COMException.
                return this.channel.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // No result comes back, so success is known only by the absence of an exception.
                this.channel.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

		/// <summary>
		/// Resends like AS_ApplyUpdates. Communication loss or timeout calls InicializaServer and
		/// sends the same pDataIN once more.
		/// </summary>
		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                var r = this.channel.EjecutarSQL((object[])pDataIN, out var aux, out pStError);
                pDataOUT = aux;
                return r;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // A non-array pDataIN already fails its cast on the first attempt and goes to the
                // general catch, so this resend only runs after a channel failure on a successful
                // cast.
                var r = this.channel.EjecutarSQL((object[])pDataIN, out var aux, out pStError);
				pDataOUT = aux;
                return r;
			}
            catch (TimeoutException)
            {
                this.InicializaServer();
                var r = this.channel.EjecutarSQL((object[])pDataIN, out var aux, out pStError);
                pDataOUT = aux;
                return r;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the server's status and error text in the same way as EjecutarSQL, but never
        /// reconnects. Both connection failures end in the inactivity message.
        /// </summary>
        public int Divipol(object pDataIn, out object pDataOut, out string pStError)
        {
			try
			{
                var r = this.channel.Divipol((object[])pDataIn, out var aux, out pStError);
                pDataOut = aux;
                return r;
            }
			catch (FaultException exception)
			{
				throw new COMException(exception.Message);
			}
			catch (CommunicationException exception)
			{
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
			}
			catch (TimeoutException exception)
			{
                throw new COMException(exception.GetType().FullName + "  " + this.InactivityMessage);
			}
			catch (Exception exception)
			{
				throw new COMException(exception.GetType().FullName + "  " + exception.Message);
			}
		}

        /// <summary>
        /// Rebuilds the channel and then logs in again with the last stored login input, in that
        /// order, because a new channel carries no login. A login result of 1 becomes a
        /// COMException with the server's error text. Any other result, including the 0 that
        /// ProgramLogin returns on connection loss, lets the caller go on to resend.
        /// </summary>
        private void InicializaServer()
        {
            // Uses the values stored by the last Set_Appserver call, so that call must have
            // happened before any resend path can work.
            this.Set_Appserver(this.g_address, this.g_project);
            // The replayed login's output goes into the fields, not to any caller. If ProgramLogin
            // was never called, g_data_in is null and that null is what gets sent.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_txtError) == 1)
            {
                throw new COMException(this.g_txtError);
            }
        }

        /// <summary>
        /// Stores the address and project for later reconnects and replaces the current channel
        /// with a new one, aborting the old one. Any earlier login must be repeated on the new
        /// channel.
        /// </summary>
        public void Set_Appserver(string address, string project)
        {
            this.g_address = address;
            this.g_project = project;
            if (this.channel != null)
            {
                ((IClientChannel)this.channel).Abort();
            }
            // The contract requires a session, so the new channel starts a fresh one. This is why
            // InicializaServer logs in again right after this call.
            this.channel = new ServiceWrapper<ICentpServiceContract>(address, project).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (this.channel != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted. Otherwise
                // Close ends the session gracefully.
                if (((IClientChannel)this.channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.channel).Abort();
                }
                else
                {
                    ((IClientChannel)this.channel).Close();
                }
            }
        }

		/// <summary>
		/// Fixed Spanish text telling the user that the inactivity time was exceeded and asking
		/// them to log in again. It is joined to the exception type name directly in the AS_
		/// methods and Generic, and after two spaces in the later methods.
		/// </summary>
		private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
	}

	/// <summary>
	/// COM interface the client binds to by this GUID. It declares the login, server-date and
	/// program-level operations of KNmCentp, and none of the AS_ operations.
	/// </summary>
	[ComVisible(true)]
    [Guid("EE8BA6C8-49D2-4B55-AF5A-B284E914CB6E")]
    public interface IKNmCentp
    {
        /// <summary>
        /// Metodo que agrega la direccion del appserver
        /// </summary>
        /// <param name="address">Direccion del appserver</param>
        /// <param name="project">Proyecto al cual se desea Conectar</param>
		void Set_Appserver(string address, string project);

        /// <summary>
        /// Metodo que autentica al usuario y verifica que sea valido
        /// </summary>
        /// <param name="p_data_in">Datos de entrada de la validacion</param>
        /// <param name="p_data_out">Datos retornados por la validacion</param>
        /// <param name="p_txtError">error obtenido al realizar la validacion de usuarios</param>
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Metodo que ejecuta procedimientos
        /// </summary>
        /// <param name="pDataIN">Validaciones es decir que procedimiento ejecutar en la base de datos</param>
        /// <param name="pDataOUT">valores que se reciben del procedimiento</param>
		int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Metodo que hace busqueda de la fecha del servidor
        /// </summary>
        /// <returns>Fecha del Servidor</returns>
		DateTime BuscarFechaServidor();

        /// <summary>
        /// Metodo que actualiza las salidas
        /// </summary>
        /// <param name="pStCodProg">codigo del programa al que pertenece el mensaje de salida</param>
		void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Metodo que retorna el path del programa
        /// </summary>
        /// <param name="pArrPrograma">codigo del programa en que se realizo la peticion</param>
        /// <param name="pStParams">Parametros</param>
        /// <param name="pStTipUsua">Tipo de usuario para conocer la ruta del proyecto a retornar</param>
        /// <param name="pStCodUsua">Codigo del usuario</param>
        /// <param name="pDataOUT">retorna el path del programa</param>
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

		/// <summary>
		/// The implementation casts pDataIN to object[] and passes the server's integer result back
		/// unchanged.
		/// </summary>
		int GenerarRMT(object pDataIN);

		/// <summary>
		/// The implementation casts pDataIN to object[] and returns nothing. Failures arrive only
		/// as COMException.
		/// </summary>
		void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Metodo que ejecuta un Query
        /// </summary>
        /// <param name="pDataIN">Arreglo con los parametros de entrada</param>
        /// <param name="pDataOUT">Datos retornados de la ejecucion del query</param>
        /// <param name="pStError">error Retornado</param>
		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

		/// <summary>
		/// Uses the same argument layout as EjecutarSQL: object[] input, server data in pDataOut,
		/// error text in pStError, and the server's integer result as the return value.
		/// </summary>
		int Divipol(object pDataIn, out object pDataOut, out string pStError);
    }
}
