using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using KNmDifinBD.ServiceReference;
using Xunit;

namespace KNmDifinBD.Tests
{
    /// <summary>
    /// Drives KNmDifin as the desktop application does, against the stand-in application server
    /// opened in-process on a free localhost port.
    /// </summary>
    public class KNmDifinTests : IDisposable
    {
        /// <summary>
        /// Kept so that CaeEnlace and CortaTras can reopen the server on the same address KNmDifin
        /// already points at.
        /// </summary>
        private readonly int puerto;
        private ServiceHost host;
        private readonly KNmDifin servidor = new KNmDifin();

        public KNmDifinTests()
        {
            // Binding port 0 lets the OS choose a free port. The listener is stopped at once so
            // that Abrir can bind that port itself.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = AppServer.AppServerWcf.Abrir(puerto);
            servidor.Set_Appserver("localhost:" + puerto, "KNmDifinWCF");
        }

        public void Dispose()
        {
            // Abort rather than Close, so teardown does not wait on sessions that are still open.
            host.Abort();
        }

        private object[] Login(string usuario)
        {
            object salida;
            string error;
            Assert.Equal(0, servidor.ProgramLogin(new object[] { usuario }, out salida, out error));
            return (object[])salida;
        }

        private void CaeEnlace()
        {
            // Closing the host ends every open session, so a new session starts with no user or
            // company. registros is static and survives the restart.
            host.Close();
            host = AppServer.AppServerWcf.Abrir(puerto);
        }

        /// <summary>
        /// Drops the link once, after the server has run the named operation and before its reply
        /// leaves, and counts how often the server ran it.
        /// </summary>
        private class CorteTrasEjecutar : IEndpointBehavior, IDispatchMessageInspector
        {
            /// <summary>
            /// The operation's full SOAP action, compared with the Action header of each request.
            /// </summary>
            private readonly string accion;
            /// <summary>
            /// Counts only requests with that action, because &amp;&amp; skips the increment when
            /// the action differs.
            /// </summary>
            public int Ejecuciones;

            public CorteTrasEjecutar(string operacion)
            {
                accion = "http://kactus/IKNmDifinWCF/" + operacion;
            }

            /// <summary>
            /// The action is returned as correlation state, which WCF hands back to BeforeSendReply
            /// for the same request.
            /// </summary>
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                return request.Headers.Action;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
                // BeforeSendReply runs after the operation has finished, so the first matching
                // call has already taken effect on the server when its channel is aborted. Later
                // matching calls are only counted and get their reply.
                if ((string)correlationState == accion && ++Ejecuciones == 1) OperationContext.Current.Channel.Abort();
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
                // Added to the dispatch runtime, the inspector sees every request to this
                // endpoint.
                endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        /// <summary>
        /// Serves the stand-in again on the same port with the link cut after the named operation,
        /// and points KNmDifin at it.
        /// </summary>
        private CorteTrasEjecutar CortaTras(string operacion)
        {
            // Closed first because the new host binds the same port.
            host.Close();
            CorteTrasEjecutar corte = new CorteTrasEjecutar(operacion);
            host = new ServiceHost(typeof(AppServer.AppServerWcf), new Uri("net.tcp://127.0.0.1:" + puerto));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "KNmDifinWCF").Behaviors.Add(corte);
            host.Open();
            servidor.Set_Appserver("localhost:" + puerto, "KNmDifinWCF");
            return corte;
        }

