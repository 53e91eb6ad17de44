/*
 * Runs the TELVORIA data-access operations against Oracle through System.Data.OracleClient,
 * building SQL text from table names, column lists and quote-escaped literals. The constructor
 * builds one connection string from DbSettings, and every connection this class opens uses it.
 * Plain commands run on the shared cnn connection: NonQuery, Scalar and the non-transactional
 * image methods open it when needed and close it afterwards. Query leaves a data reader in m_dr,
 * and Read, the GetX accessors and CloseReader work on that reader. Transactional methods share
 * transactionCnn and transaction; the first such call opens them and CommitTransaction or
 * RollbackTransaction ends them. The Oracle and invalid-operation errors that are caught are
 * reported through Err and HasErrors instead of being thrown.
 */
using System;
using System.Data;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;

namespace BD
{
    public class NSOracle : TELVORIA
    {
        /// <summary>
        /// Connection for non-transactional commands. It is opened lazily and closed after each
        /// command, so it is not kept open between calls.
        /// </summary>
        private System.Data.OracleClient.OracleConnection cnn = null;
        /// <summary>
        /// Connection shared with transaction by every Transaction* method, by TransactionScalar
        /// and by Query with useTransaction. Both stay open across calls until CommitTransaction or
        /// RollbackTransaction.
        /// </summary>
        private System.Data.OracleClient.OracleConnection transactionCnn = null;
        private System.Data.OracleClient.OracleTransaction transaction = null;

        /// <summary>
        /// Built by the constructor through ObtainConnectionString and replaceable through
        /// ConnectionString.
        /// </summary>
        private string connectionString = string.Empty;

        /// <summary>
        /// Keeps the settings so Previous and Next can create fresh instances with the same
        /// configuration. Also keeps the company id that ParseQuery substitutes for [c].
        /// </summary>
        public NSOracle(DbSettings settings)
        {
            m_dbSettings = settings;
            m_companyId = settings.CompanyId;
            // The authentication value is passed as an int, and the overload casts it back to
            // AuthentificationSystem.
            ObtainConnectionString(settings.User, settings.Password, settings.Database, (int)settings.DbAuthentificationSystem,
                settings.ServerAddress);
            CurrentServer = ServerType.Oracle;
        }

