#region

using System;
using System.Data;
using System.Data.OracleClient;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

#endregion

namespace BD {
    /// <summary>
    /// Acceso a datos para bases Oracle
    /// </summary>
    public class Oracle : IDB {
        #region Constructors

        /// <summary>
        /// Constructor, regresa resultados de la query que se le pasa
        /// </summary>
        /// <param name="Consulta"></param>
        public Oracle() {}

        /// <summary>
        /// The query runs at construction, so callers can check HasRows and HasErrors right after
        /// new.
        /// </summary>
        public Oracle(String Consulta) {
            Query(Consulta);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Verifica si existe una conexion, además de verificar si ésta está abierta o cerrada
        /// </summary>
        /// <returns></returns>
        private static bool IsOpen() {
            // After CloseConnection, cnn is disposed but not null, and its state is Closed, so
            // this returns false and callers create a new connection.
            if (cnn != null && cnn.State == ConnectionState.Open)
                return true;
            return false;
        }

        /// <summary>
        /// Obtiene la cadena de conexión, dependiendo de la configuración que tenga la conexión
        /// </summary>
        /// <param name="user">Usuario seleccionado para la base</param>
        /// <param name="password">Password del usuario</param>
        /// <param name="database">Nombre del database, TNS</param>
        public static void ObtainConnectionString(string user, string password, string database) {
            // DatabaseLogin and TNS use ServerAddress verbatim as Data Source and ignore database.
            // TrustedConnection and any other value build a full descriptor. "srv,1522" gives HOST
            // = srv, PORT = 1522 and SERVICE_NAME = database. An address without exactly one comma
            // uses its first piece as the host and sets no PORT.
            var address = ConnectionSettings.ServerAddress;
            switch (ConnectionSettings.AuthentificationSystem) {
                case AuthentificationSystem.DatabaseLogin:
                case AuthentificationSystem.TNS:
                    connectionString = string.Format(
                        "Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120", address, user,
                        password);
                    break;
                case AuthentificationSystem.TrustedConnection:
                default:
                    var splitAdress = address.Split(',');
                    if (splitAdress.Length == 2) {
                        connectionString = string.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            splitAdress[0], splitAdress[1], database, user, password);
                    } else {
                        connectionString = string.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})))(CONNECT_DATA =(SERVICE_NAME = {1})));User ID={2};Password={3};Min Pool Size=10;Connection Lifetime=120",
                            splitAdress[0], database, user, password);
                    }
                    break;
            }
        }

        public static void ObtainConnectionString(string user, string password, string database, int authentification,
            string address) {
            // Any integer that is not DatabaseLogin or TNS falls to the descriptor branch. There,
            // an address without exactly one comma uses its first piece as the host with port
            // 1521.
            switch ((AuthentificationSystem)authentification) {
                case AuthentificationSystem.DatabaseLogin:
                case AuthentificationSystem.TNS:
                    connectionString = string.Format(
                        "Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120", address, user,
                        password);
                    break;
                default:
                    var splitAdress = address.Split(',');
                    if (splitAdress.Length == 2) {
                        connectionString = string.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            splitAdress[0], splitAdress[1], database, user, password);
                    } else {
                        connectionString = string.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            splitAdress[0], "1521", database, user, password);
                    }
                    break;
            }
        }

        /// <summary>
        /// This returns the string without storing it in connectionString. Type 0 builds the
        /// descriptor, with port 1521 when the address has no single comma; any other value uses
        /// serverAddress as Data Source.
        /// </summary>
        public static string ReturnConnectionString(string user, string password, string database,
            int authentificationType, string serverAddress) {
            string returnValue;
            if (authentificationType == 0) {
                var splitAdress = serverAddress.Split(',');
                if (splitAdress.Length == 2) {
                    returnValue = string.Format(
                        "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                        splitAdress[0], splitAdress[1], database, user, password);
                } else {
                    returnValue = string.Format(
                        "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                        splitAdress[0], "1521", database, user, password);
                }
            } else {
                returnValue = string.Format(
                    "Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120", serverAddress,
                    user, password);
            }
            return returnValue;
        }

        /// <summary>
        /// Ejecuta una consulta sin resultado (NonQueryTask), solo en caso de error regresa falso
        /// </summary>
        /// <param name="Query">Consulta a realizar</param>
        public new static bool NonQuery(String Query) {
            // The shared connection is reused if open, otherwise a new one is opened, and it is
            // closed again on every handled outcome. Exceptions other than OracleException and
            // InvalidOperationException reach the caller.
            try {
                ParseQuery(ref Query);
                if (!IsOpen()) {
                    cnn = new OracleConnection(connectionString);
                    cnn.Open();
                }
                using (var cmd = new OracleCommand(Query, cnn)) {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    CloseConnection();
                    return true;
                }
            } catch (OracleException e) {
                CloseConnection();
                Err.Code = e.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, e.Message, '\r');
            } catch (InvalidOperationException e) {
                CloseConnection();
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, e.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Prueba una conexión
        /// </summary>
        /// <returns>Regresa falso si hubo un error</returns>
        public new static bool TestConnection() {
            // This uses its own connection and never touches the shared cnn.
            try {
                using (var connection = new OracleConnection(connectionString)) {
                    connection.Open();
                    connection.Close();
                    connection.Dispose();
                }
                return true;
            } catch (OracleException e) {
                Err.Code = e.ErrorCode.ToString();
                if (Err.Code == "42000")
                    Err.Code = "1";
                Err.Description = e.Message;
            } catch (Exception e) {
                Err.Code = "-1";
                Err.Description = string.Format("ConnectionString = {0} {2} {1}", connectionString, e.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// The result is -1 on an error, 0 on a NULL value, and the column value otherwise. Callers
        /// tell an error apart from a real -1 only through Err.
        /// </summary>
        public static long Scalar(String Query) {
            long returnValue = -1;
            try {
                ParseQuery(ref Query);
                if (!IsOpen()) {
                    cnn = new OracleConnection(connectionString);
                    cnn.Open();
                }
                using (var cmd = new OracleCommand(Query, cnn)) {
                    object data = cmd.ExecuteScalar();
                    // ExecuteScalar gives DBNull for a NULL value and null when there are no rows.
                    // Convert.ToInt64(null) returns 0, so both cases come back as 0.
                    if (data == DBNull.Value)
                        returnValue = 0;
                    else
                        returnValue = Convert.ToInt64(data);
                    cmd.Dispose();
                }
            } catch (OracleException e) {
                Err.Code = e.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, e.Message, '\r');
            } catch (InvalidOperationException e) {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, e.Message, '\r');
            }
            // The shared connection is closed after every call, success or Oracle error.
            CloseConnection();
            return returnValue;
        }

        /// <summary>
        /// Inserta valores a la tabla especificada con los valores especificados, lo hace en campos de tabla 
        /// asociado en el respectivo indice del arreglo
        /// </summary>
        /// <param name="table">Nombre de la tabla a insertar la información</param>
        /// <param name="columns">Arreglo que contiene el nombre de la columnas a llenar</param>
        /// <param name="values">Arreglo que contiene los valores que irán en la fila a insertar</param>
        /// <returns></returns>
        public new static bool Save(string table, string[] columns, string[] values) {
            // The caller's array is changed in place: each ' is doubled, so "O'B" becomes "O''B".
            // Passing the same array again doubles the quotes again. A null value throws here,
            // before any connection is opened.
            for (var i = 0; i < values.Length; i++) {
                values[i] = values[i].Replace("'", "''");
            }
            // Every value is quoted as text and matched to columns by position. For example,
            // columns {A,B} with values {x,y} give INSERT INTO T (A,B) VALUES ('x', 'y').
            var Query = string.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), string.Join("', '", values));
            return NonQuery(Query);
        }

        /// <summary>
        /// Actualiza, dependiendo de la llave, puede funcionar tanto para inserts como para updates.
        /// </summary>
        /// <param name="table">Nombre de la tabla donde se ejecutará la acción</param>
        /// <param name="columns">Vector que almacena las columnas por las que se consultará</param>
        /// <param name="values">Vector que almcena los nuevos valores</param>
        /// <param name="key">Llave en la que se buscará la correspondencia, si se da vacía procede como INSERT</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public new static bool Save(String table, String[] columns, String[] values, String key) {
            var setHolder = new String[columns.Length];
            for (var i = 0; i < columns.Length; i++) {
                setHolder[i] = string.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            }
            string Query;
            // An empty key builds an UPDATE with no WHERE, which changes every row of the table. A
            // null key is not equal to String.Empty, so it reaches key.Replace and throws.
            if (key == String.Empty)
                Query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", setHolder));
            else
                Query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", setHolder), key.Replace("=''", " is null").Replace("= ''", " is null"));
            return NonQuery(Query);
        }

        /// <summary>
        /// Elimina todas las filas de una tabla especificada
        /// </summary>
        /// <param name="table">Nombre de la tabla</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public new static bool Delete(String table) {
            // Without a condition every row of the table is removed.
            var Query = "DELETE FROM " + table;
            return NonQuery(Query);
        }

        /// <summary>
        /// Elimina filas de una tabla especificando una condicion
        /// </summary>
        /// <param name="table">Nombre de la tabla</param>
        /// <param name="condition">Condición para filtrar lo que se borrará</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public new static bool Delete(String table, String condition) {
            // condition is used verbatim. Unlike Save with a key, "=''" is not rewritten here,
            // because NonQuery does not pass the select flag.
            var Query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(Query);
        }

        /// <summary>
        /// Regresa la fila que esta antes del ID actual, mirando el ID como el actual
        /// </summary>
        /// <param name="table">Tabla a analizar</param>
        /// <param name="id">Se asume que la llave principal se llama CODIGO</param>
        /// <returns></returns>
        public new static IDB Previous(String table, String id)
        {
            return Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Regresa la fila que esta antes del ID actual, mirando el ID como el actual
        /// </summary>
        /// <param name="table">Tabla a analizar</param>
        /// <param name="idField">El nombre del campo que debería ser la llave principal</param>
        /// <param name="idValue">El valor específico del campo anterior del que se debería sacar la fila anterior</param>
        /// <returns></returns>
        public new static IDB Previous(String table, String idField, String idValue) {
            // ROWNUM is applied outside the ordered subquery because Oracle assigns ROWNUM before
            // ORDER BY at the same query level. Filtering in the inner query would take an
            // arbitrary row instead of the nearest key.
            var Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField, EscapeLiteral(idValue));
            var idb = new Oracle(Query);
            // This wraps around. When no key is smaller than idValue, the largest key is returned,
            // so with keys 1, 2, 3 and current 1 the result is 3. The fallback runs only when the
            // first query succeeded with no rows; on error the instance keeps HasErrors and Err.
            // The first reader is closed before the same instance runs the second query.
            if (!idb.HasRows && !idb.HasErrors) {
                idb.CloseReader();
                Query = string.Format("SELECT * FROM (SELECT * FROM {0} ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField);
                idb.Query(Query);
            }
            return idb;
        }

        /// <summary>
        /// Regresa la fila que esta antes del ID actual, mirando el ID como el actual
        /// </summary>
        /// <param name="table">Tabla a analizar</param>
        /// <param name="idField">Campo de la llave de la tabla (Por convención debe tener el mismo que su tabla, por ejmplo Roles.CodigoRol)</param>
        /// <param name="idValue">Valor actual de la llave en la que se encuentra el usuario que sirve como referencia</param>
        /// <param name="constantKey">Campo que en la tabla es constante y no es llave principal</param>
        /// <param name="constantValue">Valor de la llave</param>
        /// <returns></returns>
        public new static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue) {
            // The fallback keeps the constantKey filter, so wrapping to the largest key stays
            // within the same group.
            var Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ", table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));
            var idb = new Oracle(Query);
            if (!idb.HasRows && !idb.HasErrors) {
                idb.CloseReader();
                Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC) WHERE ROWNUM = 1", table, constantKey, EscapeLiteral(constantValue), idField);
                idb.Query(Query);
            }
            return idb;
        }

        /// <summary>
        /// Regesa la fila que está antes del ID actual dependiendo del tipo de Reporte
        /// </summary>
        /// <param name="table">Tabla a trabajar</param>
        /// <param name="idField">Campo llave primaria</param>
        /// <param name="idValue">Valor actual del campo en el que se encuentra</param>
        /// <param name="idType">Tipo de usuario en el que se encuentra</param>
        /// <returns></returns>
        public new static IDB PreviousReport(string table, string idField, string idValue, string idType) {
            // The group column is always Tipo. When no earlier key exists in that Tipo, the
            // largest key of the same Tipo is returned.
            var Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ", table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));
            var idb = new Oracle(Query);
            if (!idb.HasRows && !idb.HasErrors) {
                idb.CloseReader();
                Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC) WHERE ROWNUM = 1", table, EscapeLiteral(idType), idField);
                idb.Query(Query);
            }
            return idb;
        }

        /// <summary>
        /// Regresa la siguiente fila del ID Actual, se refiere también a la llave como CODIGO
        /// </summary>
        /// <param name="table">Tabla a analizar</param>
        /// <param name="id">Valor actual de la llave en la que se encuentra el usuario que sirve como referencia</param>
        /// <returns></returns>
        public new static IDB Next(String table, String id) {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Regresa la siguiente fila del ID Actual
        /// </summary>
        /// <param name="table">Tabla a analizar</param>
        /// <param name="idField">Campo de la llave de la tabla (Por convención debe tener el mismo que su tabla, por ejmplo Roles.CodigoRol)</param>
        /// <param name="idValue">Valor actual de la llave en la que se encuentra el usuario que sirve como referencia</param>
        /// <returns></returns>
        public new static IDB Next(String table, String idField, String idValue) {
            var Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeLiteral(idValue));
            var idb = new Oracle(Query);
            // This mirrors Previous: when no key is greater than idValue, the smallest key is
            // returned, so navigation cycles.
            if (!idb.HasRows && !idb.HasErrors) {
                idb.CloseReader();
                Query = string.Format("SELECT * FROM (SELECT * FROM {0} ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField);
                idb.Query(Query);
            }
            return idb;
        }

        /// <summary>
        /// Regresa la siguiente fila del ID actual, aplicable para estructuras que se utilizan para diferentes cosas, 
        /// por ejemplo el m
        /// </summary>
        /// <param name="table">Tabla a analizar</param>
        /// <param name="idField">Campo de la llave de la tabla (Por convención debe tener el mismo que su tabla, por ejmplo Roles.CodigoRol)</param>
        /// <param name="idValue">Valor actual de la llave en la que se encuentra el usuario que sirve como referencia</param>
        /// <param name="constantKey">Campo que en la tabla es constante y no es llave principal</param>
        /// <param name="constantValue">Valor de la llave</param>
        /// <returns></returns>
        public new static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue) {
            var Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));
            var idb = new Oracle(Query);
            // The fallback keeps the constantKey filter, so wrapping to the smallest key stays
            // within the same group.
            if (!idb.HasRows && !idb.HasErrors) {
                idb.CloseReader();
                Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC) WHERE ROWNUM = 1", table, constantKey, EscapeLiteral(constantValue), idField);
                idb.Query(Query);
            }
            return idb;
        }

        /// <summary>
        /// Regesa la fila que está después del ID actual dependiendo del tipo de Reporte
        /// </summary>
        /// <param name="table">Tabla a trabajar</param>
        /// <param name="idField">Campo llave primaria</param>
        /// <param name="idValue">Valor actual del campo en el que se encuentra</param>
        /// <param name="idType">Tipo de usuario en el que se encuentra</param>
        /// <returns></returns>
        public new static IDB NextReport(string table, string idField, string idValue, string idType) {
            var Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));
            var idb = new Oracle(Query);
            // When no later key exists in the same Tipo, the smallest key of that Tipo is
            // returned.
            if (!idb.HasRows && !idb.HasErrors) {
                idb.CloseReader();
                Query = string.Format("SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC) WHERE ROWNUM = 1", table, EscapeLiteral(idType), idField);
                idb.Query(Query);
            }
            return idb;
        }

        /// <summary>
        /// Cierra la conexión
        /// </summary>
        public new static void CloseConnection() {
            // This only acts when the connection is open, and it leaves the disposed object in
            // cnn. IsOpen then reports false, so the next call opens a fresh connection.
            if (IsOpen()) {
                cnn.Close();
                cnn.Dispose();
            }
        }

        /// <summary>
        /// Permite insertar fotos a la BD
        /// </summary>
        /// <param name="table"></param>
        /// <param name="fields"></param>
        /// <param name="data"></param>
        /// <param name="photo"></param>
        /// <returns></returns>
        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo) {
            // The connection is opened outside the try, so a failure to connect throws to the
            // caller instead of returning false.
            if (!IsOpen()) {
                cnn = new OracleConnection(connectionString);
                cnn.Open();
            }
            bool bandera;
            // The photo column must be the last entry in fields, because :1 is appended after the
            // text values. For example, fields {ID,NAME,FOTO} and data {"7","x"} give VALUES
            // ('7','x',:1). A null data entry is joined as empty, which Oracle stores as NULL.
            string Query = string.Format("INSERT INTO {0} ({1}) VALUES ('{2}',:1)", table, string.Join(",", fields), string.Join("','", Array.ConvertAll<string, string>(data, EscapeLiteral)));
            var cmd = new OracleCommand(Query, cnn);
            // The name "1" is what binds this parameter to the :1 placeholder in the statement.
            var param = cmd.Parameters.Add("1", OracleType.Blob);
            param.Direction = ParameterDirection.Input;
            param.Value = photo;
            try {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bandera = true;
            } catch (OracleException e) {
                Err.Description = e.Message;
                bandera = false;
            }
            CloseConnection();
            return bandera;
        }

        /// <summary>
        /// Modifica la foto en la BD
        /// </summary>
        /// <param name="table"></param>
        /// <param name="field"></param>
        /// <param name="condition"></param>
        /// <param name="image"></param>
        /// <returns></returns>
        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image) {
            if (!IsOpen()) {
                cnn = new OracleConnection(connectionString);
                cnn.Open();
            }
            bool bandera;
            // condition is appended straight after the SET, so it must carry its own WHERE, as in
            // "WHERE ID = 7". An empty condition updates every row.
            string Query = "UPDATE " + table + " SET " + field + "=:Foto " + condition;
            var cmd = new OracleCommand(Query, cnn);
            cmd.Parameters.Add(":Foto", OracleType.Blob, image.Length);
            cmd.Parameters[":Foto"].Value = image;
            try {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bandera = true;
            } catch (OracleException e) {
                Err.Description = e.Message;
                bandera = false;
            }
            CloseConnection();
            return bandera;
        }

        /// <summary>
        /// Permite modificar una fila tomando los datos de un PictureBox, a la BD
        /// </summary>
        /// <param name="table">Tabla donde se insertará</param>
        /// <param name="pictureBox">PictureBox que contiene la foto/imagen a guardar</param>
        /// <param name="field">Campo de la tabla donde se guardará la foto</param>
        /// <param name="condition">Condición en la que se guardará la foto</param>
        /// <returns></returns>
        public static bool PictureBoxToBD(Image image, string table, string field, string condition) {
            if (!IsOpen()) {
                cnn = new OracleConnection(connectionString);
                cnn.Open();
            }
            bool bandera;

            string Query = "UPDATE " + table + " SET " + field + "=:Foto " + condition;
            var cmd = new OracleCommand(Query, cnn);
            var ms = new MemoryStream();
            // The image is always re-encoded as JPEG, whatever its source format.
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            var arrImage = new byte[ms.Length];
            // Image.Save leaves the stream at its end, so the position is reset first. Without
            // this, Read would copy nothing into arrImage.
            ms.Position = 0;
            ms.Read(arrImage, 0, (int)ms.Length);
            cmd.Parameters.Add(":Foto", OracleType.Blob, (int)ms.Length);
            cmd.Parameters[":Foto"].Value = arrImage;

            try {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bandera = true;
            } catch (OracleException e) {
                Err.Description = e.Message;
                bandera = false;
            }
            CloseConnection();
            return bandera;
        }

        /// <summary>
        /// null passes through unchanged. Otherwise each ' is doubled, so "D'A" becomes "D''A".
        /// </summary>
        private static string EscapeLiteral(string value) {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Every query passes through here. "[c]" becomes m_companyId and "[Virtual]" becomes
        /// Virtual, anywhere in the text, including inside string literals. Only Query passes
        /// select = true, so "NAME=''" becomes "NAME is null" for reads, but not for NonQuery,
        /// Scalar or the transactional statements.
        /// </summary>
        private static string ParseQuery(ref string query, bool select = false) {
            query = query.Replace("[c]", m_companyId);
            query = query.Replace("[Virtual]", "Virtual");
            if (select) {
                query = query.Replace("=''", " is null");
                query = query.Replace("= ''", " is null");
            }
            return query;
        }

        #endregion Methods

        #region Variables

        /// <summary>
        /// Conexión compartida por los métodos estáticos
        /// </summary>
        private static OracleConnection cnn;

        /// <summary>
        /// Almacena la cadena de la conexión a la base de datos
        /// </summary>
        private static string connectionString = String.Empty;

        #endregion

        #region methods

        /// <summary>
        /// Obtiene un dato específico de la fila seleccionada actualmente, 
        /// si el dato es DBNull devuelve su valor por defecto como parámetro o nulo si no lo tiene
        /// </summary>
        /// <param name="Column">Nombre del campo a consultar</param>
        /// <param name="Default">Valor por defecto en el caso de que el campo en la tabla sea NULL</param>
        /// <returns></returns>
        public override object GetData(String Column) {
            // DBNull comes back as an empty string, not null.
            return GetData(Column, string.Empty);
        }

        /// <summary>
        /// This reads the current row, so it is meaningful only after Read returned true.
        /// </summary>
        public override object GetData(String Column, object Default) {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return m_dr[Column];
        }

        public override string GetString(String Column) {
            return GetString(Column, string.Empty);
        }

        public override string GetString(string Column, string Default) {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            // The cast requires a text column; any other type throws InvalidCastException.
            // Trimming drops the padding Oracle keeps in CHAR columns.
            return ((string)m_dr[Column]).Trim();
        }

        /// <summary>
        /// Devuelve un int, nunca nulo, utilizar después de un Next()
        /// El valor por defecto es 0
        /// </summary>
        /// <param name="Column">Nombre del campo a consultar</param>
        /// <returns></returns>
        public override int GetInt(String Column) {
            return GetInt(Column, 0);
        }

        public override int GetInt(String Column, int Default) {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            // Convert rounds fractional values to the nearest even integer, so 2.5 gives 2 and 3.5
            // gives 4. Values outside the Int32 range throw OverflowException.
            return Convert.ToInt32(m_dr[Column]);
        }

        public override long GetLong(string column) {
            return GetLong(column, 0);
        }

        public override long GetLong(string Column, int Default) {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToInt64(m_dr[Column]);
        }

        public override decimal GetDecimal(string Column) {
            return GetDecimal(Column, 0.0m);
        }

        public override decimal GetDecimal(string Column, decimal Default) {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToDecimal(m_dr[Column]);
        }

        public override bool GetBool(string Column) {
            return GetBool(Column, false);
        }

        public override bool GetBool(string Column, bool Default) {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            // Numbers convert as nonzero = true. Strings convert only when they read "True" or
            // "False"; "1" throws FormatException.
            return Convert.ToBoolean(m_dr[Column]);
        }

        /// <summary>
        /// Devuelve una imagen genérica
        /// </summary>
        /// <param name="column">Campo de la estructura de la tabla</param>
        /// <returns></returns>
        public override Image GetFoto(string column) {
            // The byte[] cast is outside the try, so a non-binary column throws. Bytes that are
            // not a readable image return null, the same as DBNull. The stream is left open
            // because an image loaded with Image.FromStream needs its stream for as long as the
            // image is used.
            if (m_dr[column] != DBNull.Value) {
                var image = (Byte[])(m_dr[column]);
                try {
                    var imageMemoryStream = new MemoryStream(image);
                    return Image.FromStream(imageMemoryStream);
                } catch {
                    //ignored
                }
            }
            return null;
        }

        /// <summary>
        /// Devuelve el dato booleano de si hay una siguiente fila, como en database .Net
        /// </summary>
        /// <returns></returns>
        public override bool Read() {
            // This returns false when there is no reader, for example after a failed query or
            // after CloseReader.
            return (m_dr != null) && m_dr.Read();
        }

        /// <summary>
        /// Cierra el reader en caso de que esté en uso
        /// </summary>
        public override void CloseReader() {
            // m_dr is set to null so HasRows and Read report false afterwards. A second call does
            // nothing.
            if (m_dr != null) {
                m_dr.Close();
                m_dr = null;
            }
        }

        /// <summary>
        /// Inicia la conexión en caso de que ésta esté cerrada
        /// </summary>
        /// <param name="query"></param>
        /// <param name="useTransaction"></param>
        public override void Query(string query, bool useTransaction) {
            try {
                ParseQuery(ref query, true);
                if (!useTransaction) {
                    // This local shadows the static cnn, so a plain read never uses or closes the
                    // shared connection used by the static methods.
                    var cnn = new OracleConnection(connectionString);
                    var cmd = new OracleCommand(query, cnn);
                    cnn.Open();
                    // CommandBehavior.CloseConnection ties this private connection to the reader,
                    // so CloseReader is what closes it. Disposing the command does not affect the
                    // open reader.
                    m_dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    cmd.Dispose();
                } else {
                    // The transaction is opened lazily with ReadCommitted on first use and reused
                    // by every later transactional call of this instance until CommitTransaction
                    // or RollbackTransaction.
                    if (!IsTransactionOpen()) {
                        transactionCnn = new OracleConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                    using (var cmd = new OracleCommand(query, transactionCnn, transaction)) {
                        m_dr = cmd.ExecuteReader();
                        cmd.Dispose();
                    }
                }

                // HasErrors is reset on every successful query, so it reflects only the most
                // recent one.
                HasErrors = false;
            } catch (OracleException e) {
                Err.Code = e.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", query, e.Message, '\r');
                HasErrors = true;
            } catch (InvalidOperationException e) {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", query, e.Message, '\r');
                HasErrors = true;
            }
        }

        public override string GetFieldName(int i) {
            return m_dr.GetName(i);
        }

        public override int FieldCount {
            get { return m_dr.FieldCount; }
        }

        /// <summary>
        /// Identifica si un DataReader tiene filas
        /// </summary>
        public override bool HasRows {
            get {
                return (m_dr != null) && m_dr.HasRows;
            }
        }

        /// <summary>
        /// Cierra la transacción de la base de datos
        /// </summary>
        public override void CloseTransaction() {
            // Disposing a transaction that was never committed rolls it back. Both fields are set
            // to null, so the next transactional call opens a new connection and transaction.
            if (transaction != null) {
                transaction.Dispose();
                transaction = null;
            }
            if (transactionCnn != null) {
                transactionCnn.Close();
                transactionCnn.Dispose();
                transactionCnn = null;
            }
        }

        /// <summary>
        /// Realiza un Rollback de los datos que estaban en un proceso transaccional
        /// </summary>
        /// <returns>Indica fallo de resultado</returns>
        public override bool RollbackTransaction() {
            // The rollback runs only while the connection is open, but the transaction state is
            // always cleared. This returns true even when there was nothing to roll back.
            try {
                if (IsTransactionOpen()) {
                    transaction.Rollback();
                }
                CloseTransaction();
                return true;
            } catch (InvalidOperationException e) {
                Err.Description = e.Message;
                return false;
            } catch (ArgumentException e) {
                Err.Description = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza un Commit a la transacción actual
        /// </summary>
        /// <returns>Regresa falso si ocurrió un error</returns>
        public override bool CommitTransaction() {
            // With no transaction this returns true and does nothing. The connection is closed
            // only after a successful commit, so after a failed commit the transaction is still
            // there for RollbackTransaction.
            try {
                if (transaction != null) {
                    transaction.Commit();
                    CloseTransaction();
                }
                return true;
            } catch (InvalidOperationException e) {
                Err.Description = e.Message;
                return false;
            } catch (ArgumentException e) {
                Err.Description = e.Message;
                return false;
            }
        }

        public override bool TransactionSave(string table, string[] columns, string[] values) {
            // Same in-place quote doubling as Save. The statement runs inside this instance's
            // transaction and is kept only after CommitTransaction.
            for (var i = 0; i < values.Length; i++) {
                values[i] = values[i].Replace("'", "''");
            }
            var Query = string.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), string.Join("', '", values));
            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// Actualiza, dependiendo de la llave, puede funcionar tanto para inserts como para updates.
        /// </summary>
        /// <param name="table">Nombre de la tabla donde se ejecutará la acción</param>
        /// <param name="columns">Vector que almacena las columnas por las que se consultará</param>
        /// <param name="values">Vector que almcena los nuevos valores</param>
        /// <param name="key">Llave en la que se buscará la correspondencia, si se da vacía procede como INSERT</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public override bool TransactionSave(String table, String[] columns, String[] values, String key) {
            var setHolder = new String[columns.Length];
            for (var i = 0; i < columns.Length; i++) {
                setHolder[i] = string.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            }
            string Query;
            // Same rules as Save with a key. An empty key updates every row, and a null key throws
            // before any statement runs.
            if (key == String.Empty)
                Query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", setHolder));
            else
                Query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", setHolder), key.Replace("=''", " is null").Replace("= ''", " is null"));
            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// Elimina todas las filas de una tabla especificada
        /// </summary>
        /// <param name="table">Nombre de la tabla</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public override bool TransactionDelete(String table) {
            string Query = "DELETE FROM " + table;
            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// Elimina filas de una tabla especificando una condicion
        /// </summary>
        /// <param name="table">Nombre de la tabla</param>
        /// <param name="condition">Condición para filtrar lo que se borrará</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public override bool TransactionDelete(String table, String condition) {
            string Query = "DELETE FROM " + table + " WHERE " + condition;
            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// This checks only the connection. Every path here that opens transactionCnn begins the
        /// transaction right after, so an open connection is taken to mean a live transaction.
        /// </summary>
        private bool IsTransactionOpen() {
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
                return true;
            return false;
        }

        /// <summary>
        /// Ejecuta una consulta sin resultado (NonQueryTask), solo en caso de error regresa falso. En caso de que la IDB sea indicada 
        /// como transaccional, setea la conexion como transaccional y se cierra hasta que exista un rollback o un commit
        /// </summary>
        /// <param name="query">Consulta a realizar</param>
        /// <returns></returns>
        public override bool TransactionalNonQuery(String query) {
            return TransactionalNonQuery(query, 0);
        }

        /// <summary>
        /// Ejecuta una consulta sin resultado (NonQueryTask), solo en caso de error regresa falso. En caso de que la IDB sea indicada 
        /// como transaccional, setea la conexion como transaccional y se cierra hasta que exista un rollback o un commit
        /// </summary>
        /// <param name="query">Consulta a realizar</param>
        /// <param name="retries">Número de intentos</param>
        /// <returns></returns>
        private bool TransactionalNonQuery(String query, int retries) {
            // Oracle error 8177 is retried with the same statement on the same transaction up to
            // three more times. Starting from retries 0, that is at most four executions (0, 1, 2,
            // 3); any other error, or a fourth failure, records Err and returns false. A failed
            // statement does not end the transaction, so the caller still has to commit or roll
            // back.
            try {
                ParseQuery(ref query);
                if (!IsTransactionOpen()) {
                    transactionCnn = new OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }
                using (var cmd = new OracleCommand(query, transactionCnn, transaction)) {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    return true;
                }
            } catch (OracleException e) {
                if (e.Code == 8177 && retries < 3) {
                    return TransactionalNonQuery(query, retries += 1);
                }
                // Err.Code here comes from OracleException.Code, the Oracle error number, while
                // the other methods store ErrorCode, so the two paths put different numbers in
                // Err.Code.
                Err.Code = e.Code.ToString();
                Err.Description = string.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, e.Message, '\r');
            } catch (InvalidOperationException e) {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, e.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Inicia la conexión en caso de que ésta esté cerrada, en caso de que la IDB actual esté indicada transaccional, 
        /// guarda la conexión y la mantiene abierta hasta que se indique un rollback o un commit
        /// </summary>
        /// <param name="query">Query seleccionado</param>
        /// <returns></returns>
        public override long TransactionScalar(string query) {
            // Same result rules as Scalar: -1 on error, 0 on NULL or no rows. The transaction
            // connection is left open.
            long valorRetorno = -1;
            try {
                ParseQuery(ref query);
                if (!IsTransactionOpen()) {
                    transactionCnn = new OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }
                object data;
                using (var cmd = new OracleCommand(query, transactionCnn)) {
                    cmd.Transaction = transaction;
                    data = cmd.ExecuteScalar();
                    cmd.Dispose();
                }
                if (data == DBNull.Value)
                    valorRetorno = 0;
                else
                    valorRetorno = Convert.ToInt64(data);
            } catch (OracleException e) {
                Err.Code = e.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, e.Message, '\r');
            } catch (InvalidOperationException e) {
                Err.Code = "-1";
                Err.Description = query + '\r' + e.Message;
            }
            return valorRetorno;
        }

        /// <summary>
        /// Permite modificar una fila transaccional, tomando los datos de un PictureBox, a la BD
        /// </summary>
        /// <param name="table">Tabla donde se insertará</param>
        /// <param name="pictureBox">PictureBox que contiene la foto/imagen a guardar</param>
        /// <param name="field">Campo de la tabla donde se guardará la foto</param>
        /// <param name="condition">Condición en la que se guardará la foto</param>
        /// <returns>Regresa falso si hubo un error</returns>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field,
            string condition) {
            if (!IsTransactionOpen()) {
                transactionCnn = new OracleConnection(connectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
            }
            bool bandera;
            // condition must include its own WHERE. The update runs inside this instance's
            // transaction and becomes permanent only through CommitTransaction.
            string Query = "UPDATE " + table + " SET " + field + "=:Foto " + condition;
            var cmd = new OracleCommand(Query, transactionCnn, transaction);
            var ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            var arrImage = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(arrImage, 0, (int)ms.Length);
            cmd.Parameters.Add(":Foto", OracleType.Blob, (int)ms.Length);
            cmd.Parameters[":Foto"].Value = arrImage;
            try {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bandera = true;
            } catch (OracleException e) {
                Err.Description = e.Message;
                bandera = false;
            }
            // CloseConnection acts on the static shared connection, not on transactionCnn, so the
            // transaction stays open after this call.
            CloseConnection();
            return bandera;
        }

        public override IDbConnection TransactionalConnection {
            get { return transactionCnn; }
            // The cast throws InvalidCastException for a non-Oracle connection. Once an open
            // connection is assigned, later transactional calls use it and do not begin a
            // transaction of their own.
            set { transactionCnn = (OracleConnection)value; }
        }

        /// <summary>
        /// Each instance has its own transaction connection, while the static methods all share
        /// cnn.
        /// </summary>
        private OracleConnection transactionCnn;
        private OracleTransaction transaction;
        #endregion

        /// <summary>
        /// connectionString is static, so setting it replaces whatever ObtainConnectionString
        /// built, for every instance. Connections that are already open keep their settings.
        /// </summary>
        public static string ConnectionString {
            get { return connectionString; }
            set { connectionString = value; }
        }
    }
}
