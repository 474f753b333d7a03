/*
 * Drives KEd3paco against the AppServer process that Servidor starts, and checks each call's
 * return code, outputs and COMException messages. KEd3pacoTests shares one server through
 * IClassFixture, and xUnit builds the class again for each test, so each test gets its own
 * logged-in object, which Dispose releases. The server's SQLite database outlives every session,
 * so each test creates tables under names no other test uses. SesionTests start, kill and restart
 * servers of their own on a fixed port to check reconnects, timeouts and disposal.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KEd3pacoBD.Tests
{
    /// <summary>
    /// One test a job of KEd3paco, each through a stand-in server shared by the class; each test
    /// uses tables of its own.
    /// </summary>
    public class KEd3pacoTests : IClassFixture<Servidor>, IDisposable
    {
        readonly KEd3paco ed3paco;
        /// <summary>
        /// dueno is never assigned, so every call passes null as OwnerData; datos and error only
        /// receive outputs.
        /// </summary>
        object datos, dueno;
        string error;
        int cuenta;

        /// <summary>
        /// Conectar logs in as "usuario"; ActualizarSalidas_GuardaProgramaUsuarioYEmpresa expects
        /// that name in SALIDAS.
        /// </summary>
        public KEd3pacoTests(Servidor servidor)
        {
            ed3paco = servidor.Conectar();
        }

        public void Dispose()
        {
            ed3paco.Dispose();
        }

        /// <summary>
        /// Creates a table with two columns A, B and the given rows, through EjecutarSQL.
        /// </summary>
        void CrearTabla(string tabla, int filas)
        {
            // Return codes are ignored here: if a table name were already taken, the create would
            // fail with only error set, and the inserts would go into the old table. The columns
            // have no type, so SQLite keeps i as an integer and it reads back as Int64. With filas
            // 2 the rows are (1, "v1") and (2, "v2").
            ed3paco.EjecutarSQL(new object[] { "create table " + tabla + "(A, B)" }, out datos, out error);
            for (int i = 1; i <= filas; i++)
                ed3paco.EjecutarSQL(new object[] { "insert into " + tabla + " values (@p0, @p1)", i, "v" + i }, out datos, out error);
        }

        [Fact]
        public void ProgramLogin_DaElUsuarioYRechazaLaClaveVacia()
        {
            Assert.Equal(0, ed3paco.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "usuario" }, datos);
            Assert.Equal(1, ed3paco.ProgramLogin(new object[] { "usuario", "" }, out datos, out error));
            Assert.Contains("clave no son válidos", error);
            // A bare string instead of an object[] as the input is expected to surface as a
            // COMException, not as a return code.
            Assert.Throws<COMException>(() => ed3paco.ProgramLogin("usuario", out datos, out error));
        }

        [Fact]
        public void EjecutarSQL_CreaInsertaLeeYDaElErrorDeSQLite()
        {
            CrearTabla("SQL1", 2);

            Assert.Equal(0, ed3paco.EjecutarSQL(new object[] { "select * from SQL1 order by A" }, out datos, out error));
            // Rows come back as an object[] of object[], with integers read as Int64, hence 1L.
            Assert.Equal(new object[] { new object[] { 1L, "v1" }, new object[] { 2L, "v2" } }, datos);
            // A SQLite error gives result 1, and SQLite's own message comes back in error.
            Assert.Equal(1, ed3paco.EjecutarSQL(new object[] { "selec nada" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void AS_GetRecords_LimitaLasFilasYEnvuelveUnParametro()
        {
            CrearTabla("REG1", 3);
            // DBNull.Value stands for no parameters.
            object parametros = DBNull.Value;

            // CommandText null reads the whole table, and Count 2 keeps two of the three rows;
            // RecsOut reports the kept count.
            object filas = ed3paco.AS_GetRecords("REG1", 2, out cuenta, 0, null, ref parametros, ref dueno);
            Assert.Equal(2, ((object[])filas).Length);
            Assert.Equal(2, cuenta);

            parametros = 3;
            // Count -1 lifts the limit, and the single value 3 is bound as @p0, so only the row
            // (3, "v3") matches.
            filas = ed3paco.AS_GetRecords("REG1", -1, out cuenta, 0, "select B from REG1 where A = @p0", ref parametros, ref dueno);
            Assert.Equal(new object[] { new object[] { "v3" } }, filas);
            // The ref argument is expected back as an empty string after the call.
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaLasFilasYCuentaLasQueFallan()
        {
            CrearTabla("ACT1", 0);
            object parametros = DBNull.Value;

            // With no failed rows, the caller gets DBNull.Value and an ErrorCount of 0.
            Assert.Equal(DBNull.Value, ed3paco.AS_ApplyUpdates("ACT1", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, -1, out cuenta, ref dueno));
            Assert.Equal(0, cuenta);
            // An empty CommandText also reads the whole table: both inserted rows.
            Assert.Equal(2, ((object[])ed3paco.AS_GetRecords("ACT1", -1, out cuenta, 0, "", ref parametros, ref dueno)).Length);

            // Three values for a two-column table make SQLite reject the insert, so the single
            // error message comes back as the first element and ErrorCount is 1.
            object errores = ed3paco.AS_ApplyUpdates("ACT1", new object[] { new object[] { 1, "a", "sobra" } }, -1, out cuenta, ref dueno);
            Assert.Equal(1, cuenta);
            Assert.Contains("3 values", (string)((object[])errores)[0]);
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoConSusParametros()
        {
            CrearTabla("EJE1", 0);
            // The array's elements bind in order as @p0 and @p1.
            object parametros = new object[] { 7, "siete" };

            ed3paco.AS_Execute("EJE1", "insert into EJE1 values (@p0, @p1)", ref parametros, ref dueno);

            ed3paco.EjecutarSQL(new object[] { "select * from EJE1" }, out datos, out error);
            Assert.Equal(new object[] { new object[] { 7L, "siete" } }, datos);
        }

        [Fact]
        public void AS_GetProviderNames_Y_AS_GetParams_DescribenLaTabla()
        {
            CrearTabla("DES1", 0);

            // Contains, not Equal: the shared database also holds SALIDAS and the other tests'
            // tables.
            Assert.Contains("DES1", (object[])ed3paco.AS_GetProviderNames());
            // The parameter names are the table's column names in column order.
            Assert.Equal(new object[] { "A", "B" }, ed3paco.AS_GetParams("DES1", ref dueno));
        }

        [Fact]
        public void AS_RowRequest_DaLaFilaPorSuRowid()
        {
            CrearTabla("FIL1", 3);

            // The first three rows of a new table get rowids 1, 2 and 3, so rowid 2 is (2, "v2").
            // The row comes back alone, not inside a list of rows.
            Assert.Equal(new object[] { 2L, "v2" }, ed3paco.AS_RowRequest("FIL1", 2, 0, ref dueno));
        }

        [Fact]
        public void AS_DataRequest_DaLasFilasYPasaDBNullComoSentenciaVacia()
        {
            CrearTabla("DAT1", 2);

            // Data's first element is the statement and the rest are its parameters, so 1 binds to
            // @p0.
            Assert.Equal(new object[] { new object[] { "v1" } }, ed3paco.AS_DataRequest("DAT1", new object[] { "select B from DAT1 where A = @p0", 1 }));
            // DBNull.Value as Data is expected to reach the server as an empty statement, whose
            // fault arrives as a COMException.
            COMException ex = Assert.Throws<COMException>(() => ed3paco.AS_DataRequest("DAT1", DBNull.Value));
            Assert.Contains("vacía", ex.Message);
        }

        [Fact]
        public void Generic_DaLasFilasYPasaDBNullComoSentenciaVacia()
        {
            CrearTabla("GEN1", 1);

            Assert.Equal(0, ed3paco.Generic(new object[] { "select * from GEN1" }, out datos));
            Assert.Equal(new object[] { new object[] { 1L, "v1" } }, datos);
            // On failure Generic returns 1 and puts the error text as the only element of its
            // output.
            Assert.Equal(1, ed3paco.Generic(DBNull.Value, out datos));
            Assert.Contains("vacía", (string)((object[])datos)[0]);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            // The server process runs on the same machine, so its clock should fall within a
            // minute of the test's clock.
            Assert.InRange(ed3paco.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GuardaProgramaUsuarioYEmpresa()
        {
            // The company must be assigned first: ActualizarSalidas writes the session's user and
            // company with the program code.
            ed3paco.AsignaEmpresa(new object[] { "EMP1" });
            ed3paco.ActualizarSalidas("PROG1");

            ed3paco.EjecutarSQL(new object[] { "select * from SALIDAS where PROGRAMA = @p0", "PROG1" }, out datos, out error);
            Assert.Equal(new object[] { new object[] { "PROG1", "usuario", "EMP1" } }, datos);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaRutaUsuarioYTipo()
        {
            // The test expects the first element joined to the parameters with a space, then the
            // user code, then the user type.
            ed3paco.BuscarPathProgramaArreglo(new object[] { "nomina.exe" }, "a=1", "ADMIN", "usuario", out datos);

            Assert.Equal(new object[] { "nomina.exe a=1", "usuario", "ADMIN" }, datos);
        }

        [Fact]
        public void GenerarRMT_EjecutaSuSentenciaOFalla()
        {
            CrearTabla("RMT1", 0);

            Assert.Equal(0, ed3paco.GenerarRMT(new object[] { "insert into RMT1 values (@p0, @p1)", 1, "rmt" }));
            ed3paco.EjecutarSQL(new object[] { "select * from RMT1" }, out datos, out error);
            Assert.Single((object[])datos);
            // A missing table makes GenerarRMT return 1 instead of throwing.
            Assert.Equal(1, ed3paco.GenerarRMT(new object[] { "insert into NOEXISTE values (1)" }));
        }

        [Fact]
        public void Procesar_SubeLaCuentaDeProgreso()
        {
            // A new connection's count starts at 0, and one Procesar call raises it to 1.
            ed3paco.Progreso(new object[0], out datos, out error);
            Assert.Equal(new object[] { 0 }, datos);
            Assert.Equal(0, ed3paco.Procesar(new object[] { "select 1" }, out datos, out error));
            ed3paco.Progreso(new object[0], out datos, out error);
            Assert.Equal(new object[] { 1 }, datos);
        }

        [Fact]
        public void ProveedorInexistente_DaLaFallaDelServidor()
        {
            object parametros = DBNull.Value;

            // A provider with no table produces SQLite's error, which reaches the caller inside a
            // COMException.
            COMException ex = Assert.Throws<COMException>(() => ed3paco.AS_GetRecords("NOEXISTE", -1, out cuenta, 0, "", ref parametros, ref dueno));
            Assert.Contains("no such table", ex.Message);
        }
    }

    /// <summary>
    /// Tests that stop or restart the stand-in, each with a server of its own.
    /// </summary>
    public class SesionTests
    {
        object datos;
        string error;

        [Fact]
        public void SesionPerdida_ReconectaSoloDondeReintenta()
        {
            Servidor servidor = new Servidor();
            KEd3paco ed3paco = servidor.Conectar();

            servidor.Dispose();
            // The new server takes the same port, so the object's existing address still reaches
            // it.
            servidor = new Servidor(servidor.Puerto);
            // After the restart, EjecutarSQL is expected to get a new session and succeed.
            Assert.Equal(0, ed3paco.EjecutarSQL(new object[] { "select 1" }, out datos, out error));

            servidor.Dispose();
            servidor = new Servidor(servidor.Puerto);
            // After a second restart, BuscarFechaServidor is expected to fail instead of
            // reconnecting, with a message about idle time.
            COMException ex = Assert.Throws<COMException>(() => ed3paco.BuscarFechaServidor());
            Assert.Contains("tiempo de inactividad", ex.Message);

            servidor.Dispose();
            // With no server listening, Procesar reports the failure through its return code,
            // outputs and error, not an exception; datos is expected to be 0.
            Assert.Equal(1, ed3paco.Procesar(new object[] { "select 1" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
            // Here ProgramLogin is expected to return 1 rather than throw.
            Assert.Equal(1, ed3paco.ProgramLogin(new object[] { "usuario", "clave" }, out datos, out error));
            // The reconnect stops where its replayed login fails.
            Assert.Throws<COMException>(() => ed3paco.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
        }

        /// <summary>
        /// Makes the library's channel wait one second for a reply.
        /// </summary>
        static void AcortarEspera(KEd3paco ed3paco)
        {
            ((IContextChannel)typeof(KEd3paco).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ed3paco))
                .OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLaSentenciaNiLaActualizacion()
        {
            using (Servidor servidor = new Servidor())
            {
                // Both connect first: Mono's listener loses a connection made while a timed-out session's call still runs.
                KEd3paco sentencia = servidor.Conectar(), actualizacion = servidor.Conectar();
                // Each insert into LENTA takes the server some seconds, and is applied after the wait has timed out.
                sentencia.EjecutarSQL(new object[] { "create table LENTA(A, B)" }, out datos, out error);
                // The trigger runs a recursive count to ten million before each insert into LENTA.
                sentencia.EjecutarSQL(new object[] { "create trigger LENTO before insert on LENTA begin select count(*) from "
                    + "(with recursive c(x) as (select 1 union all select x + 1 from c where x < 10000000) select x from c); end" }, out datos, out error);
                // Both objects then time out after one second, well before the slow insert ends.
                AcortarEspera(sentencia);
                AcortarEspera(actualizacion);

                // The timeout is expected as a COMException whose message names TimeoutException.
                Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => sentencia.EjecutarSQL(new object[] { "insert into LENTA values (1, 'a')" }, out datos, out error)).Message);
                int cuenta;
                // SesionTests has no fields for these outputs, so they are locals here.
                object dueno = null;
                Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => actualizacion.AS_ApplyUpdates("LENTA", new object[] { new object[] { 2, "b" } }, -1, out cuenta, ref dueno)).Message);
            }
        }

        [Fact]
        public void Dispose_CierraElCanalYNoFallaSiEstaRoto()
        {
            using (Servidor servidor = new Servidor())
            {
                KEd3paco ed3paco = servidor.Conectar();
                ed3paco.Dispose();
                // After Dispose, a call is expected to fail with a message naming
                // ObjectDisposedException.
                Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => ed3paco.BuscarFechaServidor()).Message);

                ed3paco = servidor.Conectar();
                servidor.Dispose();
                // The first failed call finds the connection gone; the second faults the channel.
                Assert.Throws<COMException>(() => ed3paco.BuscarFechaServidor());
                Assert.Throws<COMException>(() => ed3paco.BuscarFechaServidor());
                // Dispose on the faulted channel must not throw, or the test fails.
                ed3paco.Dispose();
            }
        }
    }
}
