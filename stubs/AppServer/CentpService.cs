// Stand-in for the application server's service: one instance per session, every answer computed
// from what the call sent, and one printed line per call.
namespace AppServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.ServiceModel;
    using KNmCentpBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class CentpService : ICentpServiceContract
    {
        internal static string User;
        internal static string Password;
        private static readonly ConcurrentDictionary<string, object> Packets = new ConcurrentDictionary<string, object>();
        private bool loggedIn;

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            this.Called("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            Packets[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            this.Called("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            if (!Packets.TryGetValue(ProviderName, out var packet))
            {
                throw new FaultException("Unknown provider " + ProviderName);
            }
            RecsOut = 1;
            return packet;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            this.Called("AS_DataRequest", ProviderName, Data);
            return Data[0];
        }

        public object AS_GetProviderNames()
        {
            this.Called("AS_GetProviderNames");
            return string.Join(";", Packets.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            this.Called("AS_GetParams", ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            this.Called("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            this.Called("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Log("ProgramLogin", pDataIN);
            this.loggedIn = pDataIN.Length == 2 && Equals(pDataIN[0], User) && Equals(pDataIN[1], Password);
            pDataOUT = this.loggedIn ? new object[] { User } : new object[0];
            pStError = this.loggedIn ? "" : "Login refused for user " + pDataIN.FirstOrDefault();
            return this.loggedIn ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            this.Called("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            this.Called("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Called("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            this.Called("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)(pStTipUsua + "/" + pStCodUsua + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            this.Called("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Called("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            this.Called("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int Divipol(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            this.Called("Divipol", pDataIn);
            pDataOut = pDataIn;
            pStError = "";
            return pDataIn.Length;
        }

        private void Called(string operation, params object[] inputs)
        {
            Log(operation, inputs);
            if (!this.loggedIn)
            {
                throw new FaultException(operation + " needs a login first");
            }
        }

        private static void Log(string operation, params object[] inputs)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", inputs.Select(Show)) + ")");
        }

        private static string Show(object value)
        {
            return value is object[] array ? "{" + string.Join(", ", array.Select(Show)) + "}"
                : value is byte[] bytes ? bytes.Length + " bytes"
                : value?.ToString() ?? "null";
        }
    }
}
