using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace KNmPrsagBD.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPrsagWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPrsagWCF
    {
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPrsagWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPrsagWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPrsagWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPrsagWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPrsagWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPrsagWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AS_Execute", ReplyAction="http://kactus/IKNmPrsagWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPrsagWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/Generic", ReplyAction="http://kactus/IKNmPrsagWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPrsagWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPrsagWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPrsagWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPrsagWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);
        
        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPrsagWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        [ServiceKnownType(typeof(object[]))]
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrsagWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPrsagWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }

}
