using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;


namespace BD
{
	/// <summary>
	/// SQL Server implementation of the database access layer.
	/// </summary>
	internal class NSSQLServer : TELVORIA
	{
		private string connectionString = string.Empty;
		private SqlConnection transactionCnn;
		private SqlTransaction transaction;


		public NSSQLServer(DbSettings databaseSettings)
		{
			m_dbSettings = databaseSettings;
			m_companyId = databaseSettings.CompanyId;
			ObtainConnectionString(databaseSettings.User, databaseSettings.Password, databaseSettings.Database,
									(int) databaseSettings.DbAuthentificationSystem, databaseSettings.ServerAddress);


		}

		/// <summary>
		/// Creates the database.
		/// </summary>
		/// <param name="databaseName">Name for the new database.</param>
		/// <returns>True on success. False is error.</returns>
		public override bool CreateDatabase(string databaseName)
		{
			return NonQuery("CREATE DATABASE " + databaseName);
		}

		private void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress)
		{
			string connStr = string.Empty;
			bool trustedConnection = false;

			// Any non-zero type selects Windows authentication. With Trusted_Connection=Yes,
			// SqlClient ignores the User ID and Password in the string.
			if (AuthentificationType != 0)
				trustedConnection = true;

			// Pooling lets the per-call open and close in the methods below reuse physical
			// connections that share this exact string.
			connStr = string.Format("Data Source={0};Database=" + database + ";User ID={1};Password={2};Pooling=true;",
				ServerAddress, user, password);

			if (trustedConnection)
				connStr += "Trusted_Connection=Yes;";
			else
				connStr += "Trusted_Connection=No;";

			connectionString = connStr;
		}

		public string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
		{
			string connStr = string.Empty;
			string[] ServerAddressData = serverAddress.Split(',');

			bool trustedConnection = false;

			if (authentificationType != 0)
				trustedConnection = true;


			connStr = string.Format("Data Source={0};Database={1};User ID={2};Password={3};Pooling=true;",
										serverAddress, database, user, password);

			if (trustedConnection)
				connStr += "Trusted_Connection=Yes;";
			else
				connStr += "Trusted_Connection=No;";

			return connStr;
		}

