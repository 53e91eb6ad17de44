/*
 * Implements the IDB data-access contract on top of System.Data.SQLite. Static members share one
 * connection string and open and close a separate connection on every call, so each statement
 * commits by itself. Instance members act as a cursor over a forward-only reader held in m_dr, and
 * can also hold one connection and ReadCommitted transaction that the first transactional call
 * opens and that CommitTransaction or RollbackTransaction releases. SQL is built as text: single
 * quotes in values are doubled, and instance query paths replace the token [c] with the company
 * id. Caught SQLite and invalid-operation failures are written to Err.Code and Err.Description and
 * reported as false, -1 or HasErrors instead of being thrown.
 */
using System;
using System.Data.SQLite;
using System.Data;
using System.Drawing;
using System.IO;

namespace BD
{
    /// <summary>
    /// An instance is used as a cursor: run Query, loop on Read while calling the Get accessors for
    /// the current row, then call CloseReader; transactional calls end with CommitTransaction or
    /// RollbackTransaction.
    /// </summary>
    class SQLite: IDB
    {
        /// <summary>
        /// Static, so every instance and every static method uses the same value; it must be set
        /// through ObtainConnectionString or ConnectionString before any call opens a connection.
        /// </summary>
        private static string connectionString = string.Empty;

        /// <summary>
        /// Per-instance connection for transactional work, created on demand; after
        /// CloseTransaction it stays referenced but closed, and IsTransactionOpen looks at its
        /// State, not at null.
        /// </summary>
        private SQLiteConnection transactionCnn = null;

        /// <summary>
        /// Begun on transactionCnn with ReadCommitted isolation and set back to null by
        /// CloseTransaction.
        /// </summary>
        private SQLiteTransaction transaction = null;

        public SQLite()
        {
        }

        /// <summary>
        /// The query runs during construction, so callers should check HasErrors before calling
        /// Read.
        /// </summary>
        public SQLite(string SQLQuery)
        {
            Query(SQLQuery);
        }

        /// <summary>
        /// Returns true whenever CreateFile returns normally; any exception it throws reaches the
        /// caller uncaught.
        /// </summary>
        public static bool CreateDatabase(string databaseName)
        {
            SQLiteConnection.CreateFile(databaseName);
            return true;
        }

        /// <summary>
        /// Only the database argument enters the string. FailIfMissing=True makes Open fail instead
        /// of creating an empty file, e.g. "data.db" gives "data
        /// source=data.db;FailIfMissing=True".
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress)
        {
            connectionString = string.Format("data source={0};FailIfMissing=True", database);
        }

