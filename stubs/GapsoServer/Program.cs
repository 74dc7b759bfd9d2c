// Stand-in for the Kactus Gapso application server: hosts IGapsoService over net.tcp at
// net.tcp://{host:port}/{service}, both from its arguments, one instance per session. It prints
// one line for each call it receives and answers each call from that call's own arguments.
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Kactus.GapsoBridge.ServiceReference;

namespace GapsoServer
{
    class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorGapso));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IGapsoService), new NetTcpBinding(SecurityMode.None), "net.tcp://" + args[0] + "/" + args[1]);
            KactusDiscovery.KnownTypesBehavior.Apply(endpoint.Contract);
            host.Open();
            Console.WriteLine("Escuchando en " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Mono sends a fault's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    class ServidorGapso : IGapsoService
    {
        bool logueado;

        static string Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo != null ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : valor == null ? "null" : valor.ToString();
        }

        void Recibir(string llamada, params object[] argumentos)
        {
            Console.WriteLine(llamada + Texto(argumentos));
            if (!logueado && llamada != "ProgramLogin")
            {
                throw new FaultException("Sesión sin ingreso: " + llamada + " requiere ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("ProgramLogin", (object)pDataIN);
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pDataOUT = null;
                pStError = "Usuario o clave vacíos";
                return 1;
            }
            logueado = true;
            pDataOUT = new object[] { pDataIN[0], pDataIN.Length };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibir("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = Delta is object[] ? ((object[])Delta).Length : 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibir("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibir("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Recibir("AS_GetProviderNames");
            return OperationContext.Current.Channel.LocalAddress.Uri.Segments.Last();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibir("AS_GetParams", ProviderName, OwnerData);
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibir("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return new object[] { ProviderName, Row, RequestType };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibir("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibir("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Recibir("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibir("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibir("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibir("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibir("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibir("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }

        public int PNmCalRango(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Recibir("PNmCalRango", (object)pDataIn);
            double[] valores = pDataIn.Select(Convert.ToDouble).ToArray();
            pDataOut = new object[] { valores.Min(), valores.Max() };
            pStError = "";
            return valores.Length;
        }
    }
}
