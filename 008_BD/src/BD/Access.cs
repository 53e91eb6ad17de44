/*
 * Wraps OLE DB access to a Jet database behind the IDB base class. Static helpers build the
 * connection string, run one-off statements and scalars, insert, update and delete rows, step
 * between records and compact the database file, while instance members hold a data reader and an
 * optional transaction. ObtainConnectionString stores the string in a static field and each
 * connection the class opens is built from it, so it must be called first. Static statement
 * helpers share one static connection opened on demand; instance queries use either a connection
 * tied to the reader or a per-instance transactional connection kept open until commit, rollback
 * or CloseTransaction. Most failures are caught and recorded in Err.Code and Err.Description
 * instead of thrown.
 */
using System;
using Utils;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;

namespace BD
{
    public class Access : IDB
    {
        #region Atributos

        /// <summary>
        /// Shared by every instance and static method; empty until one of the
        /// ObtainConnectionString overloads runs.
        /// </summary>
        private static string ConnectionString = String.Empty;
        /// <summary>
        /// Static connection shared by NonQuery, PictureBoxToBD and CloseConnection, opened lazily
        /// when IsOpen reports it is not open.
        /// </summary>
        private static OleDbConnection cnn;
        /// <summary>
        /// Per-instance connection that carries the open transaction across Query,
        /// TransactionalNonQuery, TransactionScalar and the other transactional calls until
        /// CommitTransaction, RollbackTransaction or CloseTransaction.
        /// </summary>
        private OleDbConnection transactionCnn;
        private OleDbTransaction transaction;
        /// <summary>
        /// The latest command created by Query or a transactional call; CloseReader and
        /// CloseTransaction dispose it.
        /// </summary>
        private OleDbCommand command;

        #endregion

        #region Funciones Generales

        public Access()
        {
        }

        public Access(string SQLQuery)
        {
            Query(SQLQuery);
        }

        /// <summary>
        /// True only when the shared static connection exists and reports Open; a closed or broken
        /// connection counts as not open and is replaced on next use.
        /// </summary>
        public static bool IsOpen()
        {
            if (cnn != null && cnn.State == ConnectionState.Open)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Takes the data source from ConnectionSettings.ServerAddress and always adds the User Id
        /// and Password pair.
        /// </summary>
        public static void ObtainConnectionString(String user, String password, String database )
        {
            string serverAddress = ConnectionSettings.ServerAddress;
            ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id={1};Password={2};", serverAddress, user, password);
        }

        /// <summary>
        /// An AuthentificationType of 0 appends the credentials; any other value leaves only the
        /// provider and data source.
        /// </summary>
        public static void ObtainConnectionString(String user, String password, String database, int  AuthentificationType, String ServerAddress)
        {
            ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", ServerAddress);
            if( AuthentificationType == 0 )
            {
                ConnectionString += String.Format("User Id={0};Password={1};", user, password );
            }
        }

        /// <summary>
        /// Builds the same string as the five-argument ObtainConnectionString but returns it
        /// without touching the static ConnectionString.
        /// </summary>
        public static string ReturnConnectionString(String user, String password, String database, int authentificationType, String serverAddress)
        {
            string ConnectionString = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};", serverAddress);
            if (authentificationType == 0)
            {
                ConnectionString += String.Format("User Id={0};Password={1};", user, password);
            }

            return ConnectionString;
        }

        /// <summary>
        /// Runs one statement on the shared connection and closes that connection afterwards, so
        /// every call pays an open; returns false after recording the error when the statement or
        /// the open fails.
        /// </summary>
        public static bool NonQuery(string Query)
        {
            try
            {
                if (!IsOpen())
                {
                    cnn = new OleDbConnection(ConnectionString);
                    cnn.Open();
                }

                OleDbCommand com = new OleDbCommand(Query, cnn);
                com.ExecuteNonQuery();
                com.Dispose();
                
                CloseConnection();
                return true;
            }
            catch (OleDbException ex)
            {
                CloseConnection();
                // The code is the SQLSTATE of the first provider error; the {2} slot inserts a
                // carriage return, giving "Query: \r<sql>\r\nAccess Error: \r<message>".
                Err.Code = ex.Errors[0].SQLState;
                Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", Query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                CloseConnection();
                // InvalidOperationException covers cases such as an empty or unusable connection
                // string, which carry no SQLSTATE, hence the "-1" code.
                Err.Code = "-1";
                Err.Description = ex.Message;
            }

            return false;

        }

