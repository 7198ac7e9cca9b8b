// Stand-in for the application server's service: one instance a session, doing the operations of the
// IAppServerService contract over the server's in-memory SQLite database, whose tables are the
// providers.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmPsupeBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// The operations of one session; Servidor calls them one at a time.
    /// </summary>
    public class Servicio : IAppServerService
    {
        private readonly SqliteConnection conexion;

        /// <summary>
        /// The user of the session's login; null until ProgramLogin succeeds.
        /// </summary>
        public String Usuario { get; private set; }

        /// <summary>
        /// The company AsignaEmpresa chose.
        /// </summary>
        public String Empresa { get; private set; }

        public Servicio(SqliteConnection conexion)
        {
            this.conexion = conexion;
        }

        /// <summary>
        /// The command for sql with the values bound as $1, $2, ... in the order given.
        /// </summary>
        private SqliteCommand Comando(String sql, Object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, this.conexion);
            for (Int32 i = 0; i < valores.Length; i++)
                comando.Parameters.AddWithValue("$" + (i + 1), valores[i] ?? DBNull.Value);
            return comando;
        }

        /// <summary>
        /// The rows of sql, each an object[] of column values, with SQL NULL as null.
        /// </summary>
        private Object[] Consultar(String sql, params Object[] valores)
        {
            List<Object> filas = new List<Object>();
            using (SqliteDataReader lector = this.Comando(sql, valores).ExecuteReader())
            {
                while (lector.Read())
                {
                    Object[] fila = new Object[lector.FieldCount];
                    lector.GetValues(fila);
                    filas.Add(fila.Select(valor => valor is DBNull ? null : valor).ToArray());
                }
            }
            return filas.ToArray();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<Object> errores = new List<Object>();
            foreach (Object[] fila in (Object[])Delta)
            {
                try
                {
                    this.Consultar("INSERT INTO \"" + ProviderName + "\" VALUES (" + String.Join(", ", fila.Select((valor, i) => "$" + (i + 1))) + ")", fila);
                }
                catch (SqliteException error)
                {
                    errores.Add(error.Message);
                    if (MaxErrors >= 0 && errores.Count > MaxErrors)
                        break;
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Object[] valores = Params.Length == 1 && "".Equals(Params[0]) ? new Object[0] : Params;
            Object[] filas = this.Consultar(CommandText != "" ? CommandText : "SELECT * FROM \"" + ProviderName + "\"", valores);
            if (Count >= 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return String.Join(",", this.Consultar("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(fila => ((Object[])fila)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return this.Consultar("SELECT name FROM pragma_table_info($1)", ProviderName).Select(fila => ((Object[])fila)[0]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Object[] columnas = (Object[])this.AS_GetParams(ProviderName, ref OwnerData);
            return this.Consultar("SELECT * FROM \"" + ProviderName + "\" WHERE \"" + columnas[0] + "\" = $1 LIMIT 1", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = this.Comando(CommandText, Params as Object[] ?? new Object[0]).ExecuteNonQuery();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            String usuario = pDataIN?.FirstOrDefault() as String;
            pDataOUT = null;
            if (String.IsNullOrEmpty(usuario))
            {
                pStError = "Debe indicar el usuario";
                return 1;
            }
            this.Usuario = usuario;
            pDataOUT = new Object[] { usuario, Guid.NewGuid().ToString() };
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

        public void ActualizarSalidas(string pStCodProg)
        {
            this.Consultar("INSERT INTO SALIDAS VALUES ($1, $2, $3, $4)", pStCodProg, this.Usuario, this.Empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => (Object)(programa + ".exe" + (String.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.Empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = this.Consultar((String)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException error)
            {
                pDataOUT = null;
                pStError = error.Message;
                return 1;
            }
        }
    }
}
