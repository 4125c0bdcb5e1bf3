// Stand-in of the application server's IKNmPrsagWCF service: answers are computed from what it
// receives, with no database and no fixed data. It is not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPrsagBD.ServiceReference;

namespace KNmPrsagWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class ServicioKNmPrsag : IKNmPrsagWCF
    {
        /// <summary>One line per call received, as printed.</summary>
        public static readonly List<string> Llamadas = new List<string>();

        // Midas state, per provider name, for the whole stand-in.
        private static readonly Dictionary<string, object> Paquetes = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        private string usuario;
        private string empresa = "";

        /// <summary>
        /// Prints and keeps the call; on a session with no login, every operation but ProgramLogin
        /// then fails with a fault.
        /// </summary>
        private void Registrar(string operacion, params object[] argumentos)
        {
            var linea = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
            Console.WriteLine(linea);
            lock (Llamadas)
            {
                Llamadas.Add(linea);
            }
            if (operacion != "ProgramLogin" && usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado con ProgramLogin");
            }
        }

        private static string Texto(object valor)
        {
            var arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + string.Join(", ", arreglo.Select(Texto)) + "}";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("ProgramLogin", pDataIN);
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(Texto(pDataIN[0])) || string.IsNullOrEmpty(Texto(pDataIN[1])))
            {
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            usuario = Texto(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", pDataIN);
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)(codigo + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", pDataIN);
            empresa = Texto(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Paquetes)
            {
                Paquetes[ProviderName] = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            object paquete;
            lock (Paquetes)
            {
                Parametros[ProviderName] = Params;
                Paquetes.TryGetValue(ProviderName, out paquete);
            }
            RecsOut = paquete == null ? 0 : 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (Paquetes)
            {
                return string.Join(";", Paquetes.Keys.Union(Parametros.Keys));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            object parametros;
            lock (Paquetes)
            {
                Parametros.TryGetValue(ProviderName, out parametros);
            }
            var arreglo = parametros as object[];
            return arreglo == null ? Convert.ToString(parametros) : string.Join(";", arreglo);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName, Row, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", ProviderName, CommandText, Params);
            lock (Paquetes)
            {
                Parametros[ProviderName] = Params;
            }
        }
    }
}