        /// <summary>
        /// Opens and closes a separate local connection, leaving the shared static one alone; any
        /// exception type is caught here, not just provider errors.
        /// </summary>
        public static bool TestConnection()
        {
            try
            {
                OleDbConnection cnn = new OleDbConnection(ConnectionString);
                cnn.Open();
                cnn.Close();
                return true;
            }
            catch (OleDbException ex)
            {
                Err.Code = ex.Errors[0].SQLState;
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
        /// Returns the first column of the first row as a long, 0 when that value is DBNull, and -1
        /// when the query fails. A query with no rows yields null, which Convert.ToInt64 also turns
        /// into 0.
        /// </summary>
        public static long Scalar(string Query)
        {
            long result = -1;

            using (OleDbConnection cnn = new OleDbConnection(ConnectionString))
            {
                try
                {
                    cnn.Open();
                    OleDbCommand com = new OleDbCommand(Query, cnn);
                    Object scalarobj = com.ExecuteScalar();
                    if (scalarobj == DBNull.Value)
                        result = 0;
                    else
                        result = Convert.ToInt64(scalarobj);
                    cnn.Close();
                    cnn.Dispose();
                }
                catch (OleDbException ex)
                {
                    // Unlike NonQuery, the code recorded here is the exception's HRESULT, not the
                    // SQLSTATE.
                    Err.Code = ex.ErrorCode.ToString();
                    Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", Query, ex.Message, '\r');
                }
                catch (InvalidOperationException ex)
                {
                    Err.Code = "-1";
                    Err.Description = Query + '\r' + ex.Message;
                }

                return result;
            }
        }

        /// <summary>
        /// Every value is written as a quoted text literal, and quotes are doubled in the caller's
        /// own array. Example: columns {"A","B"} and values {"x","O'Neil"} on table T give INSERT
        /// INTO T ([A],[B]) VALUES ('x', 'O''Neil').
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");


            string query = String.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table, String.Join("],[", columns), String.Join("', '", values));

            return Access.NonQuery(query);
        }

        /// <summary>
        /// Builds one "[col] = 'value'" pair per column, so values must have at least as many
        /// entries as columns; here the caller's array is left unchanged.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;

            string[] def = new string[columns.Length];

            for (int i = 0; i < columns.Length; i++)
                def[i] = String.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            
            // An empty key produces an UPDATE with no WHERE clause, changing every row of the
            // table; a non-empty key is inserted verbatim as the condition.
            if (key == String.Empty)
            {                
                query = String.Format("UPDATE {0} SET {1}", table, String.Join(", ", def));
            }
            else
            {
                query = String.Format("UPDATE {0} SET {1} WHERE {2}", table, String.Join(", ", def), key);
            }
            return Access.NonQuery(query);

        }

        /// <summary>
        /// Without a condition every row of the table is removed.
        /// </summary>
        public static bool Delete(string table)
        {
            string query = "DELETE FROM " + table;
            return Access.NonQuery(query);
        }

        public static bool Delete(string table, string condition)
        {
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return Access.NonQuery(query);
        }

        /// <summary>
        /// A null value stays null and String.Format then renders it as nothing between the quotes.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Values that parse as invariant-culture decimals are emitted bare, others as escaped
        /// quoted text. Example: "1e3" becomes 1000, while "12,5" fails to parse (thousands
        /// separators are not allowed) and becomes '12,5'.
        /// </summary>
        private static string NumericValue(string value)
        {
            decimal number;
            if (Decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "'" + EscapeValue(value) + "'";
        }

        public static IDB Previous(string table, string id)
        {
            return Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Reads the row whose id is just below idValue; the id is compared as quoted text. If no
        /// such row exists and no error occurred, it wraps to the row with the highest id, so
        /// stepping back from the first record lands on the last. The returned instance holds an
        /// open reader the caller must Read and later close.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue)
        {
            string query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC", table, idField, EscapeValue(idValue));
            Access PrevDB = new Access(query);

            if (!PrevDB.HasRows && !PrevDB.HasErrors)
            {
                // The first reader must be released before Query reuses the same instance for the
                // wrap-around query.
                PrevDB.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} DESC", table, idField);
                PrevDB.Query(query);
            }

            return PrevDB;
        }

        /// <summary>
        /// Same stepping as the three-argument overload but restricted to rows where constantKey
        /// equals constantValue, and the wrap-around stays inside that group.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC", table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Access PrevDB = new Access(query);

            if (!PrevDB.HasRows && !PrevDB.HasErrors)
            {
                PrevDB.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC", table, constantKey, EscapeValue(constantValue), idField);
                PrevDB.Query(query);
            }

            return PrevDB;
        }

