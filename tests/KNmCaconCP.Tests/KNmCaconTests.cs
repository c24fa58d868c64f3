/*
 * Tests KNmCacon against an in-process Servidor on the loopback interface. xUnit builds a new
 * instance for each test, so each test gets its own server and a client pointed at it, and Dispose
 * stops that server. Most tests log in first, because the server refuses every operation but
 * ProgramLogin until a login succeeds. The server writes its log to a StringWriter that the tests
 * read back, and server-side failures are expected to reach the test as COMException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using KNmCaconBD;
using KNmCaconServer;
using Xunit;

namespace KNmCaconCP.Tests
{
    public class KNmCaconTests : IDisposable
    {
        readonly StringWriter consola = new StringWriter();
        readonly Servidor servidor;
        readonly KNmCacon cacon = new KNmCacon();
        /// <summary>
        /// Passed by ref as OwnerData; one test checks it still holds this value after a call.
        /// </summary>
        object owner = "dueño";

        public KNmCaconTests()
        {
            // Port 0 lets the listener take any free port, and Iniciar stores the real port in
            // Puerto for the next line. The log is synchronized because session threads write to
            // it while a test reads it.
            servidor = new Servidor(0, TextWriter.Synchronized(consola));
            servidor.Iniciar();
            cacon.Set_Appserver("127.0.0.1", servidor.Puerto.ToString());
        }

        public void Dispose() { servidor.Detener(); }

        void Ingresar()
        {
            Assert.Equal(0, cacon.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
        }

        object GuardarDosFilas()
        {
            // Both elements are arrays, so the server stores both rows under EMPLEADOS and reports
            // no errors.
            return cacon.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out int errores, ref owner);
        }

        void Reiniciar()
        {
            // Detener closes the listener and every open connection, breaking the client's
            // channel. Iniciar then listens again on the same real port. The same Servidor object
            // is kept, so its tables survive the restart.
            servidor.Detener();
            servidor.Iniciar();
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            Assert.Equal(0, cacon.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            Assert.Equal(new object[] { "ana" }, datos);
            // An empty password makes the server return 1 together with its message.
            Assert.Equal(1, cacon.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Falta el usuario o la contraseña", error);
        }

        [Fact]
        public void AppServer_GuardaYLeeFilas()
        {
            Ingresar();
            // The server returns null when there are no errors; the client is expected to turn
            // that into DBNull.Value.
            Assert.Equal(DBNull.Value, GuardarDosFilas());
            object parametros = new object[] { "p" };
            object filas = cacon.AS_GetRecords("EMPLEADOS", -1, out int recsOut, 0, "", ref parametros, ref owner);
            Assert.Equal(2, recsOut);
            // Count -1 takes every row, in the order the rows were stored.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, filas);
            Assert.Equal("dueño", owner);
            Assert.Equal(new object[] { "EMPLEADOS" }, cacon.AS_GetProviderNames());
            // The server returns the first row whose first element equals the Row argument, here
            // 2.
            Assert.Equal(new object[] { 2, "Luis" }, cacon.AS_RowRequest("EMPLEADOS", 2, 0, ref owner));
        }

        [Fact]
        public void AppServer_GuardaParamsYDevuelveDatos()
        {
            Ingresar();
            object parametros = new object[] { "año", 2026 };
            cacon.AS_Execute("EMPLEADOS", "UPDATE", ref parametros, ref owner);
            // AS_Execute stores Params for the provider, and AS_GetParams reads them back.
            Assert.Equal(parametros, cacon.AS_GetParams("EMPLEADOS", ref owner));
            Assert.Equal(new object[] { "x", 7 }, cacon.AS_DataRequest("EMPLEADOS", new object[] { "x", 7 }));
        }

        [Fact]
        public void Generic_DevuelveCuentaYDatos()
        {
            Ingresar();
            Assert.Equal(2, cacon.Generic(new object[] { "a", 1 }, out object datos));
            Assert.Equal(new object[] { "a", 1 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            Ingresar();
            // The server's clock must fall within the last 30 seconds, measured on the same
            // machine.
            Assert.InRange(cacon.BuscarFechaServidor(), DateTime.Now.AddSeconds(-30), DateTime.Now);
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresa_LleganAlServidor()
        {
            Ingresar();
            cacon.ActualizarSalidas("NOMINA");
            cacon.AsignaEmpresa(new object[] { "EMP01" });
            // Both log lines include the user that ProgramLogin stored in the session.
            Assert.Contains("ana salió del programa NOMINA", consola.ToString());
            Assert.Contains("ana trabaja en la empresa EMP01", consola.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnPathPorPrograma()
        {
            Ingresar();
            cacon.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTA" }, "-e 1", "A", "ana", out object datos);
            Assert.Equal(new object[] { "NOMINA.exe -e 1", "CONTA.exe -e 1" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveCuantosRecibe()
        {
            Ingresar();
            Assert.Equal(3, cacon.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasDelSelect()
        {
            Ingresar();
            GuardarDosFilas();
            Assert.Equal(0, cacon.EjecutarSQL(new object[] { "select * from EMPLEADOS" }, out object filas, out string error));
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, filas);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Ingresar();
            cacon.Dispose();
            // Once the client is disposed, any further call is expected to throw COMException.
            Assert.Throws<COMException>(() => cacon.GenerarRMT(new object[] { 1 }));
        }

        [Fact]
        public void Conversiones_DeParamsDatosYErrores()
        {
            Ingresar();
            GuardarDosFilas();
            object parametros = DBNull.Value;
            // Count 1 returns only the first row. The server leaves Params unchanged, so the test
            // expects the client to send DBNull.Value as an empty string.
            cacon.AS_GetRecords("EMPLEADOS", 1, out int recsOut, 0, null, ref parametros, ref owner);
            Assert.Equal(1, recsOut);
            Assert.Equal("", parametros);
            // The server echoes Data back, so a DBNull argument is expected to arrive as a
            // one-element array holding an empty string.
            Assert.Equal(new object[] { "" }, cacon.AS_DataRequest("EMPLEADOS", DBNull.Value));
            Assert.Equal(1, cacon.Generic(DBNull.Value, out object datos));
            Assert.Equal(new object[] { "" }, datos);
            // The server stores {3} as a row, but "malo" is not an array, so it comes back as the
            // only error and the count is 1.
            Assert.Equal(new object[] { "malo" }, cacon.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 3 }, "malo" }, 0, out int errores, ref owner));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void Errores_SeVuelvenCOMException()
        {
            // With no login yet, the server answers with a fault whose message names ProgramLogin.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => cacon.AS_GetProviderNames()).Message);
            Ingresar();
            object parametros = DBNull.Value;
            // An unknown provider makes the server throw an error that names the provider.
            Assert.Contains("NADA", Assert.Throws<COMException>(() => cacon.AS_GetRecords("NADA", -1, out int recsOut, 0, "", ref parametros, ref owner)).Message);
            // EjecutarSQL accepts only "SELECT * FROM table", so this statement returns 1 with the
            // server's message.
            Assert.Equal(1, cacon.EjecutarSQL(new object[] { "DELETE EMPLEADOS" }, out object filas, out string error));
            Assert.Equal("No se pudo ejecutar: DELETE EMPLEADOS", error);
            Assert.Throws<COMException>(() => cacon.GenerarRMT("no es arreglo"));
        }

        [Fact]
        public void Reconexion_IngresaDeNuevoYRepiteLaLlamada()
        {
            // Each restart gives the client a new session, in which Usuario starts out null. The
            // first two calls after a restart are still expected to succeed, with the rows kept in
            // the server. A call after the third restart is expected to fail with a message
            // containing this phrase.
            Ingresar();
            GuardarDosFilas();
            Reiniciar();
            object parametros = DBNull.Value;
            cacon.AS_GetRecords("EMPLEADOS", -1, out int recsOut, 0, "", ref parametros, ref owner);
            Assert.Equal(2, recsOut);
            Reiniciar();
            Assert.Equal(0, cacon.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out object filas, out string error));
            Assert.Equal(2, ((object[])filas).Length);
            Reiniciar();
            Assert.Contains("tiempo de inactividad", Assert.Throws<COMException>(() => cacon.BuscarFechaServidor()).Message);
        }
    }
}
