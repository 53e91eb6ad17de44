/*
 * Runs SQL against an Access database file through OleDb, deriving from TELVORIA and filling its
 * reader and error state. The constructor turns a DbSettings into a Jet connection string kept in
 * a static field, so the most recently constructed instance decides the string that all instances
 * use. Plain calls open a connection per call: NonQuery and PictureBoxToBD use the cnn field,
 * Query opens a new connection that closes with its reader, and Scalar and TestConnection use a
 * local one. Transactional calls share transactionCnn and transaction, created by the first such
 * call and kept open until CommitTransaction or RollbackTransaction. Failures are recorded in Err
 * and returned as false or -1, not thrown.
 */
using System;
using Utils;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BD
{
    /// <summary>
    /// Access connection
    /// </summary>
    public class NSAccess : TELVORIA
    {
        #region Private Fields
        /// <summary>
        /// Connection used by NonQuery, PictureBoxToBD and non-transactional Query; IsOpen and
        /// CloseConnection look only at this field.
        /// </summary>
        private OleDbConnection cnn = null;
        /// <summary>
        /// Static and shared by all instances; each constructor call overwrites it.
        /// </summary>
        private static string ConnectionString = string.Empty;
        /// <summary>
        /// Created together with transaction by the first transactional call and set to null by
        /// CloseTransaction; IsTransactionOpen treats this connection being open as a live
        /// transaction.
        /// </summary>
        private OleDbConnection transactionCnn = null;
        private OleDbTransaction transaction = null;
        /// <summary>
        /// The last command built by Query or a transactional method; CloseReader and
        /// CloseTransaction dispose it and set it to null.
        /// </summary>
        private OleDbCommand command = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor method, connects to the database
        /// </summary>
        /// <param name="databaseSettings">Connection Settings</param>
        public NSAccess(DbSettings databaseSettings)
        {
            // Kept so that Previous and Next can open a separate instance with the same settings.
            m_dbSettings = databaseSettings;
            // Substituted for "[c]" by Query and by the transactional methods.
            m_companyId = databaseSettings.CompanyId;
            // The enum is passed by its numeric value; only 0 adds user and password to the
            // string.
            ObtainConnectionString(databaseSettings.User, databaseSettings.Password, databaseSettings.Database, (int)databaseSettings.DbAuthentificationSystem, databaseSettings.ServerAddress);
            CurrentServer = ServerType.Access;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reflects only cnn; an open transaction connection does not make this true.
        /// </summary>
        public bool IsOpen()
        {
            if (cnn != null && cnn.State == ConnectionState.Open) { return true; }
            else { return false; }
        }

        /// <summary>
        /// Unlike the five-argument overload, the Data Source is read from the INI file through
        /// ConnectionSettings, and user and password are always appended.
        /// </summary>
        public void ObtainConnectionString(string user, string password, string database)
        {
            string Server = ConnectionSettings.ServerAddress;

            ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Server + ";" + "User Id=" + user + ";" + "Password=" + password + ";";
        }

        public void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress)
        {
            // Example: address "data.mdb", type 0, user "u" and password "p" give
            // Provider=Microsoft.Jet.OLEDB.4.0;Data Source=data.mdb;User Id=u;Password=p; while
            // any other type stops after the Data Source part.
            ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ServerAddress + ";";

            if (AuthentificationType == 0)
                ConnectionString = ConnectionString + "User Id=" + user + ";" + "Password=" + password + ";";

        }

        /// <summary>
        /// Builds the same string as the five-argument overload but returns it, so the shared
        /// static string is left unchanged.
        /// </summary>
        public string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            var connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={serverAddress};";

            if (authentificationType == 0)
            {
                connectionString += $"User Id={user};Password={password};";
            }

            return connectionString;
        }

        /// <summary>
        /// Opens cnn when needed, runs the statement and closes cnn again, returning false with Err
        /// filled on failure; the text is sent as given, without "[c]" substitution.
        /// </summary>
        public override bool NonQuery(string Query)
        {
            try
            {
                if (IsOpen() == false)
                {
                    cnn = new OleDbConnection(ConnectionString);
                    cnn.Open();
                }

                OleDbCommand cmd = new OleDbCommand(Query, cnn);

                cmd.ExecuteNonQuery();

                cmd.Dispose();

                // Closing here means a successful call never leaves cnn open for the next caller.
                CloseConnection();

                return true;
            }
            catch (OleDbException e)
            {
                CloseConnection();

                // Err.Code takes the SQLState of the first provider error.
                Err.Code = e.Errors[0].SQLState;
                Err.Description = "Query: \r" + Query + "\r\nAccess Error: \r" + e.Message;
            }
            catch (InvalidOperationException ex)
            {
                CloseConnection();

                Err.Code = "-1";
                Err.Description = ex.Message;
            }

            return false;
        }

        public override bool TestConnection()
        {
            try
            {
                // A local connection, so the cnn field and any open reader are not touched.
                OleDbConnection cnn = new OleDbConnection(ConnectionString);

                cnn.Open();

                cnn.Close();

                return true;
            }
            catch (OleDbException e)
            {
                Err.Code = e.Errors[0].SQLState;
                Err.Description = e.Message;
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = ex.Message;
            }

            return false;
        }

        public override long Scalar(string Query)
        {
            // -1 remains the result when opening or executing fails.
            long scalar = -1;

            using (OleDbConnection cnn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    cnn.Open();

                    object return_value = new OleDbCommand(Query, cnn).ExecuteScalar();
                    
                    // ExecuteScalar gives DBNull for a NULL value and null when no row comes back,
                    // and Convert.ToInt64 also turns null into 0. Both cases therefore return 0;
                    // for example, SELECT MAX(Id) on an empty table returns 0.
                    if (return_value == System.DBNull.Value)
                        scalar = 0;
                    else
                        scalar = Convert.ToInt64(return_value);

                    cnn.Close();
                    cnn.Dispose();
                }
                catch (OleDbException ex)
                {
                    // Unlike NonQuery, the code here is the provider error code as text, not the
                    // SQLState.
                    Err.Code = ex.ErrorCode.ToString();
                    Err.Description = "Query: \r" + Query + "\r\nAccess Error: \r" + ex.Message;
                }

                catch (InvalidOperationException ex)
                {
                    Err.Code = "-1";
                    Err.Description = Query + '\r' + ex.Message;
                }
                return scalar;
            }
        }

        public override bool Save(string table, string[] columns, string[] values)
        {
            string query;

            // Escaping writes back into the caller's array, so passing the same array twice
            // doubles its quotes twice.
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }

            // Example: table Clientes, columns {Id, Nombre} and values {7, O'Hara} give INSERT
            // INTO Clientes ([Id],[Nombre]) VALUES ('7', 'O''Hara'); every value is sent as a
            // quoted literal.
            query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
                table,
                string.Join("],[", columns),
                string.Join("', '", values));

            return NonQuery(query);
        }

        /// <summary>
        /// key is the raw text placed after WHERE. Columns and values are paired by index, so
        /// values needs at least as many entries as columns; values are escaped into a new array,
        /// leaving the caller's array unchanged.
        /// </summary>
        public override bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] updates = new string[columns.Length];

            for (int i = 0; i < columns.Length; i++)
            {
                updates[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key drops the WHERE clause, so every row of the table is updated.
            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}",
                    table,
                    string.Join(", ", updates));

            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}",
                table,
                string.Join(", ", updates),
                key);

            return NonQuery(query);
        }

        public override bool Delete(string table)
        {
            // With no condition, every row of the table is removed.
            string Query = "DELETE FROM " + table;

            return NonQuery(Query);
        }

        public override bool Delete(string table, string condition)
        {
            string Query = "DELETE FROM " + table + " WHERE " + condition;

            return NonQuery(Query);
        }

        public override TELVORIA Previous(string table, string id)
        {
            // Orders and compares on the DefaultKey column.
            return Previous(table, DefaultKey, id);

        }

        public override TELVORIA Previous(string table, string idField, string idValue)
        {
            // Picks the row with the largest idField below idValue, compared against a quoted
            // literal with single quotes doubled.
            string Query = $"SELECT TOP 1 * FROM {table} WHERE {idField} < '{idValue?.Replace("'", "''")}' ORDER BY {idField} DESC";

            // The result is a separate instance, so this object's reader is left as it was; the
            // caller reads from the returned object and should close its reader.
            NSAccess DbResult = new NSAccess(m_dbSettings);
            DbResult.Query(Query);

            // When the first query fails, the result is returned with HasErrors set instead of
            // falling back. Example: with ids 1, 2 and 3 and idValue 1, nothing is found, so the
            // fallback returns the row with id 3.
            if (DbResult.HasRows == false && DbResult.HasErrors == false)
            {
                //Si no hay resultados quiere decir que el id es el primero en la table
                //En este caso busca el último resultado

                //cierra el lector para evitar errores de multiples transacciones a la
                //Base de datos
                DbResult.CloseReader();
                Query = $"SELECT TOP 1 * FROM {table} ORDER BY {idField} DESC";
                DbResult.Query(Query);
            }

            return DbResult;
        }

        /// <summary>
        /// Same as the three-argument overload, but both the search and the wrap-around are limited
        /// to rows whose constantKey equals constantValue.
        /// </summary>
        public override TELVORIA Previous(string table, string idField,
            string idValue, string constantKey, string constantValue)
        {
            //Query con tres filtros diferentes, los dos primeros para buscar el actual
            //El ultimo para buscar el primero
            string Query = $"SELECT TOP 1 * FROM {table} WHERE {idField} < '{idValue?.Replace("'", "''")}' AND {constantKey} = '{constantValue?.Replace("'", "''")}' ORDER BY {idField} DESC";

            NSAccess DbResult = new NSAccess(m_dbSettings);
            DbResult.Query(Query);

            if (DbResult.HasRows == false && DbResult.HasErrors == false)
            {
                //Si no hay resultados quiere decir que el id es el primero en la table
                //En este caso busca el último resultado

                //cierra el lector para evitar errores de multiples transacciones a la
                //Base de datos
                DbResult.CloseReader();
                // The wrap-around keeps the constantKey filter, so it returns the last row of the
                // same group, not of the whole table.
                Query = $"SELECT TOP 1 * FROM {table} WHERE {constantKey} = '{constantValue?.Replace("'", "''")}' ORDER BY {idField} DESC";
                DbResult.Query(Query);
            }

            return DbResult;
        }

        /// <summary>
        /// Compares idField as a number through ToSqlNumber and keeps only rows whose Tipo equals
        /// idType. Example: idValue "12" gives "&lt; 12", while "A-3" becomes the quoted literal
        /// 'A-3'.
        /// </summary>
        public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType)
        {
            //Query con tres filtros diferentes, los dos primeros para buscar el actual
            //El ultimo para buscar el primero
            string Query = $"SELECT TOP 1 * FROM {table} WHERE {idField} < {ToSqlNumber(idValue)} AND Tipo = '{idType?.Replace("'", "''")}' ORDER BY {idField} DESC";

            NSAccess DbResult = new NSAccess(m_dbSettings);
            DbResult.Query(Query);

            if (DbResult.HasRows == false && DbResult.HasErrors == false)
            {
                //Si no hay resultados quiere decir que el id es el primero en la table
                //En este caso busca el último resultado

                //cierra el lector para evitar errores de multiples transacciones a la
                //Base de datos
                DbResult.CloseReader();
                // The fallback keeps the Tipo filter, so it wraps to the last row of that type.
                Query = $"SELECT TOP 1 * FROM {table} WHERE Tipo = '{idType?.Replace("'", "''")}' ORDER BY {idField} DESC";
                DbResult.Query(Query);
            }

            return DbResult;
        }

        public override TELVORIA Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: takes the row with the smallest idField above idValue and wraps to
        /// the first row in ascending order when none is found. Example: with ids 1, 2 and 3,
        /// moving on from 3 returns 1.
        /// </summary>
        public override TELVORIA Next(string table, string idField, string idValue)
        {
            string Query = $"SELECT TOP 1 * FROM {table} WHERE {idField} >'{idValue?.Replace("'", "''")}' ORDER BY {idField} ASC";

            NSAccess DbResult = new NSAccess(m_dbSettings);
            DbResult.Query(Query);

            if (DbResult.HasRows == false && DbResult.HasErrors == false)
            {
                //cierra el lector para evitar errores de multiples transacciones a la
                //Base de datos
                DbResult.CloseReader();

                Query = $"SELECT TOP 1 * FROM {table} ORDER BY {idField} ASC";
                DbResult.Query(Query);
            }
            return DbResult;
        }

        /// <summary>
        /// Both the search and the wrap-around stay within rows whose constantKey equals
        /// constantValue.
        /// </summary>
        public override TELVORIA Next(string table, string idField, string idValue,
            string constantKey, string constantValue)
        {
            string Query = $"SELECT TOP 1 * FROM {table} WHERE {idField} > '{idValue?.Replace("'", "''")}' AND {constantKey} = '{constantValue?.Replace("'", "''")}' ORDER BY {idField} ASC";

            NSAccess DbResult = new NSAccess(m_dbSettings);
            DbResult.Query(Query);

            if (DbResult.HasRows == false && DbResult.HasErrors == false)
            {
                //cierra el lector para evitar errores de multiples transacciones a la
                //Base de datos
                DbResult.CloseReader();

                Query = $"SELECT TOP 1 * FROM {table} WHERE {constantKey} = '{constantValue?.Replace("'", "''")}' ORDER BY {idField} ASC";
                DbResult.Query(Query);
            }
            return DbResult;
        }

        /// <summary>
        /// Numeric counterpart of Next, filtered on Tipo in the same way as PreviousReport.
        /// </summary>
        public override TELVORIA NextReport(string table, string idField, string idValue, string idType)
        {
            string Query = $"SELECT TOP 1 * FROM {table} WHERE {idField} > {ToSqlNumber(idValue)} AND Tipo = '{idType?.Replace("'", "''")}' ORDER BY {idField} ASC";

            NSAccess DbResult = new NSAccess(m_dbSettings);
            DbResult.Query(Query);

            if (DbResult.HasRows == false && DbResult.HasErrors == false)
            {
                //cierra el lector para evitar errores de multiples transacciones a la
                //Base de datos
                DbResult.CloseReader();

                Query = $"SELECT TOP 1 * FROM {table} WHERE Tipo = '{idType?.Replace("'", "''")}' ORDER BY {idField} ASC";
                DbResult.Query(Query);
            }
            return DbResult;
        }

        /// <summary>
        /// Modifies the Picture's Box image in the database
        /// </summary>
        /// <param name="image">Image to be saved</param>
        /// <param name="table">Table to be updated</param>
        /// <param name="field">Field to be updated</param>
        /// <param name="condition">Conditions after the where switch</param>
        public override bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            // Reuses cnn if it is open, otherwise opens it; the connection stays open after the
            // update until NonQuery or CloseConnection closes it.
            if (IsOpen() == false)
            {
                cnn = new OleDbConnection(ConnectionString);
                cnn.Open();
            }

            // condition is appended right after the placeholder, so it must carry its own WHERE
            // keyword. OleDb binds the single ? by position, so the parameter name is only a
            // label.
            OleDbCommand cmd = new OleDbCommand("UPDATE " + table + " SET " + field + "=? " + condition, cnn);

            MemoryStream ms = new MemoryStream();
            // The image is always re-encoded as JPEG, whatever its original format.
            image.Save(ms, ImageFormat.Jpeg);

            byte[] data = new byte[ms.Length];
            // Save leaves the stream at its end, so it is rewound before its bytes are copied into
            // data.
            ms.Position = 0;
            ms.Read(data, 0, (int)ms.Length);

            cmd.Parameters.Add("@Imagen", OleDbType.Binary, (int)ms.Length);
            cmd.Parameters["@Imagen"].Value = data;

            try
            {
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (OleDbException ex)
            {
                // Only the description is set; other exception types reach the caller.
                Err.Description = ex.Message;

                return false;
            }
        }

        public void CloseConnection()
        {
            // cnn keeps its reference after disposal, and IsOpen reports false afterwards because
            // its state is no longer Open.
            if (IsOpen())
            {
                cnn.Close();
                cnn.Dispose();
            }
        }

        /// <summary>
        /// Compacts the actual Access database.
        /// </summary>
        public bool CompactDataBase()
        {
            // Compacts through the JRO JetEngine COM object into TempDB.mdb in the application
            // folder, then deletes the current file and moves the compacted copy to its name.
            try
            {
                string tempdb = IniFiles.AppPath + "TempDB.mdb";

                // The file replaced is the one named in the INI settings, so it must be the same
                // file as the Data Source in ConnectionString.
                string actualdb = ConnectionSettings.ServerAddress;

                //Compactando la base de datos, Tomado de: http://support.microsoft.com/?id=288349
                //usando la función implementada de JRO con Access 4.0
                object JRO = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));

                // The source is the shared connection string; the destination is a new file in the
                // engine format given in this string.
                object[] oParams = new object[] { ConnectionString, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + tempdb + ";Jet OLEDB:Engine Type=5" };

                JRO.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, JRO, oParams);

                // Reached only after compaction succeeded, so a failure above leaves the original
                // file in place.
                File.Delete(actualdb);
                File.Move(tempdb, actualdb);

                // Releases the COM reference at once instead of waiting for garbage collection.
                Marshal.ReleaseComObject(JRO);

                JRO = null;

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as JRO not being registered or a file that cannot be deleted,
                // returns false with its message.
                Err.Description = ex.Message;

                return false;
            }
        }

        public override object GetData(string Column)
        {
            // The fallback for a NULL value is an empty string.
            return GetData(Column, string.Empty);
        }

        public override object GetData(string Column, object Default)
        {
            // Reads the current row of m_dr, so a successful Query and a true Read must come
            // first; an unknown column name throws.
            if (m_dr[Column] == DBNull.Value) { return Default; }
            else return m_dr[Column];
        }

        public override string GetString(string Column)
        {
            return GetString(Column, string.Empty);
        }

        public override string GetString(string Column, string Default)
        {
            // The value is cast, so the column must hold text; surrounding spaces are trimmed.
            if (m_dr[Column] == DBNull.Value) return Default;
            else return ((string)m_dr[Column]).Trim();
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

        public override long GetLong(string Column, int Default)
        {
            // The int default is widened to long.
            if (m_dr[Column] == DBNull.Value) return (long)Default;

            return (long)Convert.ToInt64(m_dr[Column]);
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, decimal.Zero);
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

        public override Image GetFoto(string column)
        {
            // Returns null for a NULL value or for bytes that do not decode as an image.
            if (m_dr[column] != DBNull.Value)
            {
                byte[] imageBuffer = (byte[])m_dr[column];
                try
                {
                    // The stream is not disposed, because Image.FromStream needs it open for the
                    // image's lifetime.
                    return Image.FromStream(new MemoryStream(imageBuffer));
                }
                catch { };
            }

            return null;
        }

        /// <summary>
        /// Returns true if the data is not null or query is empty
        /// </summary>
        public override bool HasRows
        {
            // False when Query failed or the reader was closed, as well as for an empty result.
            get { return m_dr != null && m_dr.HasRows; }
        }

        public override bool Read()
        {
            return m_dr != null && m_dr.Read();
        }

        public override void CloseReader()
        {
            // Query calls this first, so an instance holds at most one reader; for a
            // non-transactional query, closing the reader also closes its connection.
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

        public override void Query(string query, bool useTransaction)
        {
            // Every "[c]" in the query text becomes the company id from the settings.
            query = query.Replace("[c]", m_companyId);

            CloseReader();

            try
            {
                if (useTransaction == true)
                {
                    // Reuses the shared transaction connection when it is open, so the reader sees
                    // earlier uncommitted transactional writes, and that connection stays open
                    // afterwards.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new OleDbConnection(ConnectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction();
                    }

                    command = new OleDbCommand(query, transactionCnn, transaction);

                    m_dr = command.ExecuteReader();
                }
                else
                {
                    // Opens a new connection for each query; CommandBehavior.CloseConnection ties
                    // it to the reader, so CloseReader releases it.
                    cnn = new OleDbConnection(ConnectionString);
                    command = new OleDbCommand(query, cnn);
                    cnn.Open();
                    m_dr = command.ExecuteReader(CommandBehavior.CloseConnection);
                }

                // Reset on success and set on failure; Previous and Next check it before falling
                // back.
                HasErrors = false;
            }

            catch (OleDbException e)
            {
                cnn?.Close();
                cnn?.Dispose();

                Err.Code = e.Errors[0].SQLState;
                Err.Description = "Query: \r" + query + "\r\nAccess Error: \r" + e.Message;

                HasErrors = true;
            }

            catch (InvalidOperationException e)
            {
                cnn?.Close();
                cnn?.Dispose();

                Err.Code = "-1";
                Err.Description = "Query: \r" + query + "\r\nAccess Error: \r" + e.Message;

                HasErrors = true;
            }

        }

        public override string GetFieldName(int i)
        {
            // Both members need an open reader; with m_dr null they throw.
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            get { return m_dr.FieldCount; }
        }

        public override void CloseTransaction()
        {
            // Closes the transaction connection whether or not the transaction was committed; the
            // next transactional call then opens a new connection and transaction.
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
                transactionCnn.Close();
                transactionCnn.Dispose();
                transactionCnn = null;
                command?.Dispose();
                command = null;
            }
        }

        public override bool RollbackTransaction()
        {
            try
            {
                // With no open transaction there is nothing to undo, so true is returned. If the
                // connection is open without a transaction, IsTransactionOpen begins one here, and
                // that one is rolled back.
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                    CloseTransaction();
                }

                return true;
            }
            catch (InvalidOperationException e)
            {
                IDB.Err.Description = e.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException e)
            {
                IDB.Err.Description = e.Message;
                transaction.Dispose();
                return false;
            }
        }

        public override bool CommitTransaction()
        {
            try
            {
                // Checks the field directly rather than calling IsTransactionOpen; true is
                // returned when there is nothing to commit.
                if (transaction != null)
                {
                    transaction.Commit();
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException e)
            {
                IDB.Err.Description = e.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException e)
            {
                IDB.Err.Description = e.Message;
                transaction.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns the value as a bare number when it parses with the invariant culture, otherwise
        /// as a quoted string with single quotes doubled.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            decimal number;
            // Example: "3.5" gives 3.5 and "1e3" gives 1000, since Float allows an exponent.
            // "3,5", "abc" and null do not parse and become '3,5', 'abc' and ''.
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);

            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        private bool IsTransactionOpen()
        {
            // An open connection counts as an open transaction; when transaction is null one is
            // begun here, so calling this check can start a transaction.
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
            {
                if (transaction == null) { transaction = transactionCnn.BeginTransaction(); }

                return true;
            }
            return false;
        }

        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            string query;

            for (int i = 0; i < values.Length; i++)
            {
                // Escapes into the caller's array, as Save does.
                values[i] = values[i].Replace("'", "''");
            }

            // Only the table gets "[c]" replaced here, but TransactionalNonQuery replaces it again
            // across the whole text, so a "[c]" inside a value also becomes the company id.
            query = string.Format("INSERT INTO {0}\r\n([{1}]) VALUES ('{2}')",
                table.Replace("[c]", m_companyId),
                string.Join("],[", columns),
                string.Join("', '", values));

            return TransactionalNonQuery(query);
        }

        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] updates = new string[columns.Length];

            for (int i = 0; i < columns.Length; i++)
            {
                updates[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key updates every row of the table within the transaction.
            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}",
                    table.Replace("[c]", m_companyId),
                    string.Join(", ", updates));

            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}",
                table.Replace("[c]", m_companyId),
                string.Join(", ", updates),
                key);

            return TransactionalNonQuery(query);
        }

        public override bool TransactionalNonQuery(string query)
        {
            // The replacement covers the whole statement, literal values included.
            query = query.Replace("[c]", m_companyId);

            try
            {
                // The first transactional call opens the connection and begins the transaction;
                // later calls join it until a commit or rollback.
                if (!IsTransactionOpen())
                {
                    transactionCnn = new OleDbConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                }

                command = new OleDbCommand(query, transactionCnn, transaction);

                command.CommandText = query;
                // Nothing is committed here. On failure the transaction stays open, and the caller
                // decides between CommitTransaction and RollbackTransaction.
                command.ExecuteNonQuery();

                return true;
            }

            catch (OleDbException e)
            {
                IDB.Err.Code = e.Errors[0].SQLState;
                Err.Description = "Query: \r" + query + "\r\nAccess Error: \r" + e.Message;
            }

            catch (InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = "Query: \r" + query + "\r\nAccess Error: \r" + e.Message;
            }

            return false;
        }

        public override long TransactionScalar(string query)
        {
            // -1 on failure and 0 for NULL or no row, as in Scalar.
            long scalar = -1;

            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new OleDbConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                }

                command = new OleDbCommand(query, transactionCnn, transaction);

                command.CommandText = query;

                object return_value = command.ExecuteScalar();

                if (return_value == DBNull.Value)
                    scalar = 0;
                else
                    scalar = Convert.ToInt64(return_value);
            }
            catch (OleDbException e)
            {
                Err.Code = e.ErrorCode.ToString();
                Err.Description = "Query: \r" + query + "\r\nAccess Error: \r" + e.Message;
            }

            catch (InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + e.Message;
            }

            return scalar;
        }

        public override bool TransactionDelete(string table)
        {
            // Without a condition, every row is removed within the transaction.
            string Query = "DELETE FROM " + table.Replace("[c]", m_companyId);

            return TransactionalNonQuery(Query);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            string Query = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;

            return TransactionalNonQuery(Query);
        }

        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            // Works like PictureBoxToBD but inside the shared transaction; the table name gets no
            // "[c]" substitution.
            if (!IsTransactionOpen())
            {
                transactionCnn = new OleDbConnection(ConnectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction();
            }
            command = new OleDbCommand();
            command.Connection = transactionCnn;
            command.Transaction = transaction;

            string Query = @"UPDATE " + table + " SET " + field + "=? " + condition;
            MemoryStream ms = new MemoryStream();
            command.CommandText = Query;
            image.Save(ms, ImageFormat.Jpeg);

            byte[] data = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(data, 0, (int)ms.Length);

            command.Parameters.Add("@Imagen", OleDbType.Binary, (int)ms.Length);
            command.Parameters["@Imagen"].Value = data;

            try
            {
                command.ExecuteNonQuery();

                return true;
            }
            catch (OleDbException ex)
            {
                Err.Description = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Lets a caller read or hand in the transaction connection. The setter casts, so anything
        /// other than an OleDbConnection throws. Setting it does not set transaction; if the
        /// connection is open, the next transactional call begins one through IsTransactionOpen.
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get { return transactionCnn; }
            set { transactionCnn = (OleDbConnection)value; }
        }

        /// <summary>
        /// Always refused with NotSupportedException.
        /// </summary>
        public override bool CreateDatabase(string databaseName)
        {
            throw new NotSupportedException(DB.Texts.ExceptionTexts.OperationNotSupportedInDatabaseManager);
        }

        public override bool DatabaseExists(string name)
        {
            // The name is taken as a file path.
            return File.Exists(name);
        }

        public override bool ExecuteProcedure(string procedureName, string[] parameters)
        {
            return false;
        }

        /// <summary>
        /// Refused with NotSupportedException, like CreateDatabase.
        /// </summary>
        public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            throw new NotSupportedException(DB.Texts.ExceptionTexts.OperationNotSupportedInDatabaseManager);
        }

        public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            return true;
        }
        #endregion
    }
}
