/*
 * Runs xUnit tests of KAcMaans against a live ServidorKactus host on a free loopback port, started
 * afresh for each test instance. The constructor picks the port, opens the host and points the
 * client at it, and Dispose aborts the host. Most tests log in through Ingresar first and then
 * check each answer against what the server computes from the call's input. Some tests restart the
 * host on the same port to check that the client logs in again by itself. Others check that server
 * faults, and calls made after Dispose, reach the caller as COMException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KAcMaansBD;
using KAcMaansServer;
using Xunit;

namespace KAcMaansBD.Tests
{
    public class KAcMaansTests : IDisposable
    {
        private int puerto;
        private ServiceHost servidor;
        private KAcMaans kactus = new KAcMaans();

        public KAcMaansTests()
        {
            // Port 0 makes the OS pick a free port; the listener only reads that number and is
            // stopped so ServidorKactus can bind the same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = ServidorKactus.Iniciar(puerto);
            kactus.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort closes the host at once, without waiting for open sessions to finish.
            servidor.Abort();
        }

        /// <summary>
        /// Returns the server's code: 0 when the user is accepted, 1 when it is null or empty.
        /// </summary>
        private int Ingresar(string usuario, out object datos, out string error)
        {
            return kactus.ProgramLogin(new object[] { usuario }, out datos, out error);
        }

        private void Ingresar()
        {
            object datos;
            string error;
            Assert.Equal(0, Ingresar("ADMIN", out datos, out error));
        }

        /// <summary>
        /// The new host on the same port has no session, so the client's next call can only pass
        /// ValidarSesion if the client logs in again without being asked.
        /// </summary>
        private void ReiniciarServidor()
        {
            servidor.Abort();
            servidor = ServidorKactus.Iniciar(puerto);
        }

        [Fact]
        public void ProgramLoginConectaYDevuelveElUsuario()
        {
            object datos;
            string error;
            Assert.Equal(0, Ingresar("ADMIN", out datos, out error));
            Assert.Equal(new object[] { "ADMIN" }, (object[])datos);
        }

        [Fact]
        public void GenericDevuelveLosDatos()
        {
            Ingresar();
            object datos;
            Assert.Equal(2, kactus.Generic(new object[] { "uno", 2 }, out datos));
            Assert.Equal(new object[] { "uno", 2 }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaDelServidor()
        {
            Ingresar();
            // Client and server share this machine's clock, so the server's time must fall within
            // a minute of the test's.
            Assert.InRange(kactus.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasLlegaAlServidor()
        {
            Ingresar();
            kactus.ActualizarSalidas("NMCONTRA");
            // Salidas is static and outlives each test, so the check is Contains rather than an
            // exact list.
            Assert.Contains("NMCONTRA", ServidorKactus.Salidas);
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveUnPathPorPrograma()
        {
            Ingresar();
            object datos;
            kactus.BuscarPathProgramaArreglo(new object[] { "NMCONTRA", "NMLIQUID" }, "", "U", "ADMIN", out datos);
            Assert.Equal(new object[] { "NMCONTRA.exe", "NMLIQUID.exe" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMTDevuelveElResultadoDelServidor()
        {
            Ingresar();
            // The server answers with the element count, so three elements give 3.
            Assert.Equal(3, kactus.GenerarRMT(new object[] { "RMT", "2026", "12" }));
        }

        [Fact]
        public void EjecutarSQLUsaLaEmpresaAsignada()
        {
            Ingresar();
            object datos;
            string error;
            kactus.AsignaEmpresa(new object[] { "420" });
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT * FROM BI_EMPLE" }, out datos, out error));
            Assert.Equal(new object[] { "420", "SELECT * FROM BI_EMPLE" }, (object[])datos);
        }

        [Fact]
        public void ProveedoresMidasGuardanYDevuelvenLosDatos()
        {
            Ingresar();
            object dueno = "dueno";
            object parametros = "";
            int cuenta;
            // The server returns null here, yet the client is expected to hand back DBNull.Value.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("prvEmpleados", new byte[] { 1, 2, 3 }, 0, out cuenta, ref dueno));
            Assert.Equal(0, cuenta);
            Assert.Equal(new byte[] { 1, 2, 3 }, kactus.AS_GetRecords("prvEmpleados", -1, out cuenta, 0, "", ref parametros, ref dueno));
            Assert.Equal(1, cuenta);
            kactus.AS_Execute("prvCargos", "DELETE FROM BI_CARGO", ref parametros, ref dueno);
            // AS_Execute stores its command text under prvCargos, and AS_GetRecords returns
            // whatever is stored under that name.
            Assert.Equal("DELETE FROM BI_CARGO", kactus.AS_GetRecords("prvCargos", -1, out cuenta, 0, "", ref parametros, ref dueno));
            // The names arrive as one comma-separated string; the static provider table can hold
            // names from other tests, hence Contains.
            Assert.Contains("prvEmpleados", ((string)kactus.AS_GetProviderNames()).Split(','));
            Assert.Equal("dueno", kactus.AS_GetParams("prvEmpleados", ref dueno));
            Assert.Equal("fila", kactus.AS_RowRequest("prvEmpleados", "fila", 1, ref dueno));
            // The server answers with the length of Data, so two elements give 2.
            Assert.Equal(2, kactus.AS_DataRequest("prvEmpleados", new object[] { "a", "b" }));
        }

        [Fact]
        public void EjecutarSQLReconectaCuandoElServidorSeReinicia()
        {
            Ingresar();
            ReiniciarServidor();
            object datos;
            string error;
            Assert.Equal(0, kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // Index 1 holds the statement and index 0 the company, so only index 1 is checked
            // after the restart.
            Assert.Equal("SELECT 1", ((object[])datos)[1]);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            Ingresar();
            kactus.Dispose();
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }

        [Fact]
        public void UnErrorDelServidorLlegaComoCOMException()
        {
            // Without a login, the server's FaultException reaches the caller as a COMException
            // that keeps the fault text.
            COMException error = Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
            Assert.Contains("No hay sesión", error.Message);
        }

        [Fact]
        public void DBNullLlegaAlServidorComoTextoVacio()
        {
            Ingresar();
            object datos;
            object parametros = DBNull.Value;
            object dueno = null;
            int cuenta;
            // A DBNull argument reaches the server as a one-element array holding an empty string,
            // so the count is 1.
            Assert.Equal(1, kactus.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
            // Nothing was stored under prvVacio, so the server answers null with a record count of
            // 0.
            Assert.Null(kactus.AS_GetRecords("prvVacio", -1, out cuenta, 0, null, ref parametros, ref dueno));
            Assert.Equal(1, kactus.AS_DataRequest("prvVacio", DBNull.Value));
        }

        [Fact]
        public void UnIngresoRechazadoDevuelveUnoYFallaAlReconectar()
        {
            Ingresar();
            object datos;
            string error;
            Assert.Equal(1, Ingresar("", out datos, out error));
            Assert.Equal("Usuario no válido", error);
            ReiniciarServidor();
            // After the restart the client logs in again with the last user it sent, the rejected
            // empty name, so the server's rejection text becomes the exception message.
            COMException fallo = Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal("Usuario no válido", fallo.Message);
        }

        [Fact]
        public void EjecutarSQLVacioDevuelveElErrorDelServidor()
        {
            Ingresar();
            object datos;
            string error;
            // An empty statement makes the server answer 1 with its error text and a null result.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "" }, out datos, out error));
            Assert.Equal("Sentencia SQL vacía", error);
        }
    }
}