        /// <summary>
        /// Builds the same string as ObtainConnectionString but only returns it, leaving the shared
        /// connectionString field unchanged.
        /// </summary>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            return string.Format("data source={0};FailIfMissing=True", database);
        }

        /// <summary>
        /// Execute a non query that does not require a transaction
        /// </summary>
        /// <param name="query">The query</param>
        public static bool NonQuery(string query)
        {
            // Runs in autocommit mode on its own connection; the result becomes true only after
            // ExecuteNonQuery completes. A query failing with "no such table" leaves
            // Err.Description as "Query: ", a carriage return, the query, a new line, "SQLite
            // error: ", a carriage return and the message. Exception types other than the two
            // caught here propagate, but finally still closes the connection.
            bool retValue = false;

            SQLiteConnection cnn = new SQLiteConnection(connectionString);
            try
            {
                cnn.Open();
                using (SQLiteCommand command = new SQLiteCommand(query, cnn))
                {
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
                retValue = true;
            }
            catch (SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }

            return retValue;
        }

        /// <summary>
        /// Check if the connection is OK
        /// </summary>
        /// <returns>Returns true if the connection is OK</returns>
        public static bool TestConnection()
        {
            // Opens and closes a fresh connection to prove that connectionString reaches an
            // existing file; the result is only true or false, with the reason in Err.
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(connectionString))
                {
                    cnn.Open();
                    cnn.Close();
                    cnn.Dispose();
                }
                return true;
            }
            catch (SQLiteException ex)
            {
                // Err.Code starts as the raw SQLite code; 1 stays "1", 4060 is rewritten to "6",
                // and any other code keeps its own number.
                Err.Code = ex.ErrorCode.ToString();
                if (ex.ErrorCode == 1)
                {
                    Err.Code = "1";
                }
                else if (ex.ErrorCode == 4060) // Invalid database
                {
                    Err.Code = "6";
                }
                Err.Description = ex.Message;
            }
            catch (Exception ex)
            {
                // Any other failure gives code "-1", and the description includes the connection
                // string so the path in use can be checked.
                Err.Code = "-1";
                Err.Description = string.Format("ConnectionString = {0} {2} {1}", connectionString, ex.Message, '\r');
            }

            return false;
        }

        /// <summary>
        /// Return a scalar value as a long
        /// </summary>
        /// <param name="query">SQL query</param>
        /// <returns>Scalar value as long</returns>
        public static long Scalar(string query)
        {
            // Stays -1 when a caught error occurs, so -1 together with Err tells the caller the
            // query failed.
            long retValue = -1;

            SQLiteConnection cnn = new SQLiteConnection(connectionString);
            try
            {
                cnn.Open();
                using (SQLiteCommand command = new SQLiteCommand(query, cnn))
                {
                    // ExecuteScalar gives null when the query returns no row, and
                    // Convert.ToInt64(null) yields 0, so an empty result also returns 0.
                    Object returnValue = command.ExecuteScalar();
                    // DBNull is tested explicitly because Convert.ToInt64 throws on DBNull; a SQL
                    // NULL such as MAX over an empty table therefore returns 0.
                    if (returnValue == DBNull.Value)
                    {
                        retValue = 0;
                    }
                    else
                    {
                        retValue = Convert.ToInt64(returnValue);
                    }
                    command.Dispose();
                }
            }
            catch (SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }

            return retValue;
        }

        /// <summary>
        /// Save to a table a new row with its columns and values
        /// </summary>
        /// <param name="table">The table</param>
        /// <param name="columns">Column list</param>
        /// <param name="values">Values list</param>
        /// <returns>True if there is no errors</returns>
        public static bool Save(string table, string[] columns, string[] values)
        {
            string query;

            // Quotes are doubled in the caller's own array, so after the call it holds the escaped
            // text, e.g. O'Brien becomes O''Brien.
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            // For table T, columns {A, B} and values {x, y} this yields INSERT INTO T ([A],[B])
            // VALUES ('x', 'y'); columns and values must have the same count for the statement to
            // be valid.
            query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table, string.Join("],[", columns), string.Join("', '", values));

            return NonQuery(query);
        }

        /// <summary>
        /// Save to a table a single given column, giving the number of records a key condition
        /// </summary>
        /// <param name="table">The table</param>
        /// <param name="columns">Column list</param>
        /// <param name="values">Values list</param>
        /// <param name="key">The key, if empty will try to update all records</param>
        /// <returns>True if there are no errors</returns>
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;

            // One "[column] = 'value'" token per column; values is indexed by the column position,
            // so it needs at least as many entries as columns.
            string[] sqlTokens = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                sqlTokens[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key updates every row; otherwise key is placed verbatim after WHERE, e.g.
            // key "Id = 3" gives UPDATE T SET [A] = 'x' WHERE Id = 3.
            if (key == string.Empty)
            {
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", sqlTokens));
            }
            else
            {
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", sqlTokens), key);
            }

            return NonQuery(query);
        }

        /// <summary>
        /// Removes every row of the table in one autocommit statement.
        /// </summary>
        public static bool Delete(string table)
        {
            string sqlCommand = "DELETE FROM " + table;

            return NonQuery(sqlCommand);
        }

        /// <summary>
        /// condition is inserted after WHERE exactly as given, with no escaping.
        /// </summary>
        public static bool Delete(string table, string condition)
        {
            string sqlCommand = "DELETE FROM " + table + " WHERE " + condition;

            return NonQuery(sqlCommand);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal, e.g. it's becomes
        /// it''s; null is passed through, and string.Format then renders it as nothing.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Record selection

        /// <summary>
        /// Uses IDB.DefaultKey as the key column.
        /// </summary>
        public static IDB Previous(string table, string id)
        {
            return Previous(table, IDB.DefaultKey, id);
        }

        /// <summary>
        /// Fetches the row with the largest idField below idValue. For ids 1, 3, 7 and idValue "3"
        /// the first query returns 1; for idValue "1" it finds nothing, so the second query wraps
        /// to the last row, 7. The returned instance holds an open reader, which the caller reads
        /// and then closes.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeValue(idValue));
            SQLite transaction = new SQLite();
            transaction.Query(query);
            // The fallback runs only when the first query succeeded with no rows; after an error
            // the instance is returned with HasErrors set and no retry.
            if (!transaction.HasRows && !transaction.HasErrors)
            {
                // Closing the first reader before the second Query also closes its connection,
                // since Query overwrites m_dr without closing it.
                transaction.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 1", table, idField);
                transaction.Query(query);
            }

            return transaction;
        }

        // Extra search condition
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // The constant filter applies to both the first query and the fallback, so wrapping
            // stays inside the rows where constantKey equals constantValue.
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            SQLite transaction = new SQLite();
            transaction.Query(query);
            if (!transaction.HasRows && !transaction.HasErrors)
            {
                transaction.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 1", table, constantKey, EscapeValue(constantValue), idField);
                transaction.Query(query);
            }

            return transaction;
        }

        // Special for reports
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            // The same navigation limited to rows whose Tipo column equals idType; both idValue
            // and idType are escaped, while table and idField are inserted verbatim.
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            SQLite transaction = new SQLite();
            transaction.Query(query);
            if (!transaction.HasRows && !transaction.HasErrors)
            {
                transaction.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 1", table, EscapeValue(idType), idField);
                transaction.Query(query);
            }

            return transaction;
        }

        /// <summary>
        /// Uses IDB.DefaultKey as the key column.
        /// </summary>
        public static IDB Next(string table, string id)
        {
            return Next(table, IDB.DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: the smallest idField above idValue, wrapping to the first row. With
        /// ids 1, 3, 7 and idValue "7" the fallback returns 1.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeValue(idValue));
            SQLite transaction = new SQLite();
            transaction.Query(query);
            if (!transaction.HasRows && !transaction.HasErrors)
            {
                transaction.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 1", table, idField);
                transaction.Query(query);
            }

            return transaction;
        }

        // Extra search condition
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Both attempts keep constantKey = constantValue, so the wrap returns the lowest id
            // inside that group.
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            SQLite transaction = new SQLite();
            transaction.Query(query);
            if (!transaction.HasRows && !transaction.HasErrors)
            {
                transaction.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 1", table, constantKey, EscapeValue(constantValue), idField);
                transaction.Query(query);
            }

            return transaction;
        }

        // Special for reports
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            // Next limited to rows with the given Tipo, wrapping to the lowest id of that Tipo.
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            SQLite transaction = new SQLite();
            transaction.Query(query);
            if (!transaction.HasRows && !transaction.HasErrors)
            {
                transaction.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 1", table, EscapeValue(idType), idField);
                transaction.Query(query);
            }

            return transaction;
        }
        #endregion

        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {  
            return false;
        }

        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            return false;
        }


        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            return false;
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <returns>Value</returns>
        public override object GetData(string Column)
        {
            // Boxes an empty string as the default, so a NULL column comes back as "" rather than
            // DBNull.
            return GetData(Column, String.Empty);
        }
        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if DBNull</param>
        /// <returns>Value as an Object</returns>
        public override object GetData(string Column, object Default)
        {
            // Reads the current row, so it is only meaningful after Read has returned true.
            if (m_dr[Column] == System.DBNull.Value)
            {
                return Default;
            }
            else
            {
                return m_dr[Column];
            }
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <returns>Value as string</returns>
        public override string GetString(string Column)
        {
            // A NULL column comes back as an empty string.
            return GetString(Column, String.Empty);
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if DBNull</param>
        /// <returns>Value as string</returns>
        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == System.DBNull.Value)
            {
                return Default;
            }
            else
            {
                // The stored value must already be text, since a direct string cast throws
                // InvalidCastException for other types; leading and trailing whitespace is
                // removed.
                return ((string)m_dr[Column]).Trim();
            }
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <returns>Value as an integer</returns>
        public override int GetInt(string Column)
        {
            // A NULL column comes back as 0.
            return GetInt(Column, 0);
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if DBNull</param>
        /// <returns>Value as an integer</returns>
        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == System.DBNull.Value)
            {
                return Default;
            }
            else
            {
                // SQLite integers arrive as 64-bit values, so Convert.ToInt32 throws
                // OverflowException for values outside the int range; GetLong covers those.
                return Convert.ToInt32(m_dr[Column]);
            }
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <returns>Value as a decimal</returns>
        public override decimal GetDecimal(string Column)
        {
            // A NULL column comes back as 0.
            return GetDecimal(Column, 0);
        }

        /// <summary>
        /// Return a value from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if DBNull</param>
        /// <returns>Value as a decimal</returns>
        public override decimal GetDecimal(string Column, decimal Default)
        {
            if (m_dr[Column] == System.DBNull.Value)
            {
                return Default;
            }
            else
            {
                // Convert.ToDecimal also accepts integer, real and numeric text values.
                return Convert.ToDecimal(m_dr[Column]);
            }
        }

        /// <summary>
        /// Return a value as bool from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <returns>Value as bool</returns>
        public override bool GetBool(string Column)
        {
            // A NULL column comes back as false.
            return GetBool(Column, false);
        }

        /// <summary>
        /// Return a value as bool from the data row, giving the column name
        /// </summary>
        /// <param name="Column">Column name</param>
        /// <param name="Default">Value by default if field is empty</param>
        /// <returns>Value as bool</returns>
        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == System.DBNull.Value)
            {
                return Default;
            }
            else
            {
                // Convert.ToBoolean turns 0 into false and any other number into true, and accepts
                // the text "True" or "False".
                return Convert.ToBoolean(m_dr[Column]);
            }
        }

        /// <summary>
        /// Returns null both for a NULL column and for bytes that Image.FromStream cannot decode,
        /// as that failure is swallowed.
        /// </summary>
        public override System.Drawing.Image GetFoto(string column)
        {
            if (m_dr[column] != System.DBNull.Value)
            {
                // The column must hold a BLOB; any other type throws InvalidCastException here,
                // outside the try.
                byte[] bytBLOB = (byte[])m_dr[column];
                try
                {
                    // The stream is not disposed; Image.FromStream requires it to stay open for as
                    // long as the image is used.
                    MemoryStream stmBLOB = new MemoryStream(bytBLOB);
                    return Image.FromStream(stmBLOB);
                }
                catch
                {
                }
            }
            return null;
        }

        public override bool Read()
        {
            // Returns false when there is no reader, for example after a failed Query or after
            // CloseReader.
            if (m_dr != null && m_dr.Read())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void CloseReader()
        {
            if (m_dr != null)
            {
                // For a non-transactional reader this also closes its connection, because Query
                // opened it with CommandBehavior.CloseConnection.
                m_dr.Close();
                // Clearing the field makes Read, HasRows and FieldCount report nothing until the
                // next Query.
                m_dr = null;
            }
        }

        public override void Query(string query, bool useTransaction)
        {
            // The token is replaced throughout the text, e.g. "SELECT * FROM T[c]" with company id
            // "01" becomes "SELECT * FROM T01".
            query = query.Replace("[c]", IDB.m_companyId);
            try
            {
                if (!useTransaction)
                {
                    // The connection is not disposed here: the reader owns it through
                    // CommandBehavior.CloseConnection and releases it in CloseReader.
                    SQLiteConnection cnn = new SQLiteConnection(connectionString);
                    SQLiteCommand cmd = new SQLiteCommand(query, cnn);
                    cnn.Open();
                    // Any previous reader in m_dr is replaced without being closed, so callers
                    // close it first, as the navigation methods do.
                    m_dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    cmd.Dispose();
                }
                else
                {
                    // The first transactional call opens the shared connection and transaction;
                    // later calls reuse them until a commit or rollback.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new SQLiteConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    }

                    SQLiteCommand cmd = new SQLiteCommand(query, transactionCnn, transaction);
                    m_dr = cmd.ExecuteReader();
                }
                // Reset on success so that an earlier failure does not stay reported.
                HasErrors = false;
            }
            catch (SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
        }

        public override void CloseTransaction()
        {
            if (transaction != null)
            {
                // Disposing without a commit discards pending work, as disposing an uncommitted
                // ADO.NET transaction rolls it back.
                transaction.Dispose();
                transaction = null;
            }
            if (transactionCnn != null)
            {
                // The field keeps the closed connection; IsTransactionOpen sees the Closed state,
                // so the next transactional call opens a new one.
                transactionCnn.Close();

                transactionCnn.Dispose();
            }
        }

        public override bool RollbackTransaction()
        {
            try
            {
                // Rolls back only while the connection is open; true is returned even when there
                // was nothing to undo, and finally always releases the transaction and connection.
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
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
                // Returns true when no transaction was ever started; finally releases the
                // connection whether or not the commit succeeded.
                if (transaction != null)
                {
                    transaction.Commit();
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

        protected bool IsTransactionOpen()
        {
            // True only for an existing connection in the Open state, so both a null and a closed
            // connection lead to a new one.
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Save to a table a new row with its columns and values
        /// </summary>
        /// <param name="table">The table</param>
        /// <param name="columns">Column list</param>
        /// <param name="values">Values list</param>
        /// <returns>True if there is no errors</returns>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            string query;

            for (int i = 0; i < values.Length; i++)
            {
                // Quotes are doubled in the caller's array itself, as in the static Save.
                values[i] = values[i].Replace("'", "''");
            }
            // Only the table name gets the [c] replacement here; TransactionalNonQuery then
            // replaces [c] again across the whole statement, values included.
            query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table.Replace("[c]", IDB.m_companyId), string.Join("],[", columns), string.Join("', '", values));

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Save to a table a single given column, giving the number of records a key condition
        /// </summary>
        /// <param name="table">The table</param>
        /// <param name="columns">Column list</param>
        /// <param name="values">Values list</param>
        /// <param name="key">The key, if empty will try to update all records</param>
        /// <returns>True if there are no errors</returns>
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;

            // Builds one "[column] = 'value'" token per column, so values must have at least as
            // many entries as columns.
            string[] sqlTokens = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                sqlTokens[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key updates every row of the table inside the transaction; otherwise key
            // follows WHERE verbatim.
            if (key == string.Empty)
            {
                query = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", IDB.m_companyId), string.Join(", ", sqlTokens));
            }
            else
            {
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", IDB.m_companyId), string.Join(", ", sqlTokens), key);
            }

            return TransactionalNonQuery(query);
        }

        public override bool TransactionDelete(string table)
        {
            // Deletes every row of the resolved table inside the open transaction.
            string sqlCommand = "DELETE FROM " + table.Replace("[c]", IDB.m_companyId);

            return TransactionalNonQuery(sqlCommand);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            string sqlCommand = "DELETE FROM " + table.Replace("[c]", IDB.m_companyId) + " WHERE " + condition;

            return TransactionalNonQuery(sqlCommand);
        }

        /// <summary>
        /// Execute a transactional query, usefull for database changes that need a transaction
        /// </summary>
        /// <param name="query">The query</param>
        public override bool TransactionalNonQuery(string query)
        {
            // Every [c] in the final text becomes the company id, including any inside quoted
            // values.
            query = query.Replace("[c]", IDB.m_companyId);
            try
            {
                // Opens the connection and transaction lazily, so this call can be the first step
                // of a unit of work.
                if (!IsTransactionOpen())
                {
                    transactionCnn = new SQLiteConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                using (SQLiteCommand command = new SQLiteCommand(query, transactionCnn))
                {
                    // Enlists the command in the shared transaction so its change is undone by
                    // RollbackTransaction.
                    command.Transaction = transaction;
                    command.ExecuteNonQuery();

                    // Nothing is committed here; the change becomes permanent only on
                    // CommitTransaction, and a failure leaves the transaction open for the caller
                    // to roll back.
                    return true;
                }
            }
            catch (SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }

            return false;
        }

        public override long TransactionScalar(string query)
        {
            query = query.Replace("[c]", IDB.m_companyId);
            // -1 signals a caught error; a NULL or empty result yields 0, as in Scalar.
            long retValue = -1;

            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new SQLiteConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                Object returnValue;
                using (SQLiteCommand command = new SQLiteCommand(query, transactionCnn, transaction))
                {
                    returnValue = command.ExecuteScalar();
                }
                // Convert.ToInt64 maps the null of a rowless result to 0, and this branch maps
                // DBNull to 0.
                if (returnValue == DBNull.Value)
                {
                    retValue = 0;
                }
                else
                {
                    retValue = Convert.ToInt64(returnValue);
                }
            }
            catch (SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSQLite Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + ex.Message;
            }
            return retValue;
        }

        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            return false;
        }

        /// <summary>
        /// The setter casts to SQLiteConnection, so assigning another IDbConnection type throws
        /// InvalidCastException; the transaction field is not changed by it.
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                transactionCnn = (SQLiteConnection)value;
            }
        }

        /// <summary>
        /// Reads the name from the current reader; i must lie between 0 and FieldCount - 1.
        /// </summary>
        public override string GetFieldName(int i)
        {
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            get
            {
                // 0 when no reader is open, so loops over the columns simply do not run.
                if (m_dr != null)
                {
                    return m_dr.FieldCount;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override bool HasRows
        {
            get
            {
                // False both when no reader is open and when the last query returned no rows.
                if (m_dr != null && m_dr.HasRows)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        /// <summary>
        /// The int default is widened to long; a NULL column returns it.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == System.DBNull.Value)
            {
                return Default;
            }
            else
            {
                return Convert.ToInt64(m_dr[Column]);
            }
        }

        public bool TransactionTableExists(string tableName)
        {
            // Counts entries in sqlite_master, e.g. tableName "Users" gives ... name='Users', so
            // the result is 1 or 0; the name comparison is case-sensitive.
            string sql = "SELECT count(name) FROM sqlite_master WHERE type='table' AND name='" + EscapeValue(tableName) + "'";
            // A failed count returns -1 and so reads as "not found"; the call opens the shared
            // transaction if none is open and leaves it open.
            if (TransactionScalar(sql) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool DatabaseExists(string name)
        {
            // Treats the name as a file path and only checks that the file exists, not that it
            // holds a valid database.
            return File.Exists(name);
        }

        public FieldExists TransactionFieldExits(string table, string field)
        {
            // Starts as "not found" so that a table without the column falls through to this
            // value.
            FieldExists retVal = FieldExists.FieldNotExists;

            // Runs inside the shared transaction so the check sees tables created earlier in the
            // same unit of work; the column names are available even when the table holds no rows.
            Query("SELECT * FROM " + table, true);
            if (HasErrors)
            {
                CloseReader();
                return FieldExists.DbError;
            }

            // Compares names in upper case, so "id" matches "Id", and the loop stops at the first
            // match.
            for (int i = 0; retVal == FieldExists.FieldNotExists && i < FieldCount; i++)
            {
                if (GetFieldName(i).ToUpper() == field.ToUpper())
                {
                    retVal = FieldExists.FieldExits;
                }
            }
            CloseReader();
            return retVal;
        }

        /// <summary>
        /// Always returns "." for decimals and "," for thousands, and always reports success.
        /// </summary>
        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            decimalSeparator = ".";
            thousandSeparator = ",";
            return true;
        }

        /// <summary>
        /// Reads and writes the same static field that ObtainConnectionString sets, so a change
        /// affects every instance and static call from then on.
        /// </summary>
        public static string ConnectionString
        {
            set
            {
                connectionString = value;
            }

            get
            {
                return connectionString;
            }
        }
    }
}
