/*
 * Implements the TELVORIA data-access operations against a SQLite database file by building SQL
 * text from strings and running it through System.Data.SQLite. One-shot calls such as NonQuery,
 * Scalar, Save and Delete each open and dispose their own connection. The transactional methods,
 * and Query with useTransaction, share one lazily opened connection and ReadCommitted transaction
 * held in transactionCnn and transaction until CommitTransaction or RollbackTransaction closes
 * them. Reads go through Query, which leaves an open reader in m_dr for Read, the Get* accessors
 * and CloseReader. SQLite and invalid-operation failures are caught and reported through Err and
 * HasErrors rather than thrown.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace BD
{
    /// <summary>
    /// Each instance holds at most one transaction connection at a time. Next and Previous return a
    /// fresh instance instead of reusing this one, so their readers leave this instance's m_dr
    /// untouched.
    /// </summary>
    internal class NSSQLite : TELVORIA
    {
        /// <summary>
        /// Shared connection for all transactional calls. Null or not Open means no transaction is
        /// open, which is how IsTransactionOpen decides whether the next transactional call starts
        /// a new one.
        /// </summary>
        private SQLiteConnection transactionCnn;

        /// <summary>
        /// Transaction begun on transactionCnn with ReadCommitted. It is attached to every
        /// transactional command and cleared by CloseTransaction.
        /// </summary>
        private SQLiteTransaction transaction;

        /// <summary>
        /// Keeps the settings so Next and Previous can build sibling instances with the same
        /// configuration. The connection string is derived only from Database, which is used as a
        /// file path.
        /// </summary>
        public NSSQLite(DbSettings databaseSettings)
        {
            m_dbSettings = databaseSettings;
            m_companyId = databaseSettings.CompanyId;
            ObtainConnectionString(databaseSettings.Database);
            CurrentServer = ServerType.SQLite;
        }

        /// <summary>
        /// Creates the database file through SQLiteConnection.CreateFile and then returns true
        /// unconditionally, so a failure surfaces as an exception, not as false.
        /// </summary>
        public override bool CreateDatabase(string databaseName)
        {
            SQLiteConnection.CreateFile(string.Format(databaseName));
            return true;
        }

        /// <summary>
        /// FailIfMissing=True makes Open fail when the file is absent instead of creating an empty
        /// database, so a wrong path shows up as a connection error. For Database "data\app.db" the
        /// result is "data source=data\app.db;FailIfMissing=True".
        /// </summary>
        private void ObtainConnectionString(string database)
        {
            connectionString = string.Format("data source={0};FailIfMissing=True", database);
        }

        /// <summary>
        /// Only database is used; user, password, authentication type and server address are
        /// ignored.
        /// </summary>
        public string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            return string.Format("data source={0};FailIfMissing=True", database);
        }

        #region Extra Definitions for TELVORIA

        /// <summary>
        /// Runs a statement on its own connection and returns true only if it executed without a
        /// SQLite or invalid-operation error. On failure Err holds the code and a description
        /// containing the query, and false is returned. The finally block closes the connection on
        /// every path.
        /// </summary>
        public override bool NonQuery(string query)
        {
            bool blResultado = false;
            // Every literal [c] in the text is replaced by the company id, including any inside
            // quoted values.
            query = query.Replace("[c]", m_companyId);

            SQLiteConnection conn = new SQLiteConnection(connectionString);
            try
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                blResultado = true;
            }
            catch (SQLiteException sqlEx)
            {
                Err.Code = sqlEx.ErrorCode.ToString();
                // The {2} slot is a carriage return, so the description reads "Query:", CR, the
                // query, CRLF, "SQLite error:", CR, the message.
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, sqlEx.Message, '\r');
            }
            catch (InvalidOperationException ioEx)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ioEx.Message, '\r');
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return blResultado;
        }

        /// <summary>
        /// Opens and closes a connection to prove the file is reachable; because of FailIfMissing,
        /// a missing file fails here.
        /// </summary>
        public override bool TestConnection()
        {
            try
            {
                using (SQLiteConnection conectar = new SQLiteConnection(connectionString))
                {
                    conectar.Open();
                    conectar.Close();
                    conectar.Dispose();
                }
                return true;
            }
            catch (SQLiteException sqlEx)
            {
                Err.Code = sqlEx.ErrorCode.ToString();
                // Error code 1 stays "1" and 4060 is mapped to "6"; any other SQLite code is kept
                // as its own number.
                if (sqlEx.ErrorCode == 1)
                {
                    Err.Code = "1";
                }
                else if (sqlEx.ErrorCode == 4060)
                {
                    Err.Code = "6";
                }
                Err.Description = sqlEx.Message;
            }
            catch (Exception ex)
            {
                // Non-SQLite failures, such as a malformed connection string, get code -1 and
                // carry the connection string in the description.
                Err.Code = "-1";
                Err.Description = string.Format("ConnectionString = {0} {2} {1}", connectionString, ex.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Returns the first column of the first row as a long: 0 when that value is DBNull and -1
        /// when execution fails. A real -1 result can only be told apart from an error by checking
        /// Err.
        /// </summary>
        public override long Scalar(string query)
        {
            long toReturn = -1;
            query = query.Replace("[c]", m_companyId);
            SQLiteConnection conn = new SQLiteConnection(connectionString);
            try
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(query, conn))
                {
                    var queryResult = cmd.ExecuteScalar();
                    if (queryResult == DBNull.Value)
                    {
                        toReturn = 0;
                    }
                    else
                    {
                        // Convert.ToInt64 maps a null result to 0. It throws for values it cannot
                        // convert, and those exceptions are not among the ones caught below.
                        toReturn = Convert.ToInt64(queryResult);
                    }
                    cmd.Dispose();
                }
            }
            catch (SQLiteException sqlEx)
            {
                Err.Code = sqlEx.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, sqlEx.Message, '\r');
            }
            catch (InvalidOperationException ioEx)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ioEx.Message, '\r');
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return toReturn;
        }

        /// <summary>
        /// Builds one INSERT from parallel arrays: columns are bracketed and joined, and values
        /// have single quotes doubled and are joined as quoted literals. The caller's values array
        /// is changed in place. Example: columns {Name, Qty} and values {it's, 5} give INSERT INTO
        /// T ([Name],[Qty]) VALUES ('it''s', '5').
        /// </summary>
        public override bool Save(string table, string[] columns, string[] values)
        {
            string sql;
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            sql = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table, string.Join("],[", columns), string.Join("', '", values));
            return NonQuery(sql);
        }

        /// <summary>
        /// Builds an UPDATE that pairs columns[i] with values[i], so values needs at least as many
        /// items as columns. key is inserted unchanged as the WHERE clause text, and an empty key
        /// produces no WHERE, updating every row of the table.
        /// </summary>
        public override bool Save(string table, string[] columns, string[] values, string key)
        {
            string sql;
            string[] sets = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                sets[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }
            if (key == string.Empty)
            {
                sql = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", sets));
            }
            else
            {
                sql = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", sets), key);
            }
            return NonQuery(sql);
        }

        /// <summary>
        /// Without a condition, every row of the table is deleted.
        /// </summary>
        public override bool Delete(string table)
        {
            string sql = "DELETE FROM " + table;
            return NonQuery(sql);
        }

        public override bool Delete(string table, string condition)
        {
            // condition is appended as raw SQL after WHERE.
            string sql = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(sql);
        }

        #region Next and Previous

        /// <summary>
        /// Uses DefaultKey as the id column.
        /// </summary>
        public override TELVORIA Previous(string table, string id)
        {
            return Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Returns a new instance whose reader holds the row with the largest idField below
        /// idValue. If there is none and the query succeeded, it wraps to the row with the largest
        /// idField overall. The caller must Read and then CloseReader on the returned object.
        /// </summary>
        public override TELVORIA Previous(string table, string idField, string idValue)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 1", table, idField, idValue?.Replace("'", "''"));

            NSSQLite dbms = new NSSQLite(m_dbSettings);
            dbms.Query(sql);
            // The fallback runs only on an empty, error-free result. After an error, the failed
            // instance is returned with HasErrors set.
            if (!dbms.HasRows && !dbms.HasErrors)
            {
                // The empty reader is closed before the second query overwrites m_dr.
                dbms.CloseReader();
                sql = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 1", table, idField);
                dbms.Query(sql);
            }
            return dbms;
        }

        /// <summary>
        /// Same stepping as the three-argument form but restricted to rows where constantKey equals
        /// constantValue, and the wrap-around also stays within that group. constantKey and idField
        /// are inserted unquoted.
        /// </summary>
        public override TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 1", table, idField, idValue?.Replace("'", "''"), constantKey, constantValue?.Replace("'", "''"));

            NSSQLite dbms = new NSSQLite(m_dbSettings);
            dbms.Query(sql);
            if (!dbms.HasRows && !dbms.HasErrors)
            {
                dbms.CloseReader();
                sql = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 1", table, constantKey, constantValue?.Replace("'", "''"), idField);
                dbms.Query(sql);
            }
            return dbms;
        }

        /// <summary>
        /// Like the filtered Previous, with the group column fixed to Tipo and the group value
        /// taken from idType.
        /// </summary>
        public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 1", table, idField, idValue?.Replace("'", "''"), idType?.Replace("'", "''"));
            NSSQLite dbms = new NSSQLite(m_dbSettings);
            dbms.Query(sql);
            if (!dbms.HasRows && !dbms.HasErrors)
            {
                dbms.CloseReader();
                sql = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 1", table, idType?.Replace("'", "''"), idField);
                dbms.Query(sql);
            }
            return dbms;
        }

        public override TELVORIA Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: takes the smallest idField above idValue and wraps to the smallest
        /// overall. Example with text ids A, B, C: Next from C finds nothing above it and returns
        /// row A, while Previous from A returns row C.
        /// </summary>
        public override TELVORIA Next(string table, string idField, string idValue)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC LIMIT 1", table, idField, idValue?.Replace("'", "''"));
            NSSQLite dbms = new NSSQLite(m_dbSettings);
            dbms.Query(sql);
            if (!dbms.HasRows && !dbms.HasErrors)
            {
                dbms.CloseReader();
                sql = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 1", table, idField);
                dbms.Query(sql);
            }
            return dbms;
        }

        /// <summary>
        /// Filtered form of Next; both the step and the wrap stay inside rows where constantKey
        /// equals constantValue.
        /// </summary>
        public override TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 1", table, idField, idValue?.Replace("'", "''"), constantKey, constantValue?.Replace("'", "''"));
            NSSQLite dbms = new NSSQLite(m_dbSettings);
            dbms.Query(sql);
            if (!dbms.HasRows && !dbms.HasErrors)
            {
                dbms.CloseReader();
                sql = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 1", table, constantKey, constantValue?.Replace("'", "''"), idField);
                dbms.Query(sql);
            }
            return dbms;
        }

        /// <summary>
        /// Next restricted to rows whose Tipo equals idType, wrapping to the first row of that
        /// type.
        /// </summary>
        public override TELVORIA NextReport(string table, string idField, string idValue, string idType)
        {
            string sql = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 1", table, idField, idValue?.Replace("'", "''"), idType?.Replace("'", "''"));
            NSSQLite dbms = new NSSQLite(m_dbSettings);
            dbms.Query(sql);
            if (!dbms.HasRows && !dbms.HasErrors)
            {
                dbms.CloseReader();
                sql = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 1", table, idType?.Replace("'", "''"), idField);
                dbms.Query(sql);
            }
            return dbms;
        }

        #endregion Next and Previous

        #region Faces

        public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            return false;
        }

        public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            return false;
        }

        public override bool PictureBoxToBD(System.Drawing.Image image, string table, string field, string condition)
        {
            return false;
        }

        #endregion Faces

        /// <summary>
        /// A DBNull value yields an empty string as the default, not null.
        /// </summary>
        public override object GetData(string Column)
        {
            return GetData(Column, string.Empty);
        }

        /// <summary>
        /// Reads the named column of the current row of m_dr. Read must have returned true first,
        /// and the column name must exist in the result.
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

        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                // Non-null values are cast to string and trimmed of surrounding whitespace.
                return ((string)m_dr[Column]).Trim();
            }
        }

        public override int GetInt(string Column)
        {
            return GetInt(Column, 0);
        }

        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                // Convert.ToInt32 converts the stored value and throws on overflow, for example
                // for an integer above 2147483647.
                return Convert.ToInt32(m_dr[Column]);
            }
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, decimal.Zero);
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

        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                // For integer values, Convert.ToBoolean maps nonzero to true and zero to false.
                return Convert.ToBoolean(m_dr[Column]);
            }
        }

        /// <summary>
        /// Decodes an image stored as a blob. Returns null when the column is DBNull or when the
        /// bytes are not a readable image, because any decoding exception is swallowed.
        /// </summary>
        public override System.Drawing.Image GetFoto(string column)
        {
            if (m_dr[column] != DBNull.Value)
            {
                byte[] b = (byte[])m_dr[column];
                try
                {
                    // The MemoryStream is not disposed, because Image.FromStream needs its stream
                    // to stay open for the lifetime of the image.
                    return System.Drawing.Image.FromStream(new System.IO.MemoryStream(b));
                }
                catch { }
            }
            return null;
        }

        public override bool Read()
        {
            // Returns false when no reader is open, including after a failed Query that left m_dr
            // null.
            return m_dr != null && m_dr.Read();
        }

        /// <summary>
        /// Repeated calls do nothing once m_dr is null. After this call, HasRows, FieldCount and
        /// Read all see no reader.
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
        /// Runs a reader query and stores the result in m_dr. Without a transaction it uses a
        /// private connection; with one it joins or starts the shared transaction. HasErrors is
        /// reset on success and set on failure, and on failure m_dr keeps what it held before.
        /// </summary>
        public override void Query(string query, bool useTransaction)
        {
            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!useTransaction)
                {
                    SQLiteConnection connection = new SQLiteConnection(connectionString);

                    SQLiteCommand sqlCommand = new SQLiteCommand(query, connection);
                    connection.Open();
                    // CloseConnection makes closing the reader also close this connection, which
                    // no other field references.
                    m_dr = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    sqlCommand.Dispose();
                }
                else
                {
                    // The transaction is started lazily by whichever transactional call comes
                    // first.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new SQLiteConnection(connectionString);
                        transactionCnn.Open();
                        this.transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                    SQLiteCommand sqlCommand = new SQLiteCommand(query, this.transactionCnn, this.transaction);
                    // This reader has no CloseConnection, so closing it leaves the shared
                    // transaction connection open.
                    m_dr = sqlCommand.ExecuteReader();
                }
                HasErrors = false;
            }
            catch (SQLiteException sqlEx)
            {
                Err.Code = sqlEx.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, sqlEx.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ioEx)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ioEx.Message, '\r');
                HasErrors = true;
            }
        }

        #region Transaction Management

        /// <summary>
        /// Releases the transaction and its connection without committing. CommitTransaction and
        /// RollbackTransaction both call it in finally, and repeated calls do nothing once both
        /// fields are null.
        /// </summary>
        public override void CloseTransaction()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }
            if (this.transactionCnn != null)
            {
                this.transactionCnn.Close();
                this.transactionCnn.Dispose();
                this.transactionCnn = null;
            }
        }

        /// <summary>
        /// Also returns true when no transaction is open. The finally block always tears the
        /// transaction down, so the next transactional call starts a fresh one.
        /// </summary>
        public override bool RollbackTransaction()
        {
            try
            {
                if (IsTransactionOpen())
                {
                    this.transaction.Rollback();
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
            finally
            {
                CloseTransaction();
            }
        }

        public override bool CommitTransaction()
        {
            try
            {
                // Checks the transaction object rather than the connection state, unlike
                // RollbackTransaction.
                if (transaction != null)
                {
                    this.transaction.Commit();
                }
                // A null transaction still counts as success.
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
            finally
            {
                CloseTransaction();
            }
        }

        /// <summary>
        /// Open means the shared connection exists and is in the Open state; the transaction field
        /// is not consulted.
        /// </summary>
        protected bool IsTransactionOpen()
        {
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Transactional INSERT built the same way as Save. It joins the open transaction or starts
        /// one, and its changes stay uncommitted until CommitTransaction.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            string sql;
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            // [c] is replaced in the table name here, and again over the whole statement inside
            // TransactionalNonQuery.
            sql = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table.Replace("[c]", m_companyId), string.Join("],[", columns), string.Join("', '", values));

            return TransactionalNonQuery(sql);
        }

        /// <summary>
        /// Transactional UPDATE with the same rules as the non-transactional Save: an empty key
        /// updates every row.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string sql;
            string[] sets = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                sets[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }
            if (key == string.Empty)
            {
                sql = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", m_companyId), string.Join(", ", sets));
            }
            else
            {
                sql = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", m_companyId), string.Join(", ", sets), key);
            }
            return TransactionalNonQuery(sql);
        }

        /// <summary>
        /// Deletes every row of the table inside the transaction.
        /// </summary>
        public override bool TransactionDelete(string table)
        {
            string sql = "DELETE FROM " + table.Replace("[c]", m_companyId);
            return TransactionalNonQuery(sql);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            string sql = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;
            return TransactionalNonQuery(sql);
        }

        /// <summary>
        /// Returns !HasErrors, so a failed statement leaves HasErrors true for later checks. The
        /// transaction stays open after a failure, and rolling it back is left to the caller.
        /// </summary>
        public override bool TransactionalNonQuery(string query)
        {
            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new SQLiteConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }
                using (SQLiteCommand cmd = new SQLiteCommand(query, transactionCnn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    HasErrors = false;
                }
            }
            catch (SQLiteException sqlEx)
            {
                Err.Code = sqlEx.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, sqlEx.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ioEx)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ioEx.Message, '\r');
                HasErrors = true;
            }
            return !HasErrors;
        }

        /// <summary>
        /// Transactional counterpart of Scalar: returns 0 for DBNull and -1 on a caught error.
        /// Unlike TransactionalNonQuery, it does not touch HasErrors.
        /// </summary>
        public override long TransactionScalar(string query)
        {
            query = query.Replace("[c]", m_companyId);
            long toReturn = -1;
            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new SQLiteConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }
                object queryResult;
                using (SQLiteCommand cmd = new SQLiteCommand(query, transactionCnn, transaction))
                {
                    queryResult = cmd.ExecuteScalar();
                }
                if (queryResult == DBNull.Value)
                {
                    toReturn = 0;
                }
                else
                {
                    toReturn = Convert.ToInt64(queryResult);
                }
            }
            catch (SQLiteException sqlEx)
            {
                Err.Code = sqlEx.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite Error: {2}{1}", query, sqlEx.Message, '\r');
            }
            catch (InvalidOperationException ioEx)
            {
                Err.Code = "-1";
                Err.Description = query + "\r" + ioEx.Message;
            }
            return toReturn;
        }

        public override bool TransactionalPictureBoxToBD(System.Drawing.Image image, string table, string field, string condition)
        {
            return false;
        }

        #endregion Transaction Management

        /// <summary>
        /// Exposes the shared connection so a caller can reuse it. Setting it replaces only the
        /// connection and leaves transaction as it is; a value that is not a SQLiteConnection
        /// throws InvalidCastException.
        /// </summary>
        public override System.Data.IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                this.transactionCnn = (System.Data.SQLite.SQLiteConnection)value;
            }
        }

        /// <summary>
        /// Requires an open reader; i is a zero-based column index below FieldCount.
        /// </summary>
        public override string GetFieldName(int i)
        {
            return m_dr.GetName(i);
        }

        /// <summary>
        /// Returns 0 when no reader is open, so column loops then run zero times.
        /// </summary>
        public override int FieldCount
        {
            get
            {
                if (m_dr != null)
                {
                    return m_dr.FieldCount;
                }
                return 0;
            }
        }

        public override bool HasRows
        {
            get { return m_dr != null && m_dr.HasRows; }
        }

        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        /// <summary>
        /// The default is an int widened to long.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return Convert.ToInt64(m_dr[Column]);
            }
        }

        #endregion Extra Definitions for TELVORIA

        /// <summary>
        /// Counts sqlite_master entries of type table with exactly this name, inside the
        /// transaction and starting one if needed. A query error yields -1 and therefore false.
        /// </summary>
        public bool TransactionTableExists(string tableName)
        {
            return TransactionScalar("SELECT count(name) FROM sqlite_master WHERE type='table' AND name='" + tableName?.Replace("'", "''") + "'") > 0;
        }

        /// <summary>
        /// The database is a file, so existence is checked on the given path.
        /// </summary>
        public override bool DatabaseExists(string name)
        {
            return System.IO.File.Exists(name);
        }

        /// <summary>
        /// Runs SELECT * on the table through the transactional Query only to read its column
        /// names, then compares them case-insensitively via ToUpper. The loop stops at the first
        /// match. The reader is closed on both paths, but a transaction started here stays open.
        /// </summary>
        public FieldExists TransactionFieldExits(string table, string field)
        {
            FieldExists toReturn = FieldExists.FieldNotExists;
            Query("SELECT * FROM " + table, true);
            if (HasErrors)
            {
                CloseReader();
                return FieldExists.DbError;
            }
            for (int iCol = 0; (toReturn != FieldExists.FieldExits) && (iCol < FieldCount); iCol++)
            {
                if (GetFieldName(iCol).ToUpper() == field.ToUpper())
                {
                    toReturn = FieldExists.FieldExits;
                }
            }
            CloseReader();
            return toReturn;
        }

        /// <summary>
        /// Always reports "." as the decimal separator and "," as the thousands separator and
        /// returns true; nothing is read from the database.
        /// </summary>
        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            decimalSeparator = ".";
            thousandSeparator = ",";
            return true;
        }

        /// <summary>
        /// Set by the constructor and readable or replaceable through ConnectionString; every
        /// connection this class creates is opened with it.
        /// </summary>
        private string connectionString = string.Empty;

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

        public override bool ExecuteProcedure(string procedureName, string[] parameters)
        {
            return false;
        }
    }
}
