// Stand-in for the application server: a plain WCF host of IAppServerWcf on this machine, so
// that KNmDifin has something to call. Each operation answers from what it receives; it runs no
// SQL and keeps the MIDAS providers' records in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KNmDifinBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerWcf : IAppServerWcf
    {
        private static readonly Dictionary<string, List<object>> registros = new Dictionary<string, List<object>>();
        private readonly string sesion = Guid.NewGuid().ToString();
        private readonly List<string> salidas = new List<string>();
        private string usuario;
        private string empresa;

        public static void Main(string[] args)
        {
            ServiceHost host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Sirviendo net.tcp://localhost:" + args[0] + "/KNmDifinWCF; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{puerto}/KNmDifinWCF, bound to 127.0.0.1 only,
        /// and returns its host.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerWcf), new Uri("net.tcp://127.0.0.1:" + puerto));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "KNmDifinWCF");
            host.Open();
            return host;
        }

        private static string Primero(object[] datos)
        {
            return (datos == null || datos.Length == 0 || datos[0] == null) ? "" : datos[0].ToString();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            string usuarioIN = Primero(pDataIN);
            if (usuarioIN == "")
            {
                pStError = "Usuario no informado";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new object[] { usuario, sesion };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Primero(pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            string sentencia = Primero(pDataIN);
            if (sentencia == "")
            {
                pStError = "Sentencia SQL vacia";
                return 1;
            }
            pDataOUT = new object[] { empresa, usuario, sentencia };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo => (object)(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, codigo + ".exe") + " " + pStParams)).ToArray();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Codigo de programa vacio");
            }
            salidas.Add(pStCodProg);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        /// <summary>
        /// The provider's records; a provider that was never written has none and is not stored.
        /// </summary>
        private static List<object> Proveedor(string nombre)
        {
            List<object> filas;
            return registros.TryGetValue(nombre, out filas) ? filas : new List<object>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (registros)
            {
                if (!registros.ContainsKey(ProviderName)) registros[ProviderName] = new List<object>();
                registros[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetProviderNames()
        {
            lock (registros) return string.Join(",", registros.Keys);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> filas;
            lock (registros) filas = Proveedor(ProviderName).Take(Count).ToList();
            RecsOut = filas.Count;
            return string.Join(",", filas) + "|" + (CommandText ?? "(null)") + "|" + string.Join(",", Params);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (registros) return Proveedor(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ProviderName + "|" + string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = CommandText + "|" + Params;
        }
    }
}
