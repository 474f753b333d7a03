// Stand-in for the application server, not that server: each operation answers from its input
// and from one in-memory SQLite database shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KEd3pacoBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance a client session: it keeps the session's user, company and finished processes.
    /// A provider name is a table name.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KEd3pacoServicio : IKEd3pacoWCF
    {
        static readonly SqliteConnection conexion = Abrir();

        object usuario, empresa;
        int procesos;

        static SqliteConnection Abrir()
        {
            SqliteConnection nueva = new SqliteConnection("Data Source=:memory:");
            nueva.Open();
            new SqliteCommand("create table SALIDAS(PROGRAMA, USUARIO, EMPRESA)", nueva).ExecuteNonQuery();
            return nueva;
        }

        /// <summary>
        /// Ejecuta una sentencia con los valores como parametros @p0, @p1, ... y retorna las filas,
        /// cada una un object[]. Un error de SQLite se retorna como FaultException con su mensaje.
        /// </summary>
        static object[] Ejecutar(string sentencia, IEnumerable<object> valores)
        {
            if (string.IsNullOrEmpty(sentencia))
                throw new FaultException("La sentencia SQL está vacía");

            lock (conexion)
            {
                try
                {
                    SqliteCommand comando = new SqliteCommand(sentencia, conexion);
                    int i = 0;
                    foreach (object valor in valores)
                        comando.Parameters.AddWithValue("@p" + i++, valor);

                    List<object> filas = new List<object>();
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return filas.ToArray();
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("insert into " + ProviderName + " values ("
                        + string.Join(", ", fila.Select((v, i) => "@p" + i)) + ")", fila);
                }
                catch (FaultException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Ejecutar(string.IsNullOrEmpty(CommandText) ? "select * from " + ProviderName : CommandText, Params);
            if (Count >= 0)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Ejecutar(Data[0] as string, Data.Skip(1));
        }

        public object AS_GetProviderNames()
        {
            return Ejecutar("select name from sqlite_master where type = 'table'", new object[0])
                .Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Ejecutar("pragma table_info(" + ProviderName + ")", new object[0])
                .Select(f => ((object[])f)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Ejecutar("select * from " + ProviderName + " where rowid = @p0", new[] { Row }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Ejecutar(CommandText, Params as object[] ?? new[] { Params });
        }

        /// <summary>
        /// Stands in for the sign-in: any user with a password is let in, since there is no user
        /// table.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "El usuario o la clave no son válidos";
                return 1;
            }
            usuario = pDataIN[0];
            pDataOUT = new[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            string error;
            int resultado = EjecutarSQL(pDataIN, out pDataOUT, out error);
            if (resultado == 1)
                pDataOUT = new object[] { error };
            return resultado;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecutar("insert into SALIDAS values (@p0, @p1, @p2)", new[] { pStCodProg, usuario, empresa });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { pArrPrograma[0] + " " + pStParams, pStCodUsua, pStTipUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            object[] filas;
            string error;
            return EjecutarSQL(pDataIN, out filas, out error);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Ejecutar(pDataIN[0] as string, pDataIN.Skip(1));
                return 0;
            }
            catch (FaultException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = new object[] { procesos };
            pStError = "";
            return 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            int resultado = EjecutarSQL(pDataIn, out pDataOut, out pStError);
            procesos++;
            return resultado;
        }
    }
}
