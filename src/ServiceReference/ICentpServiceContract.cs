namespace KNmCentpBD.ServiceReference {
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;

    [GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmCentpWCF", SessionMode=SessionMode.Required)]
    public interface ICentpServiceContract
    {
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmCentpWCF/AS_ApplyUpdatesResponse"), ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmCentpWCF/AS_GetRecordsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmCentpWCF/AS_DataRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmCentpWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_GetParams", ReplyAction="http://kactus/IKNmCentpWCF/AS_GetParamsResponse"), ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmCentpWCF/AS_RowRequestResponse"), ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AS_Execute", ReplyAction="http://kactus/IKNmCentpWCF/AS_ExecuteResponse"), ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/ProgramLogin", ReplyAction="http://kactus/IKNmCentpWCF/ProgramLoginResponse"), ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/Generic", ReplyAction="http://kactus/IKNmCentpWCF/GenericResponse"), ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmCentpWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action="http://kactus/IKNmCentpWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmCentpWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmCentpWCF/BuscarPathProgramaArregloResponse"), ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/GenerarRMT", ReplyAction="http://kactus/IKNmCentpWCF/GenerarRMTResponse"), ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmCentpWCF/AsignaEmpresaResponse"), ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmCentpWCF/EjecutarSQLResponse"), ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        [OperationContract(Action="http://kactus/IKNmCentpWCF/Divipol", ReplyAction="http://kactus/IKNmCentpWCF/DivipolResponse"), ServiceKnownType(typeof(object[]))]
        int Divipol(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
