using System;
using System.ServiceModel;

namespace Kactus.GapsoBridge.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKBpGapsoWCF", SessionMode = SessionMode.Required)]
    public interface IGapsoService
    {
        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_GetRecords", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_DataRequest", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_GetParams", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_RowRequest", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AS_Execute", ReplyAction = "http://kactus/IKBpGapsoWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/ProgramLogin", ReplyAction = "http://kactus/IKBpGapsoWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/Generic", ReplyAction = "http://kactus/IKBpGapsoWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKBpGapsoWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKBpGapsoWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKBpGapsoWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/GenerarRMT", ReplyAction = "http://kactus/IKBpGapsoWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKBpGapsoWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/EjecutarSQL", ReplyAction = "http://kactus/IKBpGapsoWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKBpGapsoWCF/PNmCalRango", ReplyAction = "http://kactus/IKBpGapsoWCF/PNmCalRangoResponse")]
        [ServiceKnownType(typeof(object[]))]
        int PNmCalRango(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
