/*
 * Wraps a WCF channel to a session-based service in a COM-visible class, forwarding each call and
 * reshaping COM arguments such as DBNull or untyped objects into the object[] the contract takes.
 * Set_Appserver must run first to create the channel, and ProgramLogin records its input; together
 * they let InicializaServer rebuild the channel and replay the login. Most data-provider calls and
 * EjecutarSQL answer a CommunicationException that way and retry once, while other failures
 * surface as COMException. Dispose ends the channel.
 */
using System;
using System.ServiceModel;
using KNmPsupeBD.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmPsupeBD
{
    /// <summary>
    /// AutoDual publishes the public members, including the IAppServer ones, as a dual COM
    /// interface, and the ProgId lets COM clients create the class by name.
    /// </summary>
    [Guid("1AE85F07-83E9-4553-A785-91573AD6CFAD"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("KNmPsupeBD.KNmPsupe")]
    public class KNmPsupe : IKNmPsupe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name in the COM errors raised for timeouts and, in
        /// several methods, for communication failures, replacing the original exception text
        /// there.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs; a forwarding call made before then reaches a null
        /// channel, and its general catch turns the resulting NullReferenceException into a
        /// COMException.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Input of the last ProgramLogin call, resent by InicializaServer after the channel is
        /// rebuilt.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receive the output and error text of the resent login; g_Txterror becomes the
        /// COMException message when that login returns 1.
        /// </summary>
        private object g_data_out = null;
        private String g_Txterror = null;
        /// <summary>
        /// Arguments of the last Set_Appserver call, reused by InicializaServer to rebuild the
        /// channel with the same settings.
        /// </summary>
        private String g_valueA = null;
        private String g_valueB = null;

        #region IAppserver Members

        /// <summary>
        /// Sends a delta of changes and returns the service result, with null turned into
        /// DBNull.Value so COM clients get a database-null variant; the service fills ErrorCount
        /// and OwnerData.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var Result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return System.DBNull.Value;
                else
                    return Result;
            }
            catch (FaultException err)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // first: a fault reported by the service is passed on as its message and does not
                // trigger a reconnect.
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // The channel is rebuilt and the login resent, then the call is made once more; an
                // exception from this second attempt leaves the method unconverted, since sibling
                // catch blocks do not handle it.
                this.InicializaServer();
                var Result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (Result == null)
                    return System.DBNull.Value;
                else
                    return Result;
            }
            catch (TimeoutException err)
            {
                // Not retried: the server may have applied the delta already.
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                // The message is the full type name joined directly to the text, e.g.
                // System.InvalidCastException followed by its message with no separator.
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Fetches records for a provider, reshaping the COM Params variant into the object[] the
        /// contract expects.
        /// </summary>
        public object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText from COM is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull Params become an empty string and are then wrapped, so the service receives
            // an array holding one empty string.
            if (Params is DBNull) Params = "";
            object[] pParams;
            // Any non-array value, including the empty string, is wrapped in a one-element array
            // because the service contract takes object[].
            if (Params is object[])
            {
                pParams = (object[])Params;
            }
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }
            object Result;
            try
            {
                Result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // The caller's Params is set to an empty string after a successful call; whatever
                // the service writes back into pParams does not reach it.
                Params = "";
                return Result;
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                this.InicializaServer();
                Result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException err)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here also triggers a reconnect
                // and one more attempt with the same arguments.
                this.InicializaServer();
                Result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Sends a data request for a provider; Data must be an object[] or DBNull, the latter sent
        /// as an array holding one empty string.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            object[] pParams;
            // This cast runs before the try, so Data of any other type raises InvalidCastException
            // directly instead of a COMException.
            if (!(Data is DBNull))
                pParams = (object[])Data;
            else
            {
                pParams = new object[1];
                pParams[0] = "";
            }


            try
            {
                return this.com.AS_DataRequest(ProviderName, pParams);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, pParams);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Returns the provider names; a communication failure leads to a reconnect and one retry,
        /// other failures to a COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Fetches a provider's parameters, passing OwnerData both ways; error handling matches
        /// AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Forwards a row request with the RequestType code unchanged; error handling matches
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        /// <summary>
        /// Executes a command on a provider, passing Params and OwnerData by reference.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // Unlike the other provider calls, a communication failure is not retried here;
                // only its message reaches the COM caller.
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
            }
        }

        #endregion
        #region IKNmPsupe Members

        /// <summary>
        /// Rebuilds the channel from the saved Set_Appserver arguments and resends the saved login:
        /// the contract requires a session, so a new channel starts a new one. Only a result of 1
        /// counts as failure and raises a COMException carrying the login's error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores the two values for later reconnects and replaces the channel with one built from
        /// them; it must run before any other call.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // Aborts the previous channel and replaces it; any earlier session state on the server
            // is not carried over.
            if (this.com != null) ((IClientChannel)this.com).Abort();
            this.com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;
        }


        /// <summary>
        /// Sends the login array and returns the service's result code with its output array.
        /// </summary>
        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError)
        {
            try
            {
                // Saved before the cast, so even input that fails the cast becomes what a later
                // reconnect resends.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch turns
                // into a COMException holding only its message.
                Object[] pDataIN = (object[])p_data_in;
                Object[] pDataOUT;
                Int32 result = this.com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                // Communication errors and timeouts do not throw here; they return 1, as a refused
                // login does, with the message in p_txtError and output 0, so a reconnect whose
                // login hits a network error stops in InicializaServer.
                p_data_out = 0;
                p_txtError = err.Message;
                return 1;
            }
            catch (TimeoutException err)
            {
                p_data_out = 0;
                p_txtError = err.Message;
                return 1;
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
        }

        /// <summary>
        /// Forwards a general request array and returns the service's code and output array; with
        /// no reconnect, a communication failure or timeout reaches the caller as the inactivity
        /// message.
        /// </summary>
        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            Object[] DataIN;
            // DBNull is sent as an array holding one empty string; other non-array input fails the
            // cast outside the try and escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
                DataIN = (object[])pDataIN;


            try
            {
                Object[] DataOUT;
                Int32 result = this.com.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return result;
            }
             catch (FaultException err)
             {
                 throw new System.Runtime.InteropServices.COMException(err.Message);
             }
             catch (CommunicationException err)
             {
                 throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
             }
             catch (TimeoutException err)
             {
                 throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + Message);
             }
             catch (Exception err)
             {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + err.Message);
             }
        }

        /// <summary>
        /// Returns the server's DateTime. Errors here and in the methods below put two spaces
        /// between the type name and the text, e.g. System.TimeoutException, two spaces, then the
        /// inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service; failures are not retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Sends the program array with the three strings and returns the service's output array;
        /// the cast is inside the try, so a non-array pArrPrograma becomes a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] ArrPrograma = (object[])pArrPrograma;
                Object[] DataOUT;
                this.com.BuscarPathProgramaArreglo(ArrPrograma, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                pDataOUT = DataOUT;
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the input array, with no reconnect on failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] DataIN = (object[])pDataIN;
                return this.com.GenerarRMT(DataIN);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Passes the input array to the service; cast and error handling match GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                Object[] DataIN = (object[])pDataIN;
                this.com.AsignaEmpresa(DataIN);
            }
            catch (FaultException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Sends a request array and returns the service's code, output array and error text; a
        /// communication failure leads to a reconnect and one retry.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] DataIN = (object[])pDataIN;
                Object[] DataOUT;
                Int32 result = this.com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return result;
            }
            catch (FaultException err)
            {
               throw new System.Runtime.InteropServices.COMException(err.Message);
            }
            catch (CommunicationException err)
            {
               this.InicializaServer();
               // DataIN is scoped to the try block, so the array is cast again for the retry.
               Object[] DataIN = (object[])pDataIN;
               Object[] DataOUT;
               Int32 result = this.com.EjecutarSQL(DataIN, out DataOUT, out pStError);
               pDataOUT = DataOUT;
               return result;
            }
            catch (TimeoutException err)
            {
               // Not retried: the server may have run the statement already.
               throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
               throw new System.Runtime.InteropServices.COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /// <summary>
        /// Close on a faulted channel would throw, so a faulted one is aborted instead, while a
        /// channel in any other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }

            }
        }

        #endregion

    }
}