        /// <summary>
        /// A disposed connection reports Closed. After CloseConnection this therefore returns
        /// false, and the next command creates a new connection.
        /// </summary>
        private bool IsOpen()
        {
            if (cnn != null && cnn.State == ConnectionState.Open)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the server address and authentication mode from ConnectionSettings, not from the
        /// arguments; only the credentials and the database come from the caller.
        /// </summary>
        public void ObtainConnectionString(string user, string password, string database)
        {
            string serverAddress = ConnectionSettings.ServerAddress;
            AuthentificationSystem authentificationSystem =
                ConnectionSettings.AuthentificationSystem;

            // Trusted and TNS modes use the address as-is for Data Source and do not use the
            // database argument.
            if (authentificationSystem == AuthentificationSystem.TrustedConnection ||
                authentificationSystem == AuthentificationSystem.TNS)
            {
                connectionString = String.Format("Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120",
                    serverAddress, user, password);
            }
            else
            {
                // Otherwise the address is read as host or host,port. For example "dbhost,1600"
                // gives HOST = dbhost and PORT = 1600, with the database as SERVICE_NAME. With any
                // other number of parts only the first is used, and no PORT clause is written.
                string[] serverAddressArray = serverAddress.Split(new char[] { ',' });

                if (serverAddressArray.Length == 2)
                {
                    connectionString =
                        String.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))" +
                            "(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            serverAddressArray[0], serverAddressArray[1], database, user, password);
                }
                else
                {
                    connectionString =
                        String.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})))" +
                            "(CONNECT_DATA =(SERVICE_NAME = {1})));User ID={2};Password={3};Min Pool Size=10;Connection Lifetime=120",
                            serverAddressArray[0], database, user, password);
                }
            }
        }

        /// <summary>
        /// Same layout as the three-argument overload, but the mode and address come from the
        /// arguments. The integer must match a value of AuthentificationSystem.
        /// </summary>
        public void ObtainConnectionString(string user, string password, string database,
            int authentification, string address)
        {
            AuthentificationSystem authentificationSystem = (AuthentificationSystem)authentification;

            if (authentificationSystem == AuthentificationSystem.TrustedConnection
                || authentificationSystem == AuthentificationSystem.TNS)
            {
                connectionString = String.Format("Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120",
                   address, user, password);
            }
            else
            {
                string[] serverAddress = address.Split(new char[] { ',' });

                if (serverAddress.Length == 2)
                {
                    connectionString =
                        String.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))" +
                            "(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            serverAddress[0], serverAddress[1], database, user, password);
                }
                else
                {
                    // With no comma in the address, 1521 is written as PORT, so "dbhost" gives
                    // HOST = dbhost, PORT = 1521. Unlike the other overload, this descriptor
                    // always carries a port.
                    connectionString =
                        String.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))" +
                            "(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            serverAddress[0], "1521", database, user, password);
                }
            }
        }

        /// <summary>
        /// Returns a connection string without storing it in connectionString. Any non-zero
        /// authentication type gives the Data Source form. Zero gives the descriptor form, with
        /// port 1521 filled in when the address has no comma.
        /// </summary>
        public string ReturnConnectionString(string user, string password, string database, int authentificationType,
            string serverAddress)
        {
            string cnnString;
            if (authentificationType != 0)
            {
                cnnString = String.Format("Data Source={0};User ID={1};Password={2};Min Pool Size=10;Connection Lifetime=120",
                    serverAddress, user, password);
            }
            else
            {
                string[] serverAddressArray = serverAddress.Split(new char[] { ',' });

                if (serverAddressArray.Length == 2)
                {
                    cnnString =
                        String.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))" +
                            "(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            serverAddressArray[0], serverAddressArray[1], database, user, password);
                }
                else
                {
                    cnnString =
                        String.Format(
                            "SERVER = (DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1})))" +
                            "(CONNECT_DATA =(SERVICE_NAME = {2})));User ID={3};Password={4};Min Pool Size=10;Connection Lifetime=120",
                            serverAddressArray[0], "1521", database, user, password);
                }
            }
            return cnnString;
        }

        /// <summary>
        /// Runs one statement outside any transaction. It returns true on success; on a caught
        /// Oracle or invalid-operation error it fills Err and returns false, and cnn is closed in
        /// both cases.
        /// </summary>
        public override bool NonQuery(string Query)
        {
            try
            {
                // Replaces [c] and [Virtual] but, unlike Query, leaves ='' comparisons unchanged.
                ParseQuery(ref Query);
                if (!IsOpen())
                {
                    cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    cnn.Open();
                }
                using (System.Data.OracleClient.OracleCommand query = new System.Data.OracleClient.OracleCommand(Query, cnn))
                {

                    query.ExecuteNonQuery();
                    query.Dispose();
                    // Closing right after each statement means successive NonQuery calls do not
                    // share a session.
                    CloseConnection();
                    return true;
                }
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                CloseConnection();
                Err.Code = ex.ErrorCode.ToString();
                // A carriage return (char 13) is placed before the query text and before the
                // Oracle message.
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, (char)13);

            }
            catch (InvalidOperationException mValidOp)
            {
                CloseConnection();
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, mValidOp.Message, (char)13);
            }

            return false;
        }

        /// <summary>
        /// Opens and closes a separate connection with the current string, leaving cnn and any
        /// transaction untouched.
        /// </summary>
        public override bool TestConnection()
        {
            try
            {
                using (System.Data.OracleClient.OracleConnection conexion = new System.Data.OracleClient.OracleConnection(connectionString))
                {
                    conexion.Open();
                    conexion.Close();
                    conexion.Dispose();
                }
                return true;
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                // An ErrorCode of 42000 is reported as "1"; any other code is kept as its decimal
                // text.
                if (Err.Code == "42000")
                {
                    Err.Code = "1";
                }
                Err.Description = ex.Message;

            }
            catch (Exception ex)
            {
                Err.Code = "-1";
                // The connection string is included with the password masked, matching Password=
                // in any letter case up to the next semicolon. For example "User
                // ID=u;Password=abc;Min Pool Size=10" becomes "User ID=u;Password=*****;Min Pool
                // Size=10".
                Err.Description =
                    string.Format("ConnectionString = {0} {2} {1}",
                        Regex.Replace(connectionString, "Password=[^;]*", "Password=*****", RegexOptions.IgnoreCase), ex.Message, (char)13);
            }
            return false;
        }

        /// <summary>
        /// Returns the first column of the first row as a long, or -1 when an error is caught. cnn
        /// is closed after success and after caught errors.
        /// </summary>
        public override long Scalar(string Query)
        {
            long result = -1;
            try
            {
                ParseQuery(ref Query);
                if (!IsOpen())
                {
                    cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    cnn.Open();
                }
                using (System.Data.OracleClient.OracleCommand query = new System.Data.OracleClient.OracleCommand(Query, cnn))
                {
                    object o = query.ExecuteScalar();
                    // A database NULL gives 0. ExecuteScalar returns null when there are no rows,
                    // and Convert.ToInt64(null) is also 0, so an empty result, NULL and a real
                    // zero all look the same.
                    if (o == DBNull.Value)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = Convert.ToInt64(o);
                    }
                    query.Dispose();
                }
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, ex.Message, (char)13);
            }
            catch (InvalidOperationException mValidOp)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", Query, mValidOp.Message, (char)13);
            }
            CloseConnection();
            return result;
        }

        /// <summary>
        /// Doubles single quotes in each value, writing the result back into the caller's array,
        /// then quotes every value as text. For columns {"Id","Name"} and values {"7","O'Neil"} the
        /// statement is INSERT INTO T (Id,Name) VALUES ('7', 'O''Neil'). Columns and values must
        /// line up one to one.
        /// </summary>
        public override bool Save(string table, string[] columns, string[] values)
        {
            string Query;
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            Query = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), string.Join("', '", values));
            return NonQuery(Query);
        }

        /// <summary>
        /// Builds column = 'value' pairs, so values needs at least as many items as columns.
        /// Escaping works on copies here, so the caller's array is not changed.
        /// </summary>
        public override bool Save(string table, string[] columns, string[] values, string key)
        {
            string Query;
            string[] pares = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                pares[i] = String.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key updates every row. Otherwise =''  and = '' inside the key become is
            // null, so "Code=''" turns into "Code is null".
            if (key == String.Empty)
                Query = String.Format("UPDATE {0} SET {1}", table, string.Join(", ", pares));
            else
                Query = String.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", pares),
                    key.Replace("=''", " is null").Replace("= ''", " is null"));

            return NonQuery(Query);
        }

        /// <summary>
        /// With no condition, every row of the table is removed.
        /// </summary>
        public override bool Delete(string table)
        {
            string Query = "DELETE FROM " + table;
            return NonQuery(Query);
        }

        /// <summary>
        /// The condition is inserted after WHERE exactly as given, so it must be complete SQL,
        /// including the quoting of any literals.
        /// </summary>
        public override bool Delete(string table, string condition)
        {
            string Query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(Query);
        }

        /// <summary>
        /// Orders by the base class's DefaultKey.
        /// </summary>
        public override TELVORIA Previous(string table, string id)
        {
            return Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Finds the row with the largest idField below idValue. The matching rows are sorted
        /// descending in a subquery, and ROWNUM = 1 is applied outside the ORDER BY so it takes the
        /// first row after sorting. idValue is compared as a quoted literal.
        /// </summary>
        public override TELVORIA Previous(string table, string idField, string idValue)
        {
            idValue = EscapeLiteral(idValue);
            string Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField, idValue);
            // A new instance runs the query, so the returned object owns its own reader; the
            // caller reads from it and closes it.
            NSOracle query = new NSOracle(m_dbSettings);
            query.Query(Query);
            // When no row lies below idValue, the search wraps to the row with the largest
            // idField, so stepping back from the first record lands on the last. After an error,
            // the failed first result is returned with HasErrors set.
            if (!query.HasRows && !query.HasErrors)
            {
                // The empty reader is closed before the instance is reused, because Query replaces
                // m_dr.
                query.CloseReader();
                Query = String.Format("SELECT * FROM (SELECT * FROM {0} ORDER BY {1} DESC) WHERE ROWNUM = 1", table, idField);
                query.Query(Query);
            }

            return query;
        }

        /// <summary>
        /// Same as the three-argument Previous, but both the search and the wrap-around are limited
        /// to rows whose constantKey equals constantValue.
        /// </summary>
        public override TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            idValue = EscapeLiteral(idValue);
            constantValue = EscapeLiteral(constantValue);
            string Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ",
                table, idField, idValue, constantKey, constantValue);
            NSOracle query = new NSOracle(m_dbSettings);
            query.Query(Query);
            if (!query.HasRows && !query.HasErrors)
            {
                query.CloseReader();
                Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC) WHERE ROWNUM = 1",
                    table, constantKey, constantValue, idField);
                query.Query(Query);
            }

            return query;
        }

        /// <summary>
        /// Same navigation, limited to rows whose Tipo column equals idType; that column name is
        /// written into the SQL. The wrap-around is limited the same way.
        /// </summary>
        public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType)
        {
            idValue = EscapeLiteral(idValue);
            idType = EscapeLiteral(idType);
            string Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC) WHERE ROWNUM = 1 ",
                table, idField, idValue, idType);
            NSOracle query = new NSOracle(m_dbSettings);
            query.Query(Query);
            if (!query.HasRows && !query.HasErrors)
            {
                query.CloseReader();
                Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC) WHERE ROWNUM = 1", table, idType, idField);
                query.Query(Query);
            }

            return query;
        }

        public override TELVORIA Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: finds the smallest idField above idValue, and wraps to the smallest
        /// idField in the table when none is larger.
        /// </summary>
        public override TELVORIA Next(string table, string idField, string idValue)
        {
            idValue = EscapeLiteral(idValue);
            string Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField, idValue);
            NSOracle query = new NSOracle(m_dbSettings);
            query.Query(Query);
            if (!query.HasRows && !query.HasErrors)
            {
                query.CloseReader();
                Query = String.Format("SELECT * FROM (SELECT * FROM {0} ORDER BY {1} ASC) WHERE ROWNUM = 1", table, idField);
                query.Query(Query);
            }

            return query;
        }

        /// <summary>
        /// Next limited to rows whose constantKey equals constantValue, both for the step and for
        /// the wrap-around to the first such row.
        /// </summary>
        public override TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            idValue = EscapeLiteral(idValue);
            constantValue = EscapeLiteral(constantValue);
            string Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC) WHERE ROWNUM = 1",
                table, idField, idValue, constantKey, constantValue);
            NSOracle query = new NSOracle(m_dbSettings);
            query.Query(Query);
            if (!query.HasRows && !query.HasErrors)
            {
                query.CloseReader();
                Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC) WHERE ROWNUM = 1",
                    table, constantKey, constantValue, idField);
                query.Query(Query);
            }

            return query;
        }

        /// <summary>
        /// Next limited to one Tipo value, wrapping to the first row of that type.
        /// </summary>
        public override TELVORIA NextReport(string table, string idField, string idValue, string idType)
        {
            idValue = EscapeLiteral(idValue);
            idType = EscapeLiteral(idType);
            string Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC) WHERE ROWNUM = 1",
                table, idField, idValue, idType);
            NSOracle query = new NSOracle(m_dbSettings);
            query.Query(Query);
            if (!query.HasRows && !query.HasErrors)
            {
                query.CloseReader();
                Query = String.Format("SELECT * FROM (SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC) WHERE ROWNUM = 1", table, idType, idField);
                query.Query(Query);
            }

            return query;
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a '...' literal, so O'Neil becomes
        /// O''Neil. Null stays null, and String.Format writes it as empty text.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Closes and disposes cnn only when it is open. transactionCnn and any open transaction
        /// are not affected.
        /// </summary>
        public void CloseConnection()
        {
            if (IsOpen())
            {
                cnn.Close();
                cnn.Dispose();
            }
        }

        /// <summary>
        /// Inserts text values plus one BLOB. The data values are escaped and quoted, and the bytes
        /// are bound as :1 in the last position, so fields must list the data columns first and the
        /// photo column last. Fields {"Id","Name","Foto"} with data {"7","Ann"} give INSERT INTO T
        /// (Id,Name,Foto) VALUES ('7','Ann',:1).
        /// </summary>
        public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            bool result;
            if (!IsOpen())
            {
                cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                cnn.Open();
            }
            System.Data.OracleClient.OracleCommand query = new System.Data.OracleClient.OracleCommand(string.Format("INSERT INTO {0} ({1}) VALUES ('{2}',:1)", table, string.Join(",", fields), string.Join("','", Array.ConvertAll(data, EscapeLiteral))), cnn);
            // The parameter is named "1" to match :1 in the SQL and sends the bytes as an Oracle
            // Blob.
            System.Data.OracleClient.OracleParameter foto = query.Parameters.Add("1", System.Data.OracleClient.OracleType.Blob);
            foto.Direction = ParameterDirection.Input;
            foto.Value = photo;
            try
            {
                query.ExecuteNonQuery();
                query.Dispose();
                result = true;
            }
            catch (System.Data.OracleClient.OracleException ex)
            {

                Err.Description = ex.Message;
                result = false;
            }
            // cnn is closed after success and after a caught Oracle error.
            CloseConnection();
            return result;
        }

        /// <summary>
        /// Writes bytes into one column of the rows chosen by condition. The condition follows the
        /// parameter after a single space, so it must start with WHERE, or be empty to update every
        /// row. "WHERE Id = 7" gives UPDATE T SET F=:Foto WHERE Id = 7.
        /// </summary>
        public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            bool result;
            if (!IsOpen())
            {
                cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                cnn.Open();
            }

            // Consulta SQL
            System.Data.OracleClient.OracleCommand query = new System.Data.OracleClient.OracleCommand("UPDATE " + table + " SET " + field + "=:Foto " + condition, cnn);

            // Parametros
            query.Parameters.Add(":Foto", System.Data.OracleClient.OracleType.Blob, image.Length);
            // The parameter was declared with the image's byte count as its size.
            query.Parameters[":Foto"].Value = image;

            try
            {
                query.ExecuteNonQuery();
                query.Dispose();
                result = true;
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                Err.Description = ex.Message;
                result = false;
            }
            CloseConnection();
            return result;
        }

        /// <summary>
        /// Same update as ModifyFaceInDB, but it takes a System.Drawing Image and stores it
        /// re-encoded as JPEG whatever its original format.
        /// </summary>
        public override bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            bool result;
            if (!IsOpen())
            {
                cnn = new System.Data.OracleClient.OracleConnection(connectionString);
                cnn.Open();
            }

            // Consulta SQL
            System.Data.OracleClient.OracleCommand query = new System.Data.OracleClient.OracleCommand("UPDATE " + table + " SET " + field + "=:Foto " + condition, cnn);

            // Leer imagen en byte
            System.IO.MemoryStream mStream = new System.IO.MemoryStream();
            image.Save(mStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            // The stream is rewound because Save leaves the position at the end. The whole length
            // is then copied in one Read call.
            byte[] pPhoto = new byte[mStream.Length];
            mStream.Position = 0;
            mStream.Read(pPhoto, 0, System.Convert.ToInt32(mStream.Length));

            // Parametros
            query.Parameters.Add(":Foto", System.Data.OracleClient.OracleType.Blob, Convert.ToInt32(mStream.Length));
            query.Parameters[":Foto"].Value = pPhoto;
            try
            {
                query.ExecuteNonQuery();
                query.Dispose();
                result = true;
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                Err.Description = ex.Message;
                result = false;
            }
            CloseConnection();
            return result;
        }
        /// <summary>
        /// Expands placeholders through ref and also returns the result: [c] becomes the company id
        /// and [Virtual] becomes Virtual. With select true, "Name=''" and "Name = ''" become "Name
        /// is null" and "Name  is null"; other spacings, such as two spaces after =, are left as
        /// they are. Oracle treats an empty string as NULL, so = '' would match no rows.
        /// </summary>
        private string ParseQuery(ref string query, bool select = false)
        {
            query = query.Replace("[c]", m_companyId);
            query = query.Replace("[Virtual]", "Virtual");
            if (select)
            {
                query = query.Replace("=''", " is null");
                query = query.Replace("= ''", " is null");
            }
            return query;
        }

        public override object GetData(string Column)
        {
            return GetData(Column, string.Empty);
        }

        /// <summary>
        /// Reads a column of m_dr's current row and returns Default for a database NULL. Read must
        /// have returned true first, and an unknown column name makes the reader throw.
        /// </summary>
        public override object GetData(string Column, object Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return m_dr[Column];
            }
        }

        public override string GetString(string Column)
        {
            return GetString(Column, string.Empty);
        }

        /// <summary>
        /// A non-null value is cast to string and trimmed, so the column must hold text.
        /// </summary>
        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return ((string)m_dr[Column]).Trim();
            }
        }

        public override int GetInt(string Column)
        {
            return GetInt(Column, 0);
        }

        /// <summary>
        /// Convert.ToInt32 accepts any convertible value, such as a NUMBER read as decimal, and
        /// rounds halves to the even integer, so 2.5 becomes 2.
        /// </summary>
        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return Convert.ToInt32(m_dr[Column]);
            }
        }

        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        /// <summary>
        /// The default is an int, widened to long.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
            {
                return Convert.ToInt64(m_dr[Column]);
            }
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, 0.0M);
        }

        public override decimal GetDecimal(string Column, decimal Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return Convert.ToDecimal(m_dr[Column]);
            }
        }

        public override bool GetBool(string Column)
        {
            return GetBool(Column, false);
        }

        /// <summary>
        /// Convert.ToBoolean gives true for any non-zero number and accepts text only when it reads
        /// true or false, in any letter case.
        /// </summary>
        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return Convert.ToBoolean(m_dr[Column]);
            }
        }

        /**
         * get image from database 
         * */
        public override System.Drawing.Image GetFoto(string column)
        {
            // Leer foto
            System.Drawing.Image image;

            // Returns null for a NULL column and for bytes that Image.FromStream cannot decode.
            // The stream is left open, which Image.FromStream needs for as long as the image is
            // used.
            if (m_dr[column] != DBNull.Value)
            {
                // The column must hold binary data; this cast happens before the try.
                byte[] foto = (byte[])m_dr[column];
                try
                {
                    MemoryStream mStream = new MemoryStream(foto);
                    image = System.Drawing.Image.FromStream(mStream);
                    return image;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when no reader is held, for example after a failed Query or after
        /// CloseReader.
        /// </summary>
        public override bool Read()
        {
            if (m_dr != null)
            {
                return m_dr.Read();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Setting m_dr to null makes HasRows and Read report false afterwards. A reader opened
        /// without a transaction also closes its own connection here, because of
        /// CommandBehavior.CloseConnection.
        /// </summary>
        public override void CloseReader()
        {
            if (m_dr != null)
            {
                m_dr.Close();
                m_dr = null;
            }
        }

        /// <summary>
        /// Stores a reader for the query in m_dr for Read and the GetX accessors to consume.
        /// </summary>
        public override void Query(string query, bool useTransaction)
        {
            try
            {
                // Select mode also rewrites ='' as is null.
                ParseQuery(ref query, true);
                if (!useTransaction)
                {
                    // Without a transaction, each call opens its own connection instead of cnn.
                    // CommandBehavior.CloseConnection ties that connection's lifetime to the
                    // reader.
                    System.Data.OracleClient.OracleConnection oraCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    System.Data.OracleClient.OracleCommand oraDataCmd = new System.Data.OracleClient.OracleCommand(query, oraCnn);
                    oraCnn.Open();
                    m_dr = oraDataCmd.ExecuteReader(CommandBehavior.CloseConnection);
                    oraDataCmd.Dispose();
                }
                else
                {
                    // With a transaction, the reader runs on transactionCnn, which is opened with
                    // a ReadCommitted transaction when needed. The query therefore sees changes
                    // made earlier in the same transaction.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                    }
                    using (System.Data.OracleClient.OracleCommand oraDataTranCmd = new System.Data.OracleClient.OracleCommand(query, transactionCnn, transaction))
                    {
                        m_dr = oraDataTranCmd.ExecuteReader();
                        oraDataTranCmd.Dispose();
                    }
                }
                // Success clears HasErrors, which lets Previous and Next tell an empty result from
                // a failed query.
                HasErrors = false;

            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", query, ex.Message, (char)13);
                HasErrors = true;
            }
            catch (InvalidOperationException mValidOp)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0} Oracle Error: {2}{1}", query, mValidOp.Message, (char)13);
                HasErrors = true;
            }
        }

        /// <summary>
        /// i is zero-based, and a reader must be held.
        /// </summary>
        public override string GetFieldName(int i)
        {
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            get
            {
                return m_dr.FieldCount;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when no reader is held.
        /// </summary>
        public override bool HasRows
        {
            get
            {
                return m_dr != null && m_dr.HasRows;
            }
        }

        /// <summary>
        /// Only the transaction object is disposed. CommitTransaction and RollbackTransaction close
        /// transactionCnn themselves.
        /// </summary>
        public override void CloseTransaction()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>
        /// Rolls back only when transactionCnn is open, then disposes the transaction and also
        /// closes cnn. Returns true even when nothing was open.
        /// </summary>
        public override bool RollbackTransaction()
        {
            try
            {
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                    transactionCnn.Close();
                }
                CloseTransaction();
                CloseConnection();
                return true;
            }
            catch (InvalidOperationException ex)
            {
                IDB.Err.Description = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                IDB.Err.Description = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Commits when a transaction object exists, disposes it, then closes transactionCnn, so
        /// the next transactional call starts a fresh connection and transaction. Returns true when
        /// there was nothing to commit.
        /// </summary>
        public override bool CommitTransaction()
        {
            try
            {
                if (transaction != null)
                {
                    transaction.Commit();
                    CloseTransaction();
                    if (transactionCnn != null)
                    {
                        transactionCnn.Close();
                    }
                }
                return true;
            }
            catch (InvalidOperationException ex)
            {
                IDB.Err.Description = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                IDB.Err.Description = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same INSERT text as Save, including escaping into the caller's array, but it runs inside
        /// the shared transaction and nothing is committed.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            string Query;
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            Query = String.Format("INSERT INTO {0} ({1}) VALUES ('{2}')", table, string.Join(",", columns), string.Join("', '", values));
            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// Same UPDATE text as the keyed Save, run inside the shared transaction.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string Query;
            string[] pares = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                pares[i] = String.Format("{0} = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            if (key == String.Empty)
                Query = String.Format("UPDATE {0} SET {1}", table, string.Join(", ", pares));
            else
                Query = String.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", pares), key.Replace("=''", " is null").Replace("= ''", " is null"));

            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// Deletes every row within the shared transaction, so it can be undone with
        /// RollbackTransaction.
        /// </summary>
        public override bool TransactionDelete(string table)
        {
            string Query = "DELETE FROM " + table;
            return TransactionalNonQuery(Query);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            string Query = "DELETE FROM " + table + " WHERE " + condition;
            return TransactionalNonQuery(Query);
        }

        /// <summary>
        /// Checks the connection rather than the transaction object, so an open transactionCnn
        /// counts as an active transaction.
        /// </summary>
        private bool IsTransactionOpen()
        {
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
            {
                return true;
            }
            return false;
        }

        public override bool TransactionalNonQuery(string query)
        {
            return TransactionalNonQuery(query, 0);
        }

        /// <summary>
        /// Runs one statement inside the shared transaction, starting it with ReadCommitted
        /// isolation on first use; nothing is committed here.
        /// </summary>
        private bool TransactionalNonQuery(string query, int retries)
        {
            try
            {
                ParseQuery(ref query);
                if (!IsTransactionOpen())
                {
                    transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }
                using (System.Data.OracleClient.OracleCommand oraCmd = new System.Data.OracleClient.OracleCommand(query, transactionCnn, transaction))
                {
                    oraCmd.ExecuteNonQuery();
                    oraCmd.Dispose();
                    HasErrors = false;
                }
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                // Error 8177 is retried on the same transaction up to three more times, so there
                // are at most four attempts; retries counts the repeats already made.
                if (ex.Code == 8177 && retries < 3)
                {
                    return TransactionalNonQuery(query, ++retries);
                }
                // This stores OracleException.Code, the Oracle error number, while the other
                // methods store ErrorCode.
                Err.Code = ex.Code.ToString();
                Err.Description = string.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, ex.Message, (char)13);
                HasErrors = true;
            }
            catch (InvalidOperationException mValidOp)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}/r/nOracle Error: {2}{1}", query, mValidOp.Message, (char)13);
                HasErrors = true;
            }
            // Returns the inverse of HasErrors, so true only when the statement ran.
            return !HasErrors;
        }

        /// <summary>
        /// Scalar inside the shared transaction: -1 on a caught error, 0 for NULL or no rows,
        /// otherwise the value as a long. Nothing is closed, so the transaction stays open for
        /// later calls.
        /// </summary>
        public override long TransactionScalar(string query)
        {
            long result = -1;

            try
            {
                ParseQuery(ref query);
                if (!IsTransactionOpen())
                {
                    transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }
                object o;
                using (System.Data.OracleClient.OracleCommand odc = new System.Data.OracleClient.OracleCommand(query, transactionCnn))
                {
                    // Joins the shared transaction through the property instead of the constructor
                    // argument.
                    odc.Transaction = transaction;
                    o = odc.ExecuteScalar();
                    odc.Dispose();
                }
                if (o == DBNull.Value)
                {
                    result = 0;
                }
                else
                {
                    result = Convert.ToInt64(o);
                }
            }
            catch (System.Data.OracleClient.OracleException oe)
            {
                Err.Code = oe.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, oe.Message, (char)13);
            }
            catch (InvalidOperationException mValidOp)
            {
                Err.Code = "-1";
                Err.Description = query + "\r" + mValidOp.Message;
            }

            return result;
        }

        /// <summary>
        /// Writes an image, re-encoded as JPEG, into one column inside the shared transaction,
        /// opening it when needed. condition follows the parameter directly and must start with
        /// WHERE.
        /// </summary>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            if (!IsTransactionOpen())
            {
                transactionCnn = new System.Data.OracleClient.OracleConnection(connectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
            }

            bool result;

            // Consulta SQL
            System.Data.OracleClient.OracleCommand orCmd = new System.Data.OracleClient.OracleCommand("UPDATE " + table + " SET " + field + "=:Foto " + condition, transactionCnn, transaction);

            // Leer imagen en byte
            MemoryStream mStream = new MemoryStream();
            image.Save(mStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] pPhoto = new byte[mStream.Length];
            mStream.Position = 0;
            mStream.Read(pPhoto, 0, System.Convert.ToInt32(mStream.Length));

            // Parametros
            orCmd.Parameters.Add(":Foto", System.Data.OracleClient.OracleType.Blob, System.Convert.ToInt32(mStream.Length));
            orCmd.Parameters[":Foto"].Value = pPhoto;
            try
            {
                orCmd.ExecuteNonQuery();
                orCmd.Dispose();
                result = true;
            }
            catch (System.Data.OracleClient.OracleException ex)
            {
                Err.Description = ex.Message;
                result = false;
            }

            // Only cnn is closed here; transactionCnn and the transaction stay open for a later
            // commit or rollback.
            CloseConnection();

            return result;
        }

        /// <summary>
        /// The setter casts, so only an OracleConnection can be assigned. If the assigned
        /// connection is open, IsTransactionOpen treats it as the transaction connection.
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                transactionCnn = (System.Data.OracleClient.OracleConnection)(value);
            }
        }

        /// <summary>
        /// Setting this changes the string used for every connection opened afterwards; connections
        /// already open keep their settings.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }

        /// <summary>
        /// The name is appended without quoting, and the statement runs through NonQuery.
        /// </summary>
        public override bool CreateDatabase(string databaseName)
        {
            return NonQuery("CREATE DATABASE " + databaseName);
        }

        /// <summary>
        /// Always returns true; nothing is sent to the server and name is not used.
        /// </summary>
        public override bool DatabaseExists(string name)
        {
            //Oracle requiere de la base de datos del sistema ya abierta previamente
            return true;
        }

        /// <summary>
        /// Run a stored procedure by its name on Oracle.
        /// </summary>
        public override bool ExecuteProcedure(string procedureName, string[] parameters)
        {
            // Builds an anonymous PL/SQL block with each parameter as an escaped, quoted text
            // literal. Procedure P with {"a","O'Neil"} becomes BEGIN P('a','O''Neil'); END;, and
            // an empty array gives BEGIN P(); END;.
            string query = string.Format("BEGIN {0}(", procedureName);
            foreach (string parameter in parameters)
                query = string.Format("{0}'{1}',", query, parameter.Replace("'", "''"));
            // TrimEnd removes the comma left after the last parameter before the block is closed
            // and run through NonQuery.
            return NonQuery(query.TrimEnd(',') + "); END;");
        }
    }
}
