#region

using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;

#endregion

namespace BD
{
    internal class NSSQLite : TELVORIA
    {
        /// <summary>
        /// Transaction Connnection
        /// </summary>
        private System.Data.SQLite.SQLiteConnection transactionCnn;

        /// <summary>
        /// Transaction
        /// </summary>
        private System.Data.SQLite.SQLiteTransaction transaction;

        /// <summary>
        /// Connection string
        /// </summary>
        private static string connectionString = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="databaseSettings"></param>
        public NSSQLite(DbSettings databaseSettings)
        {
            m_dbSettings = databaseSettings;
            m_companyId = databaseSettings.CompanyId;
            // ConnectionString is static, so every constructed instance, including the temporary
            // ones that Previous and Next create, rewrites the one string all instances open. The
            // last settings built decide which file every later call uses.
            this.ObtainConnectionString(databaseSettings.Database);
            CurrentServer = ServerType.SQLite;
        }

        /// <summary>
        /// Connection string shared by the SQLite instances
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
        /// Create a Database
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public override bool CreateDatabase(string databaseName)
        {
        	// Returns true whenever no exception is thrown.
        	System.Data.SQLite.SQLiteConnection.CreateFile(string.Format(databaseName));
            return true;
        }

        /// <summary>
        /// Create SQLite database connection string
        /// </summary>
        /// <param name="database">Full path database name</param>
        private void ObtainConnectionString(string database)
        {
            // FailIfMissing makes Open throw when the file is absent instead of silently creating
            // an empty database. CreateDatabase is what makes the file.
            connectionString = string.Format("data source={0};FailIfMissing=True", database);
        }

        /// <summary>
        /// SQLite database connection string Builder
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="database">  </param>
        /// <param name="authentificationType"></param>
        /// <param name="serverAddress"></param>
        /// <returns></returns>
        public string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            // Only database is used, and the result is not stored in the shared connection string.
            return string.Format("data source={0};FailIfMissing=True", database);
        }

