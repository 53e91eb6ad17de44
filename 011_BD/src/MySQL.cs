/*
 * Wraps MySQL access in two styles: static helpers that open a short-lived pooled connection for
 * each call, and instance members that run a query and keep a forward-only reader open so callers
 * can step through rows with Read and the typed getters. Static text commands, scalar reads,
 * inserts, updates, deletes and image blobs each open and dispose their own connection. Every
 * connection is built from one static connection string, which ObtainConnectionString or the
 * ConnectionString setter must set before any other call. It is built from credentials, a host
 * with an optional comma-separated port, and an SSL choice. The transactional instance members
 * share one connection, transaction and command: the first call opens them and later calls reuse
 * them until CommitTransaction or CloseTransaction releases them. Most failures are not thrown but
 * recorded in the shared IDB.Err code and description and reported as false, -1 or HasErrors.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Timers;

namespace BD
{
    /// <summary>
    /// Each instance holds at most one open reader at a time, reached through m_dr. It also carries
    /// its own transaction state, so two instances never share a transaction.
    /// </summary>
    public class MySQL : IDB
    {
        /// <summary>
        /// Shared by every instance and every static helper; it stays null until
        /// ObtainConnectionString or the ConnectionString setter assigns it, and each new
        /// connection reads it at that moment.
        /// </summary>
        private static string connectionString;
        /// <summary>
        /// Connection for the non-transactional Query path. The reader is opened with
        /// CommandBehavior.CloseConnection, so closing that reader also closes this connection.
        /// </summary>
        private MySqlConnection cnn = null;
        /// <summary>
        /// Command behind the non-transactional reader; CloseReader disposes it and resets it to
        /// null.
        /// </summary>
        private MySqlCommand command = null;
        /// <summary>
        /// Command reused by TransactionalNonQuery and TransactionScalar, which only swap its
        /// CommandText once it exists.
        /// </summary>
        private MySqlCommand transactionCmd = null;
        /// <summary>
        /// Connection that carries the transaction. IsTransactionOpen treats it as usable only
        /// while its State is Open.
        /// </summary>
        private MySqlConnection transactionCnn = null;
        /// <summary>
        /// Open transaction on transactionCnn. CommitTransaction and CloseTransaction set it back
        /// to null, so the next transactional call opens a new connection.
        /// </summary>
        private MySqlTransaction transaction = null;

        /// <summary>
        /// Leaves the reader null, so HasRows and Read return false and FieldCount returns 0 until
        /// a query runs.
        /// </summary>
        public MySQL() { }

        /// <summary>
        /// Executes the Query
        /// </summary>
        /// <param name="query">Query to be executed</param>
        public MySQL(string query)
        {
            // Runs the query at construction so the instance is ready for Read and the getters. A
            // failure does not throw here; it shows up in HasErrors and IDB.Err, which the
            // Previous and Next helpers check straight after construction.
            Query(query);
        }
        /// <summary>
        /// Timer-style handler that calls IDB.CloseConnection each time it fires.
        /// </summary>
        static void tmr_Tick(object sender, EventArgs e)
        {
            IDB.CloseConnection();
        }

        /// <summary>
        /// Takes the host from ConnectionSettings.ServerAddress and stores the result in the static
        /// ConnectionString, so every later connection in this class uses these credentials.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, bool encryptConnection, bool AcceptAnyCertificate)
        {
            string server = ConnectionSettings.ServerAddress;
            // A value with no comma is used whole as the host. With one comma, the first piece
            // becomes the host and the second the port; any pieces after the second are ignored.
            string[] serverAddress = server.Split(',');
            // Turns the two flags into the SslMode keyword value placed in the connection string;
            // see GetSSLMode for the mapping.
            object SSLMode = GetSSLMode(encryptConnection, AcceptAnyCertificate);

            if (serverAddress.Length == 1)
            {
                // Single-piece address: no port key is written, so the client library's default
                // port applies.
                ConnectionString = string.Format("data source={0};database={1};user id={2};Password={3};pooling=true;SslMode={4};connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8;AllowPublicKeyRetrieval=True", server, database, user, password, SSLMode);
            }
            else
            {
                // Two or more pieces: the second piece goes into port= exactly as typed, so a
                // non-numeric port is only rejected when a connection is opened.
                ConnectionString = string.Format("data source={0};port={1};database={2};user id={3};Password={4};pooling=true;SslMode={5};connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8;AllowPublicKeyRetrieval=True", serverAddress[0], serverAddress[1], database, user, password, SSLMode);
            }
            //Release unusued connections from pool
            MySqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Maps the flags to an SslMode value. encrypt=false gives "None" whatever the second flag
        /// is. encrypt=true with acceptAnyCertificate=true gives "Required", which encrypts without
        /// checking the certificate. encrypt=true with acceptAnyCertificate=false gives
        /// "VerifyFull".
        /// </summary>
        private static object GetSSLMode(bool encryptConnection, bool acceptAnyCertificate)
        {
            string SSLMode = "None";
            if (encryptConnection && acceptAnyCertificate)
            {
                SSLMode = "Required";
            }
            // The two conditions exclude each other, so at most one assignment replaces the "None"
            // default and their order does not matter.
            if (encryptConnection && !acceptAnyCertificate)
            {
                SSLMode = "VerifyFull";
            }
            return SSLMode;
        }

        /// <summary>
        /// Same as the first overload, except the host (and optional ",port") comes from the
        /// serverAddress argument instead of ConnectionSettings.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int authentificationType, string serverAddress, bool encryptConnection, bool AcceptAnyCertificate)
        {
            string[] serverAddressArray = serverAddress.Split(',');
            object SSLMode = GetSSLMode(encryptConnection, AcceptAnyCertificate);
            if (serverAddressArray.Length == 1)
            {
                ConnectionString = string.Format("Data Source={0};Database={1};User ID={2};Password={3};pooling=true;SslMode={4};connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8;AllowPublicKeyRetrieval=True", serverAddress, database, user, password, SSLMode);
            }
            else
            {
                ConnectionString = string.Format("Data Source={0};Port={1}; Database={2};User ID={3};Password={4};pooling=true;SslMode={5};connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8;AllowPublicKeyRetrieval=True", serverAddressArray[0], serverAddressArray[1], database, user, password, SSLMode);
            }
            //Release unusued connections from pool
            MySqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Builds the same string as the overload above but only returns it. It neither changes the
        /// static ConnectionString nor clears the pools, so code can prepare a string for another
        /// server without disturbing current connections.
        /// </summary>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress, bool encryptConnection, bool AcceptAnyCertificate)
        {
            string[] serverAddressArray = serverAddress.Split(',');
            string connectionString;
            object SSLMode = GetSSLMode(encryptConnection, AcceptAnyCertificate);
            if (serverAddressArray.Length == 1)
            {
                connectionString = string.Format("Data Source={0};Database={1};User ID={2};Password={3};pooling=true;SslMode={4};connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8;AllowPublicKeyRetrieval=True", serverAddress, database, user, password, SSLMode);
            }
            else
            {
                connectionString = string.Format("Data Source={0};Port={1}; Database={2};User ID={3};Password={4};pooling=true;SslMode={5};connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8;AllowPublicKeyRetrieval=True", serverAddressArray[0], serverAddressArray[1], database, user, password, SSLMode);
            }
            return connectionString;
        }

        /// <summary>
        /// Run a query with no return
        /// </summary>
        /// <param name="query">Query to run</param>
        /// <returns>True if successful, false if failed</returns>
        public static bool NonQuery(string query)
        {
            // The using block disposes the connection on every exit path. It covers the early
            // return after success and the fall-through after a caught error.
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                try
                {
                    // Placeholders are replaced before the connection opens. Because query is
                    // passed by ref, the error messages below show the substituted text.
                    ParseQuery(ref query);
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(query, connection);
                    cmd.ExecuteNonQuery();
                    connection.Close();
                    connection.Dispose();
                    return true;
                }
                catch (MySqlException ex)
                {
                    // Uses ErrorCode, not the server error Number; TransactionalNonQuery uses
                    // Number instead, so codes from the two paths are not comparable.
                    IDB.Err.Code = ex.ErrorCode.ToString();
                    IDB.Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                }
                catch (InvalidOperationException ex)
                {
                    IDB.Err.Code = "-1";
                    IDB.Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');                    
                }
                catch (Exception ex)
                {
                    IDB.Err.Code = "-1";
                    IDB.Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                }
                // Reached only after one of the catch blocks has filled IDB.Err.
                return false;
            }
        }

        /// <summary>
        /// Run a query that returns a scalar value, used for count and any other function like ISNULL(), MAX(), SUM()
        /// </summary>
        /// <param name="Query"></param>
        /// <returns>Query result as value</returns>
        public static long Scalar(string Query)
        {
            // -1 marks failure, because both catch blocks leave this initial value in place.
            long result = -1;
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                try
                {
                    ParseQuery(ref Query);
                    connection.Open();
                    MySqlCommand cmd = new MySqlCommand(Query, connection);
                    object ob = cmd.ExecuteScalar();

                    // A NULL result, such as MAX over no rows, becomes 0. When the query returns
                    // no row at all, ExecuteScalar gives null, and Convert.ToInt64(null) also
                    // yields 0.
                    if (ob == DBNull.Value)
                    {
                        result = 0;
                    }
                    else
                    {
                        // Convert rounds fractional values to the nearest integer, with halves
                        // going to the even neighbour. For example, a SUM of 7.6 returns 8 and 2.5
                        // returns 2.
                        result = Convert.ToInt64(ob);
                    }

                    connection.Close();
                    connection.Dispose();
                }
                catch (MySqlException ex)
                {
                    IDB.Err.Code = ex.ErrorCode.ToString();
                    IDB.Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", Query, ex.Message, '\r');
                }
                catch (InvalidOperationException ex)
                {
                    IDB.Err.Code = "-1";
                    IDB.Err.Description = Query + '\r' + ex.Message;
                }
                return result;
            }
        }

        /// <summary>
        /// Doubles single quotes and backslashes so a value can sit inside '...' in the built SQL
        /// text. For example, it's becomes it''s and a\b becomes a\\b. Null passes through as null.
        /// </summary>
        private static string EscapeValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("'", "''").Replace("\\", "\\\\");
        }

        /// <summary>
        /// Uses DefaultKey as the ordering column.
        /// </summary>
        public static IDB Previous(string table, string id)
        {
           return Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Fetches the row whose idField is the largest value below idValue. The comparison is made
        /// on the quoted text, so MySQL's own comparison and casting rules decide the order. If no
        /// such row exists, it falls back to the last row, so stepping backwards from the first
        /// record wraps around to the last.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 0,1", table, idField, EscapeValue(idValue));

            MySQL result = new MySQL(query);
            // The fallback runs only when the first query succeeded but was empty. After an error,
            // the result is returned with HasErrors set and no retry.
            if (!result.HasRows && !result.HasErrors)
            {
                // Releases the first reader and its command before the same instance runs the
                // fallback query.
                result.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 0,1", table, idField);
                result.Query(query);
            }
            return result;
        }

        /// <summary>
        /// Same wrap-around as above, but both the step and the fallback stay within rows whose
        /// constantKey equals constantValue.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 0, 1", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));

            MySQL result = new MySQL(query);
            if (!result.HasRows && !result.HasErrors)
            {
                result.CloseReader();
                // The fallback keeps the constantKey filter, so wrapping returns the last row of
                // the same group rather than of the whole table.
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 0,1", table, constantKey, EscapeValue(constantValue), idField);
                result.Query(query);
            }
            return result;
        }

        /// <summary>
        /// Same as the grouped Previous, with the group column fixed to Tipo and idType as its
        /// value.
        /// </summary>
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 0,1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            MySQL result = new MySQL(query);
            if (!result.HasRows && !result.HasErrors)
            {
                result.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 0,1", table, EscapeValue(idType), idField);
                result.Query(query);
            }

            return result;
        }

        /// <summary>
        /// Unlike the Previous overloads, this one returns the concrete MySQL type.
        /// </summary>
        public static MySQL Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: it takes the smallest idField above idValue, and if none exists it
        /// wraps to the first row in ascending order.
        /// </summary>
        public static MySQL Next(string table, string idField, string idValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' ORDER BY {1} ASC LIMIT 0,1", table, idField, EscapeValue(idValue));

            MySQL result = new MySQL(query);
            if (!result.HasRows && !result.HasErrors)
            {
                result.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 0, 1", table, idField);
                result.Query(query);
            }
            return result;
        }

        /// <summary>
        /// Next step restricted to rows where constantKey equals constantValue. It wraps to the
        /// first row of that group.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 0, 1", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));

            MySQL result = new MySQL(query);
            if (!result.HasRows && !result.HasErrors)
            {
                result.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 0, 1", table, constantKey, EscapeValue(constantValue), idField);
                result.Query(query);
            }
            return result;
        }

        /// <summary>
        /// Next step restricted to rows with the given Tipo. It wraps to the first row of that
        /// type.
        /// </summary>
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 0, 1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            MySQL result = new MySQL(query);
            if (!result.HasRows && !result.HasErrors)
            {
                result.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 0, 1", table, EscapeValue(idType), idField);
                result.Query(query);
            }
            return result;
        }

        /// <summary>
        /// Save a Row in database
        /// </summary>
        /// <param name="table">Database table</param>
        /// <param name="columns">Column names</param>
        /// <param name="values">values for each column</param>
        /// <returns>True if sucessful, False if failed</returns>
        public static bool Save(string table, string[] columns, string[] values)
        {
            // Escapes in place, so the caller's array is changed after the call. Null entries
            // become empty strings, which are stored as '' and not as NULL.
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i] == null ? string.Empty : values[i].Replace("'", "''").Replace("\\", "\\\\");
            }
            // For example, table t with columns {a, b} and values {x, y} gives INSERT INTO t
            // (`a`,`b`) VALUES ('x', 'y'). Columns and values must have the same count and order.
            string query = string.Format("INSERT INTO {0} (`{1}`) VALUES ('{2}')", table, string.Join("`,`", columns), string.Join("', '", values));

            return NonQuery(query);
        }

        /// <summary>
        /// Builds an UPDATE in which key is a raw WHERE condition such as "id = 5", not a key
        /// value. Null values are written as ''.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;
            // Sized by columns, so values needs at least as many entries as columns.
            string[] update = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                update[i] = string.Format("`{0}` = '{1}'", columns[i], (values[i] ?? string.Empty).Replace("'", "''").Replace("\\", "\\\\"));
            }
            // An empty key drops the WHERE clause, and the update then applies to every row of the
            // table.
            if (key == string.Empty)
            {
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", update));
            }
            else
            {
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", update), key);
            }

            return NonQuery(query);
        }

        /// <summary>
        /// Delete everything in the table
        /// </summary>
        /// <param name="table">Database table</param>
        /// <returns>false if failed, true if successful</returns>
        public static bool Delete(string table)
        {
            // Removes every row with no condition. Success or failure is reported as in NonQuery.
            return NonQuery("DELETE FROM " + table);
        }

        /// <summary>
        /// Deletes row(s) in a table
        /// </summary>
        /// <param name="table">Database table</param>
        /// <param name="condition">Boolean condition for deleting</param>
        /// <returns>false if failed, true if successful</returns>
        public static bool Delete(string table, string condition)
        {
            // condition is inserted after WHERE as raw SQL text.
            return NonQuery("DELETE FROM " + table + " WHERE " + condition);
        }

        /// <summary>
        /// Test the connection to the Database
        /// </summary>
        /// <returns>true if connection can be openned, false if failed</returns>
        public static bool TestConnection()
        {
            // Success means a connection could be opened with the current static ConnectionString;
            // the result does not tell whether a query would work.
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                try
                {
                    connection.Open();
                    // Once the first connection is open, a second one is opened and closed before
                    // returning true.
                    if (connection.State == ConnectionState.Open)
                    {
                        using (MySqlConnection cnn = new MySqlConnection(ConnectionString))
                        {
                            cnn.Open();
                            cnn.Close();
                            cnn.Dispose();
                        }
                    }
                    connection.Close();
                    connection.Dispose();
                    return true;
                }
                catch (MySqlException ex)
                {
                    // The ErrorCode -2147467259 and the server Number 1049 both store code "6".
                    // Any other MySQL error stores its ErrorCode.
                    if ((ex.ErrorCode != -2147467259) && ex.Number != 1049)
                    {
                        IDB.Err.Code = ex.ErrorCode.ToString();
                    }
                    else
                    {
                        IDB.Err.Code = "6";
                    }
                    IDB.Err.Description = ex.Message;
                }
                catch (Exception ex)
                {
                    IDB.Err.Code = "-1";
                    IDB.Err.Description = ex.Message;
                }
                return false;
            }
        }

        
        /// <summary>
        /// Inserts one row whose last column is a binary image. fields must list one more column
        /// than data, because the photo is bound to that final column through the ?Imagen parameter
        /// while data values are escaped and quoted as text.
        /// </summary>
        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            bool result;
            MySqlConnection connection = new MySqlConnection(ConnectionString);
            try
            {
                connection.Open();
                //create command and assign the query and connection from the constructor
                MySqlCommand command = new MySqlCommand(string.Format("INSERT INTO {0} (`{1}`) VALUES ('{2}', ?Imagen)", table, string.Join("`,`", fields), string.Join("','", data.Select(d => EscapeValue(d)))), connection);

                //Assign the database column in the Sql string using MySqlParameter Type
                command.Parameters.Add("?Imagen", MySqlDbType.LongBlob, photo.Length);

                //asssign the picture data in to the database column
                command.Parameters["?Imagen"].Value = photo;
                // Only errors from execution are caught here. A failure in Open or in building the
                // command escapes the method, and the finally block still disposes the connection.
                try
                {
                    //execute the insert statement
                    command.ExecuteNonQuery();
                    result = true;
                }
                catch (MySqlException ex)
                {
                    // Only the description is set; Err.Code keeps whatever an earlier failure left
                    // there.
                    Err.Description = ex.Message;
                    result = false;
                }

                // Dispose runs again in the finally block. That block is the only cleanup on the
                // path where an exception escapes.
                connection.Close();
                connection.Dispose();
                return result;
            }
            finally
            {
                if (connection != null)
                {
                    ((IDisposable)connection).Dispose();
                }
            }
        }

        /// <summary>
        /// Overwrites one blob column with the given bytes. condition is appended right after the
        /// parameter, so it must carry its own keyword, for example "WHERE id = 5". An empty
        /// condition updates every row.
        /// </summary>
        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            bool result;
            MySqlConnection connection = new MySqlConnection(ConnectionString);
            try
            {
                connection.Open();
                // The image goes in as the ?Imagen parameter and never passes through text
                // escaping.
                MySqlCommand cmd = new MySqlCommand("UPDATE " + table + " SET " + field + "=?Imagen " + condition, connection);
                cmd.Parameters.Add("?Imagen", MySqlDbType.LongBlob, image.Length);
                cmd.Parameters["?Imagen"].Value = image;

                try
                {
                    cmd.ExecuteNonQuery();
                    result = true;
                }
                catch (MySqlException ex)
                {
                    Err.Description = ex.Message;
                    result = false;
                }

                connection.Close();
                connection.Dispose();
                return result;
            }
            finally
            {
                if (connection != null)
                {
                    ((IDisposable)connection).Dispose();
                }
            }
        }

        /// <summary>
        /// Encodes the image as JPEG in memory and writes those bytes into field, using the same
        /// condition rule as ModifyFaceInDB. Whatever the original format, the stored bytes are
        /// always JPEG.
        /// </summary>
        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            bool result;
            MySqlConnection connection = new MySqlConnection(ConnectionString);
            try
            {
                connection.Open();
                MySqlCommand cmd = new MySqlCommand("UPDATE " + table + " SET " + field + "=?Imagen " + condition, connection);

                //create a memory stream and a byte array
                MemoryStream ms = new MemoryStream();
                
                //save the picture from the picture box control to the memory stream
                image.Save(ms, ImageFormat.Jpeg);

                //Create the byte array in size of the picture
                byte[] photo = new byte[ms.Length];

                //set the writing position of the stream to the First position of the stream
                ms.Position = 0;
                //write the image stored in the memory stream to the Byte Array
                ms.Read(photo, 0, (int)ms.Length);
                
                //asssign the image in the byte array to the parameter of the sql statement defined
                cmd.Parameters.Add("?Imagen", MySqlDbType.LongBlob, (int)ms.Length);
                // The array was filled from the stream's start, so it holds the whole encoded
                // JPEG.
                cmd.Parameters["?Imagen"].Value = photo;

                try
                {
                    // execute the sql statement
                    cmd.ExecuteNonQuery();
                    result = true;
                }
                catch (MySqlException ex)
                {
                    Err.Description = ex.Message;
                    result = false;
                }

                connection.Close();
                connection.Dispose();
                return result;
            }
            finally
            {
                if (connection != null)
                {
                    ((IDisposable)connection).Dispose();
                }
            }
        }


        /// <summary>
        /// Replaces every "[c]" with m_companyId and every "[Virtual]" with `Virtual` in
        /// backquotes. For example, WHERE Empresa='[c]' receives the current company id. The ref
        /// parameter also changes the caller's variable, so callers log the rewritten text.
        /// </summary>
        private static string ParseQuery(ref string query)
        {
            query = query.Replace("[c]", m_companyId);
            query = query.Replace("[Virtual]", "`Virtual`");

            return query;
        }

        /// <summary>
        /// The default is an empty string object, not null, so callers cannot tell a NULL field
        /// from an empty one through this overload.
        /// </summary>
        public override object GetData(string Column) { return GetData(Column, string.Empty); }
        /// <summary>
        /// Returns the raw provider value; only DBNull is replaced, by Default. It needs a current
        /// row from Read.
        /// </summary>
        public override object GetData(string Column, object Default)
        {
            if (m_dr[Column]==DBNull.Value)
                return Default;
            return m_dr[Column];
        }

        public override string GetString(string Column) { return GetString(Column, string.Empty); }
        /// <summary>
        /// Trims leading and trailing whitespace from every non-NULL value, so for example a CHAR
        /// value "ab  " returns "ab". Default is returned untrimmed.
        /// </summary>
        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return m_dr[Column].ToString().Trim();
        }

        public override int GetInt(string Column) { return GetInt(Column, 0); }
        /// <summary>
        /// Convert throws OverflowException for values outside int range, so a BIGINT holding
        /// 3000000000 fails here; GetLong handles such columns.
        /// </summary>
        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToInt32(m_dr[Column]);
        }


        public override decimal GetDecimal(string Column) { return GetDecimal(Column, decimal.Zero); }
        /// <summary>
        /// Works for any numeric column and for strings that Convert can parse.
        /// </summary>
        public override decimal GetDecimal(string Column, decimal Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToDecimal(m_dr[Column]);
        }

        public override bool GetBool(string Column) { return GetBool(Column, false); }
        /// <summary>
        /// The connection string sets Treat Tiny As Boolean = false, so TINYINT(1) columns arrive
        /// as numbers. Convert then maps 0 to false and any other value to true.
        /// </summary>
        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToBoolean(m_dr[Column]);
        }

        /// <summary>
        /// Decodes a blob column into an Image. NULL yields null, and so does data that
        /// Image.FromStream rejects; only the second case also sets Err.Code.
        /// </summary>
        public override Image GetFoto(string column)
        {
            if (m_dr[column] != DBNull.Value)
            {
                // The cast needs the column to hold binary data. A non-blob column throws
                // InvalidCastException, which this method does not catch.
                byte[] bytomapimg = (byte[])m_dr[column];
                try
                {
                    // The MemoryStream is not disposed, because an image created from a stream
                    // needs that stream for as long as the image is in use.
                    return Image.FromStream(new MemoryStream(bytomapimg));
                }
                catch
                {
                    Err.Code = "4"; //unsupported image type.
                }
            }
            return null;
        }

        /// <summary>
        /// returns true if there are rows where
        /// </summary>
        public override bool HasRows
        {
            // Reports whether the result set holds any row, independent of the Read position. A
            // null reader, after an error or CloseReader, gives false.
            get { return m_dr != null && m_dr.HasRows; }
        }
        public override bool Read()
        {
            // Advances to the next row. It returns false once rows run out or when no reader
            // exists, so a loop over Read stops cleanly after a failed query.
            return m_dr != null && m_dr.Read();
        }

        /// <summary>
        /// Releases the current reader and its non-transactional command. On the non-transactional
        /// path, closing the reader also closes cnn through CommandBehavior.CloseConnection.
        /// </summary>
        public override void CloseReader()
        {
            if (m_dr != null)
            {
                m_dr.Close();
                m_dr.Dispose();
                m_dr = null;
            }
            if (command != null)
            {
                command.Dispose();
                command = null;
            }
        }

        /// <summary>
        /// Runs a row-returning query. On success it sets m_dr and clears HasErrors; on any
        /// exception it fills IDB.Err and sets HasErrors instead of throwing.
        /// </summary>
        public override void Query(string query, bool useTransaction)
        {
            try
            {
                ParseQuery(ref query);

                if (!useTransaction)
                {
                    // Each non-transactional query first drops the previous reader, so an instance
                    // exposes only the latest result set.
                    CloseReader();
                    cnn = new MySqlConnection(ConnectionString);
                    command = new MySqlCommand(query, cnn);
                    cnn.Open();
                    // The reader owns the connection: it stays open until CloseReader or disposal
                    // of the reader.
                    m_dr = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                else
                {
                    // Joins the running transaction when one exists, otherwise opens the shared
                    // transaction connection and starts one.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new MySqlConnection(ConnectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction();
                    }
                    transactionCmd = new MySqlCommand(query, transactionCnn, transaction);

                    // This reader stays open on the transaction connection. A MySQL connection
                    // carries only one open reader at a time, so CloseReader must run before the
                    // next transactional command on this instance.
                    m_dr = transactionCmd.ExecuteReader();
                }

                // Reset on success so a later successful query clears an earlier error flag.
                HasErrors = false;
            }
            catch (MySqlException ex)
            {
                // Only the non-transactional connection is closed here. A failure on the
                // transaction path leaves the transaction and its connection in place for the
                // caller to commit, roll back or close.
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                IDB.Err.Code = ex.ErrorCode.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ex)
            {
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                IDB.Err.Code = "-1";
                IDB.Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
            catch (Exception ex)
            {
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                IDB.Err.Code = "-1";
                IDB.Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;                
            }
        }

        /// <summary>
        /// Needs a reader from a successful Query; i runs from 0 to FieldCount - 1.
        /// </summary>
        public override string GetFieldName(int i)
        {
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            // Returns 0 when no reader exists, so loops over columns do nothing after a failed
            // query.
            get { return m_dr != null ? m_dr.FieldCount : 0; }
        }

        /// <summary>
        /// Releases the transaction, its connection and its command, and resets all three to null.
        /// It does nothing when no transaction is set, so repeated calls are harmless.
        /// </summary>
        public override void CloseTransaction()
        {
            if (transaction != null)
            {
                // The transaction is disposed before its connection closes, and transactionCmd is
                // disposed last.
                transaction.Dispose(); 
                transaction = null;
                transactionCnn.Close();
                transactionCnn.Dispose();
                transactionCnn = null;
                transactionCmd.Dispose();
                transactionCmd = null;
            }
        }

        /// <summary>
        /// Undoes the work of the current transaction. It returns true even when no transaction was
        /// open. The connection stays open and the fields are not cleared, so CloseTransaction is
        /// still needed to release them.
        /// </summary>
        public override bool RollbackTransaction()
        {
            try
            {
                // IsTransactionOpen can itself begin a transaction when the connection is open but
                // none exists, in which case an empty transaction is rolled back.
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                }
                return true;
            }
            catch (InvalidOperationException ex)
            {
                BD.IDB.Err.Description = ex.Message;
                transaction.Dispose(); 
                return false;
            }
            catch (ArgumentException ex)
            {
                BD.IDB.Err.Description = ex.Message;
                transaction.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Commits and then releases everything through CloseTransaction. Returns true without
        /// doing anything when no transaction exists.
        /// </summary>
        public override bool CommitTransaction()
        {
            try
            {
                if (transaction != null)
                {
                    transaction.Commit();
                    // After this, the next transactional call opens a new connection and
                    // transaction.
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException ex)
            {
                BD.IDB.Err.Description = ex.Message;
                transaction.Dispose(); 
                return false;
            }
            catch (ArgumentException ex)
            {
                BD.IDB.Err.Description = ex.Message;
                transaction.Dispose(); 
                return false;
            }
        }

        /// <summary>
        /// Deletes all rows of the table inside the shared transaction, so nothing is permanent
        /// until CommitTransaction.
        /// </summary>
        public override bool TransactionDelete(string table)
        {
            string query;            

            query = "DELETE FROM " + table;

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Deletes Rows with the same properties
        /// </summary>
        public override bool TransactionDelete(string table, string condition)
        {
            string query;            
            // condition is raw SQL placed after WHERE.
            query = "DELETE FROM " + table + " WHERE " + condition;

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// True only when the transaction connection exists and is open. As a side effect it begins
        /// a transaction on that connection if none is set, so callers can rely on transaction
        /// being non-null whenever it returns true.
        /// </summary>
        private bool IsTransactionOpen()
        {
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
            {
                if (transaction == null)
                {
                    // This covers a connection handed in through TransactionalConnection, which
                    // arrives without a transaction.
                    transaction = transactionCnn.BeginTransaction();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Insert or Update
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            // Transactional version of the insert-only Save. Like Save, it escapes the caller's
            // array in place and turns nulls into empty strings.
            string query;
            for (int i=0; i<values.Length; i++)
            {
                if (values[i] != null)
                {
                    values[i] = values[i].Replace("'", "''").Replace("\\", "\\\\");
                }
                else
                {
                    values[i] = string.Empty;
                }
            }

            query = string.Format("INSERT INTO {0} (`{1}`) VALUES ('{2}')", table, string.Join("`,`", columns), string.Join("', '", values));

            return TransactionalNonQuery(query);
        }

        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] update = new string[columns.Length];

            // Every value here must be non-null, because each one is escaped directly without the
            // null fallback that Save uses.
            for (int i = 0; i < columns.Length; i++)
            {
                update[i] = string.Format("`{0}` = '{1}'", columns[i], values[i].Replace("'", "''").Replace("\\", "\\\\"));
            }
            // As in Save, an empty key updates every row, here within the open transaction.
            if (key == string.Empty)
            {
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", update));
            }
            else
            {
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", update), key);
            }

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Runs a command inside the shared transaction and opens one on first use. Errors are
        /// recorded and return false, but they do not roll back: the transaction stays open for the
        /// caller to decide.
        /// </summary>
        public override bool TransactionalNonQuery(string query)
        {
            try
            {
                ParseQuery(ref query);

                if (!IsTransactionOpen())
                {
                    transactionCnn = new MySqlConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                    transactionCmd = new MySqlCommand(query, transactionCnn, transaction);
                }
                // On a reused transaction, the existing command is retargeted by swapping its
                // text. On a new one, this simply sets the same text again.
                transactionCmd.CommandText = query;
                transactionCmd.ExecuteNonQuery();

                return true;
            }
            catch (MySqlException ex)
            {
                // Stores the server error Number, unlike NonQuery, which stores ErrorCode.
                IDB.Err.Code = ex.Number.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                IDB.Err.Code = "-1";
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Scalar read within the shared transaction, so it sees uncommitted changes made earlier
        /// on this instance. The results follow Scalar: NULL or no row gives 0, and an error gives
        /// -1.
        /// </summary>
        public override long TransactionScalar(string query)
        {
            long result = -1;
            try
            {
                ParseQuery(ref query);

                if (!IsTransactionOpen())
                {
                    transactionCnn = new MySqlConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                    transactionCmd = new MySqlCommand(query, transactionCnn, transaction);
                }
                transactionCmd.CommandText = query;

                object ob = transactionCmd.ExecuteScalar();
                if (ob == DBNull.Value)
                {
                    result = 0;
                }
                else
                {
                    result = Convert.ToInt64(ob);
                }
            }
            catch (MySqlException ex)
            {
                IDB.Err.Code = ex.ErrorCode.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                IDB.Err.Code = "-1";
                IDB.Err.Description = query + '\r' + ex.Message;
            }
            
            return result;
        }

        /// <summary>
        /// Writes a JPEG-encoded image within the transaction. When it has to start the transaction
        /// itself, it uses the Serializable isolation level; a transaction that is already open
        /// keeps its own level.
        /// </summary>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            if (!IsTransactionOpen())
            {
                transactionCnn = new MySqlConnection(ConnectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(IsolationLevel.Serializable);
            }
            string sql = "UPDATE " + table + " SET " + field + "=?Imagen " + condition;
            // Replaces transactionCmd with a command carrying the ?Imagen parameter.
            transactionCmd = new MySqlCommand(sql, transactionCnn, transaction);

            //create a memory stream and a byte array
            MemoryStream ms = new MemoryStream();

            //save the picture from the picture box control to the memory stream
            image.Save(ms, ImageFormat.Jpeg);

            //Create the byte array in size of the picture
            byte[] photo = new byte[ms.Length];

            //set the writing position of the stream to the First position of the stream
            ms.Position = 0;
            //write the image stored in the memory stream to the Byte Array
            ms.Read(photo, 0, (int)ms.Length);

            //asssign the image in the byte array to the parameter of the sql statement defined
            transactionCmd.Parameters.Add("?Imagen", MySqlDbType.LongBlob, (int)ms.Length);
            transactionCmd.Parameters["?Imagen"].Value = photo;

            bool result;
            try
            {
                // execute the sql statement
                transactionCmd.ExecuteNonQuery();
                result = true;
            }
            catch (MySqlException ex)
            {
                Err.Description = ex.Message;
                result = false;
            }

            // CloseConnection runs after the update whether it succeeded or not.
            CloseConnection();
            return result;
        }

        /// <summary>
        /// Exposes the transaction connection so another component can share it. The setter casts,
        /// so any connection that is not a MySqlConnection throws InvalidCastException.
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get { return transactionCnn; }
            // A connection set while already open gets a transaction from IsTransactionOpen on the
            // next transactional call.
            set { transactionCnn = (MySqlConnection)value; }
        }

        public override long GetLong(string column)
        {
            // A NULL field yields 0.
            return GetLong(column, 0);
        }

        /// <summary>
        /// The int default widens to long. Use this overload for BIGINT columns that may exceed int
        /// range.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToInt64(m_dr[Column]);
        }
        /// <summary>
        /// Static, so setting it affects every instance and every static helper from their next new
        /// connection on. Connections that are already open keep their settings.
        /// </summary>
        public static string ConnectionString
        {
            get { return MySQL.connectionString; }
            set { MySQL.connectionString = value; }
        }
    }
}
