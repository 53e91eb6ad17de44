/*
 * Runs SQL Server statements through ADO.NET for the TELVORIA base type. The constructor builds a
 * connection string from DbSettings, and each non-transactional call opens a pooled connection of
 * its own, runs one statement and closes it again. Query text goes through ParseQuery, which puts
 * the company id in place of every "[c]" token. Failures come back as Err.Code and Err.Description
 * together with a false, -1 or HasErrors result rather than an exception. A select leaves a live
 * reader in m_dr, which Read, HasRows, FieldCount and the Get* accessors use until CloseReader;
 * the Transaction* methods share one connection and one Snapshot transaction held in fields, which
 * stay open until CommitTransaction or RollbackTransaction.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Drawing.Imaging;

using System.Drawing;

namespace BD {
        /// <summary>
        /// One instance is both the command runner and, after Query, the cursor over the latest
        /// result set. Each Query assigns a new reader to m_dr in place of the one it held before.
        /// The Previous and Next methods therefore hand back separate instances, each with its own
        /// reader.
        /// </summary>
        class NSSQLServer : TELVORIA {
                /*---------------------------------------------*
		 * Campos Privados
		 *-------------------------------------------------*/
                private SqlConnection	transactionCnn;
                /// <summary>
                /// Together with transactionCnn, this holds the single pending transaction that
                /// every Transaction* method and Query(..., true) shares. IsTransactionOpen decides
                /// from the connection's state, not from this field.
                /// </summary>
                private SqlTransaction	transaction;

                /// <summary>
                /// Built once by the constructor and read by every method that opens a connection.
                /// Replacing it through ConnectionString affects only connections opened
                /// afterwards.
                /// </summary>
                private string			connectionString = string.Empty;

                /*---------------------------------------------*
		 * Método principal
		 *--------------------------------------------*/

                public NSSQLServer(DbSettings databaseSettings) {
                        // The settings are kept so that the navigation methods can build new
                        // instances that connect the same way. The company id is cached for the
                        // "[c]" substitution done by ParseQuery and the photo methods.
                        m_dbSettings = databaseSettings;
                        m_companyId = databaseSettings.CompanyId;
                        // The authentication kind arrives as an enum cast to int, and any value
                        // other than zero selects a trusted connection.
                        ObtainConnectionString(databaseSettings.User,
                                databaseSettings.Password,
                                databaseSettings.Database,
                                (int) databaseSettings.DbAuthentificationSystem,
                                databaseSettings.ServerAddress);
                }

                /*---------------------------------------------*
		 * Métodos de la interfaz
		 *--------------------------------------------*/

                public override bool CreateDatabase(string databaseName) {
                        // The name is appended without brackets or quotes, so it must already be a
                        // valid identifier. Because the statement goes through NonQuery, a "[c]"
                        // inside the name is replaced by the company id.
                        string query = "CREATE DATABASE " + databaseName;
                        return (this.NonQuery(query));
                }

                /// <summary>
                /// Obtiene la cadena de conexión de parámetros.
                /// </summary>
                private void ObtainConnectionString(string user,
                        string password, 
                        string database, 
                        int AuthentificationType, 
                        string ServerAddress) {

                        // This local has the same name as the field and hides it; the finished
                        // text reaches the field only at the end.
                        string connectionString = string.Empty;

                        bool trustedConnection = false;
                        // Zero means a SQL login. Every other value, negatives included, turns on
                        // Trusted_Connection.
                        if (AuthentificationType != 0) {
                                trustedConnection = true;
                        }
       
                        // Example: server "srv", database "db", user "u" and password "p" give
                        // "Data Source=srv;Database=db;User ID=u;Password=p;Pooling=true;" before
                        // the Trusted_Connection clause is added.
                        connectionString = string.Format("Data Source={0};" +
                                "Database=" + database + ";" +
                                "User ID={1};" +
                                "Password={2};" +
                                "Pooling=true;", ServerAddress, user, password);
                        // User ID and Password are written in both branches. With
                        // Trusted_Connection=Yes, SqlClient signs in with the Windows identity
                        // instead of them.
                        if (trustedConnection) {
                                connectionString += "Trusted_Connection=Yes;";
                        }
                        else {
                                connectionString += "Trusted_Connection=No;";
                        }
                        // Every later connection opened by this instance, transactional or not,
                        // uses this string.
                        this.connectionString = connectionString;
                }

                /// <summary>
                /// Obtiene la cadena de conexión de parámetros.
                /// </summary>
                public string ReturnConnectionString(string user,
                        string password,
                        string database,
                        int authentificationType,
                        string serverAddress) {

                        // Produces the same shape of string as ObtainConnectionString, but returns
                        // it and leaves the instance's field unchanged, so a caller can build a
                        // string for other settings. Here the database name is a normal format
                        // placeholder.
                        string connectionString;
                        bool trustedConnection = false;
                        if (authentificationType != 0) {
                                trustedConnection = true;
                        }

                        connectionString = string.Format(
                                "Data Source={0};Database={1};" +
                                "User ID={2};Password={3};" +
                                "Pooling=true;", 
                                serverAddress,
                                database,
                                user,
                                password);

                        if (trustedConnection) {
                                connectionString += "Trusted_Connection=Yes;";
                        } else {
                                connectionString += "Trusted_Connection=No;";
                        }
                        return connectionString;
                }

  
                /// <summary>
                /// Opens a new connection for each call, so the statement runs outside any
                /// transaction held in transactionCnn and commits by itself. Returns true whenever
                /// ExecuteNonQuery completes; the affected-row count is discarded, so an UPDATE or
                /// DELETE that matches no rows still returns true.
                /// </summary>
                public override bool NonQuery(string query) {
                        bool result = false;
                        SqlConnection sqlConnection = new SqlConnection(connectionString);
                        try {
                                // The "[c]" token is resolved before execution. Because query is
                                // passed by ref, the error text below shows the substituted
                                // statement.
                                ParseQuery(ref query);

                                // Open is inside the try so that a failed login or an unreachable
                                // server is reported through Err in the same way as a failed
                                // statement.
                                sqlConnection.Open();
                                using (SqlCommand command = new SqlCommand(query, sqlConnection)) {
                                        command.ExecuteNonQuery();
                                        command.Dispose();
                                }
                                result = true;
                        }
                        catch (System.Data.SqlClient.SqlException Exception) {
                                // Only the number of the first SqlError in the collection becomes
                                // the code.
                                Err.Code = Exception.Errors[0].Number.ToString();
                                // Format item {1} is a carriage return. The description therefore
                                // reads "Query: ", a CR, the query, a CRLF, "Sql Server error: ",
                                // a CR and the message.
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, Exception.Message);
                        }
                        catch (System.InvalidOperationException e) {
                                // This exception has no server error number, so it is reported
                                // with code "-1". Exceptions of any other type are not caught and
                                // propagate once the finally block has run.
                                Err.Code = "-1";
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, e.Message);
                        }
                        finally {
                                // Runs after both success and failure. Closing a connection that
                                // never opened, or that is already closed, does not throw.
                                sqlConnection.Close();
                                sqlConnection.Dispose();
                        }
                        return result;
                }


		/// <summary>
		/// Probar la conexión con el motor de base de datos
		/// </summary>
		public override bool TestConnection() {
			// A true result means a login to the configured server and database succeeded. The
			// connection then goes back to the pool rather than staying open.
			try {
                                using(SqlConnection sqlConnection = new SqlConnection(connectionString)) {
			   		sqlConnection.Open();
			   		sqlConnection.Close();
			   		sqlConnection.Dispose();
                                        return true;
				}
			} catch (System.Data.SqlClient.SqlException e) {
				// Starts from the raw server error number, then remaps two numbers: 1 becomes "1"
				// and 4060 becomes "6". Any other number is kept as it is.
				Err.Code = e.Errors[0].Number.ToString();

				if (e.Errors[0].Number == 1) {   //No existe el host
					Err.Code = "1";
				} else if (e.Errors[0].Number == 4060) {   //No existe la base de datos
					Err.Code = "6";
				}
                                Err.Description = e.Message;
			} catch (System.Exception e) {
                                Err.Code = "-1";
                                // Failures that are not SqlException, such as a malformed
                                // connection string rejected by the SqlConnection constructor, get
                                // code "-1". Their description is the connection string, a space,
                                // a CR, a space and the message.
                                Err.Description = string.Format("ConnectionString = {0} {2} {1}", connectionString, e.Message, (char) 13);
                        }
			// Reached only after a caught exception, because success returns from inside the using
			// block.
			return false;
                }


		/// <summary>
		/// Ejecuta una consulta y asuemve que devuelve un único valor (fila por columna)
		/// </summary>
		public override long Scalar(string query) {
			// -1 marks a failure. A database NULL becomes 0, and so does an empty result set, for
			// which ExecuteScalar returns null and Convert.ToInt64 turns null into 0. A caller
			// cannot tell either case from a real zero.
			long result = -1;
			SqlConnection sqlConnection = new SqlConnection(connectionString);
			try {
				ParseQuery(ref query);

				sqlConnection.Open();
				using (SqlCommand command = new SqlCommand(query, sqlConnection)) {
					object res = command.ExecuteScalar();

					if (res == System.DBNull.Value) {
						result = 0;
				        } else {
				                // Example: a COUNT(*) of 3 arrives as int 3 and becomes 3L, while
				                // a decimal 2.5 is rounded to even by Convert and gives 2. A
				                // non-numeric string makes Convert throw an exception that is not
				                // caught here.
				                result = Convert.ToInt64(res);
				        }
				        command.Dispose();
				}
			} catch (System.Data.SqlClient.SqlException e) {
				Err.Code = e.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, e.Message);
			} catch (System.InvalidOperationException e) {
				Err.Code = "-1";
				Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, e.Message);
			} finally {
				sqlConnection.Close();
				sqlConnection.Dispose();
			}
			return result;
                }


                /// <summary>
                /// Guarda una nueva fila a la tabla
                /// </summary>
                public override bool Save(string table, string[] columns, string[] values) {
                        string query;

		        // Quotes are doubled in the caller's own array, so the caller sees the changed
		        // values afterwards. A null element throws NullReferenceException before any SQL
		        // runs.
		        for (int i = 0; i < values.Length; i++) {
				values[i] = values[i].Replace("'", "''");
		        }

                        // Columns and values are paired by position, and every value becomes a
                        // quoted literal that SQL Server converts to the column's type. Example:
                        // columns {Id, Name} and values {7, O'Neil} give INSERT INTO T
                        // ([Id],[Name]) VALUES ('7', 'O''Neil').
                        query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
                                        table,
                                        String.Join("],[", columns),
                                        String.Join("', '", values));

                        return (NonQuery(query));
                }

                /// <summary>
                /// Modifica una fila existente en la tabla
                /// </summary>
                public override bool Save(string table, string[] columns, string[] values, string key) {
                        string query;

                        // Values are read by the column index. Extra values are ignored, and fewer
                        // values than columns throw IndexOutOfRangeException. Unlike the insert
                        // overload, this one leaves the caller's array unchanged.
                        string[] setValues = new string[columns.Length];

                        for (int i = 0; i < columns.Length; i++) {
				setValues[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
		        }

                        // key is raw condition text without the WHERE keyword. An empty key
                        // updates every row in the table.
                        if (key == string.Empty) {
		        	query = string.Format("UPDATE {0} SET {1}",
                                        table, String.Join(", ", setValues));
                        } else {
                                query = string.Format("UPDATE {0} SET {1} WHERE {2}",
                                        table,
                                        String.Join(", ", setValues),
                                        key);
                        }

			return (NonQuery(query));
                }


                /// <summary>
                /// Elimina todas las filas de una tabla
                /// </summary>
                public override bool Delete(string table) {
                        string query;
                        // Removes every row. A "[c]" token in the table name is resolved later by
                        // NonQuery.
                        query = "DELETE FROM " + table;
                        return (this.NonQuery(query));
                }

                /// <summary>
                /// Elimina las filas de una tabla con una condición
                /// </summary>
                public override bool Delete(string table, string condition) {
                        // The condition is inserted exactly as given after WHERE, so the caller
                        // supplies any quoting it needs.
                        string query = "DELETE FROM " + table + " WHERE " + condition;
                        return (NonQuery(query));
                }


                /// <summary>
                /// Recupera el registro anterior al actual
                /// </summary>
                public override TELVORIA Previous(string table, string id) {
                        // Orders by the base type's DefaultKey column.
                        return this.Previous(table, this.DefaultKey, id);
                }

                /// <summary>
                /// Recupera el registro anterior al actual
                /// </summary>
                public override TELVORIA Previous(string table, string idField, string idValue) {

                        // The key is compared with a quoted literal that SQL Server converts to
                        // the column's type. For a character key the order is textual, so "10"
                        // sorts before "9".
                        string query = string.Format(
                                "SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC",
                                table, idField, EscapeLiteral(idValue));

                        // The result is a new instance with its own reader, separate from this
                        // instance's m_dr. The caller gets the row by calling Read on it and
                        // releases it with CloseReader.
                        NSSQLServer queryResult = new NSSQLServer(m_dbSettings);
                        queryResult.Query(query);
                        // Wraps around only when the first query succeeded but found nothing; on
                        // an error the failed instance is returned with HasErrors set. Example:
                        // with keys 1, 2 and 3 and idValue 1, nothing lies below, so the second
                        // query returns 3. CloseReader first releases the empty reader and,
                        // through CommandBehavior.CloseConnection, its connection.
                        if (!queryResult.HasRows && !queryResult.HasErrors) {
                                queryResult.CloseReader();
                                query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} DESC",
                                        table, idField);
                                queryResult.Query(query);
                        }

                        return queryResult;
                }
                
                /// <summary>
                /// Recupera el registro anterior al actual, restringiendo por una constante.
                /// </summary>                
                public override TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue) {

                        // Stays inside the group whose constantKey equals constantValue, and the
                        // wrap-around also stays in that group. If the group is empty, the
                        // returned instance has no rows and HasErrors is false.
                        string query = string.Format(
                                "SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC",
                                table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));

                        NSSQLServer fichero = new NSSQLServer(m_dbSettings);
                        fichero.Query(query);
                        if (!fichero.HasRows && !fichero.HasErrors) {
                                fichero.CloseReader();

                                query = string.Format(
                                   "SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC",
                                   table, constantKey, EscapeLiteral(constantValue), idField);

                                fichero.Query(query);
                        }
                        return fichero;
                }

                
                /// <summary>
                /// Recupera el runo de registros que contienen los informes anterior al actual, restringiendo por una constante.
                /// </summary>
                public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType) {

                        // Works like the group-restricted Previous, with the group column fixed to
                        // Tipo and idType as its value.
                        string query = string.Format(
                                "SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC",
                                table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));

                        NSSQLServer fichero = new NSSQLServer(this.m_dbSettings);
                        fichero.Query(query);
                        if (!fichero.HasRows && !fichero.HasErrors) {
                                fichero.CloseReader();

                                query = string.Format(
                                   "SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC",
                                   table, EscapeLiteral(idType), idField);

                                fichero.Query(query);
                        }

                        return fichero;
                }

                /// <summary>
                /// Recupera el registro posterior al actual
                /// </summary>
                public override TELVORIA Next(string table, string id) {
                        // Orders by the base type's DefaultKey column.
                        return this.Next(table, this.DefaultKey, id);
                }


                /// <summary>
                /// Recupera el registro posterior al actual
                /// </summary>
                public override TELVORIA Next(string table, string idField, string idValue) {

                        // Mirror image of Previous: it takes the smallest key above idValue, and
                        // wraps to the first row when none is above. Example: with keys 1, 2 and 3
                        // and idValue 3, the fallback returns 1.
                        string query = string.Format(
                                "SELECT TOP 1 * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC",
                                table, idField, EscapeLiteral(idValue));

                        NSSQLServer fichero = new NSSQLServer(m_dbSettings);
                        fichero.Query(query);
                        if (!fichero.HasRows && !fichero.HasErrors) {
                                fichero.CloseReader();
                                query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} ASC",
                                        table, idField);

                                fichero.Query(query);
                        }

                        return fichero;
                }


                /// <summary>
                /// Recupera el registro posterior al actual, restringiendo por una constante.
                /// </summary>
                public override TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue) {

                        // The search and the wrap-around both stay inside the constantKey group,
                        // and the wrap goes to the group's smallest key.
                        string query = string.Format(
                                "SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC",
                                table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));

                        NSSQLServer fichero = new NSSQLServer(m_dbSettings);
                        fichero.Query(query);
                        if (!fichero.HasRows && !fichero.HasErrors) {
                                fichero.CloseReader();
                                query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC",
                                        table, constantKey, EscapeLiteral(constantValue), idField);
                                fichero.Query(query);
                        }

                        return fichero;
                }

                /// <summary>
                /// Recupera el registro posterior al actual en la contabilidad de informes, restringiendo por una constante.
                /// </summary>
                public override TELVORIA NextReport(string table, string idField, string idValue, string idType) {

                        // Works like the group-restricted Next, with Tipo as the group column and
                        // idType as its value.
                        string query = string.Format(
                                "SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC",
                                table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));

                        NSSQLServer fichero = new NSSQLServer(m_dbSettings);
                        fichero.Query(query);
                        if (!fichero.HasRows && !fichero.HasErrors) {
                                fichero.CloseReader();
                                query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC",
                                        table, EscapeLiteral(idType), idField);
                                fichero.Query(query);
                        }
                        return fichero;
                }


                /// <summary>
                /// Graba una foto em la BD
                /// </summary>
                public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
                {
                        // Only the table name gets the "[c]" substitution; the query text does not
                        // pass through ParseQuery.
                        table = table.Replace("[c]", m_companyId);

                        SqlConnection sqlConnection = new SqlConnection(connectionString);

                        bool result;

                        try
                        {
                                sqlConnection.Open();
                                SqlCommand sqlCommand;

                                // The image goes in the last column, so fields lists the data
                                // columns followed by the image column and has one more entry than
                                // data. Example: fields {Id, Name, Photo} and data {5, Ann} give
                                // INSERT INTO T ([Id],[Name],[Photo]) VALUES ('5','Ann',@image).
                                string query = string.Format("INSERT INTO {0} ([{1}]) " +
                                        "VALUES ('{2}',@image)",
                                        table,
                                        String.Join("],[", fields),
                                        String.Join("','", Array.ConvertAll<string, string>(data, EscapeLiteral)));

                                sqlCommand = new SqlCommand(query, sqlConnection);

                                // The bytes travel as a parameter sized to the exact length of
                                // photo, not as text inside the statement.
                                sqlCommand.Parameters.Add("@image", SqlDbType.Binary, photo.Length);
                                sqlCommand.Parameters["@image"].Value = photo;
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();

                                result = true;
                        }
                        catch (System.Data.SqlClient.SqlException ex)
                        {
                                // Only SqlException is caught here, and Err.Code keeps whatever
                                // value it held before.
                                Err.Description = ex.Message;
                                result = false;
                        }
                        finally
                        {
                                sqlConnection.Close();
                                sqlConnection.Dispose();
                        }
                        return result;
                }

                /// <summary>
                /// Graba una foto em la BD
                /// </summary>
                public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
                {
                        table = table.Replace("[c]", m_companyId);

                        SqlConnection sqlConnection = new SqlConnection(connectionString);

                        bool result;

                        try
                        {
                                sqlConnection.Open();

                                // The condition follows the parameter directly, so it must carry
                                // its own WHERE keyword, unlike key in Save. Example: "WHERE Id =
                                // 5" gives UPDATE T SET [Photo] = @image WHERE Id = 5. An empty
                                // condition updates every row.
                                string query = "UPDATE " + table + " SET [" + field + "] = @image " + condition;
                                SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);

                                sqlCommand.Parameters.Add("@image", SqlDbType.Binary, image.Length);
                                sqlCommand.Parameters["@image"].Value = image;
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();

                                result = true;
                        }
                        catch (System.Data.SqlClient.SqlException ex) {
                                Err.Description = ex.Message;
                                result = false;
                        } finally {
                                sqlConnection.Close();
                                sqlConnection.Dispose();
                        }
                        return result;
                }

                /// <summary>
                /// Toma una imagen de una picturebox y la guarda en un campo
                /// para la condición dada
                /// </summary>
                public override bool PictureBoxToBD(Image image, string table, string field, string condition)
                {
                        table = table.Replace("[c]", m_companyId);

                        SqlConnection sqlConnection = new SqlConnection(connectionString);

                        bool result;

                        try
                        {
                                sqlConnection.Open();
                                SqlCommand sqlCommand;

                                // The field name is used without brackets here, unlike in
                                // ModifyFaceInDB.
                                string query = "UPDATE " + table + " SET " + field + "=@image " + condition;
                                sqlCommand = new SqlCommand(query, sqlConnection);

                                // The image is re-encoded as JPEG whatever its original format
                                // was. Position is reset because Save leaves the stream at its
                                // end, and the bytes are then copied into an array of the stream's
                                // length.
                                MemoryStream stream = new MemoryStream();
                                image.Save(stream, ImageFormat.Jpeg);
                                byte[] photo = new byte[stream.Length];
                                stream.Position = 0;
                                stream.Read(photo, 0, (int)stream.Length);

                                // The parameter is typed as SqlDbType.Image and sized to the JPEG
                                // byte count.
                                sqlCommand.Parameters.Add("@image", SqlDbType.Image, (int) stream.Length);
                                sqlCommand.Parameters["@image"].Value = photo;
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();

                                result = true;
                        }
                        catch (System.Data.SqlClient.SqlException ex)
                        {
                                Err.Description = ex.Message;
                                result = false;
                        }
                        finally
                        {
                                sqlConnection.Close();
                                sqlConnection.Dispose();
                        }
                        return result;
                }


                /// <summary>
                /// Recupera un mixed del dataReader de la consulta
                /// </summary>
                public override object GetData(string Column) {
                        // Passes string.Empty as the default, so a NULL column gives back an empty
                        // string object rather than null.
                        return GetData(Column, string.Empty);
                }

                /// <summary>
		/// Recupera un mixed del dataReader de la consulta
		/// </summary>
                public override object GetData(string Column, object Default) {
                        // Requires that Query has produced a reader and that Read returned true.
                        // An unknown column name makes the reader's indexer throw
                        // IndexOutOfRangeException.
                        if (m_dr[Column] == System.DBNull.Value)
                                return Default;
                        return m_dr[Column];
                }

           
                /// <summary>
                /// Recupera un string del dataReader de la consulta
                /// </summary>         
                public override string GetString(string Column) {
                        return GetString(Column, string.Empty);
                }

                /// <summary>
		/// Recupera un string del dataReader de la consulta
		/// </summary>
                public override string GetString(string Column, string Default) {
                        if (m_dr[Column] == System.DBNull.Value)
                                return Default;
                        // A non-NULL value is cast to string, so the column must have a character
                        // type or the cast throws InvalidCastException. Leading and trailing
                        // blanks, such as the padding of char columns, are trimmed.
                        return ((string) m_dr[Column]).Trim();
                }

                /// <summary>
                /// Recupera un int del dataReader de la consulta
                /// </summary>
                public override int GetInt(string Column) {
                        return GetInt(Column, 0);
                }

                /// <summary>
		/// Recupera un int del dataReader de la consulta
		/// </summary>
                public override int GetInt(string Column, int Default)
                {
			if (m_dr[Column] == System.DBNull.Value)
				return Default;
			// Convert accepts any convertible value: a bit true gives 1, and a decimal 7.5 rounds
			// to even and gives 8.
			return Convert.ToInt32(m_dr[Column]);
		}


                /// <summary>
                /// Recupera un decimal del dataReader de la consulta
                /// </summary>
                public override decimal GetDecimal(string Column) {
                        return this.GetDecimal(Column, 0);
                }

                /// <summary>
		/// Recupera un decimal del dataReader de la consulta
		/// </summary>
                public override decimal GetDecimal(string Column, decimal Default)
                {
			if (m_dr[Column] == System.DBNull.Value)
				return Default;
			// Integer and floating values are converted too. A float outside decimal's range
			// throws OverflowException.
			return Convert.ToDecimal(m_dr[Column]);
		}

                /// <summary>
                /// Recupera un bool del dataReader de la consulta
                /// </summary>
                public override bool GetBool(string Column) {
                        return this.GetBool(Column, false);
                }


                /// <summary>
		/// Recupera un bool del dataReader de la consulta
		/// </summary>
                public override bool GetBool(string Column, bool Default)
                {
			if (m_dr[Column] == System.DBNull.Value)
				return Default;
			// Convert.ToBoolean treats any nonzero number as true. A string column must hold
			// "True" or "False", in any letter case.
			return Convert.ToBoolean(m_dr[Column]);
		}


                /// <summary>
                /// Recupera el bitmap del campo de una columna indicada del resultado de la consulta
                /// </summary>
                public override Image GetFoto(string column) {
                        // The column must hold a byte array. Bytes that are not a readable image
                        // give null, just as a NULL column does.
                        if (m_dr[column] != DBNull.Value) {
                                byte[] photo = (byte[]) this.m_dr[column];
                                try {
                                        // The stream stays open because Image.FromStream needs its
                                        // source stream for as long as the image exists.
                                        MemoryStream stream = new MemoryStream(photo);
                                        return Image.FromStream(stream);
                                } catch {
                                }
                        }       
                        return null;
                }


                /// <summary>
                /// Acceder al siguiente registro del resultado de la consulta
                /// </summary>
                public override bool Read() {
                    // Returns false both when no reader is held and when the rows are used up.
                    return (this.m_dr != null && this.m_dr.Read());
                }

                /// <summary>
                /// Cierra el DataReader de la consulta
                /// </summary>
                public override void CloseReader() {
                        // Setting the field to null makes Read, HasRows and FieldCount report an
                        // empty result afterwards. For a non-transactional Query, closing the
                        // reader also closes its connection.
                        if (this.m_dr != null) {
                                this.m_dr.Close();
                                this.m_dr = null;
                        }
                }

                /// <summary>
                /// Método para ejecutar una consulta sql de selección.
                /// </summary>
                public override void Query(string query, bool useTransaction) {
                        // Without a transaction, CommandBehavior.CloseConnection passes the
                        // connection's lifetime to the reader, so the connection stays open until
                        // CloseReader. With a transaction, the reader runs on the shared
                        // connection. The connection string built here does not enable multiple
                        // active result sets, so that reader must be closed before the next
                        // transactional statement.
                        try {
                                ParseQuery(ref query);
                                
                                if (!useTransaction) {
                                    
                                    SqlConnection sqlConnection = new SqlConnection(connectionString);
                                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
                                    sqlConnection.Open();
                                    this.m_dr = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                                    sqlCommand.Dispose();
                                }
                                else {
                                        if (!IsTransactionOpen()) {
                                                transactionCnn = new SqlConnection(connectionString);
                                                transactionCnn.Open();
                                                // Snapshot isolation requires
                                                // ALLOW_SNAPSHOT_ISOLATION on the database. Without
                                                // it, the first statement in the transaction fails
                                                // with a SqlException, which is caught below.
                                                transaction = transactionCnn.BeginTransaction(IsolationLevel.Snapshot);
                                        }
                                        SqlCommand sqlCommand = new SqlCommand(query, transactionCnn, transaction);
                                        this.m_dr = sqlCommand.ExecuteReader();
                                }
                                // HasErrors describes only the latest Query. The navigation
                                // methods check it to decide whether to run their fallback query.
                                HasErrors = false;
                        }
                        catch (System.Data.SqlClient.SqlException Exception) {
                                Err.Code = Exception.Errors[0].Number.ToString();
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, Exception.Message);
                                HasErrors = true;
                        }
                        catch (System.InvalidOperationException e) {
                                Err.Code = "-1";
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, e.Message);
                                HasErrors = true;
                        }
                }


                /// <summary>
                /// Disposing a transaction that was never committed rolls it back on the server.
                /// The connection is closed but the field keeps the object, which IsTransactionOpen
                /// then sees as not open, so the next transactional call starts afresh.
                /// </summary>
                public override void CloseTransaction() {
                        if (transaction != null) {
                                transaction.Dispose();
                                transaction = null;
                        }

                        if (transactionCnn != null) {
                                transactionCnn.Close();
                                transactionCnn.Dispose();
                        }
 
                }

		public override bool RollbackTransaction()
		{
                    try {
                        // Checks the connection's state rather than the transaction field. With
                        // nothing open, this method still returns true.
                        if (IsTransactionOpen())
                            transaction.Rollback();

                        return true;
                    }
                    catch (System.InvalidOperationException e) {
                        Err.Description = e.Message;
                        return false;   // No se pudo ni siquiera deshacer cambios (la transacción no es válida)
                    }
                    catch (System.ArgumentException e)
                    {
                        Err.Description = e.Message;
                        return false;   // Transacción abierta. No se pudo revertir la transacción
                    }
                    finally {
                        // Runs whether the rollback succeeded or failed, so after this call no
                        // transaction is pending.
                        CloseTransaction();
                    }
		}

                /// <summary>
                /// Confirma los cambios realizados en la base de datos durante la transacción actual
                /// </summary>
                public override bool CommitTransaction() {
                        // Returns true when there is nothing to commit. If Commit throws, the
                        // finally block disposes the transaction, and that rolls back whatever is
                        // still pending.
                        try
                        {
                            if (transaction != null) {
                                transaction.Commit();
                                CloseTransaction();
                            }

                            return true;
                        }
                        catch (System.InvalidOperationException e)
                        {
                                Err.Description = e.Message;
                                return false;
                        }
                        catch (System.ArgumentException e)
                        {
                                Err.Description = e.Message;
                                return false;
                        }
                        finally {
                            CloseTransaction();
                        }
                }

                /// <summary>
                /// Verifica si la transacción ya se encuentra abierta
                /// </summary>
                protected bool IsTransactionOpen() {
                        // Open means transactionCnn exists and is in the Open state. After
                        // CloseTransaction the connection is Closed, so this returns false.
                        if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
                                return true;

                        return false;
                }


		/// <summary>
		/// Guarda una nueva fila a la tabla con transacciones
		/// </summary>      
                public override bool TransactionSave(string table, string[] columns, string[] values)
                {
                        string query;

                        for (int i = 0; i < values.Length; i++)
                        {
                                // Doubles the quotes in the caller's array in place, as the
                                // non-transactional Save does.
                                values[i] = values[i].Replace("'", "''");
                        }

                        // "[c]" in the table name is replaced here; ParseQuery in
                        // TransactionalNonQuery then finds no token left in it.
                        query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
                                table.Replace("[c]", m_companyId),
                                String.Join("],[", columns),
                                String.Join("', '", values));

                        // The row becomes permanent only after CommitTransaction. A false result
                        // leaves the transaction open for the caller to roll back.
                        return (TransactionalNonQuery(query));
                }

		/// <summary>
		/// Agrega una fila a la tabla con transacciones
		/// </summary>       
                public override bool TransactionSave(string table, string[] columns, string[] values, string key)
                {
                        string query;

                        string[] setValues = new string[columns.Length];

                        for (int i = 0; i < columns.Length; i++)
                        {
                                // Values are paired with columns by index, and the caller's array
                                // is left unchanged.
                                setValues[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
                        }

                        // An empty key updates every row of the table inside the transaction.
                        if (key == string.Empty)
                        {
                                query = string.Format("UPDATE {0} SET {1}",
                                        table.Replace("[c]", m_companyId), String.Join(", ", setValues));
                        }
                        else
                        {
                                query = string.Format("UPDATE {0} SET {1} WHERE {2}",
                                        table.Replace("[c]", m_companyId),
                                        String.Join(", ", setValues),
                                        key);
                        }
                        return (TransactionalNonQuery(query));
                }


                /// <summary>
                /// Elimina todas las filas de una tabla con transacciones
                /// </summary>
                public override bool TransactionDelete(string table)
                {
                        string query;
                        // Deletes every row, but only when the transaction is later committed.
                        query = "DELETE FROM " + table.Replace("[c]", m_companyId);
                        return (this.TransactionalNonQuery(query));
                }

                /// <summary>
                /// Elimina las filas de una tabla que cumples con esta condición (con transacciones)
                /// </summary>
                public override bool TransactionDelete(string table, string condition)
                {
                        // The condition is inserted exactly as given after WHERE.
                        string query = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;
                        return (this.TransactionalNonQuery(query));
                }




                /// <summary>
                /// Ejecuta una sentencia que no devuelve registros (con transacciones)
                /// </summary>
                public override bool TransactionalNonQuery(string query)
                {
                        // The first call opens the connection and starts a Snapshot transaction
                        // named "SqlTransaction"; later calls reuse it until Commit or Rollback. A
                        // failure returns false and leaves the transaction open.
                        try {
                                ParseQuery(ref query);

                                if (!IsTransactionOpen()) {
                                        transactionCnn = new SqlConnection(connectionString);
                                        transactionCnn.Open();
                                        transaction = transactionCnn.BeginTransaction(IsolationLevel.Snapshot, "SqlTransaction");
                                }

                                // A reader still open from Query(..., true) on this connection
                                // makes ExecuteNonQuery throw InvalidOperationException, which is
                                // reported with code "-1".
                                using (SqlCommand command = new SqlCommand(query, transactionCnn)) {
                                        command.Transaction = transaction;
                                        command.ExecuteNonQuery();
                                        return (true);
                                }
                        }
                        catch (System.Data.SqlClient.SqlException Exception)
                        {
                                Err.Code = Exception.Errors[0].Number.ToString();
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, Exception.Message);
                        }
                        catch (System.InvalidOperationException e)
                        {
                                Err.Code = "-1";
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server error: {1}{2}", query, (char) 13, e.Message);
                        }
                        return (false);
                }


		/// <summary>
		/// Ejecuta una consulta devolviendo un único valor (fila por columna)
		/// </summary>
                public override long TransactionScalar(string query)
                {
                        // Follows the same rules as Scalar: -1 on failure, and 0 for NULL or for
                        // no row. It also joins the shared transaction, opening one if none is
                        // open.
                        long result = -1;
                        try
                        {
                                ParseQuery(ref query);

                                if (!IsTransactionOpen())
                                {
                                        transactionCnn = new SqlConnection(connectionString);
                                        transactionCnn.Open();
                                        transaction = transactionCnn.BeginTransaction(IsolationLevel.Snapshot);
                                }
                                object res;

                                using (SqlCommand command = new SqlCommand(query, transactionCnn, transaction)) {
                                        res = command.ExecuteScalar();
                                }

                                if (res == System.DBNull.Value) {
                                        result = 0;
                                } else {
                                        result = Convert.ToInt64(res);
                                }
                        }
                        catch (System.Data.SqlClient.SqlException Exception)
                        {
                                // The code here is ErrorCode, which is the HRESULT, not the server
                                // error number that Scalar records.
                                Err.Code = Exception.ErrorCode.ToString();
                                Err.Description = string.Format("Query: {1}{0}" + "\r\n" + 
                                        "Sql Server Error: {1}{2}", query, (char) 13, Exception.Message);
                        }
                        catch (System.InvalidOperationException e)
                        {
                                Err.Code = "-1";
                                // The description here is only the query, a carriage return and
                                // the message, with no labels.
                                Err.Description = query + '\r' + e.Message;
                        }
                        return (result);
                }

                /// <summary>
                /// Toma una imagen de una picturebox y la guarda en un campo / con transacciones
                /// </summary>
                public override bool TransactionalPictureBoxToBD(Image image, string table, 
                        string field, string condition)
                {
                        bool result;

                        // Opens the shared transaction in the same way as TransactionalNonQuery,
                        // so the update becomes permanent only after CommitTransaction.
                        if (!IsTransactionOpen())
                        {
                                transactionCnn = new SqlConnection(connectionString);
                                transactionCnn.Open();
                                transaction = transactionCnn.BeginTransaction(IsolationLevel.Snapshot, "SqlTransaction");
                        }

                        // The query does not pass through ParseQuery; only the table name gets the
                        // "[c]" substitution.
                        string query = "UPDATE " + table.Replace("[c]", m_companyId) + " SET " + field + "=@image " + condition;
                        SqlCommand sqlCommand = new SqlCommand(query, transactionCnn, transaction);

                        // Encodes the image as JPEG and copies the bytes in the same way as
                        // PictureBoxToBD.
                        MemoryStream stream = new MemoryStream();
                        image.Save(stream, ImageFormat.Jpeg);
                        byte[] photo = new byte[stream.Length];
                        stream.Position = 0;
                        stream.Read(photo, 0, (int)stream.Length);

                        sqlCommand.Parameters.Add("@image", SqlDbType.Image, (int)stream.Length);
                        sqlCommand.Parameters["@image"].Value = photo;

                        try
                        {
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();
                                result = true;
                        }
                        catch (System.Data.SqlClient.SqlException Exception)
                        {
                                // Only the failure of the execution is reported here, and the
                                // transaction stays open for the caller to decide on.
                                Err.Description = Exception.Message;
                                result = false;
                        }

                        return (result);
                }

                /// <summary>
                /// Exposes the shared connection. The setter casts, so an IDbConnection that is not
                /// a SqlConnection throws InvalidCastException; setting it leaves the transaction
                /// field unchanged.
                /// </summary>
                public override IDbConnection TransactionalConnection {
                    get {
                        return transactionCnn;
                    }
                    set {
                        transactionCnn = (SqlConnection) value;
                    }
                }

		/// <summary>
		/// Devuelve el nombre del campo indicado en la posición x
		/// </summary>
		public override string GetFieldName(int i) {
			// Takes a zero-based column index into the current reader and requires a reader to be
			// present.
			return this.m_dr.GetName(i);
		}


		/// <summary>
		/// Recupera el número de campos devueltos por la consulta
		/// </summary>
                public override int FieldCount {
                        get {
                                // Returns 0 when no reader is held, which also happens after
                                // CloseReader.
                                if (m_dr != null) {
                                        return m_dr.FieldCount;
                                }
                                return 0;
                        }
                }


		/// <summary>             
		///  Informa si el resultado tiene registros
		/// </summary>             
                public override bool HasRows {
                        get {
                                // Tells whether the result set has any row at all, however far
                                // Read has advanced. The navigation methods rely on it before any
                                // Read.
                                if (m_dr != null) {
                                        return this.m_dr.HasRows;
                                }
                                return false;
                        }
                }

		public override long GetLong(string column) {
                        // The default 0 goes to the overload whose default parameter is an int,
                        // and is widened to long on return.
                        return GetLong(column, 0);
                }

                /// <summary>
		/// Recupera un long del dataReader de la consulta
		/// </summary>
                public override long GetLong(string Column, int Default)
                {
			if (m_dr[Column] == System.DBNull.Value)
				return Default;
			// Example: a decimal 9.5 rounds to even and gives 10, and an int 42 gives 42L.
			return Convert.ToInt64(m_dr[Column]);
		}


                /// <summary>
                /// Verifica si existe una tabla con el nombre dado (en transacción)
                /// </summary>
                public bool TransactionTableExists(string tableName) {
                        // Counts the user tables (xtype 'U') in sysobjects with that name. Because
                        // this runs through TransactionScalar, it opens the shared transaction if
                        // none is open, and a failure returns -1, which reads as false.
                        string query = string.Format("SELECT count(name) " +
                                                     "FROM sysobjects WHERE xtype = 'U' AND name='{0}'",
                                                     tableName == null ? tableName : tableName.Replace("'", "''"));

                        return (this.TransactionScalar(query) > 0);
                }

                public override bool DatabaseExists(string name) {
                        string safeName = name == null ? name : name.Replace("'", "''");
                        // Searches the server-wide sysdatabases list outside any transaction. A
                        // failure returns -1 and so gives false.
                        return Scalar("SELECT COUNT(*) FROM sysdatabases WHERE (name = '" + safeName + "')") > 0;
                }


                /// <summary>
                /// Verifica si un campo existe en una tabla (en transacción)
                /// </summary>
                public FieldExists TransactionFieldExits(string table, string field) {
                        FieldExists exists = FieldExists.FieldNotExists;

                        // Opens a transactional reader over the whole table only to read its
                        // column names; no row is read.
                        Query("SELECT * FROM " + table, true);

                        // On an error the reader is closed and DbError is returned, which lets a
                        // caller tell a failed query from a missing field.
                        if (HasErrors) {
                                CloseReader();
                                return FieldExists.DbError;
                        }

                        // Stops at the first match. The comparison ignores letter case through
                        // ToUpper, so "Photo" matches "PHOTO".
                        for (int i = 0; exists == FieldExists.FieldNotExists && i < FieldCount; i++) {
                                if (GetFieldName(i).ToUpper() == field.ToUpper()) {
                                        exists = FieldExists.FieldExits;
                                }
                        }
                        // Closing the reader frees the shared connection for the next
                        // transactional statement, which would otherwise fail.
                        CloseReader();
                        return exists;
                }

		/// <summary>
		/// Obtiene los separadores numéricos.
		/// </summary>
		/// <param name="decimalSeparator">Separador decimal</param>
		/// <param name="thousandSeparator">Separador de miles</param>
		/// <returns>Si pudo leer los separadores</returns>
                public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator) {
                        // The separators are fixed values, not read from the server, and the
                        // method always reports success.
                        thousandSeparator = ",";
                        decimalSeparator = ".";

                        return true;
                }

                /// <summary>
                /// Realiza el reemplazo de constantes en la consulta
                /// </summary>
                private string ParseQuery(ref string query) {
                        // Replaces every "[c]" token with the company id, writes the result back
                        // through ref and also returns it. Example: company id "01" turns "SELECT
                        // * FROM Clientes[c]" into "SELECT * FROM Clientes01". A null company id
                        // removes the token.
                        query = query.Replace ("[c]", m_companyId);
                        return query;
                }

                /// <summary>
                /// Duplica las comillas simples de un valor literal de texto
                /// </summary>
                private static string EscapeLiteral(string value) {
                        // Null passes through as null. Otherwise every single quote becomes two,
                        // so O'Neil becomes O''Neil and stays inside one quoted literal.
                        return value == null ? value : value.Replace("'", "''");
                }

                /// <summary>
                /// The navigation methods build their result instances from m_dbSettings, so a
                /// string set here does not carry over to them.
                /// </summary>
                public string ConnectionString{
                    get {
                        return connectionString;
                    }
                    set {
                        connectionString = value;
                    }
                }
        }
}
