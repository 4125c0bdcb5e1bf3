using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmPrsagBD;
using KNmPrsagWCF;
using Xunit;

namespace KNmPrsagBD.Tests
{
    public class KNmPrsagTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;

        public KNmPrsagTests()
        {
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so Abrir can take it; xUnit builds a new instance per test, so each test gets
            // its own host.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Program.Abrir(puerto);
        }

        public void Dispose()
        {
            // Abort drops the host without waiting for open sessions to close.
            host.Abort();
        }

        private KNmPrsag Conectar(string password = "clave")
        {
            var kactus = new KNmPrsag();
            kactus.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", password }, out datos, out error));
            return kactus;
        }

        /// <summary>
        /// Holds the stand-in's lock for 3 s while the call runs with a 1 s timeout, so the client
        /// times out while the server still waits to apply the call.
        /// </summary>
        private static void Demorada(KNmPrsag kactus, Action llamada)
        {
            ((IContextChannel)typeof(KNmPrsag).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The task must hold the lock before the call starts, hence the wait on tomado, and
            // the finally waits for the task so the lock is free again before the test goes on,
            // even when the call throws.
            var tomado = new ManualResetEventSlim();
            var bloqueo = Task.Run(() =>
            {
                lock (ServicioKNmPrsag.Llamadas)
                {
                    tomado.Set();
                    Thread.Sleep(3000);
                }
            });
            tomado.Wait();
            try
            {
                llamada();
            }
            finally
            {
                bloqueo.Wait();
            }
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            var kactus = new KNmPrsag();
            kactus.Set_Appserver("localhost", puerto.ToString());
            object datos;
            string error;
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o contraseña vacíos", error);
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
        }

        [Fact]
        public void Generic_DevuelveSesionYDatos()
        {
            var kactus = Conectar();
            object datos;
            Assert.Equal(2, kactus.Generic(new object[] { "uno", 2 }, out datos));
            Assert.Equal(new object[] { "ana", "", "uno", 2 }, (object[])datos);
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "ana", "", "" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            var fecha = Conectar().BuscarFechaServidor();
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            var kactus = Conectar();
            kactus.ActualizarSalidas("NM001");
            kactus.AsignaEmpresa(new object[] { "420" });
            object datos;
            kactus.Generic(new object[0], out datos);
            Assert.Contains("ActualizarSalidas(NM001)", ServicioKNmPrsag.Llamadas);
            // The company lives in the server session, so a later Generic on the same client shows
            // it second.
            Assert.Equal(new object[] { "ana", "420" }, (object[])datos);
        }

        [Fact]
        public void ProgramasRMTYSQL_DevuelvenLaRespuestaDelServidor()
        {
            var kactus = Conectar();
            object datos;
            kactus.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-e", "A", "ana", out datos);
            // Each code is joined with ".exe " and the parameters: "NM001" and "-e" give
            // "NM001.exe -e".
            Assert.Equal(new object[] { "NM001.exe -e", "NM002.exe -e" }, (object[])datos);
            Assert.Equal(3, kactus.GenerarRMT(new object[] { 1, 2, 3 }));
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "select 1 from dual where x = ?", 7 }, out datos, out error));
            Assert.Equal(new object[] { "select 1 from dual where x = ?", 7 }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void Midas_ProveedoresYPaquetes()
        {
            var kactus = Conectar();
            object owner = null;
            int errores, registros;
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("dspMidas", new byte[] { 1, 2, 3 }, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = 5;
            // The packet stored by AS_ApplyUpdates under the same provider name comes back as one
            // record; the ref parameters are expected back as "" while the stored ones read as
            // "5".
            Assert.Equal(new byte[] { 1, 2, 3 }, kactus.AS_GetRecords("dspMidas", -1, out registros, 0, null, ref parametros, ref owner));
            Assert.Equal(1, registros);
            Assert.Equal("", parametros);
            Assert.Equal("5", kactus.AS_GetParams("dspMidas", ref owner));

            parametros = "p1";
            kactus.AS_Execute("dspEjecutar", "update", ref parametros, ref owner);
            Assert.Equal("p1", kactus.AS_GetParams("dspEjecutar", ref owner));
            // The names form one ;-separated string covering providers from every test in the
            // process, so only membership is checked.
            Assert.Contains("dspEjecutar", ((string)kactus.AS_GetProviderNames()).Split(';'));
            Assert.Equal("fila", kactus.AS_RowRequest("dspMidas", "fila", 1, ref owner));
            Assert.Equal(1, kactus.AS_DataRequest("dspMidas", DBNull.Value));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            var kactus = Conectar();
            kactus.Dispose();
            // Calls after Dispose are expected to fail as COMException.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }

        [Fact]
        public void Errores_SeEntreganComoCOMException()
        {
            var kactus = new KNmPrsag();
            kactus.Set_Appserver("localhost", puerto.ToString());
            object datos;
            Assert.Equal("La sesión no ha iniciado con ProgramLogin", Assert.Throws<COMException>(() => kactus.Generic(new object[0], out datos)).Message);
            // A string where an array is needed is expected to surface as a COMException whose
            // message starts with the exception type.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => Conectar().GenerarRMT("texto")).Message);
        }

        [Fact]
        public void SesionPerdida_ReconectaYRepiteElLogin()
        {
            KNmPrsag generic = Conectar(), registros = Conectar(), sql = Conectar(), rechazado = Conectar();
            object datos, owner = null, parametros = "";
            string error;
            int cantidad;
            // This rejected login leaves the server session logged in, but the last assertion
            // expects the replayed login to use these credentials.
            rechazado.ProgramLogin(new object[] { "ana", "" }, out datos, out error);
            // Reopening on the same port keeps the address valid but drops every server session.
            host.Close();
            host = Program.Abrir(puerto);

            // Generic is expected to fail with the inactivity message instead of being repeated.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => generic.Generic(new object[0], out datos)).Message);
            // AS_GetRecords is expected to reconnect, log in again and succeed, with no packet
            // stored under dspSesion.
            registros.AS_GetRecords("dspSesion", -1, out cantidad, 0, "", ref parametros, ref owner);
            Assert.Equal(0, cantidad);
            // EjecutarSQL fails once, then succeeds on the new session.
            Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal("Usuario o contraseña vacíos", Assert.Throws<COMException>(() => rechazado.AS_GetRecords("dspSesion", -1, out cantidad, 0, "", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLaEscritura()
        {
            var kactus = Conectar();
            object datos, owner = null;
            string error;
            int errores;
            Assert.Throws<COMException>(() => Demorada(kactus, () => kactus.EjecutarSQL(new object[] { "insert into tiempo values (1)" }, out datos, out error)));
            Assert.Throws<COMException>(() => Demorada(kactus, () => kactus.AS_ApplyUpdates("dspTiempo", "delta", -1, out errores, ref owner)));
            // The client is expected to keep working on the same session after both timeouts.
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            // Exactly one line per write means the client did not resend a write whose answer
            // timed out.
            Assert.Single(ServicioKNmPrsag.Llamadas, linea => linea == "EjecutarSQL(insert into tiempo values (1))");
            Assert.Single(ServicioKNmPrsag.Llamadas, linea => linea == "AS_ApplyUpdates(dspTiempo, delta, -1)");
        }
    }
}
