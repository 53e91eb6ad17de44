using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Library.ExtensionMethods;

namespace BD {
    public class Oracle : IDB {

        //cadena de conexión
        private static string connectionString = string.Empty;

        public static string ConnectionString
        {
            get { return Oracle.connectionString; }
            set { Oracle.connectionString = value; }
        }

        //variables de clase
        private static System.Data.OracleClient.OracleConnection cnn;
        private System.Data.OracleClient.OracleConnection transactionCnn;
        private System.Data.OracleClient.OracleTransaction transaction;


        public Oracle() {
        }

        //constructor
        public Oracle(string Consulta) {
            Query(Consulta);
        }

        //esta abierta la conexión
        private static Boolean IsOpen() {
            if ((cnn != null) && (cnn.State == System.Data.ConnectionState.Open)) {
                return (true);
            }
            return (false);
        }

        //duplica las comillas simples de un valor literal
        private static string EscapeValue(string value) {
            if (value == null) {
                return value;
            }
            return value.Replace("'", "''");
        }

        //obtener la variable connectionString
        public static void ObtainConnectionString(String user, string password, string database) {
            String server = ConnectionSettings.ServerAddress;
            AuthentificationSystem authenticationType = ConnectionSettings.AuthentificationSystem;
            if (authenticationType == AuthentificationSystem.TrustedConnection || authenticationType == AuthentificationSystem.TNS) {//autenticacion oracle
                connectionString = string.Format("Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120", server, user, password);
                return;
            }
            //autenticacion oracle
            String[] serverAndPort = server.Split(',');
            if (serverAndPort.Length == 2) {
                connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120", serverAndPort[0], serverAndPort[1], database, user, password);
            }
            else
                connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})))(CONNECT_DATA =(SERVICE_NAME = {1})));User ID={2};Password={3};Min Pool Size=10;Connection Lifetime=120", serverAndPort[0], database, user, password);
        }

        //obtener el connectionString
        public static void ObtainConnectionString(String user, string password, string database, Int32 authentification, string address) {
            AuthentificationSystem authenticationType = (AuthentificationSystem)authentification;
            if (authenticationType == AuthentificationSystem.TrustedConnection || authenticationType == AuthentificationSystem.TNS) {//autenticacion oracle
                connectionString = string.Format("Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120", address, user, password);
                return;
            }
            //autenticacion oracle

            String[] serverAndPort = address.Split(',');
            if (serverAndPort.Length == 2) {
                connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120", serverAndPort[0], serverAndPort[1], database, user, password);
            } else
                connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120", serverAndPort[0], "1521", database, user, password);
        }

        //obtener el connectionString
        public static String ReturnConnectionString(string user, string password, string database,
                                                            int authentificationType, string serverAddress) {
            String connectionString;
            if (authentificationType != (Int32)AuthentificationSystem.TrustedConnection) {
                connectionString = string.Format("Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120", serverAddress, user, password);
            } else {
                //autenticacion oracle
                String[] serverAndPort = serverAddress.Split(',');
                if (serverAndPort.Length == 2) {
                    connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120", serverAndPort[0], serverAndPort[1], database, user, password);
                } else
                    connectionString = string.Format("SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120", serverAndPort[0], "1521", database, user, password);
            }
            return (connectionString);
        }

        //ejecute una consulta (insert, delete o update)
        public static bool NonQuery(string Query) {
            try {
                ParseQuery(ref Query);

                if (!(IsOpen())) {
                    cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    cnn.Open();
                }
                using (System.Data.OracleClient.OracleCommand cmd = new System.Data.OracleClient.OracleCommand(Query, cnn)) {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    CloseConnection();
                    return true;
                }
            } catch (System.Data.OracleClient.OracleException ex) {
                CloseConnection();
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            } catch (InvalidOperationException ex) {
                CloseConnection();
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            }
            return false;
        }

        //test connection
        public static bool TestConnection() {
            bool ok = false;
            try {
                using (System.Data.OracleClient.OracleConnection conexion = new System.Data.OracleClient.OracleConnection(connectionString)) {
                    conexion.Open();
                    conexion.Close();
                    conexion.Dispose();
                    ok = true;
                }
            } catch (System.Data.OracleClient.OracleException ex) {
                Err.Code = ex.ErrorCode.ToString();
                if (Err.Code == "42000") {
                    //the database doesnt exist exception
                    Err.Code = "1";
                }
                Err.Description = ex.Message;
            } catch (Exception ex) {
                Err.Code = "-1";
                Err.Description = String.Format("ConnectionString = {0} {2} {1}", connectionString, ex.Message, '\r');
            }
            return ok;
        }

        public static long Scalar(string Query) {
            long result = -1;
            try {
                ParseQuery(ref Query);
                if (!(IsOpen())) {
                    cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    cnn.Open();
                }
                using (System.Data.OracleClient.OracleCommand cmd = new System.Data.OracleClient.OracleCommand(Query, cnn)) {
                    Object value = cmd.ExecuteScalar();
                    if (value == DBNull.Value) {
                        result = 0;
                    } else {
                        result = Convert.ToInt64(value);
                    }
                    cmd.Dispose();
                }
            } catch (System.Data.OracleClient.OracleException ex) {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            } catch (InvalidOperationException ex) {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, '\r');
            }
            CloseConnection();
            return result;
        }

        //insert rows to table
        public static bool Save(string table, string[] columns, string[] values) {
            //reemplazo las comillas simples con comillas simples dobles para evitar errores en la inserción
            for (int i = 0; i < values.Length; i++) {
                values[i] = values[i].Replace("'", "''");
            }
            //genero la consulta
            String Query = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), 
                                                                                    string.Join("', '", values));
            //ejecuto la consulta
            return NonQuery(Query);
        }


        public static bool Save(string table, string[] columns, string[] values, string key) {
            string Query;
            String[] asiginaciones = new String[columns.Length];
            //reemplazo las comillas simples con comillas simples dobles para evitar errores en la inserción
            for (int i = 0; i < columns.Length; i++) {
                asiginaciones[i] = String.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            }
            //Genera la consulta
            if (key == string.Empty)//cuando se compara con vacío no funciona la consulta, por lo que le damos otro valor.
            {
                Query = String.Format("UPDATE {0} SET {1}", table, string.Join(", ", asiginaciones));
            } else {
                Query = String.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", asiginaciones), key.Replace("=''", " is null").Replace("= ''", " is null"));
            }
            //ejecuto la consulta
            return NonQuery(Query);
        }

        //delete rows from a table
        public static bool Delete(string table) {
            string Query = "DELETE FROM " + table;
            return NonQuery(Query);
        }

        public static bool Delete(string table, string condition) {
            string Query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(Query);
        }


        //get previous record that are the id one before, from a byte type key
        public static IDB Previous(string table, string id) {
            return Previous(table, DefaultKey, id);
        }

        public static IDB Previous(string table, string idField, string idValue) {
            //esta consulta funciona en oracle.  Busca el inmediato anterior del id que se le envió y si no encuentra ninguno,
            //busca el  id mayor.
            string query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField, EscapeValue(idValue));
            Oracle resultSet = new Oracle(query);
            //si el id enviado es el primero de la tabla, enviará  el mayor de la tabla
            if (!resultSet.HasRows && !resultSet.HasErrors) {
                //cerra el resultset antes de abrir otro.
                resultSet.CloseReader();
                //si no se encontró el id anterior se obtiene el mayor de la tabla
                query = String.Format(@"SELECT * FROM (SELECT * FROM {0} ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField);
                resultSet.Query(query);
            }
            return resultSet;
        }

        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue) {
            //esta consulta funciona en oracle.  Busca el inmediato anterior del id que se le envió y si no encuentra ninguno,
            //busca el  id mayor.
            string query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Oracle resultSet = new Oracle(query);
            //si el id enviado es el primero de la tabla, enviará  el mayor de la tabla
            if (!resultSet.HasRows && !resultSet.HasErrors) {
                //cerra el resultset antes de abrir otro.
                resultSet.CloseReader();
                //si no se encontró el id anterior se obtiene el mayor de la tabla
                query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC) WHERE ROWNUM = 1", table, constantKey, EscapeValue(constantValue), idField);
                resultSet.Query(query);
            }
            return resultSet;
        }

        public static IDB PreviousReport(string table, string idField, string idValue, string idType) {
            //esta consulta funciona en oracle.  Busca el inmediato anterior del id que se le envió y si no encuentra ninguno,
            //busca el  id mayor.
            string query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ", table, idField, EscapeValue(idValue), EscapeValue(idType));
            Oracle resultSet = new Oracle(query);
            //si el id enviado es el primero de la tabla, enviará  el mayor de la tabla
            if (!resultSet.HasRows && !resultSet.HasErrors) {
                //cerra el resultset antes de abrir otro.
                resultSet.CloseReader();
                //si no se encontró el id anterior se obtiene el mayor de la tabla
                query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC) WHERE ROWNUM = 1", table, EscapeValue(idType), idField);
                resultSet.Query(query);
            }
            return resultSet;
        }

        //get next record that are the id one after, from a byte type key
        public static IDB Next(string table, string id) {
            return Next(table, DefaultKey, id);
        }

        public static IDB Next(string table, string idField, string idValue) {
            //esta consulta funciona en oracle.  Busca el inmediato siguiente del id que se le envió y si no encuentra ninguno,
            //busca el menor id
            string query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeValue(idValue));
            Oracle resultSet = new Oracle(query);
            if (!resultSet.HasRows && !resultSet.HasErrors) {
                //cerra el resultset antes de abrir otro.
                resultSet.CloseReader();
                //si no se encontró el id siguiente se obtiene el menor de la tabla
                query = String.Format(@"SELECT * FROM (SELECT * FROM {0} ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField);
                resultSet.Query(query);
            }
            return resultSet;
        }

        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue) {
            //esta consulta funciona en oracle.  Busca el inmediato siguiente del id que se le envió y si no encuentra ninguno,
            //busca el menor id
            string query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Oracle resultSet = new Oracle(query);
            if (!resultSet.HasRows && !resultSet.HasErrors) {
                //cerra el resultset antes de abrir otro.
                resultSet.CloseReader();
                //si no se encontró el id siguiente se obtiene el menor de la tabla
                query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC) WHERE ROWNUM = 1", table, constantKey, EscapeValue(constantValue), idField);
                resultSet.Query(query);
            }
            return resultSet;
        }

        public static IDB NextReport(string table, string idField, string idValue, string idType) {
            //esta consulta funciona en oracle.  Busca el inmediato siguiente del id que se le envió y si no encuentra ninguno,
            //busca el menor id
            string query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            Oracle resultSet = new Oracle(query);
            if (!resultSet.HasRows && !resultSet.HasErrors) {
                //cerra el resultset antes de abrir otro.
                resultSet.CloseReader();
                //si no se encontró el id siguiente se obtiene el menor de la tabla
                query = String.Format(@"SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC) WHERE ROWNUM = 1", table, EscapeValue(idType), idField);
                resultSet.Query(query);
            }
            return resultSet;
        }

        //close conexión
        public static void CloseConnection() {
            if (IsOpen()) {
                cnn.Close();
                cnn.Dispose();
            }
        }


        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, Byte[] photo) {
            if (!(IsOpen())) {
                cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                cnn.Open();
            }
            bool result;
            String insert = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}',:1)", table, string.Join(",", fields),
                                                                                string.Join("','", data.Select(EscapeValue)));
            System.Data.OracleClient.OracleCommand oraCmd = new System.Data.OracleClient.OracleCommand(insert, cnn);
            System.Data.OracleClient.OracleParameter param = oraCmd.Parameters.Add("1", System.Data.OracleClient.OracleType.Blob);
            param.Direction = System.Data.ParameterDirection.Input;
            param.Value = photo;

            try {
                oraCmd.ExecuteNonQuery();
                oraCmd.Dispose();
                result = true;
            } catch (System.Data.OracleClient.OracleException ex) {
                Oracle.Err.Description = ex.Message;
                result = false;
            }
            CloseConnection();
            return result;
        }

        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image) {

            if (!IsOpen()) {
                cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                cnn.Open();
            }

            bool result;
            System.Data.OracleClient.OracleCommand myCommand = new System.Data.OracleClient.OracleCommand("UPDATE " + table + " SET " + field + "=:Foto " + condition, cnn);
            myCommand.Parameters.Add(":Foto", System.Data.OracleClient.OracleType.Blob, image.Length);
            myCommand.Parameters[":Foto"].Value = image;

            try {
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            } catch (System.Data.OracleClient.OracleException ex) {
                Oracle.Err.Description = ex.Message;
                result = false;
            }
            CloseConnection();
            return result;
        }

        public static bool PictureBoxToBD(System.Drawing.Image image, string table, string field, string condition) {

            if (!IsOpen()) {
                cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                cnn.Open();
            }

            bool result;
            System.Data.OracleClient.OracleCommand myCommand = new System.Data.OracleClient.OracleCommand("UPDATE " + table + " SET " + field + "=:Foto " + condition, cnn);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] fileContent = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(fileContent, 0, (int)ms.Length);

            myCommand.Parameters.Add(":Foto", System.Data.OracleClient.OracleType.Blob, (int)ms.Length);
            myCommand.Parameters[":Foto"].Value = fileContent;
            try {
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            } catch (System.Data.OracleClient.OracleException ex) {
                Oracle.Err.Description = ex.Message;
                result = false;
            }
            CloseConnection();
            return result;
        }


        //parsea una consulta para convertirla de variables de clase a literales(ej: sustituye [c] por 01)
        private static String ParseQuery(ref string query, bool select = false) {
            //en los casos de empresa se sustituye
            query = query.Replace("[c]", IDB.m_companyId);

            //en los casos de virtual( que al ser consultado en la db se recibe un error xq Virtual es palabra reservada)
            query = query.Replace("[Virtual]", "Virtual");

            if (select) {
                query = query.Replace("=''", " is null");
                query = query.Replace("= ''", " is null");
            }

            return query;
        }

        /*
         * Métodos usados en los procesos transaccionales que puedo reusar.
         */

        //get data from a field into pertinent data type, object type
        public override Object GetData(string Column) {
            return GetData(Column, (object)string.Empty);
        }

        //get data from a field into pertinent data type, object type
        public override Object GetData(string Column, object Default) {
            if (m_dr[Column] == DBNull.Value) {
                return Default;
            }
            return m_dr[Column];
        }

        //get data from a field into string type
        public override string GetString(string Column) {
            return GetString(Column, string.Empty);
        }
        public override string GetString(string Column, string Default) {
            if (m_dr[Column] == DBNull.Value) {
                return Default;
            }
            return ((string)m_dr[Column]).Trim();
        }

        //get data from a field into int type
        public override Int32 GetInt(string Column) {
            return GetInt(Column, 0);
        }

        //get data from a field into int type
        public override Int32 GetInt(string Column, Int32 Default) {
            if (m_dr[Column] == DBNull.Value) {
                return Default;
            }
            return Convert.ToInt32(m_dr[Column]);
        }

        //get data from a field into int64 type
        public override Int64 GetLong(string column) {
            return GetLong(column, 0);
        }

        //get data from a field into int64 type
        public override Int64 GetLong(string Column, Int32 Default) {
            if (m_dr[Column] == DBNull.Value) {
                return Default;
            }
            return Convert.ToInt64(m_dr[Column]);
        }

        //get data from a field into decimal type
        public override decimal GetDecimal(string Column) {
            return GetDecimal(Column, decimal.Zero);
        }

        //get data from a field into decimal type
        public override decimal GetDecimal(string Column, decimal Default) {
            if (m_dr[Column] == DBNull.Value) {
                return Default;
            }
            return Convert.ToDecimal(m_dr[Column]);
        }

        //get data from a field into bool type
        public override bool GetBool(string Column) {
            return GetBool(Column, false);
        }

        //get data from a field into bool type
        public override bool GetBool(string Column, bool Default) {
            if (m_dr[Column] == DBNull.Value) {
                return Default;
            }
            return Convert.ToBoolean(m_dr[Column]);
        }

        //get image from a field into image type
        public override System.Drawing.Image GetFoto(string column) {
            if (m_dr[column] != DBNull.Value) {
                Byte[] arreglo = (Byte[])m_dr[column];
                try {
                    return (System.Drawing.Image.FromStream(new MemoryStream(arreglo)));
                } catch {
                }
            }
            return null;
        }

        //advance reader
        public override Boolean Read() {
            if ((m_dr != null) && (m_dr.Read())) {
                return (true);
            }
            return (false);
        }

        //close reader
        public override void CloseReader() {
            if (m_dr != null) {
                m_dr.Close();
                m_dr = null;
            }
        }

        //execute query
        public override void Query(string query, bool useTransaction) {
            try {
                ParseQuery(ref query, true);

                if (!useTransaction) {
                    System.Data.OracleClient.OracleConnection transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    System.Data.OracleClient.OracleCommand cmd = new System.Data.OracleClient.OracleCommand(query, transactionCnn);
                    transactionCnn.Open();
                    m_dr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    cmd.Dispose();
                } else {
                    if (!IsTransactionOpen()) {
                        transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    }

                    using (System.Data.OracleClient.OracleCommand cmd = new System.Data.OracleClient.OracleCommand(query, transactionCnn, transaction)) {
                        m_dr = cmd.ExecuteReader();
                        cmd.Dispose();
                    }
                }
                HasErrors = false;
            } catch (System.Data.OracleClient.OracleException ex) {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0} Oracle Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            } catch (InvalidOperationException ex) {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0} Oracle Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
        }

        //get the name of the field
        public override string GetFieldName(int i) {
            return m_dr.GetName(i);
        }

        public override int FieldCount {
            get { return m_dr.FieldCount; }
        }

        //has rows?
        public override Boolean HasRows {
            get {
                if ((m_dr != null) && (m_dr.HasRows)) {
                    return (true);
                }
                return (false);
            }
        }

        public override void CloseTransaction() {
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

        //rollback the transaction
        public override bool RollbackTransaction() {
            try {
                if (IsTransactionOpen()) {
                    transaction.Rollback();
                }
                CloseTransaction();
                return true;
            } catch (System.InvalidOperationException ex) {
                Err.Description = ex.Message;
                return false;
            } catch (ArgumentException ex) {
                Err.Description = ex.Message;
                return false;
            }
        }

        //commit the transaction
        public override bool CommitTransaction() {
            try {
                if (transaction != null) {
                    transaction.Commit();
                    CloseTransaction();
                }
                return true;
            } catch (System.InvalidOperationException ex) {
                Err.Description = ex.Message;
                return false;
            } catch (ArgumentException ex) {
                Err.Description = ex.Message;
                return false;
            }
        }

        //insert rows to table
        public override bool TransactionSave(string table, string[] columns, string[] values) {
            string query;
            //reemplazo las comillas simples con comillas simples dobles para evitar errores en la inserción
            for (int i = 0; i < values.Length; i++) {
                values[i] = values[i].Replace("'", "''");
            }
            //genero la consulta
            query = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), string.Join("', '", values));

            //ejecuto la consulta
            return TransactionalNonQuery(query);
        }

        //UPDATE CONDITIONAL ROW INTO
        public override bool TransactionSave(string table, string[] columns, string[] values, string key) {
            string query;
            String[] asiginaciones = new String[columns.Length];
            //reemplazo las comillas simples con comillas simples dobles para evitar errores en la inserción
            for (int i = 0; i < columns.Length; i++) {
                asiginaciones[i] = String.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            }
            //Genera la consulta
            if (key == string.Empty)//cuando se compara con vacío no funciona la consulta, por lo que le damos otro valor.
            {
                query = String.Format("UPDATE {0} SET {1}", table, string.Join(", ", asiginaciones));
            } else {
                query = String.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", asiginaciones), key.Replace("=''", " is null").Replace("= ''", " is null"));
            }

            //ejecuto la consulta
            return TransactionalNonQuery(query);
        }
        //DELETE ALL ROWS FROM TABLE
        public override bool TransactionDelete(string table) {
            string query = "DELETE FROM " + table;

            return TransactionalNonQuery(query);
        }

        //DELETE CONDITIONAL ROW FROM TABLE
        public override bool TransactionDelete(string table, string condition) {
            string query = "DELETE FROM " + table + " WHERE " + condition;

            return TransactionalNonQuery(query);
        }

        //esta abierta la conexión de la transacción
        private Boolean IsTransactionOpen() {
            if ((transactionCnn != null) && (transactionCnn.State == System.Data.ConnectionState.Open)) {
                return (true);
            }
            return (false);
        }

        //ejecute una consulta (insert, delete or update)
        public override bool TransactionalNonQuery(string query) {
            return TransactionalNonQuery(query, 0);
        }

        //transactionalnonquery
        private bool TransactionalNonQuery(string query, int retries) {
            try {
                ParseQuery(ref query);

                if (!(IsTransactionOpen())) {
                    transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }

                using (System.Data.OracleClient.OracleCommand cmd = new System.Data.OracleClient.OracleCommand(query, transactionCnn, transaction)) {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    return true;
                }
            } catch (System.Data.OracleClient.OracleException ex) {
                if (ex.Code == 8177 && retries < 3) {
                    return TransactionalNonQuery(query, ++retries);
                }
                Err.Code = ex.Code.ToString();
                Err.Description = String.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, ex.Message, '\r');
            } catch (InvalidOperationException ex) {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, ex.Message, '\r');
            }
            return false;
        }

        //execute a scalar 
        public override long TransactionScalar(string query) {
            long result = -1;
            try {
                ParseQuery(ref query);

                if (!(IsTransactionOpen())) {
                    transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }

                using (System.Data.OracleClient.OracleCommand cmd = new System.Data.OracleClient.OracleCommand(query, transactionCnn)) {
                    cmd.Transaction = transaction;

                    Object value = cmd.ExecuteScalar();
                    cmd.Dispose();
                    if (value == DBNull.Value) {
                        result = 0;
                    } else {
                        result = Convert.ToInt64(value);
                    }
                }
            } catch (System.Data.OracleClient.OracleException ex) {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, ex.Message, '\r');
            } catch (InvalidOperationException ex) {
                Err.Code = "-1";
                Err.Description = query + '\r' + ex.Message;
            }
            return result;
        }

        //Insert an image in the database
        public override bool TransactionalPictureBoxToBD(System.Drawing.Image image, string table, string field, string condition) {

            if (!IsTransactionOpen()) {
                transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            }

            bool result;
            System.Data.OracleClient.OracleCommand myCommand = new System.Data.OracleClient.OracleCommand("UPDATE " + table + " SET " + field + "=:Foto " + condition, transactionCnn, transaction);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] fileContent = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(fileContent, 0, (int)ms.Length);

            myCommand.Parameters.Add(":Foto", System.Data.OracleClient.OracleType.Blob, (int)ms.Length);
            myCommand.Parameters[":Foto"].Value = fileContent;
            
            try {
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                result = true;
            } catch (System.Data.OracleClient.OracleException ex) {
                Oracle.Err.Description = ex.Message;
                result = false;
            }
            CloseConnection();
            return result;
        }

        public override System.Data.IDbConnection TransactionalConnection {
            get {
                return transactionCnn;
            }
            set {
                transactionCnn = (System.Data.OracleClient.OracleConnection)value;
            }
        }

    }
}
