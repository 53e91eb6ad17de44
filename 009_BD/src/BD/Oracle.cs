/*
 * Wraps Oracle access behind the IDB base class in two styles: static one-shot helpers that build
 * SQL text, run it on a shared static connection and then close it, and instance members that keep
 * a data reader and an optional per-instance transaction. A connection string must first be stored
 * in the static field through an ObtainConnectionString overload or the ConnectionString property,
 * because every connection opened here reads it. Static writes funnel into NonQuery, which reports
 * failure by returning false and filling Err.Code and Err.Description instead of throwing.
 * Instance use runs Query, then Read and the Get accessors, then CloseReader, while the
 * Transaction methods share one open transaction until CommitTransaction or RollbackTransaction
 * ends it.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace BD
{
    public class Oracle : IDB
    {
        /// <summary>
        /// Setting this stores a ready-made string and bypasses the builders below; TestConnection
        /// reads it through this getter.
        /// </summary>
        public static string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
        /// <summary>
        /// Shared by every instance and every static method; each new OracleConnection in this
        /// class is created from it.
        /// </summary>
        private static string connectionString = string.Empty;
        /// <summary>
        /// Static connection used only by the static helpers; it is closed after each call, and a
        /// closed or disposed connection makes IsOpen false, so the next call opens a fresh one.
        /// </summary>
        private static OracleConnection cnn;
        /// <summary>
        /// Per-instance connection that carries the transaction; it stays open across
        /// TransactionalNonQuery, TransactionScalar and transactional Query calls until
        /// CloseTransaction.
        /// </summary>
        private OracleConnection transactionCnn;
        private OracleTransaction transaction;

        #region Constructores
        public Oracle()
        {
        }

        /// <summary>
        /// Runs the given query at once through Query, so the static Previous and Next helpers can
        /// create an instance and check HasRows in a single step.
        /// </summary>
        public Oracle(string Consulta)
        {
            Query(Consulta);
        }
        #endregion Constructores
        #region Consultas Sueltas
        /// <summary>
        /// True only when the static connection exists and reports Open; any other state, including
        /// Closed after CloseConnection, makes callers open a new connection.
        /// </summary>
        private static bool IsOpen()
        {
            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien; null passes through as null.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Obtiene la cadena de conexión.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database)
        {
            // Reads the server address from the shared settings, while the overload below takes it
            // as an argument.
            string adress = ConnectionSettings.ServerAddress;

            switch (ConnectionSettings.AuthentificationSystem)
            {
                // DatabaseLogin and TNS both use the address unchanged as the Data Source, and the
                // database argument is ignored.
                case AuthentificationSystem.DatabaseLogin:
                case AuthentificationSystem.TNS:
                    connectionString = string.Format(
                        "Data Source={0};" +
                        "User ID={1};" +
                        "Password={2};" +
                        "Min Pool Size=10;" +
                        "Connection Lifetime=120",
                        adress, user, password);
                    break;

                case AuthentificationSystem.TrustedConnection:
                default:
                    // The address may carry a port after a comma: "dbhost,1522" splits into two
                    // parts and yields HOST and PORT entries; "dbhost" has one part, so the
                    // descriptor has no PORT entry; "a,b,c" has three parts and only "a" is used.
                    string[] vals = adress.Split(',');
                    if (vals.Length == 2)
                    {
                        connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};" +
                            "Min Pool Size=10;" +
                            "Connection Lifetime=120", vals[0], vals[1], database, user, password);
                    }
                    else
                    {
                        connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})))(CONNECT_DATA =(SERVICE_NAME = {1})));User ID={2};Password={3};" +
                            "Min Pool Size=10;" +
                            "Connection Lifetime=120", vals[0], database, user, password);
                    }


                    break;
            }

        }

        /// <summary>
        /// Obtiene la cadena de conexión.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int authentification, string address)
        {
            // The integer is cast to the enum, so any value outside the named cases falls to the
            // default branch and builds a descriptor.
            switch ((AuthentificationSystem)authentification)
            {
                case AuthentificationSystem.DatabaseLogin:
                case AuthentificationSystem.TNS:
                    connectionString = string.Format(
                        "Data Source={0};" +
                        "User ID={1};" +
                        "Password={2};" +
                        "Min Pool Size=10;" +
                        "Connection Lifetime=120",
                        address, user, password);
                    break;
                default:
                    string[] vals = address.Split(',');
                    if (vals.Length == 2)
                    {
                        connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};" +
                            "Min Pool Size=10;" +
                            "Connection Lifetime=120", vals[0], vals[1], database, user, password);
                    }
                    else
                    {
                        // Without a port in the address, this overload writes a fixed PORT of
                        // 1521, while the settings-based overload above leaves PORT out.
                        connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};" +
                            "Min Pool Size=10;" +
                            "Connection Lifetime=120", vals[0], "1521", database, user, password);
                    }

                    break;

            }

        }

        /// <summary>
        /// Reurns the connection string
        /// </summary>
        /// <param name="user">The user of the database</param>
        /// <param name="password">The password of the database</param>
        /// <param name="database">The database</param>
        /// <param name="authentificationType">Authentification type of the database</param>
        /// <param name="serverAddress">The server address.</param>
        /// <returns>Returns the connection string</returns>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            // This local shadows the static field, so the string is only returned and the stored
            // connection string is left unchanged.
            string connectionString = string.Empty;

            // Only type 0 builds a descriptor from host, optional port and service name; every
            // other value uses the address as the Data Source, e.g. "dbhost" with type 0 gives
            // HOST = dbhost and PORT = 1521.
            if (authentificationType == 0)
            {
                string[] vals = serverAddress.Split(',');
                if (vals.Length == 2)
                {
                    connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};" +
                        "Min Pool Size=10;" +
                        "Connection Lifetime=120", vals[0], vals[1], database, user, password);
                }
                else
                {
                    connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};" +
                        "Min Pool Size=10;" +
                        "Connection Lifetime=120", vals[0], "1521", database, user, password);
                }
            }
            else
                connectionString = string.Format(
                       "Data Source={0};" +
                       "User ID={1};" +
                       "Password={2};" +
                       "Min Pool Size=10;" +
                       "Connection Lifetime=120",
                       serverAddress, user, password);

            return connectionString;
        }

        /// <summary>
        /// Realiza una consuta que no devuelve valor alguno.
        /// </summary>
        /// <param name="Query">Consulta a realizar.</param>
        public static bool NonQuery(string Query)
        {
            try
            {
                // Reuses the static connection if a previous call left it open; otherwise a new
                // one is created from the stored connection string.
                if (!IsOpen())
                {
                    cnn = new OracleConnection(connectionString);
                    cnn.Open();
                }

                using (OracleCommand cmdInsert = new OracleCommand(Query, cnn))
                {
                    cmdInsert.ExecuteNonQuery();
                    cmdInsert.Dispose();
                    // The connection is closed after every successful statement, so each static
                    // call pays for an open unless the pool keeps the physical link.
                    CloseConnection();
                    return true;
                }
            }
            catch (OracleException ex)
            {
                CloseConnection();
                Err.Code = ex.ErrorCode.ToString();
                // The '\r' passed as argument {2} puts the query and the driver message on
                // separate lines of the description.
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                CloseConnection();
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Tests the connection of the database
        /// </summary>
        /// <returns>Returns the result of the connection</returns>
        public static bool TestConnection()
        {
            try
            {

                // Uses a private connection rather than the static one, so a test never disturbs a
                // connection held by the static helpers.
                using (OracleConnection Connection = new OracleConnection(ConnectionString))
                {
                    Connection.Open();
                    Connection.Close();
                    // dispose resources
                    Connection.Dispose();
                }
                return true;
            }
            catch (OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                // Code 42000 is reported as "1" and every other Oracle code is kept as it is, so
                // callers can tell this case apart from the "-1" of non-Oracle failures.
                if (Err.Code == "42000")
                    Err.Code = "1";
                Err.Description = ex.Message;
            }
            catch (Exception ex)
            {
                Err.Code = "-1";
                Err.Description = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Devuelve un valor con alguna función escalar.
        /// </summary>
        /// <param name="Query">Sentencia a realizar.</param>
        public static long Scalar(string Query)
        {
            // -1 marks failure, since it stays unchanged when an exception is caught; a DBNull
            // result becomes 0, and a query that returns no row gives null, which Convert.ToInt64
            // also turns into 0.
            long val = -1;
            try
            {
                if (!IsOpen())
                {
                    cnn = new OracleConnection(connectionString);
                    cnn.Open();
                }

                using (OracleCommand cmdInsert = new OracleCommand(Query, cnn))
                {
                    object value = cmdInsert.ExecuteScalar();
                    if (value == DBNull.Value) val = 0;
                    else val = Convert.ToInt64(value);
                    cmdInsert.Dispose();
                }
            }
            catch (OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            }

            // Closes on both success and failure paths, unlike NonQuery, which closes inside each
            // branch.
            CloseConnection();
            return val;
        }

        /// <summary>
        /// Inserta un registro en la base de datos
        /// </summary>
        /// <param name="table">Nombre de la tabla</param> 
        /// <param name="columns">Columnas.</param>
        /// <param name="values">Datos.</param>
        public static bool Save(string table, string[] columns, string[] values)
        {
            // Escapes in place, so the caller's array is changed; a null element throws
            // NullReferenceException before any SQL is sent.
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");

            // Every value is quoted as a string literal, e.g. columns {"Id","Name"} and values
            // {"5","O'Brien"} give INSERT INTO T (Id,Name) VALUES ('5', 'O''Brien').
            string insertString = string.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), string.Join("', '", values));
            return NonQuery(insertString);
        }

        /// <summary>
        /// Salva un registro
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="columns">Columnas</param>
        /// <param name="values">Valores</param>
        /// <param name="key">Llave de actualización</param>
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string insertString;
            string[] valuesString = new string[columns.Length];
            // Pairs by column index, so values needs at least as many items as columns; extra
            // values are ignored.
            for (int i = 0; i < columns.Length; i++)
                valuesString[i] = string.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            // An empty key updates every row of the table; otherwise the key is used as the WHERE
            // text after its empty-string tests are rewritten.
            if (key == string.Empty)
                insertString = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", valuesString));
            else
                insertString = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", valuesString), key.Replace("=''", " is null").Replace("= ''", " is null"));
            return NonQuery(insertString);
        }

        /// <summary>
        /// Realiza consultas DELETE
        /// </summary>
        /// <param name="table">Tabla de la BD</param>
        /// <returns>Devuelve un valor booleano que indica el resultado de la consulta</returns>
        public static bool Delete(string table)
        {
            string strDel = "DELETE FROM " + table;
            return NonQuery(strDel);
        }

        /// <summary>
        /// Realiza la consulta DELETE
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="condition">Condición (WHERE)</param>
        /// <returns></returns>
        public static bool Delete(string table, string condition)
        {
            string strDel = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(strDel);
        }

        /// <summary>
        /// Devuelve el registro anterior a una llave primaria especifica
        /// </summary>
        /// <param name="table">Tabla de la BD</param>
        /// <param name="id">Valor de la llave primaria</param>
        /// <returns>Devuelve un IDB</returns>
        public static IDB Previous(string table, string id)
        {
            return Previous(table, IDB.DefaultKey, id);
        }

        /// <summary>
        /// Devuelve el registro anterior a un campo que no sea llave primaria
        /// </summary>
        /// <param name="table">Tabla de la consulta</param>
        /// <param name="idField">Campo del que se esta obteniendo el anterior por orden alfabético</param>
        /// <param name="idValue">Valor actual del campo por el que </param>
        /// <returns></returns>
        public static IDB Previous(string table, string idField, string idValue)
        {
            // Picks the greatest idField value below the current one: the inner query sorts
            // descending and ROWNUM = 1 keeps the first row; the comparison is against a quoted
            // literal.
            string query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField, EscapeValue(idValue));
            Oracle idb = new Oracle(query);
            // When nothing lies below the current value and no error occurred, the search wraps to
            // the greatest value in the table, e.g. with ids A, B, C, Previous of A returns C; an
            // error skips the retry and the failed instance is returned.
            if (!idb.HasRows && !idb.HasErrors)
            {
                // The empty reader is closed before the second Query replaces it.
                idb.CloseReader();
                query = string.Format("SELECT * FROM (SELECT * FROM {0} ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField);
                idb.Query(query);
            }
            return idb;
        }

        /// <summary>
        /// Devuelve el registro anterior a una llave primaria
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="idField">Campo llave primaria de la consulta a realizar</param>
        /// <param name="idValue">ID actual</param>
        /// <param name="constantKey">Campo llave unica de la consulta</param>
        /// <param name="constantValue">Valor de todos los registros de la busqueda</param>
        /// <returns></returns>
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Same as the three-argument Previous, but limited to rows where constantKey equals
            // constantValue, so the wrap-around also stays within that group.
            string query = "SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ";
            query = string.Format(query, table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Oracle idb = new Oracle(query);
            if (!idb.HasRows && !idb.HasErrors)
            {
                idb.CloseReader();
                query = "SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC) WHERE ROWNUM = 1";
                query = string.Format(query, table, constantKey, EscapeValue(constantValue), idField);
                idb.Query(query);
            }
            return idb;
        }

        /// <summary>
        /// Devuelve el registro anterior a una llave primaria
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="idField">Campo llave primaria de la consulta a realizar</param>
        /// <param name="idValue">ID actual</param>
        /// <param name="idType">tipo de documento</param>
        /// <returns></returns>
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            // Same scheme as Previous with a constant filter, but the filter column is always
            // named Tipo.
            string query = "SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ";
            query = string.Format(query, table, idField, EscapeValue(idValue), EscapeValue(idType));
            Oracle idb = new Oracle(query);
            if (!idb.HasRows && !idb.HasErrors)
            {
                idb.CloseReader();
                query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC) WHERE ROWNUM = 1", table, EscapeValue(idType), idField);
                idb.Query(query);
            }
            return idb;
        }

        /// <summary>
        /// Devuelve el registro siguiente de una llave primaria especifica
        /// </summary>
        /// <param name="table">Tabla de la BD</param>
        /// <param name="id">Valor de la llave primaria</param>
        /// <returns>Devuelve un IDB</returns>
        public static IDB Next(string table, string id)
        {
            return Next(table, IDB.DefaultKey, id);
        }

        /// <summary>
        /// Busca la siguiente llave primaria basandose en un where
        /// </summary>
        /// <param name="table">Tabla a consutalar</param>
        /// <param name="idField">Campo del cual se esta buscando la consulta</param>
        /// <param name="idValue">Valor de la consulta a buscar</param>
        public static IDB Next(string table, string idField, string idValue)
        {
            // Mirror of Previous: the smallest idField value above the current one, wrapping to
            // the smallest in the table when none is greater, e.g. with ids A, B, C, Next of C
            // returns A.
            string query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeValue(idValue));
            Oracle idb = new Oracle(query);
            if (!idb.HasRows && !idb.HasErrors)
            {
                idb.CloseReader();
                query = string.Format("SELECT * FROM (SELECT * FROM {0} ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField);
                idb.Query(query);
            }
            return idb;
        }

        /// <summary>
        /// Función para buscar id del mismo campo para todos los registros
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="idField">campo contenedor del id</param>
        /// <param name="idValue">Id del que se desea buscar</param>
        /// <param name="constantKey">El campo que tiene el mismo valor para todos los registros</param>
        /// <param name="constantValue">El valor del campo constante</param>
        /// <returns></returns>
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Restricted to rows sharing constantValue in constantKey; when none is greater it
            // returns the smallest idField value within that group.
            string query = "SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC) WHERE ROWNUM = 1";
            query = string.Format(query, table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Oracle idb = new Oracle(query);
            if (!idb.HasRows && !idb.HasErrors)
            {
                idb.CloseReader();
                query = "SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC) WHERE ROWNUM = 1";
                query = string.Format(query, table, constantKey, EscapeValue(constantValue), idField);
                idb.Query(query);
            }
            return idb;
        }

        /// <summary>
        /// Busca el siguiente registro con un where
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="idField">Campo</param>
        /// <param name="idValue">Valor</param>
        /// <param name="idType">Tipo de formulario</param>
        /// <returns>resultado de la consulta en un IDB</returns>
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            // Like the constant-filter Next, but the filter column is always Tipo, matching
            // PreviousReport.
            string query = "SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC) WHERE ROWNUM = 1";
            query = string.Format(query, table, idField, EscapeValue(idValue), EscapeValue(idType));
            Oracle idb = new Oracle(query);
            if (!idb.HasRows && !idb.HasErrors)
            {
                idb.CloseReader();
                query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC) WHERE ROWNUM = 1", table, EscapeValue(idType), idField);
                idb.Query(query);
            }
            return idb;
        }

        /// <summary>
        /// Cierra la conexión.
        /// </summary>
        public static void CloseConnection()
        {
            // Does nothing when the connection is already closed or was never created, so calling
            // it twice is harmless.
            if (IsOpen())
            {
                cnn.Close();
                cnn.Dispose();
            }
        }

        /// <summary>
        /// Guarda una nueva persona en base de datos
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="fields">Campos</param>
        /// <param name="data">Datos</param>
        /// <param name="photo">Imagen</param>
        /// <returns></returns>
        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            // The connection is opened outside the try block, so an open failure throws to the
            // caller instead of returning false.
            if (!IsOpen())
            {
                cnn = new OracleConnection(connectionString);
                cnn.Open();
            }
            bool success;
            // Escapes the caller's array in place, as Save does.
            for (int i = 0; i < data.Length; i++)
                data[i] = EscapeValue(data[i]);
            // The photo is bound as the last value, so fields must list the data columns first and
            // the picture column last, e.g. fields {"Id","Name","Foto"} and data {"7","Ana"} give
            // VALUES ('7','Ana',:Foto).
            string query = string.Format("INSERT INTO {0} ({1}) VALUES ('{2}',:Foto)", table, string.Join(",", fields), string.Join("','", data));
            OracleCommand insertCommand = new OracleCommand(query, cnn);
            // The bytes go in as a Blob parameter rather than as SQL text, with the declared size
            // taken from the array length; a null photo throws here.
            insertCommand.Parameters.Add(":Foto", OracleType.Blob, photo.Length);
            insertCommand.Parameters[":Foto"].Value = photo;
            try
            {
                insertCommand.ExecuteNonQuery();
                insertCommand.Dispose();
                success = true;
            }
            catch (OracleException e)
            {
                Err.Description = e.Message;
                success = false;
            }

            CloseConnection();
            return success;
        }

        /// <summary>
        /// Modifica la imagen de una fotografía
        /// </summary>
        /// <param name="table">Tabla</param>
        /// <param name="field">Campos</param>
        /// <param name="condition">Condición</param>
        /// <param name="image">Imagén</param>
        /// <returns></returns>
        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            if (!IsOpen())
            {
                cnn = new OracleConnection(connectionString);
                cnn.Open();
            }

            bool success;
            // The condition is appended directly after the SET clause, so it must include its own
            // WHERE keyword, e.g. "WHERE Id = 7"; an empty condition updates every row.
            string query = "UPDATE " + table + " SET " + field + "=:Foto " + condition;
            OracleCommand updateCommand = new OracleCommand(query, cnn);
            updateCommand.Parameters.Add(":Foto", OracleType.Blob, image.Length);
            updateCommand.Parameters[":Foto"].Value = image;

            try
            {
                updateCommand.ExecuteNonQuery();
                updateCommand.Dispose();
                success = true;
            }
            catch (OracleException ex)
            {
                Err.Description = ex.Message;
                success = false;
            }

            CloseConnection();
            return success;
        }

        /// <summary>
        /// Guarda una imagen en un campo de la base de datos.
        /// </summary>
        /// <param name="image">Imagen.</param>
        /// <param name="table">Tabla.</param>
        /// <param name="field">Campo.</param>
        /// <param name="condition">Condicion.</param>
        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            if (!IsOpen())
            {
                cnn = new OracleConnection(connectionString);
                cnn.Open();
            }

            bool success;
            const string commandString = "UPDATE {0} SET {1}=:Foto {2}";
            string command = string.Format(commandString, table, field, condition);
            OracleCommand updateCommand = new OracleCommand(command, cnn);
            MemoryStream memoryStream = new MemoryStream();
            // The image is always re-encoded as JPEG, whatever its original format, and the stream
            // is then rewound and copied into a byte array for the Blob parameter.
            image.Save(memoryStream, ImageFormat.Jpeg);
            byte[] bytearray = new byte[memoryStream.Length];
            memoryStream.Position = 0;
            memoryStream.Read(bytearray, 0, (int)memoryStream.Length);
            updateCommand.Parameters.Add(":Foto", OracleType.Blob, (int)memoryStream.Length);
            updateCommand.Parameters[":Foto"].Value = bytearray;
            try
            {
                updateCommand.ExecuteNonQuery();
                updateCommand.Dispose();
                success = true;
            }
            catch (OracleException e)
            {
                Err.Description = e.Message;
                success = false;
            }

            CloseConnection();
            return success;
        }
        #endregion Consultas Sueltas

        #region Consultas Seguidas
        /// <summary>
        /// Uses an empty string as the value returned for a DBNull column.
        /// </summary>
        public override object GetData(string Column)
        {
            return GetData(Column, string.Empty);
        }

        public override object GetData(string Column, object Default)
        {
            // Reads from the current row, so Read must have returned true first; an unknown column
            // name fails in the reader, not here.
            if (m_dr[Column] == DBNull.Value) return Default;
            return m_dr[Column];
        }

        public override string GetString(string Column)
        {
            return GetString(Column, string.Empty);
        }

        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value) return Default;
            // Casts directly to string, so a non-text column throws InvalidCastException; text
            // values come back trimmed of surrounding whitespace.
            return ((string)m_dr[Column]).Trim();
        }

        public override int GetInt(string Column)
        {
            return GetInt(Column, 0);
        }

        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value) return Default;
            return Convert.ToInt32(m_dr[Column]);
        }

        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        /// <summary>
        /// The default parameter is an int, widened to long when returned.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value) return Default;
            return Convert.ToInt64(m_dr[Column]);
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, 0);
        }

        public override decimal GetDecimal(string Column, decimal Default)
        {
            if (m_dr[Column] == DBNull.Value) return Default;
            return Convert.ToDecimal(m_dr[Column]);
        }

        public override bool GetBool(string Column)
        {
            return GetBool(Column, false);
        }

        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value) return Default;
            return Convert.ToBoolean(m_dr[Column]);
        }

        /// <summary>
        /// Returns null both for a DBNull column and for bytes that cannot be decoded as an image,
        /// because the decode error is swallowed.
        /// </summary>
        public override System.Drawing.Image GetFoto(string column)
        {
            if (m_dr[column] != DBNull.Value)
            {
                byte[] data = (byte[])m_dr[column];
                try
                {
                    // The stream is left undisposed because GDI+ requires the source stream to
                    // stay open for the lifetime of an image created with Image.FromStream.
                    MemoryStream ms = new MemoryStream(data);
                    return System.Drawing.Image.FromStream(ms);
                }
                catch { }
            }
            return null;
        }

        public override bool Read()
        {
            // False when no reader exists, such as after a failed Query, instead of throwing.
            return m_dr != null && m_dr.Read();
        }

        /// <summary>
        /// Setting the reader to null makes HasRows and Read return false afterwards; without a
        /// transaction, closing it also closes its connection.
        /// </summary>
        public override void CloseReader()
        {
            if (m_dr != null)
            {
                m_dr.Close();
                m_dr = null;
            }
        }

        public override void Query(string query, bool useTransaction)
        {
            // Every "[c]" placeholder is replaced with the company id before the query runs, on
            // both paths.
            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!useTransaction)
                {
                    // This local connection shadows the static one, so reading queries never touch
                    // the connection used by the static helpers.
                    OracleConnection cnn = new OracleConnection(connectionString);
                    // The empty-literal rewrite, e.g. "A=''" to "A is null", is applied only on
                    // this non-transactional path; transactional queries run as written.
                    OracleCommand cmd = new OracleCommand(query.Replace("=''", " is null").Replace("= ''", " is null"), cnn); //comas son asi ''
                    cnn.Open();
                    try
                    {
                        // CloseConnection behavior ties the connection's lifetime to the reader,
                        // so CloseReader also closes this connection, which is never stored in a
                        // field.
                        m_dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    }
                    catch
                    {
                        // If ExecuteReader fails, no reader owns the connection, so it is disposed
                        // here before the error is rethrown to the catch blocks below.
                        cnn.Dispose();
                        throw;
                    }
                    cmd.Dispose();
                }
                else
                {
                    // Starts a ReadCommitted transaction on first use, or joins the one opened
                    // earlier by another Transaction call on this instance.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new OracleConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    }
                    using (OracleCommand cmd = new OracleCommand(query, transactionCnn, transaction))
                    {
                        // This reader does not close the connection, so the transaction stays
                        // usable after CloseReader.
                        m_dr = cmd.ExecuteReader();
                        cmd.Dispose();
                    }
                }
                // HasErrors changes only when an exception is caught or the query succeeds;
                // exception types other than these two propagate with HasErrors unchanged.
                HasErrors = false;
            }
            catch (OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
        }

        /// <summary>
        /// Requires a reader; calling it after CloseReader or a failed Query throws a
        /// NullReferenceException.
        /// </summary>
        public override string GetFieldName(int i)
        {
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            get { return m_dr.FieldCount; }
        }

        /// <summary>
        /// Unlike FieldCount and GetFieldName, this tolerates a missing reader by returning false;
        /// Previous and Next rely on that to decide whether to retry.
        /// </summary>
        public override bool HasRows
        {
            get { return m_dr != null && m_dr.HasRows; }
        }

        //para liberar recursos cuando termina una transaccion.
        public override void CloseTransaction()
        {
            if (this.transaction != null)
            {
                this.transaction.Dispose();
                this.transaction = null;
            }
            if (this.transactionCnn != null)
            {
                this.transactionCnn.Close();
                this.transactionCnn.Dispose();
                this.transactionCnn = null;
            }
        }

        public override bool RollbackTransaction()
        {
            try
            {
                // Rolls back only when the connection is still open; CloseTransaction then runs in
                // either case, so the method returns true even when no transaction existed.
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                }
                CloseTransaction();
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Err.Description = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                Err.Description = ex.Message;
                return false;
            }
        }

        public override bool CommitTransaction()
        {
            try
            {
                // CloseTransaction runs only after a successful Commit; if Commit throws, the
                // transaction is kept so the caller can still call RollbackTransaction.
                if (transaction != null)
                {
                    transaction.Commit();
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException ex)
            {
                Err.Description = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                Err.Description = ex.Message;
                return false;
            }
        }

        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");

            // Builds the same INSERT as the static Save, substituting the company id into the
            // table name; the caller's values array is escaped in place.
            string insertString = string.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table.Replace("[c]", m_companyId), string.Join(",", columns), string.Join("', '", values));
            return TransactionalNonQuery(insertString);
        }

        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string insertString;
            string[] valuesString = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
                valuesString[i] = string.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            // Same UPDATE rules as the static Save with a key: an empty key updates every row, and
            // empty-literal tests in the key become null checks.
            if (key == string.Empty)
                insertString = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", m_companyId), string.Join(", ", valuesString));
            else
                insertString = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", m_companyId), string.Join(", ", valuesString), key.Replace("=''", " is null").Replace("= ''", " is null"));
            return TransactionalNonQuery(insertString);
        }

        public override bool TransactionDelete(string table)
        {
            // The company id is also substituted again in TransactionalNonQuery, which replaces
            // "[c]" anywhere in the statement, including in the condition.
            table = table.Replace("[c]", m_companyId);
            string strDel = "DELETE FROM " + table;
            return TransactionalNonQuery(strDel);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            table = table.Replace("[c]", m_companyId);
            string strDel = "DELETE FROM " + table + " WHERE " + condition;
            return TransactionalNonQuery(strDel);
        }

        /// <summary>
        /// revisa que la transaccion estea activa
        /// </summary>
        /// <returns></returns>
        private bool IsTransactionOpen()
        {
            // A transaction counts as open only when its connection is open; a transaction object
            // left on a closed connection is replaced on the next transactional call.
            if (transactionCnn != null && transactionCnn.State == System.Data.ConnectionState.Open)
                return true;
            else
                return false;
        }

        /// <summary>
        /// procesa un query con la transaccion activa
        /// </summary>
        /// <param name="query">Sentencia sql</param>
        /// <returns>true si se proceso correctamente</returns>
        public override bool TransactionalNonQuery(string query)
        {
            return TransactionalNonQuery(query, 0);
        }

        private bool TransactionalNonQuery(string query, int retries)
        {
            // Because "[c]" is replaced across the whole statement, a quoted value containing
            // "[c]" is changed as well.
            query = query.Replace("[c]", m_companyId);

            try
            {
                //Codigo para evitar problemas con la coneccion.
                if (!IsTransactionOpen())
                {
                    transactionCnn = new OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }

                using (OracleCommand cmdInsert = new OracleCommand(query, transactionCnn, transaction))
                {
                    cmdInsert.ExecuteNonQuery();
                    cmdInsert.Dispose();
                    return true;
                }

            }
            catch (OracleException ex)
            {
                //ignore serialization errors and retry (max 3 times)
                if (ex.Code == 8177 && retries < 3)
                {
                    return TransactionalNonQuery(query, retries + 1);
                }

                Err.Code = ex.Code.ToString();
                Err.Description = string.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, ex.Message, '\r');
            }

            // Reached only after a caught error; exception types other than these two propagate to
            // the caller.
            return false;
        }

        /// <summary>
        /// ejecuta un query con la transaccion activa y retorna un valor escalar
        /// </summary>
        /// <param name="query">sentencia</param>
        /// <returns>valor escalar</returns>
        public override long TransactionScalar(string query)
        {
            // Uses the same transaction as TransactionalNonQuery, so the scalar query sees rows
            // written earlier in it.
            query = query.Replace("[c]", m_companyId);

            // -1 marks failure; DBNull gives 0, and no row gives null, which Convert.ToInt64 also
            // turns into 0. Unlike TransactionalNonQuery, errors are not retried.
            long val = -1;
            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }

                object value;
                using (OracleCommand cmdInsert = new OracleCommand(query, transactionCnn))
                {
                    cmdInsert.Transaction = transaction;
                    value = cmdInsert.ExecuteScalar();
                    cmdInsert.Dispose();
                }

                if (value == DBNull.Value)
                    val = 0;
                else
                    val = Convert.ToInt64(value);
            }
            catch (OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + ex.Message;
            }
            return val;
        }
        /// <summary>
        /// Joins or starts the instance transaction, then binds the image as JPEG bytes in a Blob
        /// parameter, following the same steps as PictureBoxToBD.
        /// </summary>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            //Codigo para evitar problemas con la coneccion.
            if (!IsTransactionOpen())
            {
                transactionCnn = new OracleConnection(connectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            }

            bool success;
            const string commandString = "UPDATE {0} SET {1}=:Foto {2}";
            string command = string.Format(commandString, table, field, condition);

            OracleCommand updateCommand = new OracleCommand(command, transactionCnn, transaction);

            MemoryStream memoryStream = new MemoryStream();

            image.Save(memoryStream, ImageFormat.Jpeg);
            byte[] bytearray = new byte[memoryStream.Length];
            memoryStream.Position = 0;
            memoryStream.Read(bytearray, 0, (int)memoryStream.Length);

            updateCommand.Parameters.Add(":Foto", OracleType.Blob, (int)memoryStream.Length);
            updateCommand.Parameters[":Foto"].Value = bytearray;

            try
            {
                updateCommand.ExecuteNonQuery();
                updateCommand.Dispose();
                success = true;
            }
            catch (OracleException e)
            {
                Err.Description = e.Message;
                success = false;
            }

            // CloseConnection acts on the static connection used by the static helpers, not on
            // transactionCnn, so the transaction stays open until CommitTransaction or
            // RollbackTransaction.
            CloseConnection();
            return success;
        }

        public override IDbConnection TransactionalConnection
        {
            get
            {
                return this.transactionCnn;
            }
            set
            {
                // Only the connection field is replaced; the transaction field is left as it was,
                // and any value that is not an OracleConnection throws InvalidCastException.
                this.transactionCnn = (OracleConnection)value;
            }
        }
        #endregion
    }
}
