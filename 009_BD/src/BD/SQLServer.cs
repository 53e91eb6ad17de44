/*
 * Runs SQL Server commands and queries through ADO.NET and records failures in Err.Code and
 * Err.Description instead of throwing them. Static members share one connection string and one
 * static connection. Each static helper opens that connection if it is not open, runs its command
 * and closes it again. Instances hold a data reader filled by Query and read row by row through
 * the typed getters after Read. The transactional members share one connection and transaction per
 * instance; the first transactional call begins them, and CommitTransaction or RollbackTransaction
 * ends them. A connection string must be set through ObtainConnectionString or ConnectionString
 * before any database call.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace BD
{
	public class SQLServer : IDB
	{
		public SQLServer()
		{			
		}

		/// <summary>
		/// Runs the query during construction, so callers such as Previous and Next can test
		/// HasRows and HasErrors on the new object straight away.
		/// </summary>
		public SQLServer (string query)
		{
			this.Query(query);
		}

		#region Static Members
		/// <summary>
		/// Shared by every instance and every static helper; it stays empty until
		/// ObtainConnectionString or the ConnectionString setter assigns it.
		/// </summary>
		private static string connectionString = string.Empty;

		/// <summary>
		/// Connection reused by the static helpers. Each helper reopens it when IsOpen is false and
		/// closes it through CloseConnection, so it does not stay open between calls.
		/// </summary>
		private static SqlConnection cnn;
		/// <summary>
		/// Per-instance connection and transaction, created lazily by the first transactional call
		/// and closed by CloseTransaction.
		/// </summary>
		private SqlConnection transactionCnn = null;
		private SqlTransaction transaction = null;

		/// <summary>
		/// A connection that is null, closed or broken counts as not open, so callers build a fresh
		/// SqlConnection rather than reuse it.
		/// </summary>
		private static bool IsOpen()
		{
			if (cnn != null && cnn.State == ConnectionState.Open)
				return true;
			else
				return false;
		}

        /// <summary>
        /// Server address and authentication mode come from ConnectionSettings. For user "u",
        /// password "p", database "D" and server "S" without a trusted connection, the stored
        /// string is "Data Source=S;Database=D;User ID=u;Password=p;Trusted_Connection=No;".
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database)
        {
            string ConnectionString = string.Empty;
            string Location = ConnectionSettings.ServerAddress;
            ConnectionString = string.Format("Data Source={0};Database=" + database + ";User ID={1};Password={2};", Location, user, password);
            AuthentificationSystem AuthentificationType = ConnectionSettings.AuthentificationSystem;
            if (AuthentificationType == AuthentificationSystem.TrustedConnection)
            {
                ConnectionString += "Trusted_Connection=Yes;";
            }
            else
            {
                ConnectionString += "Trusted_Connection=No;";
            }            

            connectionString = ConnectionString;
        }

        /// <summary>
        /// Any nonzero AuthentificationType gives Trusted_Connection=Yes and zero gives No. The
        /// server address is taken from the argument instead of ConnectionSettings, and the result
        /// replaces the shared connection string.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress)
        {
            string ConnectionString = string.Empty;
            bool bAuthentificationType = false;
            if (AuthentificationType != 0)
            {
                bAuthentificationType = true;
            }

            ConnectionString = string.Format("Data Source={0};Database=" + database + ";User ID={1};Password={2};", ServerAddress, user, password);

            if (bAuthentificationType)
            {
                ConnectionString += "Trusted_Connection=Yes;";
            }
            else
            {
                ConnectionString += "Trusted_Connection=No;";
            }
            connectionString = ConnectionString;
        }

        /// <summary>
        /// Builds the same string as the overload above but only returns it, so a caller can get a
        /// string for another database without changing the one the static helpers use.
        /// </summary>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            string ConnectionString = string.Empty;
            bool bAuthentificationType = false;
            if (authentificationType != 0)
            {
                bAuthentificationType = true;
            }

            ConnectionString = string.Format("Data Source={0};Database={1};User ID={2};Password={3};", serverAddress, database, user, password);

            if (bAuthentificationType)
            {
                ConnectionString += "Trusted_Connection=Yes;";
            }
            else
            {
                ConnectionString += "Trusted_Connection=No;";
            }
            return ConnectionString;
        }


		/// <summary>
		/// Returns true when the statement ran. A SqlException stores its first error number as
		/// Err.Code, and an InvalidOperationException, such as opening with an empty connection
		/// string, stores "-1". Both close the connection and return false; any other exception
		/// type propagates. Opening happens inside the try, so a failed Open is reported the same
		/// way.
		/// </summary>
		public static bool NonQuery(string Query)		
		{
			try 
			{
				if (!IsOpen())
				{
					cnn = new SqlConnection(connectionString);
					cnn.Open();
				}

				using (SqlCommand cmd = new SqlCommand(Query, cnn))
				{
					cmd.ExecuteNonQuery();
					cmd.Dispose();
					// Closing here, before the return, is what releases the shared connection on
					// the success path; the catch blocks close it on the failure paths.
					CloseConnection();
					return true;
				}
			}
			catch(SqlException exc)
			{
				CloseConnection();
				Err.Code = exc.Errors[0].Number.ToString();
				// Argument {2} is a carriage return, so the text reads "Query: \r<query>\r\nSql
				// Server error: \r<message>".
				Err.Description =string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}",Query,exc.Message, '\r');
			}
			catch(InvalidOperationException exc)
			{
				CloseConnection();
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}",Query, exc.Message, '\r');
			}
			return false;
		}

        /// <summary>
        /// Opens and closes a separate local connection with the current connection string and
        /// leaves the shared static connection untouched. Error number 4060 is reported as code
        /// "6", and every other number, 1 included, is kept as its own text.
        /// </summary>
        public static bool TestConnection()
        {
            try
            {
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    cnn.Open();
                    cnn.Close();
                    cnn.Dispose();
                }
                return true;
            }
            catch (SqlException exc)
            {
                Err.Code = exc.Errors[0].Number.ToString();
                if (exc.Errors[0].Number == 1)
                {
                    Err.Code = "1";
                }
                else if (exc.Errors[0].Number == 4060)
                {
                    Err.Code = "6";
                }
                Err.Description = exc.Message;
            }
            catch (Exception exc)
            {
                Err.Code = "-1";
                // The connection string is included with any password masked by HidePassword.
                Err.Description = string.Format("ConnectionString = {0} {2} {1}", HidePassword(connectionString), exc.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Doubling each single quote keeps the value inside one '...' literal, for example O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// A non-empty password is replaced by five asterisks. If the text cannot be parsed as a
        /// connection string, an empty string is returned, so the unparsed text is never echoed.
        /// </summary>
        private static string HidePassword(string value)
        {
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(value);
                if (builder.Password.Length > 0)
                    builder.Password = "*****";
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
			
		/// <summary>
		/// Returns the first column of the first row as a long: -1 when an error is caught, and 0
		/// for DBNull. It also returns 0 when there are no rows, because ExecuteScalar then gives
		/// null and Convert.ToInt64(null) is 0. CloseConnection sits outside the try, so the
		/// connection is closed on every caught path.
		/// </summary>
		public static long Scalar(string Query)
		{
			long returnValue = -1;
			try
			{
				if (!IsOpen())
				{
					cnn = new SqlConnection(connectionString);
					cnn.Open();
				}

				using (SqlCommand cmd = new SqlCommand(Query, cnn))
				{
					object scalar = cmd.ExecuteScalar();
					if (scalar == DBNull.Value)
						returnValue = 0;
					else
						returnValue = Convert.ToInt64(scalar);
					
					cmd.Dispose();
				}				
			}
			catch(SqlException exc)
			{
				Err.Code = exc.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", Query, exc.Message, '\r');
			}
			catch(InvalidOperationException exc)
			{
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", Query, exc.Message, '\r');
			}
			CloseConnection();
			return returnValue;
		}

        /// <summary>
        /// Quotes are doubled in the caller's own array, so values is changed after the call, and a
        /// null entry throws before anything runs. With table T, columns {a,b} and values {1, x'y},
        /// the statement is INSERT INTO T ([a],[b]) VALUES ('1', 'x''y'). Every value is sent as a
        /// string literal.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values)        
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].Replace("'", "''");

            string insert = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table, string.Join("],[", columns), string.Join("', '", values));
            return NonQuery(insert);
        }		

		/// <summary>
		/// Pairs each column with the value at the same index, so values needs at least as many
		/// entries as columns. The caller's array is not changed here. key is raw WHERE text; an
		/// empty key updates every row of the table.
		/// </summary>
		public static bool Save (string table, string[] columns, string[] values, string key)
		{
			string[] fields = new string[columns.Length];
			for (int i = 0; i < columns.Length; i++)
				fields[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));

			string update = null;
			if (key == string.Empty)
				update = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", fields));
			else
				update = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", fields), key);
			
			return NonQuery(update);
		}

		/// <summary>
		/// Without a condition, every row of the table is deleted.
		/// </summary>
		public static bool Delete(string table)
		{
			string delete = "DELETE FROM " + table;
			return NonQuery(delete);
		}

		/// <summary>
		/// condition is appended verbatim after WHERE.
		/// </summary>
		public static bool Delete(string table, string condition)
		{
			string delete = "DELETE FROM " + table + " WHERE " + condition;
			return NonQuery(delete);
		}

		/// <summary>
		/// Navigates by the column named in IDB.DefaultKey.
		/// </summary>
		public static IDB Previous(string table, string id)
		{
			return Previous(table, IDB.DefaultKey, id);
		}

		/// <summary>
		/// Selects the row with the largest key below idValue. If there is none and no error
		/// occurred, the same object wraps around to the row with the largest key; with keys 1, 2,
		/// 3 and idValue 1, it returns 3. The first reader is closed before the second query reuses
		/// the object.
		/// </summary>
		public static IDB Previous(string table, string idField, string idValue)
		{
			string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC", table, idField, EscapeLiteral(idValue));
			SQLServer previous = new SQLServer(query);
			if (!previous.HasRows && !previous.HasErrors)
			{
				previous.CloseReader();
				query = String.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} DESC", table, idField);
				previous.Query(query);
			}
			return previous;
		}

        /// <summary>
        /// Same as above, but only among rows whose constantKey column equals constantValue, and
        /// the wrap-around stays inside that group.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC";
            query = String.Format(query, table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));
            SQLServer previous = new SQLServer(query);
            if (!previous.HasRows && !previous.HasErrors)
            {
                previous.CloseReader();
                query = "SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC";
                query = String.Format(query, table, constantKey, EscapeLiteral(constantValue), idField);
                previous.Query(query);
            }
            return previous;
        }

        /// <summary>
        /// Same navigation, with the group fixed to the Tipo column.
        /// </summary>
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC";
            query = String.Format(query, table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));
            SQLServer previous = new SQLServer(query);
            if (!previous.HasRows && !previous.HasErrors)
            {
                previous.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC", table, EscapeLiteral(idType), idField);
                previous.Query(query);
            }
            return previous;
        }

		public static IDB Next(string table, string id)
		{
            return Next(table, IDB.DefaultKey, id);
		}

		/// <summary>
		/// Mirror of Previous: the smallest key above idValue, wrapping to the smallest key
		/// overall. With keys 1, 2, 3 and idValue 3, it returns 1.
		/// </summary>
		public static IDB Next(string table, string idField, string idValue)
		{
			string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC", table, idField, EscapeLiteral(idValue));
			SQLServer next = new SQLServer(query);
			if (!next.HasRows && !next.HasErrors)
			{
				next.CloseReader();
				query = String.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} ASC", table, idField);
				next.Query(query);
			}			
			return next;
		}

        /// <summary>
        /// Group-limited version: both the search and the wrap-around keep to rows where
        /// constantKey equals constantValue.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC";
            query = String.Format(query, table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));
            SQLServer next = new SQLServer(query);
            if (!next.HasRows && !next.HasErrors)
            {
                next.CloseReader();
                query = "SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC";
                query = String.Format(query, table, constantKey, EscapeLiteral(constantValue), idField);
                next.Query(query);
            }
            return next;
        }

        /// <summary>
        /// Same navigation, with the group fixed to the Tipo column.
        /// </summary>
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            string query = "SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC";
            query = String.Format(query, table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));
            SQLServer next = new SQLServer(query);
            if (!next.HasRows && !next.HasErrors)
            {
                next.CloseReader();
                query = String.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC", table, EscapeLiteral(idType), idField);
                next.Query(query);
            }
            return next;
        }

		/// <summary>
		/// Acts only when the connection is open. The field keeps pointing at the disposed
		/// connection, so IsOpen reports false afterwards and the next helper creates a new one.
		/// </summary>
		public static void CloseConnection()
		{
			if (IsOpen())
			{
				cnn.Close();
				cnn.Dispose();
			}
		}

        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, Byte[] photo)
        {
            if (!IsOpen())
            {
                cnn = new SqlConnection(connectionString);
                cnn.Open();
            }
			bool returnValue;
            // For fields {Name,Photo} and data {x}, the statement is INSERT INTO T
            // ([Name],[Photo]) VALUES ('x',@image).
            string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}',@image)", table, string.Join("],[", fields), string.Join("','", Array.ConvertAll<string, string>(data, EscapeLiteral)));

            SqlCommand command = new SqlCommand(query, cnn);
            command.Parameters.Add("@image", SqlDbType.Binary, photo.Length);
			command.Parameters["@image"].Value = photo;

            // Execute the command and close the connection
            try
            {
                command.ExecuteNonQuery();
                command.Dispose();
				returnValue = true;
            }
			catch (SqlException exc)
			{
				Err.Description = exc.Message;
				returnValue = false;
			}
            CloseConnection();
			return returnValue;
        }

        /// <summary>
        /// condition is appended right after the SET clause, so it must carry its own WHERE
        /// keyword, for example "WHERE Id = 5". An empty condition updates every row.
        /// </summary>
        public static bool ModifyFaceInDB(string table, string field, string condition, Byte[] image)
        {
            if (!IsOpen())
            {
                cnn = new SqlConnection(connectionString);
                cnn.Open();
            }
            bool returnValue;
			string query = "UPDATE " + table + " SET [" + field + "] = @image " + condition;
            SqlCommand command = new SqlCommand(query, cnn);
            command.Parameters.Add("@image", SqlDbType.Binary, image.Length);
			command.Parameters["@image"].Value = image;

            // Execute the command and close the connection
            try
            {
                command .ExecuteNonQuery();
                command.Dispose();
                returnValue = true;
            }
			catch (SqlException exc)
			{
                Err.Description = exc.Message;
                returnValue = false;
            }
            CloseConnection();
            return returnValue;
        }

		/// <summary>
		/// Unlike ModifyFaceInDB, the field name is not bracketed, and the image is re-encoded as
		/// JPEG and sent with SqlDbType.Image.
		/// </summary>
		public static bool PictureBoxToBD(Image image, string table, string field, string condition)
		{
			if (!IsOpen())
			{
				cnn = new SqlConnection(connectionString);
				cnn.Open();
			}
			bool returnValue;
			string query = "UPDATE " + table + " SET " + field + "=@image " + condition;
			SqlCommand command = new SqlCommand(query, cnn);
			MemoryStream ms = new MemoryStream();
			image.Save(ms, ImageFormat.Jpeg);
			byte[] data = new byte[ms.Length];
			// Save leaves the stream positioned at its end, so without rewinding, Read would copy
			// nothing into data.
			ms.Position = 0;
			ms.Read(data, 0, (int) ms.Length);
			command.Parameters.Add("@image", System.Data.SqlDbType.Image, (int) ms.Length);
			command.Parameters["@image"].Value = data;

			// Execute the command and close the connection
			try
			{
				command .ExecuteNonQuery();
				command.Dispose();
				returnValue = true;
			}
			catch (SqlException exc)
			{
				Err.Description = exc.Message;
				returnValue = false;
			}
			CloseConnection();
			return returnValue;
		}
		#endregion

		#region Non Static Members
		/// <summary>
		/// All the getters read the current row, so Read must have returned true first. The
		/// no-default form of GetData falls back to an empty string when the column is DBNull.
		/// </summary>
		public override object GetData(string Column)
		{
			return GetData(Column, string.Empty);
		}

		public override object GetData(string Column, object Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;

			return m_dr[Column];
		}

		public override	string GetString(string Column)
		{
			return GetString(Column, string.Empty);
		}

		/// <summary>
		/// The cast requires a string-typed column. Trimming removes padding, for example "ab   "
		/// becomes "ab".
		/// </summary>
		public override	string GetString(string Column, string Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;

			return ((string) m_dr[Column]).Trim();
		}
	
		public override int GetInt(string Column) 
		{
			return GetInt(Column, 0);
		}

		/// <summary>
		/// Non-null values go through Convert, so any convertible type is accepted; the short form
		/// defaults to 0.
		/// </summary>
		public override int GetInt(string Column, int Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;

			return Convert.ToInt32(m_dr[Column]);
		}

		public override decimal GetDecimal(string Column)
		{
			return GetDecimal(Column, 0);
		}

		/// <summary>
		/// The short form defaults to 0 when the column is DBNull.
		/// </summary>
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

		/// <summary>
		/// The short form defaults to false when the column is DBNull.
		/// </summary>
		public override bool GetBool(string Column, bool Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;
			
			return Convert.ToBoolean(m_dr[Column]);
		}
		/// <summary>
		/// Returns null for DBNull or for bytes that do not decode as an image. The stream is left
		/// undisposed because an Image created by FromStream needs its stream for as long as the
		/// image is used.
		/// </summary>
		public override Image GetFoto(string column)
		{
            if (m_dr[column] != DBNull.Value)
            {
                byte[] data = (Byte[])m_dr[column];
                try
                {
                    MemoryStream stm = new MemoryStream(data);
                    return Image.FromStream(stm);
                }
                catch
                {
                    // The stored data is not a valid image.
                }
            }
            return null;
		}
		
        /// <summary>
        /// Returns false when there is no reader, for example after a failed query, so read loops
        /// simply do not run.
        /// </summary>
        public override bool Read()
        {
            return m_dr != null && m_dr.Read();	
        }

        /// <summary>
        /// Nulling the field makes a second call do nothing. For non-transactional queries, closing
        /// the reader also closes its own connection.
        /// </summary>
        public override void CloseReader()
        {
            if (m_dr != null)
            {
                m_dr.Close();
                m_dr = null;
            }
        }
        #endregion

		#region Transaction Support
        /// <summary>
        /// The "[c]" token is replaced by m_companyId before anything runs. Without a transaction,
        /// each query gets its own connection, which closes when the reader closes. With a
        /// transaction, the reader stays open on the instance's transaction connection. The
        /// connection strings built here do not enable multiple active result sets, so call
        /// CloseReader before the next transactional command.
        /// </summary>
        public override void Query(string query, bool useTransaction)
        {
            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!useTransaction)
                {               
                    SqlConnection cnn = new SqlConnection(connectionString);
                    SqlCommand command = new SqlCommand(query, cnn);
                    cnn.Open();
                    m_dr = command.ExecuteReader(CommandBehavior.CloseConnection);
                    command.Dispose();
                }
                else
                {
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new SqlConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                    SqlCommand command = new SqlCommand(query, transactionCnn, transaction);
                    m_dr = command.ExecuteReader();
                }
                // HasErrors is cleared only on success and set by the two catch blocks. Any other
                // exception propagates and leaves HasErrors unchanged.
                HasErrors = false;
            }
            catch (SqlException exc)
            {
                Err.Code = exc.Errors[0].Number.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exc.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException exc)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exc.Message, '\r');
                HasErrors = true;
            }
        }

		/// <summary>
		/// Acts only when a transaction exists. Disposing an uncommitted SqlTransaction rolls it
		/// back. Once the connection is closed, IsTransactionOpen is false and the next
		/// transactional call begins a new transaction.
		/// </summary>
		public override void CloseTransaction()
		{
			if (transaction != null)
			{
				transaction.Dispose();
				transaction = null;
				transactionCnn.Close();
				transactionCnn.Dispose();
				transaction = null;
			}
		}

		/// <summary>
		/// Returns true even when no transaction was open. On success, both the transaction and its
		/// connection are closed.
		/// </summary>
		public override bool RollbackTransaction()
		{
			try
			{
				if (IsTransactionOpen())
					transaction.Rollback();
				CloseTransaction();
				return true;
			}
			catch (System.InvalidOperationException exc)
			{
				Err.Description = exc.Message;
				transaction.Dispose();
				return false;
			}
			catch (System.ArgumentException exc)
			{
				Err.Description = exc.Message;
				transaction.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Returns true when there was nothing to commit. A successful commit also closes the
		/// transaction connection.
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
			catch (System.InvalidOperationException exc)
			{
				Err.Description = exc.Message;
				transaction.Dispose();
				return false;
			}
			catch (System.ArgumentException exc)
			{
				Err.Description = exc.Message;
				transaction.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Checks only the state of the transaction connection, not the transaction field.
		/// </summary>
		private bool IsTransactionOpen()
		{
			if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Produces the same INSERT as Save, again doubling quotes in the caller's array.
		/// TransactionalNonQuery then replaces "[c]" across the whole statement, so the token is
		/// also replaced inside column names and values.
		/// </summary>
		public override bool TransactionSave(string table, string[] columns, string[] values)
		{
			for (int i = 0; i < values.Length; i++)
				values[i] = values[i].Replace("'", "''");

			string insert = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table.Replace("[c]", m_companyId), string.Join("],[", columns), string.Join("', '", values));
			return TransactionalNonQuery(insert);
		}

		/// <summary>
		/// Produces the same UPDATE as Save; an empty key updates every row of the table.
		/// </summary>
		public override bool TransactionSave (string table, string[] columns, string[] values, string key)
		{
			string[] fields = new string[columns.Length];
			for (int i = 0; i < columns.Length; i++)
				fields[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));

			string update = null;
			if (key == string.Empty)
				update = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", m_companyId), string.Join(", ", fields));
			else
                update = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", m_companyId), string.Join(", ", fields), key);
			
			return TransactionalNonQuery(update);
		}

		public override bool TransactionDelete(string table)
		{
			string delete = "DELETE FROM " + table.Replace("[c]", m_companyId);
			return TransactionalNonQuery(delete);
		}

		public override bool TransactionDelete(string table, string condition)
		{
            string delete = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;
			return TransactionalNonQuery(delete);
		}

		/// <summary>
		/// Begins a transaction named "SqlTransaction" when none is open. Nothing is committed
		/// here, so changes become permanent only through CommitTransaction. A caught failure
		/// leaves the transaction open so the caller can choose to roll back.
		/// </summary>
		public override bool TransactionalNonQuery(string query)
		{
            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new SqlConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted, "SqlTransaction");
                }

                using (SqlCommand cmd = new SqlCommand(query, transactionCnn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    return true;
                }
            }
            catch (SqlException exc)
            {
                Err.Code = exc.Errors[0].Number.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exc.Message, '\r');
            }
            catch (InvalidOperationException exc)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exc.Message, '\r');
            }
            return false;
		}

		/// <summary>
		/// Works like Scalar but inside the instance transaction: -1 on a caught error, 0 for
		/// DBNull or no rows. Err.Code here comes from SqlException.ErrorCode rather than the first
		/// error number, so its values differ from the other methods.
		/// </summary>
		public override long TransactionScalar(string query)
		{
			query = query.Replace("[c]", m_companyId);
			long returnValue = -1;
			try
			{
				if (!IsTransactionOpen())
				{
					transactionCnn = new SqlConnection(connectionString);
					transactionCnn.Open();
					transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
				}
				object scalar;
				using (SqlCommand cmd = new SqlCommand(query, transactionCnn, transaction))
				{
					scalar = cmd.ExecuteScalar();	
					cmd.Dispose();					
				}

				if (scalar == DBNull.Value)
					returnValue = 0;
				else
					returnValue = Convert.ToInt64(scalar);
			}
            catch (SqlException exc)
            {
                Err.Code = exc.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, exc.Message, '\r');
            }
            catch (InvalidOperationException exc)
            {
                Err.Code = "-1";
                Err.Description = query + (char)13 + exc.Message;
            }
			return returnValue;
		}

        /// <summary>
        /// Same JPEG encoding as PictureBoxToBD, but inside the instance transaction. The closing
        /// CloseConnection acts on the static connection, not on transactionCnn, so the transaction
        /// stays open until it is committed or rolled back.
        /// </summary>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            if (!IsTransactionOpen())
            {
                transactionCnn = new SqlConnection(connectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted, "SqlTransaction");
            }
            bool returnValue;
            string query = "UPDATE " + table + " SET " + field + "=@image " + condition;
            SqlCommand command = new SqlCommand(query, transactionCnn, transaction);

            MemoryStream ms = new MemoryStream();
            image.Save(ms, ImageFormat.Jpeg);
            byte[] data = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(data, 0, (int)ms.Length);

            command.Parameters.Add("@image", System.Data.SqlDbType.Image, (int)ms.Length);
            command.Parameters["@image"].Value = data;
            try
            {
                command.ExecuteNonQuery();
                command.Dispose();
                returnValue = true;
            }
            catch (SqlException exc)
            {
                Err.Description = exc.Message;
                returnValue = false;
            }
            CloseConnection();
            return returnValue;
        }
		#endregion

		#region Propertys
		/// <summary>
		/// The setter casts, so assigning anything other than a SqlConnection throws
		/// InvalidCastException.
		/// </summary>
		public override System.Data.IDbConnection TransactionalConnection
		{
			get
			{
				return transactionCnn;
			}
			set
			{
				transactionCnn = (SqlConnection) value;
			}
		}

		/// <summary>
		/// Setting this replaces the connection string for every instance and every static helper.
		/// </summary>
		public static string ConnectionString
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
		/// Takes a zero-based column ordinal and requires a reader to be present.
		/// </summary>
		public override string GetFieldName(int i)
		{
			return m_dr.GetName(i);
		}

		/// <summary>
		/// Returns 0 when there is no reader.
		/// </summary>
		public override int FieldCount
		{
			get
			{
				if (m_dr != null)
					return m_dr.FieldCount;
				return 0;
			}
		}

		/// <summary>
		/// Returns false when there is no reader, so Previous and Next tell an empty result from a
		/// failed one by also checking HasErrors.
		/// </summary>
		public override bool HasRows
		{
			get
			{
				return (m_dr != null && m_dr.HasRows);
			}
		}

		public override long GetLong(string column)
		{
			return GetLong(column,0);
		}

		/// <summary>
		/// The default is an int widened to long; the short form uses 0.
		/// </summary>
		public override long GetLong(string Column, int Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;

			return Convert.ToInt64(m_dr[Column]);
		}
		#endregion
	}
}