		/// <summary>
		/// Execute a Non Query.
		/// </summary>
		/// <param name="query">The query to be execute.</param>
		/// <returns>True on success else false.</returns>
		public override bool NonQuery(string query)
		{
			bool retval = false;
			SqlConnection cnn = new SqlConnection(connectionString);

			try
			{
				ParseQuery(ref query);
				cnn.Open();
				using (SqlCommand cmd = new SqlCommand(query, cnn))
				{
					cmd.ExecuteNonQuery();
					cmd.Dispose();
				}
				retval = true;
			}
			catch (SqlException ex)
			{
				Err.Code = ex.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, ex.Message, '\r');
			}
			catch (InvalidOperationException exInvOp)
			{
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exInvOp.Message, '\r');
			}
			finally
			{
				cnn.Close();
				cnn.Dispose();
			}

			return retval;
		}

		/// <summary>
		/// Test the connection to Sql Server Server.
		/// </summary>
		/// <returns>True on connection success.</returns>
		public override bool TestConnection()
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
			catch (SqlException ex)
			{
				Err.Code = ex.Errors[0].Number.ToString();
				// SQL Server error numbers 1 and 4060 are translated to the codes "1" and "6";
				// other numbers pass through unchanged.
				if (ex.Errors[0].Number == 1)
				{
					Err.Code = "1";
				}
				else if (ex.Errors[0].Number == 4060)
				{
					Err.Code = "6";
				}
				Err.Description = ex.Message;
			}
			catch (Exception ex)
			{
				Err.Code = "-1";
				Err.Description = string.Format("ConnectionString = {0} {2} {1}", this.connectionString, ex.Message, '\r');
			}

			return false;
		}

		/// <summary>
		/// Executes a Sql command that is excpected to generate a single value.
		/// </summary>
		/// <param name="query">The query to be execute.</param>
		/// <returns>The value, 0 when it is null, -1 on error.</returns>
		public override long Scalar(string query)
		{
			// -1 means error and 0 means NULL, so a stored -1 or 0 cannot be told apart from those
			// cases without Err. ExecuteScalar gives null when there is no row, and
			// Convert.ToInt64 turns that into 0.
			long retVal = -1;
			// creating a connection
			SqlConnection cnn = new SqlConnection(connectionString);

			try
			{
				ParseQuery(ref query);
				cnn.Open();
				using (SqlCommand cmd = new SqlCommand(query, cnn))
				{
					object obj = cmd.ExecuteScalar();
					if (obj == DBNull.Value)
					{
						retVal = 0;
					}
					else
					{
						retVal = Convert.ToInt64(obj);
					}
					cmd.Dispose();
				}

			}
			catch (SqlException ex)
			{
				Err.Code = ex.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, ex.Message, '\r');
			}
			catch (InvalidOperationException exInvOp)
			{
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exInvOp.Message, '\r');
			}
			finally
			{
				cnn.Close();
				cnn.Dispose();
			}

			return retVal;
		}


		/// <summary>
		/// Saves the data in the specific table.
		/// </summary>
		/// <param name="table">Table name to save.</param>
		/// <param name="columns">List of columns.</param>
		/// <param name="values">List of values to save.</param>
		/// <returns>True on success.</returns>
		public override bool Save(string table, string[] columns, string[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				// The caller's array is escaped in place, so passing it again doubles the quotes
				// twice. "O'Neil" becomes "O''Neil" after one pass.
				values[i] = values[i].Replace("'", "''");
			}
			// columns and values pair up by position, and every value goes in as a string literal.
			// Columns {"A","B"} with values {"1","x"} give INSERT INTO T ([A],[B]) VALUES ('1',
			// 'x').
			string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
				table,
				string.Join("],[", columns),
				string.Join("', '", values));
			return NonQuery(query);
		}


		/// <summary>
		/// Saves the data in the specific table if key is specified update else insert.
		/// </summary>
		/// <param name="table">Table name for save or update the data.</param>
		/// <param name="columns">List of columns.</param>
		/// <param name="values">List of values to save or update.</param>
		/// <param name="key">Condition for update.</param>
		/// <returns>True on success.</returns>
		public override bool Save(string table, string[] columns, string[] values, string key)
		{
			string query;
			string[] colVal = new string[columns.Length];
			for (int x = 0; x < columns.Length; x++)
			{
				colVal[x] = string.Format("[{0}] = '{1}'", columns[x], values[x].Replace("'", "''"));
			}
			// An empty key updates every row of the table. key is inserted as raw WHERE text, and
			// values needs at least as many entries as columns.
			if (key == string.Empty)
			{
				query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", colVal));
			}
			else
			{
				query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", colVal), key);
			}
			return NonQuery(query);
		}

		/// <summary>
		/// Delete all records from a table. Use whit precaution!!!. This method can't undo.
		/// </summary>
		/// <param name="table">Table name to Delete.</param>
		/// <returns>True on success delete.</returns>
		public override bool Delete(string table)
		{
			// With no WHERE clause this removes every row.
			string query = "DELETE FROM " + table;
			return NonQuery(query);
		}

		/// <summary>
		/// Delete records from a table. Use whit precaution!!!. This method can't undo.
		/// </summary>
		/// <param name="table">Table name to Delete.</param>
		/// <param name="condition">Condition for delete record(s). Example: "Id = '2'".</param>
		/// <returns>True on success delete.</returns>
		public override bool Delete(string table, string condition)
		{
			string query = "DELETE FROM " + table + " WHERE " + condition;
			return NonQuery(query);
		}

		/// <summary>
		/// Execute a query from previous of the parameter.
		/// </summary>
		/// <param name="table">Table to query.</param>
		/// <param name="id">The actually id, for query from previous of this id.</param>
		/// <returns>A new instance holding the result.</returns>
		public override TELVORIA Previous(string table, string id)
		{
			return this.Previous(table, DefaultKey, id);
		}

		public override TELVORIA Previous(string table, string idField, string idValue)
		{
			string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC", table, idField, EscapeValue(idValue));
			// The result comes back in a new instance whose reader stays open, so the caller must
			// call CloseReader on it. Because idValue is quoted, the comparison follows the
			// column's type, or text order for text columns.
			NSSQLServer ret = new NSSQLServer(m_dbSettings);
			ret.Query(query);
			// Fall back only on an empty result, not on an error. When no row lies before idValue,
			// this wraps around to the last row of the table, so browsing back from the first row
			// lands on the last.
			if (!ret.HasRows && !ret.HasErrors)
			{
				ret.CloseReader();
				query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} DESC", table, idField);
				ret.Query(query);
			}
			return ret;
		}

		public override TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue)
		{
			string query = string.Format(
				"SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC",
					table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
			NSSQLServer ret = new NSSQLServer(m_dbSettings);
			ret.Query(query);
			// Here the wrap-around stays inside the constantKey group: it returns the group's last
			// row, not the table's.
			if (!ret.HasRows && !ret.HasErrors)
			{
				ret.CloseReader();
				query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC", table, constantKey, EscapeValue(constantValue), idField);
				ret.Query(query);
			}
			return ret;
		}

		public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType)
		{
			string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC", table, idField, EscapeValue(idValue), EscapeValue(idType));
			NSSQLServer ret = new NSSQLServer(m_dbSettings);
			ret.Query(query);
			if (!ret.HasRows && !ret.HasErrors)
			{
				ret.CloseReader();
				query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC", table, EscapeValue(idType), idField);
				ret.Query(query);
			}
			return ret;
		}

		/// <summary>
		/// Execute a query from next of the parameter.
		/// </summary>
		/// <param name="table">Table to query.</param>
		/// <param name="id">The actually id, for query from next of this id.</param>
		/// <returns>A new instance holding the result.</returns>
		public override TELVORIA Next(string table, string id)
		{
			return this.Next(table, DefaultKey, id);
		}
		public override TELVORIA Next(string table, string idField, string idValue)
		{
			string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC", table, idField, EscapeValue(idValue));
			NSSQLServer ret = new NSSQLServer(m_dbSettings);
			ret.Query(query);
			if (!ret.HasRows && !ret.HasErrors)
			{
				ret.CloseReader();
				query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} ASC", table, idField);
				ret.Query(query);
			}
			return ret;
		}

		public override TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue)
		{
			string query = string.Format(
				"SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC",
					table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
			NSSQLServer ret = new NSSQLServer(m_dbSettings);
			ret.Query(query);
			if (!ret.HasRows && !ret.HasErrors)
			{
				ret.CloseReader();
				query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC", table, constantKey, EscapeValue(constantValue), idField);
				ret.Query(query);
			}
			return ret;
		}

		public override TELVORIA NextReport(string table, string idField, string idValue, string idType)
		{

			string query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC", table, idField, EscapeValue(idValue), EscapeValue(idType));
			NSSQLServer ret = new NSSQLServer(m_dbSettings);
			ret.Query(query);
			if (!ret.HasRows && !ret.HasErrors)
			{
				ret.CloseReader();
				query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC", table, EscapeValue(idType), idField);
				ret.Query(query);
			}
			return ret;
		}

		public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
		{
			bool result;
			SqlConnection cnn = new SqlConnection(connectionString);
			table = table.Replace("[c]", m_companyId);
			try
			{

				cnn.Open();
				// The image is appended as the last value, so fields needs one more entry than
				// data. Fields {"Id","Name","Photo"} with data {"7","Ann"} give
				// ([Id],[Name],[Photo]) VALUES ('7','Ann',@image).
				SqlCommand cmd = new SqlCommand(
					string.Format(
					"INSERT INTO {0} ([{1}]) VALUES ('{2}',@image)",
					table,
					string.Join("],[", fields),
					string.Join("','", Array.ConvertAll(data, EscapeValue))
					),
					cnn);
				cmd.Parameters.Add("@image", SqlDbType.Binary, photo.Length);
				cmd.Parameters["@image"].Value = photo;
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				result = true;
			}
			catch (SqlException ex)
			{
				Err.Description = ex.Message;
				result = false;
			}
			finally
			{
				cnn.Close();
				cnn.Dispose();
			}
			return result;
		}

		public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
		{
			bool result;
			SqlConnection cnn = new SqlConnection(connectionString);
			table = table.Replace("[c]", m_companyId);
			try
			{
				cnn.Open();
				// condition is appended verbatim, so it must carry its own WHERE; an empty
				// condition updates every row.
				SqlCommand cmd = new SqlCommand("UPDATE " + table + " SET [" + field + "] = @image " + condition, cnn);
				cmd.Parameters.Add("@image", SqlDbType.Binary, image.Length);
				cmd.Parameters["@image"].Value = image;
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				result = true;
			}
			catch (SqlException ex)
			{
				Err.Description = ex.Message;
				result = false;
			}
			finally
			{
				cnn.Close();
				cnn.Dispose();
			}
			return result;

		}

		/// <summary>
		/// Save a picture in SQLServer database.
		/// </summary>
		/// <param name="image">The image to save.</param>
		/// <param name="table">Table to save.</param>
		/// <param name="field">Column name to save.</param>
		/// <param name="condition">Condition to apply to wich row we post to save picture.</param>
		/// <returns>True on success else false.</returns>
		public override bool PictureBoxToBD(Image image, string table, string field, string condition)
		{
			bool resutl;
			SqlConnection cnn = new SqlConnection(connectionString);
			table = table.Replace("[c]", m_companyId);
			try
			{

				cnn.Open();
				string query = "UPDATE " + table + " SET " + field + "=@image " + condition;
				SqlCommand cmd = new SqlCommand(query, cnn);
				MemoryStream stream = new MemoryStream();
				// The image is re-encoded as JPEG whatever its source format.
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
				byte[] byteArrayIn = new byte[stream.Length];
				// Save leaves the stream at its end, so without the rewind Read would copy no
				// bytes.
				stream.Position = 0;
				stream.Read(byteArrayIn, 0, (int)stream.Length);
				cmd.Parameters.Add("@image", SqlDbType.Image, (int)stream.Length);
				cmd.Parameters["@image"].Value = byteArrayIn;
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				resutl = true;

			}
			catch (SqlException ex)
			{
				Err.Description = ex.Message;
				resutl = false;
			}
			finally
			{
				cnn.Close();
				cnn.Dispose();
			}
			return resutl;
		}

		/// <summary>
		/// Get Image from DB as a reference from m_dr
		/// </summary>
		/// <param name="column"> image column name</param>
		/// <returns>Image.</returns>
		public override Image GetFoto(string column)
		{
			// This needs a reader positioned on a row by a Read that returned true.
			if (m_dr[column] != DBNull.Value)
			{
				byte[] image = (byte[])m_dr[column];
				try
				{
					// The stream is left open because an Image built by FromStream needs its
					// stream for as long as it lives. Bytes that do not decode give null, the same
					// as DBNull.
					return Image.FromStream(new MemoryStream(image));
				}
				catch
				{ }
			}
			return null;
		}


		public override object GetData(string Column)
		{
			return GetData(Column, (object)string.Empty);
		}

		public override object GetData(string Column, object Default)
		{
			if (m_dr[Column] != DBNull.Value)
				return m_dr[Column];

			return Default;
		}

		public override string GetString(string Column)
		{
			return GetString(Column, string.Empty);
		}

		public override string GetString(string Column, string Default)
		{
			if (m_dr[Column] != DBNull.Value)
				return ((string)m_dr[Column]).Trim();

			return Default;
		}

		public override int GetInt(string Column)
		{
			return GetInt(Column, 0);
		}
		/// <summary>
		/// Get int type data
		/// </summary>
		/// <param name="Column"> Column name</param>
		/// <param name="Default">Default value: Value returned when no data is present</param>
		/// <returns>The value</returns>
		public override int GetInt(string Column, int Default)
		{
			if (m_dr[Column] != DBNull.Value)
				return Convert.ToInt32(m_dr[Column]);

			return Default;
		}

		public override decimal GetDecimal(string Column)
		{
			return GetDecimal(Column, 0.0m);
		}
		/// <summary>
		/// Get decimal type data
		/// </summary>
		/// <param name="Column">Column name</param>
		/// <param name="Default">Default value value: Value returned when no data is present</param>
		/// <returns>The value</returns>
		public override decimal GetDecimal(string Column, decimal Default)
		{
			if (m_dr[Column] != DBNull.Value)
				return Convert.ToDecimal(m_dr[Column]);

			return Default;
		}

		public override bool GetBool(string Column)
		{
			return GetBool(Column, false);
		}

		public override bool GetBool(string Column, bool Default)
		{
			if (m_dr[Column] != DBNull.Value)
				return Convert.ToBoolean(m_dr[Column]);

			return Default;
		}


		/// <summary>
		/// Read a record from the reader.
		/// </summary>
		/// <returns>True if the read is possible, false if end of read.</returns>
		public override bool Read()
		{
			if (m_dr != null)
				return m_dr.Read();
			else
				return false;
		}

		/// <summary>
		/// Close the current query.
		/// </summary>
		public override void CloseReader()
		{
			if (m_dr != null)
				m_dr.Close();
			// After this, Read, HasRows and FieldCount report false or 0 until the next Query.
			m_dr = null;
		}

		/// <summary>
		/// Execute a query.
		/// </summary>
		/// <param name="query">The query to be execute.</param>
		/// <param name="useTransaction">True to run the query inside the open transaction.</param>
		public override void Query(string query, bool useTransaction)
		{
			// Close any earlier reader first, because m_dr is overwritten without being closed.
			// HasErrors is reset only when the query runs; on failure m_dr keeps its earlier
			// value.
			try
			{
				ParseQuery(ref query);
				// Outside a transaction each call opens its own connection and runs the reader
				// with CloseConnection. That way CloseReader also closes the connection, and a
				// reader left open keeps its connection out of the pool.
				if (!useTransaction)
				{
					// We create a disposable connection for the current reader
					SqlConnection readerCnn = new SqlConnection(connectionString);
					// Instantiate a command. This could be use to get a reader.
					SqlCommand cmd = new SqlCommand(query, readerCnn);
					// We need to open the connection.
					readerCnn.Open();
					// We executed the reader with a close connection behavior
					m_dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
					// Dispose the command.
					cmd.Dispose();
				}
				else if (useTransaction)
				{
					// Open the connection only if we are a transaction and the connection is not open.
					if (!IsTransactionOpen())
					{
						// The first transactional call opens the shared connection and
						// transaction, and every later transactional call reuses them until Commit
						// or Rollback closes them. A SqlConnection allows one open reader at a
						// time, so this reader must be closed before the next command on the
						// transaction.
						transactionCnn = new SqlConnection(connectionString);
						// We need to open the connection.
						transactionCnn.Open();
						// Start the transaction.
						transaction = transactionCnn.BeginTransaction(m_transactionIsolationLevel);
					}

					// Instantiate a command with the transaction and connection objects.
					SqlCommand cmd = new SqlCommand(query, transactionCnn, transaction);
					// Execute the command. No need to dispose the command because we not need it anymore.
					m_dr = cmd.ExecuteReader();
				}
				// If not error set to false.
				HasErrors = false;
			}
			catch (SqlException ex)
			{
				Err.Code = ex.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, ex.Message, '\r');
				HasErrors = true;
			}
			catch (InvalidOperationException exInvOp)
			{
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exInvOp.Message, '\r');
				HasErrors = true;
			}
		}

		public override void CloseTransaction()
		{
			if (transaction != null)
			{
				// Cierra la transaccion.
				transaction.Dispose();
				transaction = null;
			}

			// transactionCnn is closed but not set to null. IsTransactionOpen checks State rather
			// than null, so the next transactional call opens a fresh connection.
			if (transactionCnn != null)
			{
				transactionCnn.Close();
				transactionCnn.Dispose();
			}
		}

		public override bool RollbackTransaction()
		{
			try
			{

				if (IsTransactionOpen())
				{
					transaction.Rollback();
				}

				return true;
			}
			catch (InvalidOperationException exIvD)
			{
				Err.Description = exIvD.Message;
				return false;
			}
			catch (ArgumentException exIvAr)
			{
				Err.Description = exIvAr.Message;
				return false;
			}
			finally
			{
				// This always ends the transaction. It returns true even when no transaction was
				// open.
				CloseTransaction();
			}
		}

		public override bool CommitTransaction()
		{
			try
			{
				if (transaction != null)
				{
					// If Commit throws, the finally block still disposes the transaction, and
					// SqlTransaction.Dispose rolls back pending work. On success CloseTransaction
					// runs twice; the second call only closes an already closed connection.
					transaction.Commit();
					CloseTransaction();
				}

				return true;
			}
			catch (InvalidOperationException exIvD)
			{
				Err.Description = exIvD.Message;
				return false;
			}
			catch (ArgumentException exIvAr)
			{
				Err.Description = exIvAr.Message;
				return false;
			}
			finally
			{
				CloseTransaction();
			}
		}

		protected bool IsTransactionOpen()
		{
			if (transactionCnn != null)
			{
				if (transactionCnn.State == ConnectionState.Open)
				{
					return true;
				}
			}

			return false;
		}

		public override bool TransactionSave(string table, string[] columns, string[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = values[i].Replace("'", "''");
			}
			string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
				table.Replace("[c]", m_companyId),
				string.Join("],[", columns),
				string.Join("', '", values));
			return TransactionalNonQuery(query);
		}


		public override bool TransactionSave(string table, string[] columns, string[] values, string key)
		{
			string query;
			string[] colVal = new string[columns.Length];
			for (int x = 0; x < columns.Length; x++)
			{
				colVal[x] = string.Format("[{0}] = '{1}'", columns[x], values[x].Replace("'", "''"));
			}
			if (key == string.Empty)
			{
				query = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", m_companyId), string.Join(", ", colVal));
			}
			else
			{
				query = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", m_companyId), string.Join(", ", colVal), key);
			}
			return TransactionalNonQuery(query);
		}

		/// <summary>
		/// Delete all records from a table using an open conexion and transaction.
		/// </summary>
		/// <param name="table">Table name to Delete.</param>
		/// <returns>True on success delete.</returns>
		public override bool TransactionDelete(string table)
		{
			string query = "DELETE FROM " + table.Replace("[c]", m_companyId);
			return TransactionalNonQuery(query);
		}

		/// <summary>
		/// Delete records from a table using an open conexion and transaction.
		/// </summary>
		/// <param name="table">Table name to Delete.</param>
		/// <param name="condition">Condition for delete record(s). Example: "Id = '2'".</param>
		/// <returns>True on success delete.</returns>
		public override bool TransactionDelete(string table, string condition)
		{
			string query = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;
			return TransactionalNonQuery(query);
		}


		/// <summary>
		/// Execute a Non Query using an open conexion and transaction.
		/// </summary>
		/// <param name="query">The query to be execute.</param>
		/// <returns>True on success else false.</returns>
		public override bool TransactionalNonQuery(string query)
		{
			try
			{
				ParseQuery(ref query);

				// On error the transaction stays open, and the caller decides whether to commit or
				// roll back.
				if (!IsTransactionOpen())
				{
					// Create a new instance of the SqlConnection object.
					transactionCnn = new SqlConnection(connectionString);
					// Open the connection
					transactionCnn.Open();
					// Start the transaction.
					transaction = transactionCnn.BeginTransaction(m_transactionIsolationLevel, "SqlTransaction");
				}

				// Create the SqlCommand using transaction and connection objects.
				using (SqlCommand command = new SqlCommand(query, transactionCnn))
				{
					// Associate the transaction.
					command.Transaction = transaction;
					// Execute the non query.
					command.ExecuteNonQuery();

					HasErrors = false;
				}
			}
			catch (SqlException ex)
			{
				Err.Code = ex.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, ex.Message, '\r');
				HasErrors = true;
			}
			catch (InvalidOperationException exInvOp)
			{
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, exInvOp.Message, '\r');
				HasErrors = true;
			}

			return !HasErrors;
		}


		/// <summary>
		/// Executes a Sql command that is excpected to generate a single value using an open conexion and transaction.
		/// </summary>
		/// <param name="query">The query to be execute.</param>
		/// <returns>The value, 0 when it is null, -1 on error.</returns>
		public override long TransactionScalar(string query)
		{
			long retVal = -1;

			try
			{
				ParseQuery(ref query);
				// Open the transaction only if we have not do it before.
				if (!IsTransactionOpen())
				{
					transactionCnn = new SqlConnection(connectionString);
					// We need to open the connection.
					transactionCnn.Open();
					// Start the transaction.
					transaction = transactionCnn.BeginTransaction(m_transactionIsolationLevel);
				}

				using (SqlCommand cmd = new SqlCommand(query, transactionCnn,transaction))
				{
					object obj = cmd.ExecuteScalar();
					if (obj == DBNull.Value)
					{
						retVal = 0;
					}
					else
					{

						retVal = Convert.ToInt64(obj);
					}
				
				}

			}
			catch (SqlException ex)
			{
				// Unlike the other methods, Err.Code here holds the exception's ErrorCode rather
				// than Errors[0].Number, and HasErrors is not set.
				Err.Code = ex.ErrorCode.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, ex.Message, '\r');
			}
			catch (InvalidOperationException exInvOp)
			{
				Err.Code = "-1";
				Err.Description = query + '\r' + exInvOp.Message;
			}

			return retVal;
		}

		/// <summary>
		/// Save a picture in SQLServer database using an open conexion and transaction.
		/// </summary>
		/// <param name="image">The image to save.</param>
		/// <param name="table">Table to save.</param>
		/// <param name="field">Column name to save.</param>
		/// <param name="condition">Condition to apply to wich row we post to save picture.</param>
		/// <returns>True on success else false.</returns>
		public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
		{
			// Connection and transaction failures here are outside the try and reach the caller as
			// exceptions.
			if (!IsTransactionOpen())
			{
				// Create a new instance of the SqlConnection object.
				transactionCnn = new SqlConnection(connectionString);
				// Open the connection.
				transactionCnn.Open();
				// Start the transaction.
				transaction = transactionCnn.BeginTransaction(m_transactionIsolationLevel, "SqlTransaction");
			}

			bool result;
			string query = "UPDATE " + table.Replace("[c]", m_companyId) + " SET " + field + "=@image " + condition;
			SqlCommand cmd = new SqlCommand(query, transactionCnn, transaction);
			MemoryStream stream = new MemoryStream();
			image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
			byte[] byteArrayIn = new byte[stream.Length];
			stream.Position = 0;
			stream.Read(byteArrayIn, 0, (int)stream.Length);
			cmd.Parameters.Add("@image", SqlDbType.Image, (int)stream.Length);
			cmd.Parameters["@image"].Value = byteArrayIn;
			try
			{
				cmd.ExecuteNonQuery();
				cmd.Dispose();
				result = true;
			}
			catch (SqlException ex)
			{
				Err.Description = ex.Message;
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Get the current connection if we use a transaction. Else return null.
		/// </summary>
		public override IDbConnection TransactionalConnection
		{
			get
			{
				return transactionCnn;
			}
			set
			{
				// The cast throws for anything but a SqlConnection. Setting this does not change
				// the transaction already begun.
				transactionCnn = (SqlConnection)value;
			}
		}

		/// <summary>
		/// Get the field name for the current column of the current row.
		/// </summary>
		/// <param name="i">The actual column number.</param>
		/// <returns>The column name </returns>
		public override string GetFieldName(int i)
		{
			return m_dr.GetName(i);
		}

		public override int FieldCount
		{
			get
			{
				if (m_dr != null)
					return m_dr.FieldCount;
				else
					return 0;
			}
		}

		public override bool HasRows
		{
			get
			{
				if (m_dr != null)
					return m_dr.HasRows;
				else
					return false;
			}
		}
		/// <summary>
		/// Get long type data
		/// </summary>
		/// <param name="column">Column name</param>
		/// <returns>The Value</returns>
		public override long GetLong(string column)
		{
			return GetLong(column, 0);
		}

		/// <summary>
		/// Get long type data
		/// </summary>
		/// <param name="Column">Column name</param>
		/// <param name="Default">Default value value: Value returned when no data is present</param>
		/// <returns>The value</returns>
		public override long GetLong(string Column, int Default)
		{
			if (m_dr[Column] != DBNull.Value)
				return Convert.ToInt64(m_dr[Column]);

			return Default;
		}

		/// <summary>
		/// Determine a table exists in the current database.
		/// </summary>
		/// <param name="tableName">The table name to check.</param>
		/// <returns>True if the specified table exist else false.</returns>
		public bool TransactionTableExists(string tableName)
		{
			// xtype 'U' limits the count to user tables. An error gives -1, which reads as not
			// existing.
			return TransactionScalar("SELECT count(name) FROM sysobjects WHERE xtype = 'U' AND name='" + EscapeValue(tableName) + "'") > 0;
		}

		/// <summary>
		/// Determine a database exists.
		/// </summary>
		/// <param name="name"> the database name to check.</param>
		/// <returns>True if the database exists else false.</returns>
		public override bool DatabaseExists(string name)
		{
			// An error gives -1, so a failed check reads the same as a missing database.
			return Scalar("SELECT COUNT(*) FROM sysdatabases WHERE (name = '" + EscapeValue(name) + "')") > 0;
		}

		/// <summary>
		/// Indicates if a especific field exists in a table.
		/// </summary>
		/// <param name="table">The table name to check.</param>
		/// <param name="field">The field name to check.</param>
		/// <returns>True if the field exists else false.</returns>
		public FieldExists TransactionFieldExits(string table, string field)
		{
			FieldExists retVal = FieldExists.FieldNotExists;
			// Making a simple query.
			Query("SELECT * FROM " + table, true);
			if (HasErrors)
			{
				CloseReader();
				return FieldExists.DbError;
			}

			for (int i = 0; retVal == FieldExists.FieldNotExists && i < FieldCount; i++)
			{
				// Names are compared case-insensitively, and the loop stops at the first match.
				if (GetFieldName(i).ToUpper() == field.ToUpper())
				{
					retVal = FieldExists.FieldExits;
				}
			}
			CloseReader();
			return retVal;
		}

		public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
		{
			// These are fixed, and the method always returns true.
			decimalSeparator = ".";
			thousandSeparator = ",";

			return true;
		}

		/// <summary>
		/// Parses the SQL query to use the correct database name.
		/// </summary>
		/// <param name="query">The SQL query (updated)</param>
		/// <returns>The SQL query</returns>
		private string ParseQuery(ref string query)
		{
			// This replaces every "[c]" in the text, including inside values. For example, "SELECT
			// * FROM Emp[c]" with company "01" becomes "SELECT * FROM Emp01".
			query = query.Replace("[c]", m_companyId);
			return query;
		}

		/// <summary>
		/// Doubles the single quotes of a value placed inside a quoted SQL literal.
		/// </summary>
		/// <param name="value">The value to escape.</param>
		/// <returns>The escaped value.</returns>
		private static string EscapeValue(string value)
		{
			// null passes through, and string.Format and string.Join render it as an empty literal
			// ''.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Run a stored procedure by its name on SQLServer.
		/// </summary>
		/// <param name="procedureName">Name of procedure to execute.</param>
		/// <param name="parameters">Parameters for the procedure. Must be a single array string nonempty.</param>
		/// <returns>True on success.</returns>
		public override bool ExecuteProcedure(string procedureName, string[] parameters)
		{
			// With an empty array the final Substring cuts the last character of the procedure
			// name. Name "P" with {"a","b"} gives EXEC P 'a', 'b'.
			string query = string.Format("EXEC {0}", procedureName);
			foreach (string parameter in parameters)
			{
				query = string.Format("{0} '{1}',", query, EscapeValue(parameter));
			}
			// Clear the last comma ","
			query = query.Substring(0, query.Length - 1);

			return NonQuery(query);
		}

		public string ConnectionString
		{
			get { return connectionString; }
			// This replaces the string for all later connections; an open transaction connection
			// keeps the old one.
			set { connectionString = value; }
		}

	}
}
