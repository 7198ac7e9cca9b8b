/*
 * Runs each KNmPsupe job over a real net.tcp connection to the in-process server that
 * ServidorDePrueba starts once for the class. Checks return codes and out and ref values, and
 * checks that failures reach the caller as a COMException whose message names the cause. All tests
 * share that server's one in-memory database, so each test creates tables under its own names and
 * filters the shared SALIDAS table by its own program. Two tests force timeouts and dropped
 * connections, one through the client's channel found by reflection, the other through a second
 * server with a short inactivity time.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmPsupeBD;
using Xunit;

namespace KNmPsupeBD.Tests
{
    /// <summary>
    /// Starts the stand-in server in-process, once for the tests that share it.
    /// </summary>
    public class ServidorDePrueba
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and 600 seconds of inactivity keeps sessions
        /// open for the whole run. xUnit builds this fixture once and passes it to each test's
        /// constructor.
        /// </summary>
        public readonly String Puerto = AppServer.Servidor.Iniciar(0, 600).ToString();
    }

    /// <summary>
    /// Each job of KNmPsupe as the desktop client calls it: Set_Appserver, ServiceWrapper, net.tcp, the
    /// stand-in server.
    /// </summary>
    public class KNmPsupeTests : IClassFixture<ServidorDePrueba>
    {
        private readonly String puerto;
        private Object dueno = null;

        public KNmPsupeTests(ServidorDePrueba servidor)
        {
            this.puerto = servidor.Puerto;
        }

        /// <summary>
        /// A new client pointed at the given port and logged in as ana, since the server refuses
        /// every other call before a login.
        /// </summary>
        private static KNmPsupe Conectar(String puerto)
        {
            KNmPsupe cliente = new KNmPsupe();
            cliente.Set_Appserver("localhost", puerto);
            Object datos;
            String error;
            Assert.Equal(0, cliente.ProgramLogin(new Object[] { "ana", "clave" }, out datos, out error));
            return cliente;
        }

        /// <summary>
        /// The first value is the SQL and the rest are bound as $1, $2 and so on. Asserts the 0
        /// result and returns the rows, each an object array.
        /// </summary>
        private static Object[] Sql(KNmPsupe cliente, params Object[] datos)
        {
            Object filas;
            String error;
            Assert.Equal(0, cliente.EjecutarSQL(datos, out filas, out error));
            return (Object[])filas;
        }

        [Fact]
        public void ProgramLogin_answers_0_with_data_and_1_with_the_error_for_an_empty_user()
        {
            KNmPsupe cliente = new KNmPsupe();
            cliente.Set_Appserver("localhost", this.puerto);
            Object datos;
            String error;
            Assert.Equal(1, cliente.ProgramLogin(new Object[] { "", "clave" }, out datos, out error));
            Assert.Contains("usuario", error);
            // A failed login leaves the client usable: the same client then logs in, and the first
            // value it gets back is the user.
            Assert.Equal(0, cliente.ProgramLogin(new Object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal("ana", ((Object[])datos)[0]);
        }

        [Fact]
        public void A_call_before_login_is_a_COMException_with_the_servers_message()
        {
            KNmPsupe cliente = new KNmPsupe();
            cliente.Set_Appserver("localhost", this.puerto);
            // No login was made, so the server answers with a fault, which arrives as a
            // COMException whose message names ProgramLogin.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => cliente.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void Provider_calls_read_names_columns_and_rows()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            Sql(cliente, "CREATE TABLE LECTURA (CODIGO, NOMBRE)");
            Sql(cliente, "INSERT INTO LECTURA VALUES (1, 'uno'), (2, 'dos')");
            Assert.Contains("LECTURA", ((String)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(new Object[] { "CODIGO", "NOMBRE" }, (Object[])cliente.AS_GetParams("LECTURA", ref this.dueno));
            Int32 cuantas;
            Object parametros = DBNull.Value;
            // Count 1 keeps only the first row, and SQLite gives integers back as Int64, hence 1L.
            Object[] filas = (Object[])cliente.AS_GetRecords("LECTURA", 1, out cuantas, 0, null, ref parametros, ref this.dueno);
            Assert.Equal(1, cuantas);
            Assert.Equal(new Object[] { 1L, "uno" }, (Object[])filas[0]);
            // The DBNull.Value sent as Params comes back as an empty string.
            Assert.Equal("", parametros);
            parametros = new Object[] { 2 };
            filas = (Object[])cliente.AS_GetRecords("LECTURA", -1, out cuantas, 0, "SELECT NOMBRE FROM LECTURA WHERE CODIGO = $1", ref parametros, ref this.dueno);
            Assert.Equal(new Object[] { "dos" }, (Object[])filas[0]);
            // The row whose first column, CODIGO, equals 2.
            Assert.Equal(new Object[] { 2L, "dos" }, (Object[])cliente.AS_RowRequest("LECTURA", 2, 0, ref this.dueno));
            Assert.Equal(new Object[] { "x" }, (Object[])cliente.AS_DataRequest("LECTURA", new Object[] { "x" }));
        }

        [Fact]
        public void Provider_calls_store_rows_and_a_failing_command_is_a_COMException()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            Sql(cliente, "CREATE TABLE ESCRITURA (CODIGO PRIMARY KEY, NOMBRE)");
            Int32 errores;
            // With no failed row the result is DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("ESCRITURA", new Object[] { new Object[] { 1, "uno" } }, 0, out errores, ref this.dueno));
            // With MaxErrors 1, the first {1, otro} fails on the key, giving 1 error, which is not
            // above 1, so the next row is tried. The second {1, otro} also fails, making 2, so {2,
            // dos} is never inserted.
            Object[] fallas = (Object[])cliente.AS_ApplyUpdates("ESCRITURA", new Object[] { new Object[] { 1, "otro" }, new Object[] { 1, "otro" }, new Object[] { 2, "dos" } }, 1, out errores, ref this.dueno);
            Assert.Equal(2, errores);
            Assert.Contains("UNIQUE", (String)fallas[0]);
            Object parametros = new Object[] { "nuevo", 1 };
            cliente.AS_Execute("ESCRITURA", "UPDATE ESCRITURA SET NOMBRE = $1 WHERE CODIGO = $2", ref parametros, ref this.dueno);
            // parametros went out as the values for $1 and $2 and comes back as the count of
            // changed rows.
            Assert.Equal(1, parametros);
            Assert.Equal(new Object[] { new Object[] { 1L, "nuevo" } }, Sql(cliente, "SELECT * FROM ESCRITURA"));
            // Unlike EjecutarSQL, a failing command here arrives as a COMException whose message
            // names the missing table.
            Assert.Contains("NO_EXISTE", Assert.Throws<COMException>(() => cliente.AS_Execute("ESCRITURA", "DELETE FROM NO_EXISTE", ref parametros, ref this.dueno)).Message);
        }

        [Fact]
        public void EjecutarSQL_binds_values_and_answers_1_with_the_SQL_error()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            // Bound values keep their types and text: 1 + 2 gives 3L, the quote in a'b needs no
            // escaping, and null comes back as null.
            Assert.Equal(new Object[] { new Object[] { 3L, "a'b", null } }, Sql(cliente, "SELECT $1 + $2, $3, $4", 1, 2, "a'b", null));
            Object filas;
            String error;
            // A SQL error in EjecutarSQL throws nothing: it answers 1 with SQLite's message, which
            // names the table.
            Assert.Equal(1, cliente.EjecutarSQL(new Object[] { "SELECT * FROM NINGUNA" }, out filas, out error));
            Assert.Contains("NINGUNA", error);
        }

        [Fact]
        public void A_timed_out_EjecutarSQL_or_AS_ApplyUpdates_is_reported_and_not_sent_again()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            // 17000 rows, so the trigger below cross-joins 17000 by 17000, 289 million pairs, on
            // every insert into LENTA.
            Sql(cliente, "CREATE TABLE NUMEROS AS WITH RECURSIVE N(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM N WHERE X < 17000) SELECT X FROM N");
            // Each insert into LENTA keeps the server busy for seconds, far past the 300 ms the client waits.
            Sql(cliente, "CREATE TABLE LENTA (CODIGO)");
            Sql(cliente, "CREATE TRIGGER LENTA_INSERT AFTER INSERT ON LENTA BEGIN SELECT count(*) FROM NUMEROS A, NUMEROS B; END");
            // The client's channel sits in its private field com. Cutting its OperationTimeout to
            // 300 ms makes the slow insert time out on the client.
            FieldInfo canal = typeof(KNmPsupe).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IContextChannel)canal.GetValue(cliente)).OperationTimeout = TimeSpan.FromMilliseconds(300);
            Object filas;
            String error;
            // The timeout reaches the caller as a COMException whose message names
            // TimeoutException.
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new Object[] { "INSERT INTO LENTA VALUES (1)" }, out filas, out error)).Message);
            // A new client for the second case, so the short timeout is set again on its channel.
            cliente = Conectar(this.puerto);
            ((IContextChannel)canal.GetValue(cliente)).OperationTimeout = TimeSpan.FromMilliseconds(300);
            Int32 errores;
            Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => cliente.AS_ApplyUpdates("LENTA", new Object[] { new Object[] { 2 } }, 0, out errores, ref this.dueno)).Message);
            // Both rows exist exactly once: the server finished each insert after the client
            // stopped waiting, and neither call was sent a second time.
            Assert.Equal(new Object[] { new Object[] { 1L }, new Object[] { 2L } }, Sql(Conectar(this.puerto), "SELECT CODIGO FROM LENTA ORDER BY CODIGO"));
        }

        [Fact]
        public void DBNull_inputs_of_DataRequest_and_Generic_are_wrapped_as_an_empty_string()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            // A DBNull.Value argument goes out as an array holding one empty string, which
            // AS_DataRequest hands back unchanged.
            Assert.Equal(new Object[] { "" }, (Object[])cliente.AS_DataRequest("LECTURA", DBNull.Value));
            Object salida;
            Assert.Equal(1, cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new Object[] { "" }, (Object[])salida);
        }

        [Fact]
        public void Generic_answers_in_pDataOUT()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            Object salida;
            // The values round-trip with their types, so 7 is still an Int32, and the count is 2.
            Assert.Equal(2, cliente.Generic(new Object[] { "a", 7 }, out salida));
            Assert.Equal(new Object[] { "a", 7 }, (Object[])salida);
        }

        [Fact]
        public void BuscarFechaServidor_answers_the_servers_clock()
        {
            // Server and test run on one machine, so one minute either way allows for the call's
            // delay.
            Assert.InRange(Conectar(this.puerto).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_stores_the_exit_with_the_company_of_AsignaEmpresa()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            cliente.AsignaEmpresa(new Object[] { "EMP7" });
            cliente.ActualizarSalidas("PRG9");
            // The row records the login's user and the company set just before. Filtering by PRG9
            // skips rows that other tests add to the shared SALIDAS table.
            Assert.Equal(new Object[] { new Object[] { "ana", "EMP7" } }, Sql(cliente, "SELECT USUARIO, EMPRESA FROM SALIDAS WHERE PROGRAMA = $1", "PRG9"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_answers_a_path_a_program_and_refuses_a_non_array()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            Object salida;
            cliente.BuscarPathProgramaArreglo(new Object[] { "NOM", "CON" }, "-a", "U", "ana", out salida);
            Assert.Equal(new Object[] { "NOM.exe -a", "CON.exe -a" }, (Object[])salida);
            // A single string where an array is expected fails, and the failure arrives as a
            // COMException naming InvalidCastException.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => cliente.BuscarPathProgramaArreglo("NOM", "", "U", "ana", out salida)).Message);
        }

        [Fact]
        public void GenerarRMT_answers_for_the_data_sent()
        {
            Assert.Equal(3, Conectar(this.puerto).GenerarRMT(new Object[] { "a", "b", "c" }));
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            KNmPsupe cliente = Conectar(this.puerto);
            cliente.Dispose();
            // Any call on a disposed client is a COMException naming ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => cliente.GenerarRMT(new Object[0])).Message);
        }

        [Fact]
        public void After_the_inactivity_time_provider_calls_and_EjecutarSQL_reconnect_and_Generic_reports_it_until_Dispose()
        {
            // A second server whose sessions close after one second of silence, so each two-second
            // sleep below outlasts it.
            String puertoBreve = AppServer.Servidor.Iniciar(0, 1).ToString();
            KNmPsupe cliente = Conectar(puertoBreve);
            Thread.Sleep(2000);
            // The server has closed the connection, yet the provider call reconnects and answers.
            // EjecutarSQL below does the same.
            Assert.Contains("SALIDAS", (String)cliente.AS_GetProviderNames());
            Thread.Sleep(2000);
            Assert.Equal(new Object[] { new Object[] { 1L } }, Sql(cliente, "SELECT 1"));
            Thread.Sleep(2000);
            // Generic does not reconnect: each of the two calls below fails with a COMException
            // saying the inactivity time was exceeded.
            Object salida;
            // The second failed call leaves the channel faulted, so Dispose must abort it.
            for (Int32 vez = 0; vez < 2; vez++)
                Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => cliente.Generic(new Object[] { 1 }, out salida)).Message);
            // The test passes only if Dispose returns without throwing on the faulted channel.
            cliente.Dispose();
        }
    }
}
