using System;
using System.ServiceModel;

namespace KEd3pacoBD.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKEd3pacoWCF", SessionMode = SessionMode.Required)]
    public interface IKEd3pacoWCF
    {
        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_GetRecords", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_DataRequest", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_GetParams", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_RowRequest", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AS_Execute", ReplyAction = "http://kactus/IKEd3pacoWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/ProgramLogin", ReplyAction = "http://kactus/IKEd3pacoWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/Generic", ReplyAction = "http://kactus/IKEd3pacoWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKEd3pacoWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKEd3pacoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKEd3pacoWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/GenerarRMT", ReplyAction = "http://kactus/IKEd3pacoWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKEd3pacoWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/EjecutarSQL", ReplyAction = "http://kactus/IKEd3pacoWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/Progreso", ReplyAction = "http://kactus/IKEd3pacoWCF/ProgresoResponse")]
        int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);

        [OperationContract(Action = "http://kactus/IKEd3pacoWCF/Procesar", ReplyAction = "http://kactus/IKEd3pacoWCF/ProcesarResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