        [Fact]
        public void ProgramLogin_UsuarioDaCeroYDatos_VacioDaUnoYTexto()
        {
            object[] datos = Login("ana");
            Assert.Equal("ana", datos[0]);
            Assert.False(string.IsNullOrEmpty((string)datos[1]));
            object salida;
            string error;
            Assert.Equal(1, servidor.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Usuario no informado", error);
        }

        [Fact]
        public void Generic_DevuelveElArreglo_DBNullVaComoCadenaVacia()
        {
            Login("ana");
            object salida;
            Assert.Equal(2, servidor.Generic(new object[] { "uno", 2 }, out salida));
            Assert.Equal(new object[] { "uno", 2 }, (object[])salida);
            Assert.Equal(1, servidor.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, (object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Login("ana");
            // Server and test run on the same machine, so a minute either way only has to absorb
            // call latency.
            Assert.InRange(servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_CodigoPasa_VacioDaCOMExceptionConTextoDelServidor()
        {
            Login("ana");
            servidor.ActualizarSalidas("NM001");
            COMException ex = Assert.Throws<COMException>(() => servidor.ActualizarSalidas(""));
            Assert.Equal("Codigo de programa vacio", ex.Message);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaUnaRutaPorPrograma()
        {
            Login("ana");
            object salida;
            servidor.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "/p", "A", "ana", out salida);
            object[] rutas = (object[])salida;
            Assert.Equal(2, rutas.Length);
            Assert.EndsWith("NM002.exe /p", (string)rutas[1]);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaCuentaDelServidor()
        {
            Login("ana");
            Assert.Equal(3, servidor.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_LlevaEmpresaYSentencia_VaciaDaUnoYTexto()
        {
            Login("ana");
            servidor.AsignaEmpresa(new object[] { "01" });
            object salida;
            string error;
            Assert.Equal(0, servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "01", "ana", "SELECT 1" }, (object[])salida);
            Assert.Equal(1, servidor.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia SQL vacia", error);

            // A statement whose link drops after the server ran it is not sent a second time.
            CorteTrasEjecutar corte = CortaTras("EjecutarSQL");
            // Logs in again because the restarted host has no session yet.
            Login("ana");
            Assert.Throws<COMException>(() => servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            // The call must fail, and a count of 1 means KNmDifin did not resend it. A resend
            // would reach the server again, get its reply and raise the count to 2.
            Assert.Equal(1, corte.Ejecuciones);
        }

        [Fact]
        public void Midas_EscribeYLeeRegistros()
        {
            Login("ana");
            // registros is static and shared by every host in the test process, so naming the
            // provider after this test's port keeps other tests' rows out of the counts below.
            string proveedor = "Prov" + puerto;
            int errores;
            object dueno = "";
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates(proveedor, "f1", 0, out errores, ref dueno));
            servidor.AS_ApplyUpdates(proveedor, "f2", 0, out errores, ref dueno);
            Assert.Equal(0, errores);
            Assert.Contains(proveedor, ((string)servidor.AS_GetProviderNames()).Split(','));
            Assert.Equal(2, servidor.AS_GetParams(proveedor, ref dueno));

            int filas;
            object parametros = DBNull.Value;
            Assert.Equal("f1||", servidor.AS_GetRecords(proveedor, 1, out filas, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, filas);
            Assert.Equal("", parametros);
            parametros = "X";
            // Count 5 over two rows yields both. parametros is "" again afterwards, even though it
            // held "X".
            Assert.Equal("f1,f2|SELECT|X", servidor.AS_GetRecords(proveedor, 5, out filas, 0, "SELECT", ref parametros, ref dueno));
            Assert.Equal(2, filas);
            Assert.Equal("", parametros);

            Assert.Equal("f2", servidor.AS_RowRequest(proveedor, "f2", 0, ref dueno));
            Assert.Equal(proveedor + "|d1,d2", servidor.AS_DataRequest(proveedor, new object[] { "d1", "d2" }));
            parametros = "P";
            servidor.AS_Execute(proveedor, "UPDATE", ref parametros, ref dueno);
            Assert.Equal("UPDATE|P", parametros);

            // An update whose link drops after the server applied it is not applied twice.
            CorteTrasEjecutar corte = CortaTras("AS_ApplyUpdates");
            Login("ana");
            Assert.Throws<COMException>(() => servidor.AS_ApplyUpdates(proveedor, "f3", 0, out errores, ref dueno));
            // As with EjecutarSQL, the update must run on the server exactly once even though the
            // call fails.
            Assert.Equal(1, corte.Ejecuciones);
        }

        [Fact]
        public void EnlaceCaido_ASGetRecordsReconectaYRepiteLogin_GenericDaMensajeDeInactividad()
        {
            Login("ana");
            CaeEnlace();
            int filas;
            object parametros = "X", dueno = "";
            // The call succeeds after the drop. "Vacio" was never written, so the records part is
            // empty.
            Assert.Equal("|SELECT|X", servidor.AS_GetRecords("Vacio", 5, out filas, 0, "SELECT", ref parametros, ref dueno));
            object salida;
            string error;
            servidor.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error);
            // The new session knows a user only if ProgramLogin ran on it, so "ana" at index 1
            // shows the reconnect repeated the login.
            Assert.Equal("ana", ((object[])salida)[1]);

            CaeEnlace();
            // Unlike AS_GetRecords, Generic does not recover: after the second drop it fails with
            // the inactivity message.
            COMException ex = Assert.Throws<COMException>(() => servidor.Generic(new object[] { "x" }, out salida));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Login("ana");
            servidor.Dispose();
            // After Dispose any call, even one that only reads the server date, is expected to
            // fail with COMException.
            Assert.Throws<COMException>(() => servidor.BuscarFechaServidor());
        }
    }
}