        /// <summary>
        /// Compares the id numerically through NumericValue and limits rows to the given Tipo;
        /// wraps to the highest id of that Tipo when nothing lies below.
        /// </summary>
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            string query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} < {2} AND Tipo = '{3}' ORDER BY {1} DESC", table, idField, NumericValue(idValue), EscapeValue(idType));
            Access PrevDB = new Access(query);

            if (!PrevDB.HasRows && !PrevDB.HasErrors)
            {
                PrevDB.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC", table, EscapeValue(idType), idField);
                PrevDB.Query(query);
            }

            return PrevDB;
        }

        public static IDB Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: takes the next id above idValue by text comparison, wrapping to the
        /// lowest id when the current one is the last.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue)
        {
            string query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC", table, idField, EscapeValue(idValue));
            Access NextDB = new Access(query);

            if (!NextDB.HasRows && !NextDB.HasErrors)
            {
                NextDB.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} ASC", table, idField);
                NextDB.Query(query);
            }

            return NextDB;
        }

        /// <summary>
        /// Next within the group where constantKey equals constantValue, wrapping to the group's
        /// first row.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC", 
                table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            Access NextDB = new Access(query);

            if (!NextDB.HasRows && !NextDB.HasErrors)
            {
                NextDB.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC", 
                    table, constantKey, EscapeValue(constantValue), idField);
                NextDB.Query(query);
            }

            return NextDB;
        }

        /// <summary>
        /// Numeric counterpart of Next restricted to one Tipo, wrapping to that Tipo's lowest id.
        /// </summary>
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            string query = String.Format("SELECT TOP 1 * FROM {0} WHERE {1} > {2} AND Tipo = '{3}' ORDER BY {1} ASC", table, idField, NumericValue(idValue), EscapeValue(idType));
            Access NextDB = new Access(query);

            if (!NextDB.HasRows && !NextDB.HasErrors)
            {
                NextDB.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC", table, EscapeValue(idType), idField);
                NextDB.Query(query);
            }

            return NextDB;
        }

        #endregion

        #region Operaciones con Imagenes

        public static bool PictureBoxToBD(System.Drawing.Image image, string table, string field, string condition)
        {
                if (!IsOpen())
                {
                    cnn = new OleDbConnection(ConnectionString);
                    cnn.Open();
                }           
            string sql = "UPDATE " + table + " SET " + field + "=? " + condition;

            OleDbCommand com = new OleDbCommand(sql, cnn);

            MemoryStream MS = new MemoryStream();
            image.Save(MS, ImageFormat.Jpeg);
            byte[] PictureBytes = new byte[MS.Length];
            MS.Position = 0;
            // Rewinding to position 0 is needed because Image.Save leaves the stream at its end,
            // and reading from there would copy no bytes.
            MS.Read(PictureBytes, 0, (int)MS.Length);
            com.Parameters.Add("@Imagen", OleDbType.Binary, (int)MS.Length);
            com.Parameters["@Imagen"].Value = PictureBytes;

            try
            {
                com.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException oleEx)
            {
                Err.Description = oleEx.Message;
                return false;
            }

        }

        #endregion

        #region Otras funciones

        /// <summary>
        /// Closes and disposes only when open; the field keeps the disposed object, which IsOpen
        /// then reports as not open so the next caller creates a new one.
        /// </summary>
        public static void CloseConnection()
        {
            if (IsOpen())
            {
                cnn.Close();
                cnn.Dispose();
            }
        }

        /// <summary>
        /// Compacts the database through the late-bound JRO JetEngine COM object into TempDB.mdb
        /// under the application folder, then deletes the file at ConnectionSettings.ServerAddress
        /// and moves the compacted copy in its place. The source comes from ConnectionString while
        /// the deleted file comes from ServerAddress, so both must name the same file. Any failure
        /// returns false with the message recorded.
        /// </summary>
        public static bool CompactDataBase()
        {
            try
            {
                String TempFile = IniFiles.AppPath + "TempDB.mdb";
                String Database = ConnectionSettings.ServerAddress;

                object jo = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
                object[] args = new object[] { ConnectionString, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + TempFile + ";Jet OLEDB:Engine Type=5" };

                jo.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, jo, args);

                // Deletion happens only after CompactDatabase returns, so a failed compaction
                // leaves the original file untouched.
                System.IO.File.Delete(Database);
                System.IO.File.Move(TempFile, Database);

                Marshal.ReleaseComObject(jo);
                jo = null;

                return true;
            }
            catch (Exception ex)
            {
                Err.Description = ex.Message;
                return false;
            }
        }

        #endregion

        #region Query Row Management Functions

        /// <summary>
        /// Without a default, a DBNull column returns an empty string, not null.
        /// </summary>
        public override Object GetData(string Column)
        {
            return GetData(Column, String.Empty);
        }

        public override Object GetData(string Column, Object Default)
        {
            // m_dr is the reader opened by Query; these accessors expect Read to have returned
            // true first.
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return m_dr[Column];
        }

        public override String GetString(string Column)
        {
            return GetString(Column, String.Empty);
        }

        public override String GetString(string Column, String Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            // The cast requires a text column; the value is trimmed of surrounding whitespace.
            return ((String)m_dr[Column]).Trim();
        }

        public override int GetInt(string Column)
        {
            return GetInt(Column, 0);
        }

        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToInt32(m_dr[Column]);
        }

        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        /// <summary>
        /// The default is an int widened to long, so defaults beyond the int range cannot be passed
        /// here.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            return Convert.ToInt64(m_dr[Column]);
        }

        public override Decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, 0);
        }

        public override Decimal GetDecimal(string Column, Decimal Default)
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

        /// <summary>
        /// Returns null both for a DBNull column and for bytes that do not decode as an image.
        /// </summary>
        public override Image GetFoto(string column)
        {
            if (m_dr[column] != DBNull.Value)
            {
                byte[] ImageInBytes = (byte[])m_dr[column];

                try
                {
                    // The stream is not disposed because an Image created by FromStream needs its
                    // stream to stay open for the image's lifetime.
                    MemoryStream M = new MemoryStream(ImageInBytes);
                    return Image.FromStream(M);
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        public override bool HasRows
        {
            get
            {
                // A failed or closed query leaves m_dr null, which reads as no rows rather than
                // throwing.
                return m_dr == null ? false : m_dr.HasRows;
            }
        }

        public override bool Read()
        {
            if (m_dr == null)
                return false;

            return m_dr.Read();
        }

        /// <summary>
        /// In non-transactional mode the reader was opened with CloseConnection, so closing it also
        /// closes its private connection; the transactional connection stays open.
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

        #endregion

        #region Transactional Functions

        /// <summary>
        /// Replaces "[c]" with IDB.m_companyId, releases any earlier reader, then opens a new one.
        /// Without a transaction it uses a fresh connection bound to the reader; with one it reuses
        /// or starts the instance transaction. HasErrors reports the outcome and Err holds the
        /// details.
        /// </summary>
        public override void Query(string query, bool useTransaction)
        {
            //If query uses wildcard [c] replace it with current companyId 
            query = query.Replace("[c]", IDB.m_companyId);

            CloseReader();
            OleDbConnection readerCnn = null;
            try
            {
                if (!useTransaction)
                {
                    readerCnn = new OleDbConnection(ConnectionString);
                    command = new OleDbCommand(query, readerCnn);
                    readerCnn.Open();

                    m_dr = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                else
                {
                    // IsTransactionOpen also starts a transaction when the connection is open but
                    // none exists yet.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new OleDbConnection(ConnectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction();
                    }

                    command = new OleDbCommand(query, transactionCnn, transaction);
                    m_dr = command.ExecuteReader();
                }

                HasErrors = false;
            }
            catch (OleDbException ex) //Error con SQL.
            {
                // Only the private reader connection is closed on failure; an open transactional
                // connection is kept so the caller can still roll back.
                if (readerCnn != null)
                {
                    readerCnn.Close();
                    readerCnn.Dispose();
                }
                Err.Code = ex.Errors[0].SQLState;
                Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ex) //Error con la conexion.
            {
                if (readerCnn != null)
                {
                    readerCnn.Close();
                    readerCnn.Dispose();
                }
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
        }

        /// <summary>
        /// Valid only while a reader is open; with m_dr null this and FieldCount throw.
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
        /// Does nothing when no transaction exists, so a connection set through
        /// TransactionalConnection without a transaction stays open. Disposing without Commit
        /// discards uncommitted work.
        /// </summary>
        public override void CloseTransaction()
        {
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
        /// Returns true also when nothing was open. Because IsTransactionOpen begins a transaction
        /// on an open connection lacking one, such a connection gets a transaction that is rolled
        /// back at once.
        /// </summary>
        public override bool RollbackTransaction()
        {
            try
            {
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException exe)
            {
                Err.Description = exe.Message;
                // On failure the transaction is disposed but the field and connection are kept, so
                // CloseTransaction is still needed to release the connection.
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException ex)
            {
                Err.Description = ex.Message;
                transaction.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Checks the transaction field directly instead of IsTransactionOpen, so no new
        /// transaction is started just to commit it.
        /// </summary>
        public override bool CommitTransaction()
        {
            try
            {
                if (transaction != null)
                {
                    transaction.Commit();
                    CloseTransaction();
                }
                return true;
            }
            catch (InvalidOperationException exe)
            {
                Err.Description = exe.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException ex)
            {
                Err.Description = ex.Message;
                transaction.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Has a side effect: an open connection without a transaction gets one begun here, which
        /// lets a connection injected through TransactionalConnection join the transactional calls.
        /// </summary>
        private bool IsTransactionOpen()
        {
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
            {
                if (transaction == null)
                    transaction = transactionCnn.BeginTransaction();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only the table name is rewritten here, but TransactionalNonQuery replaces "[c]" across
        /// the whole statement, so a column named c (wrapped as [c]) or a value containing "[c]" is
        /// rewritten too. Values are escaped in the caller's array.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");

            //Replace wildcard [c] with current company Id
            table = table.Replace("[c]", IDB.m_companyId);

            string query = String.Format("INSERT INTO {0}\r\n([{1}]) VALUES ('{2}')", table, String.Join("],[", columns), String.Join("', '", values));

            return TransactionalNonQuery(query);
        }

        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;

            string[] def = new string[columns.Length];

            for (int i = 0; i < columns.Length; i++)
                def[i] = String.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));

            // An empty key updates every row of the table inside the transaction.
            if (key == String.Empty)
            {
                query = String.Format("UPDATE {0} SET {1}", table.Replace("[c]", IDB.m_companyId), String.Join(", ", def));
            }
            else
            {
                query = String.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", IDB.m_companyId), String.Join(", ", def), key);
            }
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Runs the statement inside the instance transaction, starting one if needed; nothing is
        /// committed until CommitTransaction, and a false result leaves the transaction open for
        /// the caller to roll back.
        /// </summary>
        public override bool TransactionalNonQuery(string query)
        {
            query = query.Replace("[c]", IDB.m_companyId);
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
                command.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException ex)
            {
                Err.Code = ex.Errors[0].SQLState;
                Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, ex.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Same result rules as Scalar: the first value as a long, 0 for DBNull or no row, -1 on
        /// failure, evaluated inside the open transaction.
        /// </summary>
        public override long TransactionScalar(string query)
        {
            long result = -1;
            query = query.Replace("[c]", IDB.m_companyId);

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
                Object scalarobj = command.ExecuteScalar();
                if (scalarobj == DBNull.Value)
                    result = 0;
                else
                    result = Convert.ToInt64(scalarobj);
            }
            catch (OleDbException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nAccess Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Deletes every row of the table within the transaction; the three-argument overload adds
        /// the condition after WHERE.
        /// </summary>
        public override bool TransactionDelete(string table)
        {
            string query = "DELETE FROM " + table.Replace("[c]", IDB.m_companyId);
            return TransactionalNonQuery(query);
        }

        public override bool TransactionDelete(string table, string condition)
        {
            string query = "DELETE FROM " + table.Replace("[c]", IDB.m_companyId) + " WHERE " + condition;
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Transactional version of PictureBoxToBD; the table name here is used as given, without
        /// the "[c]" replacement, and the condition must supply its own WHERE.
        /// </summary>
        public override bool TransactionalPictureBoxToBD(System.Drawing.Image image, string table, string field, string condition)
        {
            if (!IsTransactionOpen())
            {
                transactionCnn = new OleDbConnection(ConnectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction();
            }

            command = new OleDbCommand();
            command.Connection = transactionCnn;
            command.Transaction = transaction;

            string sql = "UPDATE " + table + " SET " + field + "=? " + condition;

            MemoryStream MS = new MemoryStream();

            command.CommandText = sql;
            image.Save(MS, ImageFormat.Jpeg);
            byte[] PictureBytes = new byte[MS.Length];
            MS.Position = 0;
            MS.Read(PictureBytes, 0, (int)MS.Length);
            command.Parameters.Add("@Imagen", OleDbType.Binary, (int)MS.Length);
            command.Parameters["@Imagen"].Value = PictureBytes;

            try
            {
                command.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException oleEx)
            {
                Err.Description = oleEx.Message;
                return false;
            }
        }

        /// <summary>
        /// The setter swaps only the connection, leaving the transaction field untouched; an open
        /// connection set here gets a transaction from IsTransactionOpen on the next transactional
        /// call.
        /// </summary>
        public override System.Data.IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                transactionCnn = (OleDbConnection)value;
            }
            
        }

        #endregion
    }
}
