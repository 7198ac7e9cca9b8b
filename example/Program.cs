// The desktop client's part, which COM would play: creates KNmPsupe, connects, logs in and makes one
// call of each job, printing what comes back.
using System;
using System.Linq;
using KNmPsupeBD;

namespace Example
{
    /// <summary>
    /// dotnet run --project example -- host port user password
    /// </summary>
    public static class Programa
    {
        /// <summary>
        /// Expects host, port, user and password in args[0] to args[3]. Answers 1, after printing
        /// the server's message, when the login fails, and 0 once every call has been made.
        /// </summary>
        public static Int32 Main(String[] args)
        {
            // The using block disposes the client when the calls end, which closes its connection
            // before the last message is printed.
            using (KNmPsupe cliente = new KNmPsupe())
            {
                cliente.Set_Appserver(args[0], args[1]);
                Object datosLogin;
                String error;
                // A result other than 0 means the login failed, with the reason in error. The
                // server refuses every other call until a login succeeds, so the program stops
                // here.
                if (cliente.ProgramLogin(new Object[] { args[2], args[3] }, out datosLogin, out error) != 0)
                {
                    Console.WriteLine("ProgramLogin: " + error);
                    return 1;
                }
                Console.WriteLine("ProgramLogin: " + Texto(datosLogin));
                // The company chosen here stays with the session. The ActualizarSalidas call near
                // the end stores it with the user, and the last SELECT reads it back.
                cliente.AsignaEmpresa(new Object[] { "EMPRESA1" });
                Console.WriteLine("AsignaEmpresa: EMPRESA1");
                Object filas;
                // IF NOT EXISTS lets the program run again against the same server, whose database
                // outlives each connection. The columns carry no types, so SQLite keeps each value
                // as given.
                cliente.EjecutarSQL(new Object[] { "CREATE TABLE IF NOT EXISTS EMPLEADOS (CODIGO, NOMBRE)" }, out filas, out error);
                // Every value after the SQL text is bound in order as $1, $2 and so on: 1 and Ana
                // fill $1 and $2, and 2 and Luis fill $3 and $4.
                cliente.EjecutarSQL(new Object[] { "INSERT INTO EMPLEADOS VALUES ($1, $2), ($3, $4)", 1, "Ana", 2, "Luis" }, out filas, out error);
                cliente.EjecutarSQL(new Object[] { "SELECT * FROM EMPLEADOS WHERE CODIGO <= $1", 2 }, out filas, out error);
                Console.WriteLine("EjecutarSQL: " + Texto(filas));
                Int32 errores;
                Object dueno = null;
                // Sends one row, {3, Marta}, to insert into the EMPLEADOS provider. MaxErrors 0
                // stops at the first failed row, and errores gets how many rows failed.
                Console.WriteLine("AS_ApplyUpdates: " + Texto(cliente.AS_ApplyUpdates("EMPLEADOS", new Object[] { new Object[] { 3, "Marta" } }, 0, out errores, ref dueno)) + ", errores " + errores);
                Console.WriteLine("AS_GetProviderNames: " + cliente.AS_GetProviderNames());
                Console.WriteLine("AS_GetParams: " + Texto(cliente.AS_GetParams("EMPLEADOS", ref dueno)));
                Int32 cuantas;
                // Params travels by reference. DBNull.Value here means no parameters, and it comes
                // back as an empty string.
                Object parametros = DBNull.Value;
                // Count -1 takes every row, and a null command reads the whole EMPLEADOS table.
                // cuantas gets the number of rows returned.
                Console.WriteLine("AS_GetRecords: " + Texto(cliente.AS_GetRecords("EMPLEADOS", -1, out cuantas, 0, null, ref parametros, ref dueno)) + ", filas " + cuantas);
                // Asks for the first row whose first column, CODIGO, equals 3, the row inserted
                // above.
                Console.WriteLine("AS_RowRequest: " + Texto(cliente.AS_RowRequest("EMPLEADOS", 3, 0, ref dueno)));
                Console.WriteLine("AS_DataRequest: " + Texto(cliente.AS_DataRequest("EMPLEADOS", new Object[] { "dato" })));
                // parametros carries the values for $1 and $2, and AS_Execute replaces it with the
                // count of changed rows, which the next line prints.
                parametros = new Object[] { "Ana María", 1 };
                cliente.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = $1 WHERE CODIGO = $2", ref parametros, ref dueno);
                Console.WriteLine("AS_Execute: filas cambiadas " + parametros);
                Object salida;
                Console.WriteLine("Generic: " + cliente.Generic(new Object[] { "a", "b" }, out salida) + " " + Texto(salida));
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
                // Each program name comes back as its executable followed by the parameters, here
                // NOMINA.exe /auto and CONTAB.exe /auto.
                cliente.BuscarPathProgramaArreglo(new Object[] { "NOMINA", "CONTAB" }, "/auto", "A", args[2], out salida);
                Console.WriteLine("BuscarPathProgramaArreglo: " + Texto(salida));
                Console.WriteLine("GenerarRMT: " + cliente.GenerarRMT(new Object[] { "rmt1", "rmt2", "rmt3" }));
                // Stores a row of program, logged-in user, company and time in SALIDAS, the table
                // the server creates when it starts.
                cliente.ActualizarSalidas("NOMINA");
                cliente.EjecutarSQL(new Object[] { "SELECT PROGRAMA, USUARIO, EMPRESA FROM SALIDAS" }, out filas, out error);
                Console.WriteLine("ActualizarSalidas: " + Texto(filas));
            }
            Console.WriteLine("Dispose: conexión cerrada");
            return 0;
        }

        /// <summary>
        /// A value as text, arrays in braces.
        /// </summary>
        private static String Texto(Object valor)
        {
            // Nested arrays go through Texto again, so two rows print as {{1, Ana}, {2, Luis}}.
            // Null and DBNull.Value both print as an empty string.
            Object[] arreglo = valor as Object[];
            return arreglo == null ? Convert.ToString(valor) : "{" + String.Join(", ", arreglo.Select(Texto)) + "}";
        }
    }
}