        /// <summary>
        /// Set a Non Query Query
        /// </summary>
        /// <param name="query">SQL Query</param>
        /// <returns>True if successful</returns>
        public override bool NonQuery(string query)
        {
            bool success = false;

            //Prepares Connection
            System.Data.SQLite.SQLiteConnection cnn = new System.Data.SQLite.SQLiteConnection(connectionString);

            // Only SQLite and InvalidOperation exceptions are turned into false with Err filled.
            // Others propagate, after finally has closed the connection. Each call uses its own
            // connection, so it commits on its own.
            try
            {
                //Open Connection
                cnn.Open();

                //Creates the command
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(query, cnn))
                {
                    //Executes the query
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }

                //If everything has gone well then we can return true
                success = true;
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                // {2} is a carriage return, so the text reads "Query: \r<query>\r\nSQLite error:
                // \r<message>".
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Tests Database conexion
        /// </summary>
        public override bool TestConnection()
        {
            try
            {
                //Prepares Connection
                using (System.Data.SQLite.SQLiteConnection cnn = new System.Data.SQLite.SQLiteConnection(connectionString))
                {
                    cnn.Open();
                    cnn.Close();
                    cnn.Dispose();
                }
                return true;
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                // Error code 4060 is reported as "6" and 1 as "1". Any other SQLite code is kept
                // as its number.
                if (ex.ErrorCode == 1)
                {
                    Err.Code = "1";
                }
                else if (ex.ErrorCode == 4060)
                {
                    Err.Code = "6";
                }
                Err.Description = ex.Message;
            }
            catch (Exception ex)
            {
                Err.Code = "-1";
                Err.Description = String.Format("ConnectionString = {0} {2} {1}", connectionString, ex.Message, '\r');
            }

            return false;
        }

        /// <summary>
        /// Sends a Query for Scalar type (e.g.:MAX, COUNT)
        /// </summary>
        /// <param name="query">SQL Query</param>
        /// <returns>Results as Long, -1 on error</returns>
        public override long Scalar(string query)
        {
            // -1 marks an error, with Err filled. A NULL result, such as MAX over an empty table,
            // gives 0. An empty result set also gives 0, because Convert.ToInt64 maps null to 0. A
            // value that cannot be converted throws.
            long result = -1;

            //Prepares Connection
            System.Data.SQLite.SQLiteConnection cnn = new System.Data.SQLite.SQLiteConnection(connectionString);

            try
            {
                //Open Connection
                cnn.Open();

                //Creates the command
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(query, cnn))
                {
                    //Executes the query
                    object data = cmd.ExecuteScalar();
                    if (data == DBNull.Value)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = Convert.ToInt64(data);
                    }
                    cmd.Dispose();
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Save a new record to the database.
        /// </summary>
        /// <param name="table">Table name</param>
        /// <param name="columns">Columns array</param>
        /// <param name="values">Values Array</param>
        /// <returns>True on success.</returns>
        public override bool Save(string table, string[] columns, string[] values)
        {
            //Clean Values
            for (int i = 0; i < values.Length; i++)
            {
                // Quotes are doubled in place, so the caller's array is modified. For example,
                // {"O'Neil","5"} becomes VALUES ('O''Neil', '5'). Every value is inserted as a
                // text literal, and a null entry throws before any query is built.
                values[i] = values[i].Replace("'", "''");
            }

            //Buid Insert Query String
            string query = String.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table, String.Join("],[", columns), String.Join("', '", values));

            return NonQuery(query);
        }

        /// <summary>
        /// Save a new record to the database.
        /// </summary>
        /// <param name="table">Table name</param>
        /// <param name="columns">Columns array</param>
        /// <param name="values">Values Array</param>
        /// <param name="key"></param>
        /// <returns>True on success.</returns>
        public override bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] arr = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                // Values must be at least as long as columns. Extra values are ignored, and a
                // shorter array throws IndexOutOfRangeException.
                arr[i] = String.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // key is raw SQL placed after WHERE. An empty key updates every row of the table.
            if (key == string.Empty)
            {
                query = string.Format("UPDATE {0} SET {1}", table, String.Join(", ", arr));
            }
            else
            {
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, String.Join(", ", arr), key);
            }
            return NonQuery(query);
        }

        /// <summary>
        /// Deletes ALL the records from the specified table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override bool Delete(string table)
        {
            // With no condition, every row of the table is removed.
            string query = "DELETE FROM " + table;
            return NonQuery(query);
        }

        /// <summary>
        /// Deletes ALL the records from the specified table meeting the conditions.
        /// </summary>
        /// <param name="table">Table to delete</param>
        /// <param name="condition">Condition parameter.</param>
        /// <returns></returns>
        public override bool Delete(string table, string condition)
        {
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(query);
        }

        /// <summary>
        /// Return the previous record of the specified value for the specified table
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="id">Previous ID</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA Previous(string table, string id)
        {
            return this.Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Doubles the single quotes of a value placed inside a quoted SQL string literal
        /// </summary>
        /// <param name="value">Literal value</param>
        /// <returns>Value ready to be placed between single quotes</returns>
        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Return the previous record of the specified value for the specified table
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="idField">Column to search for</param>
        /// <param name="idValue">Previous ID</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA Previous(string table, string idField, string idValue)
        {
            // The id goes in as a quoted literal. A column with INTEGER or NUMERIC affinity still
            // compares numerically, but a TEXT column compares as strings, so '10' comes before
            // '9'. table and idField go into the SQL text unchanged and must be valid identifiers.
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeLiteral(idValue));

            // A separate instance keeps this object's reader untouched. The returned object owns
            // its reader, and the caller must close it.
            NSSQLite data = new NSSQLite(m_dbSettings);
            data.Query(query);

            //Reset to the last record on failure
            if (!data.HasRows && !data.HasErrors)
            {
                // The first reader is closed before the second query so its connection is released
                // before m_dr is replaced.
                data.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 1", table, idField);
                data.Query(query);
            }

            return (TELVORIA)data;
        }

        /// <summary>
        /// Internal Method that fetches the "Previous" record from the database.
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="idField">Column to search for</param>
        /// <param name="idValue">Previous ID</param>
        /// <param name="constantKey">Constant key to filter by</param>
        /// <param name="constantValue">Constant Value</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));

            NSSQLite data = new NSSQLite(m_dbSettings);
            data.Query(query);

            //Reset to the last record on failure
            if (!data.HasRows && !data.HasErrors)
            {
                data.CloseReader();
                // The fallback keeps the constantKey filter, so wrap-around stays inside the same
                // group of records.
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 1", table, constantKey, EscapeLiteral(constantValue), idField);
                data.Query(query);
            }

            return (TELVORIA)data;
        }

        /// <summary>
        /// Internal Report Method that fetches the "Previous" record from the database.
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="idField">Column to search for</param>
        /// <param name="idValue">Previous ID</param>
        /// <param name="idType">Type Key</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 1",
                table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));

            NSSQLite data = new NSSQLite(m_dbSettings);
            data.Query(query);

            //Reset to the last record on failure
            if (!data.HasRows && !data.HasErrors)
            {
                data.CloseReader();
                // The column Tipo is fixed for report navigation. The fallback wraps to the
                // highest id of that type.
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 1", table, EscapeLiteral(idType), idField);
                data.Query(query);
            }

            return (TELVORIA)data;
        }

        /// <summary>
        /// Return the existing record with the next ID on the specified table.
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="id">The Next ID</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA Next(string table, string id)
        {
            return this.Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Return the existing record with the next ID on the specified table.
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="idField">Column to search for</param>
        /// <param name="idValue">The Next ID</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA Next(string table, string idField, string idValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeLiteral(idValue));

            NSSQLite data = new NSSQLite(m_dbSettings);
            data.Query(query);

            //Reset to the first record on failure
            if (!data.HasRows && !data.HasErrors)
            {
                data.CloseReader();
                // When no larger id exists, the search wraps to the lowest id.
                query = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 1", table, idField);
                data.Query(query);
            }

            return (TELVORIA)data;
        }

        /// <summary>
        /// Internal Method that fetches the "Next" record from the database.
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="idField">Column to search for</param>
        /// <param name="idValue">Previous ID</param>
        /// <param name="constantKey">Constant key to filter by</param>
        /// <param name="constantValue">Constant Value</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));

            NSSQLite data = new NSSQLite(m_dbSettings);
            data.Query(query);

            //Reset to the first record on failure
            if (!data.HasRows && !data.HasErrors)
            {
                data.CloseReader();
                // The fallback wraps to the lowest id within the constantKey group.
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 1", table, constantKey, EscapeLiteral(constantValue), idField);
                data.Query(query);
            }

            return (TELVORIA)data;
        }

        /// <summary>
        /// Internal Report Method that fetches the "Next" record from the database.
        /// </summary>
        /// <param name="table">Table to query</param>
        /// <param name="idField">Column to search for</param>
        /// <param name="idValue">Previous ID</param>
        /// <param name="idType">Type Key</param>
        /// <returns>TELVORIA Object with the query</returns>
        public override TELVORIA NextReport(string table, string idField, string idValue, string idType)
        {
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 1",
                table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));

            NSSQLite data = new NSSQLite(m_dbSettings);
            data.Query(query);

            //Reset to the last record on failure
            if (!data.HasRows && !data.HasErrors)
            {
                data.CloseReader();
                // The fallback wraps to the lowest id of that type, matching the ascending order
                // of the first query.
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 1", table, EscapeLiteral(idType), idField);
                data.Query(query);
            }

            return (TELVORIA)data;
        }

        /// <summary>
        /// Saving a picture is not supported for SQLite
        /// </summary>
        /// <param name="table">Table source</param>
        /// <param name="fields"> </param>
        /// <param name="data"> </param>
        /// <param name="photo">Byte[] to save</param>
        /// <returns>Always false</returns>
        public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            // Returns false without setting Err.
            return false;
        }

        /// <summary>
        /// Updating a picture is not supported for SQLite
        /// </summary>
        /// <param name="table">Source table</param>
        /// <param name="field">Field </param>
        /// <param name="condition">Condition</param>
        /// <param name="image">Byte Image</param>
        /// <returns>Always false</returns>
        public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            return false;
        }

        /// <summary>
        /// Saving a picture is not supported for SQLite
        /// </summary>
        /// <param name="image">PictureBox to save</param>
        /// <param name="table">Table source</param>
        /// <param name="field">Field where photo is stored</param>
        /// <param name="condition">Condition</param>
        /// <returns>Always false</returns>
        public override bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            return false;
        }
        #region DATABASE OBJECTS

        /// <param name="Column">Column name</param>
        /// <returns>The object at the specified column</returns>
        public override object GetData(string Column)
        {
            return this.GetData(Column, string.Empty);
        }
        
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if column is null</param>
        /// <returns>The object at the specified column</returns>
        public override object GetData(string Column, object Default)
        {
            // The indexer throws if m_dr is null, if Read has not returned true, or if the column
            // does not exist.
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            return m_dr[Column];
        }

        /// <param name="Column">Column name</param>
        /// <returns>The object at the specified column</returns>
        public override string GetString(string Column)
        {
            return this.GetString(Column, string.Empty);
        }
        
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if column is null</param>
        /// <returns>The object at the specified column</returns>
        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            // The cast throws InvalidCastException when SQLite stored the value as a number or
            // blob. Trim removes padding spaces.
            return ((string)m_dr[Column]).Trim();
        }

        /// <param name="Column">Column name</param>
        /// <returns>The object at the specified column</returns>
        public override int GetInt(string Column)
        {
            return this.GetInt(Column, 0);
        }
        
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if column is null</param>
        /// <returns>The object at the specified column</returns>
        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            // Convert.ToInt32 throws OverflowException outside the int range and FormatException
            // for non-numeric text.
            return Convert.ToInt32(m_dr[Column]);
        }

        /// <param name="Column">Column name</param>
        /// <returns>The object at the specified column</returns>
        public override Decimal GetDecimal(string Column)
        {
            return this.GetDecimal(Column, 0);
        }
        
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if column is null</param>
        /// <returns>The object at the specified column</returns>
        public override Decimal GetDecimal(string Column, Decimal Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            return Convert.ToDecimal(m_dr[Column]);
        }


        /// <param name="Column">Column name</param>
        /// <returns>The object at the specified column</returns>
        public override bool GetBool(string Column)
        {
            return this.GetBool(Column, false);
        }
        
        /// <param name="Column">Column name</param>
        /// <param name="Default">Default value if column is null</param>
        /// <returns>The object at the specified column</returns>
        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            // A stored integer converts as nonzero is true. Text converts only when it is "True"
            // or "False" in any case, and other text throws.
            return Convert.ToBoolean(m_dr[Column]);
        }

        /// <param name="column">Image column name</param>
        /// <returns>Returns the image object</returns>
        public override System.Drawing.Image GetFoto(string column)
        {
            if (m_dr[column] != DBNull.Value)
            {
                // The cast sits outside the try, so a column holding text or a number instead of a
                // blob throws InvalidCastException rather than returning null.
                byte[] readBuf = (byte[])m_dr[column];
                try
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(readBuf);
                    // The stream is left undisposed because an Image built by Image.FromStream
                    // needs its stream open for as long as the image lives. Bytes that cannot be
                    // decoded fall into the empty catch and give null.
                    return System.Drawing.Image.FromStream(stream);
                }
// ReSharper disable EmptyGeneralCatchClause
                catch { }
// ReSharper restore EmptyGeneralCatchClause
            }
            return null;
        }

        /// <summary>
        /// Reads the Query Results, point to next row
        /// </summary>
        /// <returns>True if it posses more records</returns>
        public override bool Read()
        {
            // Returns false without a reader, for example after a failed Query or after
            // CloseReader.
            return m_dr != null && m_dr.Read();
        }

        /// <summary>
        /// Closes the Reader and disposes the memory
        /// </summary>
        public override void CloseReader()
        {
            if (m_dr != null)
            {
                // For a non-transactional reader, closing it also closes its connection because of
                // CloseConnection.
                m_dr.Close();
                m_dr = null;
            }
        }
        #endregion

        #region TRANSACTIONS
        public override void Query(string query, bool useTransaction)
        {
            // The [c] placeholder becomes the company id before execution, here and in every
            // Transaction* method. NonQuery, Scalar, Save and Delete send their text unchanged.
            query = query.Replace("[c]", m_companyId);
            try
            {
                if (!useTransaction)
                {
                    System.Data.SQLite.SQLiteConnection cnn = new System.Data.SQLite.SQLiteConnection(connectionString);

                    using (var cmd = new System.Data.SQLite.SQLiteCommand(query, cnn))
                    {
                        //Open Connection
                        cnn.Open();
                        // CloseConnection hands the connection to the reader, which is why cnn is
                        // not in a using block. CloseReader is what finally closes it.
                        m_dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                        cmd.Dispose();
                    }
                }
                else
                {
                    // Reuses the connection already in a transaction, so reads see uncommitted
                    // writes made earlier through TransactionalNonQuery.
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new System.Data.SQLite.SQLiteConnection(connectionString);
                        transactionCnn.Open();

                        transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    }

                    var cmd = new System.Data.SQLite.SQLiteCommand(query, this.transactionCnn, transaction);
                    m_dr = cmd.ExecuteReader();
                }
                HasErrors = false;
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
                HasErrors = true;
            }
        }

        /// <summary>
        /// Disposes the transaction and closes its connection
        /// </summary>
        public override void CloseTransaction()
        {
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;
            }

            if (transactionCnn != null)
            {
                // The connection is closed but not set to null. IsTransactionOpen then reports
                // false, and the next transactional call opens a fresh connection and transaction.
                // A transaction disposed without Commit is rolled back.
                transactionCnn.Close();
                transactionCnn.Dispose();
            }
        }

        /// <summary>
        /// Roll Back last transaction
        /// </summary>
        public override bool RollbackTransaction()
        {
            try
            {
                if (IsTransactionOpen())
                {
                    // Rollback runs only while the connection is open. With nothing open, the
                    // method still returns true. finally closes the transaction even when rollback
                    // throws.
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
                //Close Connection
                CloseTransaction();
            }
        }

        /// <summary>
        /// Commits last transaction
        /// </summary>
        public override bool CommitTransaction()
        {
            try
            {
                // This checks the transaction object rather than the connection state. After
                // CloseTransaction has set it to null, a second commit does nothing and returns
                // true.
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
                //Close Connection
                CloseTransaction();
            }
        }

        /// <summary>
        /// Test if transaction is open
        /// </summary>
        /// <returns></returns>
        protected bool IsTransactionOpen()
        {
            // Openness is judged by the connection state, not by whether a transaction object
            // exists.
            return transactionCnn != null && transactionCnn.State == ConnectionState.Open;
        }

        /// <summary>
        /// Save a new record to the database.
        /// </summary>
        /// <param name="table">Table name</param>
        /// <param name="columns">Columns array</param>
        /// <param name="values">Values Array</param>
        /// <returns>True on success.</returns>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')", table.Replace("[c]", m_companyId), String.Join("],[", columns), String.Join("', '", values));

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Save a new record to the database.
        /// </summary>
        /// <param name="table">Table name</param>
        /// <param name="columns">Columns array</param>
        /// <param name="values">Values Array</param>
        /// <param name="key"></param>
        /// <returns>True on success.</returns>
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] arr = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                arr[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key updates every row of the table inside the transaction.
            if (key == string.Empty)
            {
                query = string.Format("UPDATE {0} SET {1}", table.Replace("[c]", m_companyId), String.Join(", ", arr));
            }
            else
            {
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table.Replace("[c]", m_companyId), String.Join(", ", arr), key);
            }

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Deletes ALL the records from the specified table.
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public override bool TransactionDelete(string table)
        {
            // With no condition, every row of the table is removed within the transaction.
            string query = "DELETE FROM " + table.Replace("[c]", m_companyId);
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Deletes ALL the records from the specified table meeting the conditions.
        /// </summary>
        /// <param name="table">Table to delete</param>
        /// <param name="condition">Condition parameter.</param>
        /// <returns></returns>
        public override bool TransactionDelete(string table, string condition)
        {
            string query = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Set a non query
        /// </summary>
        /// <param name="query">SQL Query</param>
        /// <returns>True on success</returns>
        public override bool TransactionalNonQuery(string query)
        {
            // [c] is replaced across the whole statement, so a value that itself contains the text
            // [c] is also turned into the company id.
            query = query.Replace("[c]", m_companyId);
            try
            {
                // The transaction is opened on first use. On a failed statement it stays open, and
                // the caller decides whether to roll back or commit the earlier statements.
                if (!IsTransactionOpen())
                {
                    transactionCnn = new System.Data.SQLite.SQLiteConnection(connectionString);
                    transactionCnn.Open();

                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(query, transactionCnn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
                return false;
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
                return false;
            }
        }

        /// <summary>
        /// Sends a Query for Scalar type (e.g.:MAX, COUNT)
        /// </summary>
        /// <param name="query">SQL Query</param>
        /// <returns>Results as Long, -1 on error</returns>
        public override long TransactionScalar(string query)
        {
            query = query.Replace("[c]", m_companyId);
            long result = -1;
            try
            {
                if (!IsTransactionOpen())
                {
                    transactionCnn = new System.Data.SQLite.SQLiteConnection(connectionString);
                    transactionCnn.Open();

                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                object data;
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(query, transactionCnn, transaction))
                {
                    data = cmd.ExecuteScalar();
                }

                if (data == DBNull.Value)
                {
                    result = 0;
                }
                else
                {
                    result = Convert.ToInt64(data);
                }
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = String.Format("Query: {2}{0}\r\nSQLite Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                // This description format differs from the SQLite branch: the query, a carriage
                // return, then the message.
                Err.Description = String.Concat(query, '\r', ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Saving a picture in a transaction is not supported for SQLite
        /// </summary>
        /// <param name="image">PictureBox to save</param>
        /// <param name="table">Table source</param>
        /// <param name="field">Field where photo is stored</param>
        /// <param name="condition">Condition</param>
        /// <returns>Always false</returns>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Connection Object
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                // The cast throws for a connection that is not a SQLite connection. The
                // transaction field is left as it was.
                transactionCnn = (System.Data.SQLite.SQLiteConnection)value;
            }
        }

        /// <summary>
        /// Returns the column name.
        /// </summary>
        /// <param name="i">Column position</param>
        /// <returns></returns>
        public override string GetFieldName(int i)
        {
            // i is zero-based, and a reader must exist.
            return m_dr.GetName(i);
        }

        /// <summary>
        /// Number of columns of the current reader
        /// </summary>
        public override int FieldCount
        {
            get
            {
                if (m_dr != null)
                {
                    return m_dr.FieldCount;
                }
                // Returns 0 without a reader, so loops over FieldCount run zero times.
                return 0;
            }
        }

        /// <summary>
        /// True if the current reader has rows
        /// </summary>
        public override bool HasRows
        {
            get
            {
				// True as soon as the result has rows, before any Read call.
				return m_dr != null && m_dr.HasRows;
            }
        }

        /// <param name="column"></param>
        /// <returns></returns>
        public override long GetLong(string column)
        {
            return this.GetLong(column, 0);
        }

        /// <summary>
        /// The default is an int, widened to long when returned.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            return Convert.ToInt64(m_dr[Column]);
        }

        /// <summary>
        /// Checks if a table exists
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool TransactionTableExists(string tableName)
        {
            
            // Counts matching rows in sqlite_master inside the transaction. An error returns -1
            // and therefore false. The name comparison uses SQLite's default case-sensitive
            // collation, so 'Users' does not match 'users'.
            return this.TransactionScalar("SELECT count(name) FROM sqlite_master WHERE type='table' AND name='" + (tableName ?? string.Empty).Replace("'", "''") + "'") > 0;
        }

        public override bool DatabaseExists(string name)
        {
            // Only checks that the file exists, not that it is a valid database.
            return new System.IO.FileInfo(name).Exists;
        }

        /// <summary>
        /// Transactionally Checks if a field exists
        /// </summary>
        /// <param name="table"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public FieldExists TransactionFieldExits(string table, string field)
        {
            FieldExists exists = FieldExists.FieldNotExists;
            // The query runs inside the transaction and opens one if none is open. The caller must
            // still commit or roll back to release that connection. Only the column metadata of
            // the reader is read, so no rows are fetched through Read.
            this.Query("SELECT * FROM " + table, true);

            // The reader is closed on both the error path and the normal path, so no reader is
            // left on the transaction connection.
            if (this.HasErrors)
            {
                this.CloseReader();
                return FieldExists.DbError;
            }

            for (int i = 0; (exists == FieldExists.FieldNotExists) && (i < this.FieldCount); i++)
            {
                // Column names are compared without regard to case, and the loop stops at the
                // first match.
                if (this.GetFieldName(i).ToUpper() == field.ToUpper())
                {
                    exists = FieldExists.FieldExits;
                }
                    
            }

            this.CloseReader();
            return exists;
        }

        /// <summary>
        /// Gets the decimal and thousand separators
        /// </summary>
        /// <param name="decimalSeparator"></param>
        /// <param name="thousandSeparator"></param>
        /// <returns></returns>
        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            string numberString = string.Empty;
            // Fixed values are returned and the database is never consulted.
            decimalSeparator = ".";
            thousandSeparator = ",";
            return true;
        }
    }
}
