// Stand-in for the Kactus application server, which can't be had here. It serves the library's
// own contract IKAcMaansWCF over net.tcp at net.tcp://localhost:{port}/IKAcMaansWCF, one instance
// a session, and computes each answer from the call's input.
// Mono's WCF ignores [ServiceKnownType]: where the contract says object, only primitives, strings
// and byte[] cross, so AS_GetProviderNames answers the names as one comma-separated string.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KAcMaansBD.ServiceReference;

namespace KAcMaansServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKactus : IKAcMaansWCF
    {
        public static List<string> Salidas = new List<string>();
        private static Dictionary<string, object> proveedores = new Dictionary<string, object>();
        private string usuario;
        private string empresa;

        public static ServiceHost Iniciar(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKactus));
            host.AddServiceEndpoint(typeof(IKAcMaansWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/IKAcMaansWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]));
            Console.WriteLine("Servidor Kactus en net.tcp://localhost:" + args[0] + "/IKAcMaansWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        private void ValidarSesion()
        {
            if (usuario == null)
                throw new FaultException("No hay sesión: ingrese con ProgramLogin");
        }

        private static void Guardar(string ProviderName, object valor)
        {
            lock (proveedores)
                proveedores[ProviderName] = valor;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no válido";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            lock (Salidas)
                Salidas.Add(pStCodProg);
            Console.WriteLine("Salida: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
                pDataOUT[i] = pArrPrograma[i] + ".exe";
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia SQL vacía";
                return 1;
            }
            pDataOUT = new object[] { empresa, pDataIN[0] };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            Guardar(ProviderName, Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            object paquete;
            lock (proveedores)
                proveedores.TryGetValue(ProviderName, out paquete);
            RecsOut = paquete == null ? 0 : 1;
            return paquete;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (proveedores)
                return string.Join(",", proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            Guardar(ProviderName, CommandText);
        }
    }
}
