/*
 * Runs SQL statements against a Jet database through OLE DB and reports failures by filling the
 * shared Err code and description and returning false or -1, instead of throwing. Static methods
 * build the shared ConnectionString and run one-off statements, most of them on a connection they
 * open and close themselves. An instance holds a reader opened by Query, read with Read and the
 * Get* methods, and released by CloseReader. An instance can also keep one transaction open across
 * several Transaction* calls until CommitTransaction or RollbackTransaction. One of the
 * ObtainConnectionString overloads must run before anything that opens a connection.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Drawing;
using System.Data;
using System.Globalization;
using System.Linq;

namespace BD
{
    public class Access : IDB
    {
        /// <summary>
        /// Shared by every static and instance method of the class. It stays empty until an
        /// ObtainConnectionString overload assigns it.
        /// </summary>
        private static string ConnectionString = string.Empty;
        /// <summary>
        /// Static, so the latest non-transactional Query from any instance replaces it.
        /// PictureBoxToBD reuses it while it is open, and CloseConnection closes it.
        /// </summary>
        private static OleDbConnection cnn;
        /// <summary>
        /// Belongs to this instance alone. The first transactional call creates it, and
        /// CloseTransaction closes it and sets it back to null.
        /// </summary>
        private OleDbConnection transactionCnn;
        private OleDbTransaction transaction;
        /// <summary>
        /// Holds the command behind the current reader or the last transactional statement, so that
        /// CloseReader and CloseTransaction can dispose it.
        /// </summary>
        private OleDbCommand command;

        public Access() { }
        public Access(string SQLQuery)
        {
            // Runs the query at once, so the new object already holds a reader positioned before
            // the first row, or has HasErrors set.
            Query(SQLQuery);
        }

        #region Connection Methods
        public static bool IsOpen()
        {
            // Looks only at the shared static connection; an open transaction connection does not
            // make this true.
            if (cnn != null && cnn.State == System.Data.ConnectionState.Open)
                return true;
            else
                return false;
        }
        public static void ObtainConnectionString(string user, string password, string database)
        {
            // The Data Source is the address stored in the settings file, and user and password
            // are appended in every case.
            string serv = ConnectionSettings.ServerAddress;
            ConnectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id={1};Password={2};", serv, user, password);
        }
        public static void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress)
        {
            ConnectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", ServerAddress);
            // Only type 0 adds credentials; with any other value the result is just provider and
            // source, e.g. "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=x;".
            if (AuthentificationType == 0)
                ConnectionString += string.Format("User Id={0};Password={1};", user, password);
        }
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            // Uses the same rule as the previous overload but only returns the text, leaving the
            // shared ConnectionString unchanged.
            string connString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", serverAddress);
            if (authentificationType == 0)
                connString += string.Format("User Id={0};Password={1};", user, password);
            return connString;
        }

        public static bool NonQuery(string Query)
        {
            try
            {
                // Each call gets its own connection, which the using block disposes even when the
                // statement fails.
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    conn.Open();

                    OleDbCommand cmd = new OleDbCommand(Query, conn);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

                return true;
            }
            catch (OleDbException oleDbE)
            {
                // Takes the SQLState of the first provider error only.
                Err.Code = oleDbE.Errors[0].SQLState;
                // Argument {2} is a carriage return, so the text reads "Query: " CR, the
                // statement, CR LF, "Access Error: " CR, the message.
                Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", Query, oleDbE.Message, '\r');
            }
            catch (InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = e.Message;
            }
            return false;
        }

        public static bool TestConnection()
        {
            try
            {
                // Opens and closes a throwaway connection only to prove that the current string
                // and credentials are accepted.
                OleDbConnection testCnn = new OleDbConnection(Access.ConnectionString);//BUILD CONNECTION;
                testCnn.Open();//CONNECT TO DATABASE USING THE GIVEN CREDENTIALS.;
                testCnn.Close();
                return true;
            }
            catch (System.Data.OleDb.OleDbException oleDbE)
            {
                Err.Code = oleDbE.Errors[0].SQLState;
                Err.Description = oleDbE.Message;
            }
            catch (System.InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = e.Message;
            }
            return false;
        }

        public static Int64 Scalar(string Query)
        {
            // Stays -1 when the statement fails, which callers can tell apart from a real result.
            long res = -1;

            using (OleDbConnection cnn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    cnn.Open();

                    OleDbCommand cmd = new OleDbCommand(Query, cnn);
                    object scalar = cmd.ExecuteScalar();
                    // A DBNull result such as SUM over no rows gives 0. With no rows at all
                    // ExecuteScalar gives null, and Convert.ToInt64(null) also gives 0.
                    if (scalar == DBNull.Value)
                        res = 0;
                    else
                        res = Convert.ToInt64(scalar);

                    cnn.Close();
                    cnn.Dispose();
                }
                catch (OleDbException oleDbE)
                {
                    // Unlike NonQuery, the code here is the numeric HRESULT as text, not the
                    // SQLState.
                    Err.Code = oleDbE.ErrorCode.ToString();
                    Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", Query, oleDbE.Message, '\r');
                }
                catch (InvalidOperationException e)
                {
                    Err.Code = "-1";
                    Err.Description = Query + '\r' + e.Message;
                }

                return res;
            }
        }

        public static bool Save(string table, string[] columns, string[] values)
        {
            // Changes the caller's array in place, so the doubled quotes stay in the caller's
            // strings afterwards.
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");
            // Every value is written as a quoted text literal. Example: columns {A,B} and values
            // {O'Neil,5} give INSERT INTO T ([A],[B]) VALUES ('O''Neil', '5').
            string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table,
                string.Join("],[", columns), string.Join("', '", values));
            return NonQuery(query);
        }

        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;
            // Builds one "[col] = 'value'" pair per column, so values must have at least as many
            // items as columns. Here the caller's array is not changed.
            string[] temp = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
                temp[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            // The key is raw WHERE text inserted as written; an empty key updates every row of the
            // table.
            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", temp));
            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", temp), key);
            return NonQuery(query);
        }

        public static bool Delete(string table)
        {
            // Has no condition, so it removes every row in the table.
            string query = "DELETE FROM " + table;
            return NonQuery(query);
        }

        public static bool Delete(string table, string condition)
        {
            // The condition is appended after WHERE exactly as given.
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(query);
        }

        private static string EscapeValue(string value)
        {
            // Doubles single quotes, so O'Neil becomes O''Neil. Null stays null, and string.Format
            // then writes it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private static string NumericValue(string value)
        {
            decimal number;
            // Invariant parsing with NumberStyles.Number accepts "1,234.50" and emits it unquoted
            // as 1234.50. Any other text, such as "abc", comes back as 'abc', and null comes back
            // as ''.
            if (value != null && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "'" + EscapeValue(value) + "'";
        }

        public static IDB Previous(string table, string id)
        {
            // Uses IDB.DefaultKey as the id column.
            return Previous(table, IDB.DefaultKey, id);
        }

        public static IDB Previous(string table, string idField, string idValue)
        {
            // Finds the row with the largest id below idValue, compared against a quoted literal.
            // The caller gets an instance with an open reader and must call Read before any Get*
            // and CloseReader afterwards.
            string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC", table, idField, EscapeValue(idValue));
            Access db = new Access(query);
            // When nothing is below and the query did not fail, it wraps around to the row with
            // the highest id. A failed first query is returned as is, with HasErrors set.
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} DESC", table, idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Same search, but limited to rows whose constantKey column equals constantValue.
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC";
            query = string.Format(query, table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Access db = new Access(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                // The wrap-around stays inside the same constantKey group.
                query = "SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC";
                query = string.Format(query, table, constantKey, EscapeValue(constantValue), idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            // Compares the id as a number through NumericValue and keeps only rows of the same
            // Tipo.
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} < {2} AND Tipo = '{3}' ORDER BY {1} DESC";
            query = string.Format(query, table, idField, NumericValue(idValue), EscapeValue(idType));
            Access db = new Access(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                // Wraps to the highest id of the same Tipo.
                query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC", table, EscapeValue(idType), idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB Next(string table, string id)
        {
            return Next(table, IDB.DefaultKey, id);
        }

        public static IDB Next(string table, string idField, string idValue)
        {
            // Mirrors Previous: the smallest id above idValue, in ascending order.
            string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC", table, idField, EscapeValue(idValue));
            Access db = new Access(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                // When nothing is above, it wraps to the first row, the one with the lowest id.
                query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} ASC", table, idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Restricted to the constantKey group, with the same wrap to the group's lowest id.
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC";
            query = string.Format(query, table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Access db = new Access(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = "SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC";
                query = string.Format(query, table, constantKey, EscapeValue(constantValue), idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            // Numeric comparison within one Tipo, which wraps to that Tipo's lowest id when
            // nothing is above.
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} > {2} AND Tipo = '{3}' ORDER BY {1} ASC";
            query = string.Format(query, table, idField, NumericValue(idValue), EscapeValue(idType));
            Access db = new Access(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC", table, EscapeValue(idType), idField);
                db.Query(query);
            }
            return db;
        }

        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            // Reuses the shared static connection or opens a new one, and leaves it open until
            // CloseConnection.
            if (!IsOpen())
            {
                cnn = new OleDbConnection(ConnectionString);//BUILD CONNECTION.;
                cnn.Open();
            }

            // The condition follows the parameter directly, so the caller must include the WHERE
            // keyword. OLE DB binds the ? marker by position, not by the parameter name.
            string cmdText = "UPDATE " + table + " SET " + field + "=? " + condition;

            OleDbCommand command = new OleDbCommand(cmdText, cnn);
            MemoryStream ms = new MemoryStream();

            // Re-encodes the image as JPEG whatever its original format.
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] ImageBytes = new byte[ms.Length];

            // Save leaves the stream position at the end, so it is rewound before the bytes are
            // copied out.
            ms.Position = 0;

            ms.Read(ImageBytes, 0, (int)ms.Length);

            command.Parameters.Add("@Imagen", System.Data.OleDb.OleDbType.Binary, (int)ms.Length);

            command.Parameters["@Imagen"].Value = ImageBytes;

            // Only OleDbException is caught; other failures propagate to the caller.
            try
            {
                command.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException e)
            {   
                // Only the description is set; Err.Code keeps whatever value it had before.
                IDB.Err.Description = e.Message;
                return false;
            }
        }

        public static void CloseConnection()
        {
            // Closes only the shared static connection. Transaction connections are left alone.
            if (IsOpen())
            {
                cnn.Close();
                cnn.Dispose();
            }
        }

        public static bool CompactDataBase()
        {
            try
            {
                // The compacted copy is written to TempDB.mdb next to the application, with the
                // current ConnectionString as the source.
                string tempDB = IniFiles.AppPath + @"TempDB.mdb";
                string origDB = ConnectionSettings.ServerAddress;

                object jro = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
                object[] oTemp = { ConnectionString, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + tempDB + ";Jet OLEDB:Engine Type=5" };
                jro.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, jro, oTemp);
                // The original file is deleted only after compaction succeeds, and is then
                // replaced by the compacted copy. If compaction throws, the original file is
                // untouched.
                File.Delete(origDB);
                File.Move(tempDB, origDB);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(jro);
                jro = null;
                return true;
            }
            catch (Exception e)
            {
                IDB.Err.Description = e.Message;
            }
            return false;
        }
        #endregion

        #region Recordset Methods
        public override object GetData(string Column)
        {
            // A DBNull column becomes an empty string, not null.
            return GetData(Column, string.Empty);
        }

        public override object GetData(string Column, object Default)
        {
            // Needs a successful Read first. An unknown column name makes the reader indexer throw
            // instead of returning the default.
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return m_dr[Column];
        }

        public override string GetString(string Column)
        {
            return GetString(Column, string.Empty);
        }

        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            // Casts directly to string, so a non-text column throws InvalidCastException. Text is
            // trimmed at both ends.
            return ((string)m_dr[Column]).Trim();
        }

        public override int GetInt(string Column)
        {
            return GetInt(Column, 0);
        }

        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            // Convert.ToInt32 throws OverflowException for values outside the int range.
            return Convert.ToInt32(m_dr[Column]);
        }

        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        public override long GetLong(string Column, int Default)
        {
            // The default is an int widened to long.
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToInt64(m_dr[Column]);
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, 0);
        }

        public override decimal GetDecimal(string Column, decimal Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToDecimal(m_dr[Column]);
        }

        public override bool GetBool(string Column)
        {
            return GetBool(Column, false);
        }

        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToBoolean(m_dr[Column]);
        }

        public override Image GetFoto(string column)
        {
            // Returns null for DBNull and for bytes that cannot be decoded as an image. The cast
            // to byte[] is outside the try, so a non-binary column throws.
            if (m_dr[column] != DBNull.Value)
            {
                byte[] MyData = (byte[])m_dr[column];
                try
                {
                    // The stream is left open, which Image.FromStream needs for as long as the
                    // image is used.
                    MemoryStream ms = new MemoryStream(MyData);
                    return Image.FromStream(ms);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Determines if the SQL Query/Statement returned any rows.
        /// </summary>
        public override bool HasRows
        {
            get
            {
                // Reports whether the query returned any rows at all, whatever the read position.
                // It is false when no reader exists, for example after an error.
                return (m_dr != null) && m_dr.HasRows;
            }
        }

        /// <summary>
        /// se mueve a la siguiente fila y retorna true si alcanzo un registro.
        /// </summary>
        public override bool Read()
        {
            // Returns false both at the end of the rows and when no reader exists.
            if (m_dr != null)
                return m_dr.Read();
            return false;
        }

        /// <summary>
        /// Clears the reader.
        /// </summary>
        public override void CloseReader()
        {
            // In the non-transactional case the reader was opened with CloseConnection, so closing
            // it also closes the shared connection. The transaction connection stays open.
            if (m_dr != null)
            {
                m_dr.Close();
                m_dr.Dispose();
                m_dr = null;
            }

            // Setting both fields to null makes repeated calls do nothing.
            if (command != null)
            {
                command.Dispose();
                command = null;
            }
        }

        public override void Query(string query, bool useTransaction)
        {
            // Replaces every [c] in the statement with the instance's m_companyId before running
            // it.
            query = query.Replace("[c]", m_companyId);
            // Releases any earlier reader and command before a new one is created.
            CloseReader();
            try
            {
                if (!useTransaction)
                {
                    // Creates a new shared connection on each non-transactional query; it is
                    // closed when the reader closes.
                    cnn = new OleDbConnection(ConnectionString);
                    command = new OleDbCommand(query, cnn);
                    cnn.Open();
                    m_dr = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                }
                else
                {
                    // Reuses the instance's open transaction or starts one, so reads can see
                    // changes not yet committed in that transaction.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new OleDbConnection(ConnectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction();
                    }
                    command = new OleDbCommand(query, transactionCnn, transaction);
                    m_dr = command.ExecuteReader();
                }
                // Cleared only on success, so HasErrors always reflects the latest Query.
                HasErrors = false;
            }
            catch (OleDbException oleDbE)
            {
                // Only the non-transactional path closes its connection on failure. The
                // transaction stays open so the caller can still roll it back.
                if (!useTransaction)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                Err.Code = oleDbE.Errors[0].SQLState;
                Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, oleDbE.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException e)
            {
                if (!useTransaction)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, e.Message, '\r');
                HasErrors = true;
            }
        }

        public override string GetFieldName(int i)
        {
            // Assumes a reader exists; after a failed Query m_dr is null and this throws.
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            get { return m_dr.FieldCount; }
        }
        #endregion

        #region Transactional Methods
        /// <summary>
        /// Closes the Connection.
        /// </summary>
        public override void CloseTransaction()
        {
            // Does nothing when no transaction exists. After it runs, the next transactional call
            // opens a fresh connection.
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
                transactionCnn.Close();
                transactionCnn.Dispose();
                transactionCnn = null;
                if (command != null)
                    command.Dispose();
                command = null;
            }
        }

        /// <summary>
        /// Deshace los cambios realizados en la base de datos.
        /// </summary>
        /// <returns>True si no se produjo ningún error al deshacer los cambios.</returns>
        public override bool RollbackTransaction()
        {
            try
            {
                // Also returns true when no transaction is open, since there is nothing to undo.
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException oie)
            {
                // Records only the message and returns false.
                IDB.Err.Description = oie.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException ae)
            {
                IDB.Err.Description = ae.Message;
                transaction.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Guarda los cambios realizados en la base de datos.
        /// </summary>
        /// <returns>True si no se produjo ningún error al guardar los cambios.</returns>
        public override bool CommitTransaction()
        {
            try
            {
                // Checks only for a transaction object, unlike Rollback, which also requires an
                // open connection.
                if (transaction != null)
                {
                    transaction.Commit();
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException oie)
            {
                IDB.Err.Description = oie.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException ae)
            {
                IDB.Err.Description = ae.Message;
                transaction.Dispose();
                return false;
            }
        }

        private bool IsTransactionOpen()
        {
            // Besides checking, this starts a transaction when the connection is open but none
            // exists yet, for example after a connection is assigned through
            // TransactionalConnection.
            if (transactionCnn != null && transactionCnn.State == System.Data.ConnectionState.Open)
            {
                if (transaction == null)
                    transaction = transactionCnn.BeginTransaction();
                return true;
            }
            return false;
        }

        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            // Changes the caller's values array in place, as Save does.
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");
            // TransactionalNonQuery replaces [c] again over the whole statement, so a [c] inside a
            // value is also replaced.
            string query = string.Format("INSERT INTO {0}\r\n([{1}]) VALUES ('{2}')", 
                table.Replace("[c]", m_companyId), string.Join("],[", columns), string.Join("', '", values));
            return TransactionalNonQuery(query);
        }

        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] temp = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
                temp[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            // An empty key updates every row; otherwise the key is raw WHERE text.
            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", m_companyId), string.Join(", ", temp));
            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", m_companyId), string.Join(", ", temp), key);
            return TransactionalNonQuery(query);
        }

        public override bool TransactionalNonQuery(string query)
        {
            // Every statement on this instance runs in the same transaction until commit or
            // rollback.
            query = query.Replace("[c]", m_companyId);
            try
            {
                // Checks if the transaction is open
                if (!IsTransactionOpen())
                {
                    transactionCnn = new OleDbConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                }
                command = new OleDbCommand(query, transactionCnn, transaction);
                // Assigns the same text the constructor already set.
                command.CommandText = query;
                command.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException oleDbE)
            {
                Err.Code = oleDbE.Errors[0].SQLState;
                Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, oleDbE.Message, '\r');
            }
            catch (InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, e.Message, '\r');
            }
            // A failure leaves the transaction open and returns false, so the caller decides
            // whether to roll back.
            return false;
        }

        public override long TransactionScalar(string query)
        {
            // Uses the same rules as Scalar: -1 on failure, 0 for DBNull or no row.
            long scalarResult = -1;
            query = query.Replace("[c]", m_companyId);
            try
            {
                // Checks if the transaction is open
                if (!IsTransactionOpen())
                {
                    transactionCnn = new OleDbConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                }
                command = new OleDbCommand(query, transactionCnn, transaction);
                command.CommandText = query;
                object scalar = command.ExecuteScalar();
                if (scalar == DBNull.Value)
                    scalarResult = 0;
                else
                    scalarResult = Convert.ToInt64(scalar);
            }
            catch (OleDbException oleDbE)
            {
                // The code is the HRESULT as text, as in Scalar.
                Err.Code = oleDbE.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, oleDbE.Message, '\r');
            }
            catch (InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + e.Message;
            }
            return scalarResult;
        }

        public override bool TransactionDelete(string table)
        {
            // Runs without a condition inside the transaction, so it removes every row.
            string query = "DELETE FROM " + table.Replace("[c]", m_companyId);
            return TransactionalNonQuery(query);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            // The condition is appended after WHERE exactly as given.
            string query = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;
            return TransactionalNonQuery(query);
        }

        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            // Checks if the transaction is open
            if (!IsTransactionOpen())
            {
                transactionCnn = new OleDbConnection(ConnectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction();
            }
            command = new OleDbCommand();
            command.Connection = transactionCnn;
            command.Transaction = transaction;

            // As in PictureBoxToBD, the condition must bring its own WHERE keyword.
            string cmdText = "UPDATE " + table + " SET " + field + "=? " + condition;
            MemoryStream ms = new MemoryStream();

            command.CommandText = cmdText;
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] ImageBytes = new byte[ms.Length];

            ms.Position = 0;

            ms.Read(ImageBytes, 0, (int)ms.Length);

            command.Parameters.Add("@Imagen", System.Data.OleDb.OleDbType.Binary, (int)ms.Length);

            command.Parameters["@Imagen"].Value = ImageBytes;

            // Only OleDbException is caught; any other failure propagates, and the transaction
            // stays open in every failure case.
            try
            {
                command.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException e)
            {   
                IDB.Err.Description = e.Message;
                return false;
            }
        }

        // Props
        public override IDbConnection TransactionalConnection { set { transactionCnn = (OleDbConnection) value; } get { return transactionCnn; } }
        #endregion
    }
}
