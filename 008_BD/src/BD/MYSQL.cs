/*
 * Implements the database contract for MySQL in two styles. Static helpers such as NonQuery,
 * Scalar, TestConnection and the image writers each open their own connection from the shared
 * static connection string, and they report failures through the shared Err object and a false or
 * -1 result. Instance members keep state between calls: Query leaves a reader in m_dr for Read and
 * the getters, and the transactional methods share one connection, transaction and command. A
 * connection string must be set before any of this runs, and query text passes through ParseQuery
 * first.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using MySql.Data.MySqlClient;
using System.Windows.Forms;
using RenreBex.Util;

namespace BD
{
    /// <summary>
    ///  inicia sesión automáticamente obteniendo los datos de los settings.
    /// </summary>
    public class MySQL : IDB
    {
        #region "Métodos Privados para establecer la cadena de conexión."

        /// <summary>
        /// Connection and command behind the non-transactional reader. CloseReader disposes the
        /// command, and the connection closes together with the reader.
        /// </summary>
        private MySqlConnection cnn;
        private MySqlCommand command;

        /// <summary>
        /// Transaction state shared by every transactional method on this instance. It lives from
        /// the first transactional call until CommitTransaction or CloseTransaction.
        /// </summary>
        private MySqlCommand transactionCmd;
        private MySqlConnection transactionCnn;
        private MySqlTransaction transaction;
        /// <summary>
        /// Backing store for ConnectionString. It is static, so every instance and static helper
        /// uses the same server and credentials.
        /// </summary>
        private static string connectionString;

        public MySQL()
        {
        }


        /// <summary>
        /// Runs the query at once through the single-argument Query overload. The new object
        /// therefore already holds a reader or has HasErrors set.
        /// </summary>
        public MySQL(string query)
        {
            Query(query);
        }

        /// <summary>
        /// Tick handler that clears the SqlClient pools through IDB.CloseConnection.
        /// </summary>
        private static void tmr_Tick(object sender, EventArgs e)
        {
            IDB.CloseConnection();
        }

        #endregion


        #region "Métodos estáticos de manejo de la base de datos."

        /// <summary>
        /// ServerAddress may be 'host' or 'host,port'. 'dbhost' gives data source=dbhost with the
        /// driver's default port, and 'dbhost,3307' gives data source=dbhost;port=3307. Anything
        /// after a second comma is ignored.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database)
        {
            var server = ConnectionSettings.ServerAddress;
            var serverinfo = server.Split(',');
            if (serverinfo.Length == 1)
            {
                ConnectionString = string.Format("data source={0};database={1};user id={2};Password={3};pooling=true;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8",
                    server, database, user, password);
            }
            else
            {
                ConnectionString = string.Format("data source={0};port={1};database={2};user id={3};Password={4};pooling=true;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8",
                    serverinfo[0], serverinfo[1], database, user, password);
            }
            // Discards pooled connections, including those opened with the previous string, so
            // later opens use the new credentials and database.
            MySqlConnection.ClearAllPools();
        }




        /// <summary>
        /// Builds the same format as the settings-based overload, but takes the address as an
        /// argument.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            var server = serverAddress.Split(',');
            if (server.Length == 1)
            {
                ConnectionString = string.Format("Data Source={0};" +
                                                                    "Database={1};" +
                                                                    "User ID={2};" +
                                                                    "Password={3};pooling=true;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8",
                                                                    serverAddress, database, user, password);
            }
            else
            {
                ConnectionString = string.Format("Data Source={0};" +
                                                    "Port={1}; " +
                                                    "Database={2};" +
                                                    "User ID={3};" +
                                                    "Password={4};pooling=true;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8",
                                                     server[0], server[1], database, user, password);
            }
            MySqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Builds the same string as ObtainConnectionString but only returns it. The shared
        /// ConnectionString and the pools are left untouched.
        /// </summary>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            string myConnectionString;
            var server = serverAddress.Split(',');
            if (server.Length == 1)
            {
                myConnectionString = string.Format("Data Source={0};" +
                                                                    "Database={1};" +
                                                                    "User ID={2};" +
                                                                    "Password={3};pooling=true;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8",
                                                                    serverAddress, database, user, password);
            }
            else
            {
                myConnectionString = string.Format("Data Source={0};" +
                                                    "Port={1}; " +
                                                    "Database={2};" +
                                                    "User ID={3};" +
                                                    "Password={4};pooling=true;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8",
                                                     server[0], server[1], database, user, password);
            }
            return myConnectionString;
        }

        /// <summary>
        /// Ejecuta una query y devuelve true si no ocurre ningún error
        /// </summary>
        /// <param name="Query">Consulta que se quiere ejecutar</param>
        /// <returns>Si se ejecutó bien o no la Query</returns>
        public static bool NonQuery(string query)
        {
            // Each call gets its own connection, and the using block releases it on both success
            // and failure.
            using (MySqlConnection cnn = new MySqlConnection(ConnectionString))
            {
                try
                {
                    // Placeholders are expanded before execution, and the expanded text is what
                    // Err.Description shows on failure.
                    ParseQuery(ref query);
                    cnn.Open();
                    MySqlCommand command = new MySqlCommand(query, cnn);
                    command.ExecuteNonQuery();
                    cnn.Close();
                    cnn.Dispose();
                    return true;
                }
                catch (MySqlException ex)
                {
                    // Each caught failure fills Err and falls through to return false, so the
                    // caller sees a result instead of an exception.
                    Err.Code = ex.ErrorCode.ToString();
                    Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                }
                catch (InvalidOperationException ex)
                {
                    Err.Code = "-1";
                    Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                }
                catch (Exception ex)
                {
                    Err.Code = "-1";
                    Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
                }
                return false;
            }
        }

        /// <summary>
        /// Ejecuta una Query y devuelve el valor de la primera columna de la row devuelta
        /// </summary>
        /// <param name="query">Consulta que se quiere ejecutar</param>
        /// <returns>valor de la primera columna</returns>
        public static long Scalar(string Query)
        {
            // -1 is the result after a caught error. A query whose actual value is -1 looks the
            // same to the caller.
            long result = -1;
            using (MySqlConnection cnn = new MySqlConnection(ConnectionString))
            {
                try
                {
                    ParseQuery(ref Query);
                    cnn.Open();
                    MySqlCommand command = new MySqlCommand(Query, cnn);
                    Object obj = command.ExecuteScalar();

                    // A NULL value gives 0. An empty result makes ExecuteScalar return null, which
                    // Convert.ToInt64 also turns into 0. Non-numeric text throws FormatException,
                    // which these catch blocks do not handle.
                    if (obj == DBNull.Value)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = Convert.ToInt64(obj);
                    }

                    cnn.Close();
                    cnn.Dispose();
                }
                catch (MySqlException ex)
                {
                    Err.Code = ex.ErrorCode.ToString();
                    Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", Query, ex.Message, '\r');
                }
                catch (InvalidOperationException ex)
                {
                    Err.Code = "-1";
                    Err.Description = Query + '\r' + ex.Message;
                }
                return result;
            }
        }

        public static IDB Previous(string table, string id)
        {
            // Orders by the column named in DefaultKey.
            return Previous(table, DefaultKey, id);
        }

        public static IDB Previous(string table, string idField, string idValue)
        {
            // Finds the nearest row whose key is below idValue. The value is escaped and quoted,
            // while the table and column names are inserted as given.
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 0,1", table, idField, EscapeValue(idValue));
            MySQL db = new MySQL(query);
            // At the first record nothing is smaller, so it wraps to the last row. With keys 1, 2,
            // 3 and idValue '1', the fallback returns row 3. No fallback runs after an error.
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 0,1", table, idField);
                db.Query(query);
            }
            // The returned object holds an open reader. The caller must call Read before the
            // getters and CloseReader afterwards.
            return db;
        }

        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Same navigation restricted to rows where constantKey equals constantValue. The
            // wrap-around also stays inside that group.
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 0, 1",
                table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            MySQL db = new MySQL(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 0,1", table, constantKey, EscapeValue(constantValue), idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            // Same as the filtered Previous, with the filter column fixed to Tipo.
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 0,1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            MySQL db = new MySQL(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 0,1", table, EscapeValue(idType), idField);
                db.Query(query);
            }
            return db;
        }

        public static MySQL Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        public static MySQL Next(string table, string idField, string idValue)
        {
            // Mirror of Previous: it finds the smallest key above idValue, and at the end it wraps
            // to the first row. With keys 1, 2, 3, Next from '3' returns row 1.
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' ORDER BY {1} ASC LIMIT 0,1", table, idField, EscapeValue(idValue));
            MySQL db = new MySQL(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 0, 1", table, idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            // Filtered forward navigation whose wrap-around returns the first row of the
            // constantKey group.
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 0, 1",
                table, idField, EscapeValue(idValue), constantKey, EscapeValue(constantValue));
            MySQL db = new MySQL(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 0, 1", table, constantKey, EscapeValue(constantValue), idField);
                db.Query(query);
            }
            return db;
        }

        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            // Same as the filtered Next, with the filter column fixed to Tipo.
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 0, 1", table, idField, EscapeValue(idValue), EscapeValue(idType));
            MySQL db = new MySQL(query);
            if (!db.HasRows && !db.HasErrors)
            {
                db.CloseReader();
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 0, 1", table, EscapeValue(idType), idField);
                db.Query(query);
            }
            return db;
        }


        public static bool Save(string table, string[] columns, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // Rewrites the caller's values array in place. Null becomes empty, each ' becomes
                // '' and each \ becomes \\, so O'Brien is sent as 'O''Brien'. Passing the same
                // array again escapes it a second time.
                values[i] = values[i] == null ? string.Empty : values[i].Replace("'", "''").Replace("\\", "\\\\");
            }
            // Columns are backtick-quoted and every value is written as a quoted string, so both
            // arrays must match in length and order. Columns {a,b} with values {1,x} give INSERT
            // INTO t (`a`,`b`) VALUES ('1', 'x').
            string query = string.Format("INSERT INTO {0} (`{1}`) VALUES ('{2}')", table, string.Join("`,`", columns), string.Join("', '", values));
            return NonQuery(query);
        }
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;
            // Unlike the insert overload, escaped text goes into a new fields array, so the
            // caller's values stay unchanged and nulls become empty strings.
            string[] fields = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
                fields[i] = string.Format("`{0}` = '{1}'", columns[i], (values[i] ?? string.Empty).Replace("'", "''").Replace("\\", "\\\\"));

            // key is a raw WHERE condition, not a key value. An empty key updates every row of the
            // table.
            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", fields));
            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", fields), key);
            return NonQuery(query);
        }

        /// <summary>
        /// Borra todos los registros de la tabla indicada
        /// </summary>
        public static bool Delete(string table)
        {
            // With no condition, every row in the table is removed.
            string query = "DELETE FROM " + table;
            return NonQuery(query);
        }

        /// <summary>
        /// Borra todos los registros de la tabla que cumplan la condición
        /// </summary>
        public static bool Delete(string table, string condition)
        {
            // The condition is inserted as raw SQL text after WHERE.
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(query);
        }


        public static bool TestConnection()
        {
            // Opens one connection and, while it is still open, a second one. Success therefore
            // also means the server accepted two simultaneous connections with this string.
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                try
                {
                    conn.Open();

                    if (conn.State == ConnectionState.Open)
                    {
                        using (MySqlConnection conn2 = new MySqlConnection(ConnectionString))
                        {
                            conn2.Open();
                            conn2.Close();
                            conn2.Dispose();
                        }
                    }

                    conn.Close();
                    conn.Dispose();
                    return true;
                }
                catch (MySqlException mse)
                {
                    // This exact pair of codes is reported as Err.Code 6. Any other server error
                    // keeps the driver's error code.
                    if (mse.ErrorCode == -2147467259 && mse.Number == 1049)
                    {
                        Err.Code = "6";
                    }
                    else
                    {
                        Err.Code = mse.ErrorCode.ToString();
                    }
                    Err.Description = mse.Message;
                }
                catch (Exception e)
                {
                    // Any other failure, such as a malformed connection string, is reported with
                    // code -1.
                    Err.Code = "-1";
                    Err.Description = e.Message;
                }
                return false;
            }
        }



        /// <summary>
        /// guarda una imagen en la base de datos.
        /// @return si ha habido problemas al guardar la info.
        /// @param photo, imagen a guardar en la BD.
        /// @param table, tabla donde guardar la info.
        /// @param fields, campos de la tabla enlos que se guarda la informacion
        /// @param data, vector con la informacion a guardar en la BD
        /// @important los campos fields/data lo que distingue es la ultima posición en el campo IMAGEN.
        /// </summary>
        /// <param name="photo"></param>
        /// <param name="table"></param>
        /// <param name="campos"></param>
        /// <param name="datos"></param>
        /// <returns></returns>
        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            // The connection is opened before the try block, so a failure to open propagates as an
            // exception instead of a false result.
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                // preparando la sentencia sql con los campos y datos y la foto.
                string[] dataNames = new string[data.Length];
                for (int i = 0; i < data.Length; i++)
                {
                    // Each data value is bound as a named parameter ?Dato0, ?Dato1 and so on, so
                    // no value text enters the SQL string.
                    dataNames[i] = "?Dato" + i;
                }
                // The image is always the last value, so fields must list data.Length + 1 names
                // with the image column last. Fields {name, age, photo} with two data values give
                // VALUES (?Dato0,?Dato1, ?Imagen).
                string sql = string.Format("INSERT INTO {0} " +
                                            "(`{1}`) VALUES ({2}, ?Imagen)", table, string.Join("`,`", fields), string.Join(",", dataNames));

                // array de bytes auxiliar al que se le pasaran los valores de la foto
                // recibidos por parámetro
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                for (int i = 0; i < data.Length; i++)
                {
                    // Null data values are stored as empty strings.
                    cmd.Parameters.AddWithValue(dataNames[i], data[i] ?? string.Empty);
                }
                // The image is bound as MediumBlob, with its byte length as the parameter size.
                cmd.Parameters.Add("?Imagen", MySqlDbType.MediumBlob, photo.Length);
                cmd.Parameters["?Imagen"].Value = photo;

                try
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (MySqlException sqlex)
                {
                    // Only the description is set here. Err.Code keeps whatever an earlier failure
                    // left in it.
                    Err.Description = sqlex.Message;
                    return false;
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// condition is appended directly after the SET clause, so it must contain the WHERE
        /// keyword itself, as in "WHERE id = 5". An empty string updates every row.
        /// </summary>
        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                // preparando la sentencia sql con los campos y datos y la foto.
                string sql = "UPDATE " + table + " SET " + field + "=?Imagen " + condition;

                // array de bytes auxiliar al que se le pasaran los valores de la foto
                // recibidos por parámetro
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                cmd.Parameters.Add("?Imagen", MySqlDbType.MediumBlob, image.Length);
                cmd.Parameters["?Imagen"].Value = image;

                try
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (MySqlException sqlex)
                {
                    Err.Description = sqlex.Message;
                    return false;
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

        }

        /// <summary>
        /// Same as ModifyFaceInDB but starts from an Image. The image is first encoded as JPEG, so
        /// the stored bytes are JPEG whatever the source format was.
        /// </summary>
        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                // preparando la sentencia sql con los campos y datos y la foto.
                String sql = "UPDATE " + table + " SET " + field + "=?Imagen " + condition;
                // array de bytes auxiliar al que se le pasaran los valores de la foto
                // recibidos por parámetro
                MySqlCommand cmd = new MySqlCommand(sql, connection);
                MemoryStream ms = new MemoryStream();
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                byte[] imagenData = new byte[ms.Length];
                ms.Position = 0;
                // The stream is rewound to position 0 before its whole length is copied into the
                // byte array that gets bound.
                ms.Read(imagenData, 0, (int)ms.Length);

                cmd.Parameters.Add("?Imagen", MySqlDbType.MediumBlob, (int)ms.Length);
                cmd.Parameters["?Imagen"].Value = imagenData;

                try
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (MySqlException sqlex)
                {
                    Err.Description = sqlex.Message;
                    return false;
                }
                finally
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

        }

        #endregion

        /// <summary>
        /// Changes shortcut variables for the actual value of the column it decorates
        /// </summary>
        /// <param name="Query">The query that will be ran on the server.</param>
        /// <returns>The actual query that will be ran.</returns>
        private static string ParseQuery(ref string query)
        {
            // [c] becomes the shared company id and [Virtual] becomes `Virtual`. With company id
            // ALL, "WHERE id = '[c]'" becomes "WHERE id = 'ALL'". The caller's string is rewritten
            // through ref and also returned.
            query = query.Replace("[c]", m_companyId);
            query = query.Replace("[Virtual]", "`Virtual`");
            return query;
        }

        private static string EscapeValue(string value)
        {
            // null passes through unchanged. Other text goes through MySqlHelper.EscapeString for
            // use inside a quoted literal.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        #region "Miembros de IDB"

        #region "Métodos para recuperar campos de la base de datos."

        public override object GetData(string Column)
        {
            // Without an explicit default, NULL comes back as an empty string, not as null.
            return GetData(Column, string.Empty);
        }

        public override object GetData(string Column, object Default)
        {
            // The indexer throws if the column name is not in the result, and the reader must
            // already sit on a row from Read.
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
                // Non-null values are converted with ToString and trimmed, so leading and trailing
                // spaces are removed.
                return m_dr[Column].ToString().Trim();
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
                // Convert.ToInt32 throws OverflowException outside the int range and rounds
                // fractions to the nearest even integer, so 2.5 gives 2.
                return Convert.ToInt32(m_dr[Column]);
            }
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, 0m);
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
                // The connection string sets Treat Tiny As Boolean = false, so TINYINT columns
                // arrive here as numbers. Convert.ToBoolean maps 0 to false and any other number
                // to true.
                return Convert.ToBoolean(m_dr[Column]);
            }
        }

        public override System.Drawing.Image GetFoto(string column)
        {
            System.Drawing.Image foto;
            // A NULL column and bytes that fail to decode both give null. A decode failure also
            // sets Err.Code to 4.
            if (m_dr[column] != DBNull.Value)
            {
                byte[] rowImagen = (byte[])m_dr[column];
                try
                {
                    // The stream is left open because Image.FromStream needs its source stream for
                    // the image's whole lifetime.
                    MemoryStream ms = new MemoryStream(rowImagen);
                    foto = System.Drawing.Image.FromStream(ms);
                    return foto;
                }
                catch
                {
                    Err.Code = "4";
                }
            }
            // Si no ha salido por Foto, es que no se ha creado ningún Image
            return null;
        }
        #endregion


        #region queries

        public override bool HasRows
        {
            get
            {
                // False while no reader is held, for example before any query or after
                // CloseReader.
                return ((m_dr != null) && ((MySqlDataReader)m_dr).HasRows);
            }
        }

        public override bool Read()
        {
            // Moves to the next row. It returns false at the end of the rows or when no reader is
            // held.
            return ((m_dr != null) && m_dr.Read());
        }

        public override void CloseReader()
        {
            // For a non-transactional query, disposing the reader also closes its connection
            // because of CommandBehavior.CloseConnection. The transactional connection stays open.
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
            try
            {
                ParseQuery(ref query);
                if (!useTransaction)
                {
                    // Any previous reader is closed first, because the fields below are
                    // overwritten with a new connection and command.
                    CloseReader();
                    cnn = new MySqlConnection(ConnectionString);
                    command = new MySqlCommand(query, cnn);
                    cnn.Open();
                    // CloseConnection ties the connection's lifetime to the reader, so CloseReader
                    // is what releases it.
                    m_dr = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                else
                {
                    // @note TransactionalQueries cannot be nested with this implementation.

                    if (!IsTransactionOpen())
                    {
                        // Without an open transaction, a new connection and transaction are
                        // started. Otherwise the query joins the current transaction.
                        transactionCnn = new MySqlConnection(ConnectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction();
                    }
                    // The reader runs on the shared transaction connection and is not set to close
                    // it.
                    transactionCmd = new MySqlCommand(query, transactionCnn, transaction);
                    m_dr = transactionCmd.ExecuteReader();
                }


                // Success clears HasErrors. Every caught exception falls through to set it to true
                // below.
                HasErrors = false;
                return;
            }
            catch (MySqlException ex)
            {
                // Only the non-transactional connection is closed on failure. The transaction
                // connection stays open for RollbackTransaction.
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                //Set the error info object to report the error information
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                //Set the error info object to report the error information
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (Exception e)
            {
                if (cnn != null)
                {
                    cnn.Close();
                    cnn.Dispose();
                }
                //Set the error info object to report the error information
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}", query, e.Message, '\r');
            }
            HasErrors = true;
        }

        public override string GetFieldName(int i)
        {
            // Valid indexes run from 0 to FieldCount - 1, and both members need a reader from a
            // successful query.
            return m_dr.GetName(i);
        }

        public override int FieldCount
        {
            get
            {
                return m_dr.FieldCount;
            }
        }

        #region Transactional Functions

        public override void CloseTransaction()
        {
            // Releases the transaction, connection and command together, and does nothing when no
            // transaction exists. It neither commits nor rolls back, so call it after one of
            // those.
            if (transaction != null)
            {
                transaction.Dispose();
                transaction = null;

                transactionCnn.Close();
                transactionCnn.Dispose();
                transactionCnn = null;

                transactionCmd.Dispose();
                transactionCmd = null;
            }
        }

        public override bool RollbackTransaction()
        {
            try
            {
                // Rolls back only when the transaction connection is open, and otherwise returns
                // true without doing anything. The objects stay allocated, so CloseTransaction is
                // still needed afterwards.
                if (IsTransactionOpen())
                {
                    transaction.Rollback();
                }
                return true;
            }
            catch (InvalidOperationException ioe)
            {
                // On failure the transaction object is disposed, but the field and the connection
                // are kept until CloseTransaction.
                Err.Description = ioe.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException argexc)
            {
                Err.Description = argexc.Message;
                transaction.Dispose();
                return false;
            }
        }

        public override bool CommitTransaction()
        {
            try
            {
                if (transaction != null)
                {
                    // A successful commit is followed by CloseTransaction, which releases the
                    // connection. With no transaction, this method returns true.
                    transaction.Commit();
                    CloseTransaction();
                }

                return true;
            }
            catch (InvalidOperationException ioe)
            {
                Err.Description = ioe.Message;
                transaction.Dispose();
                return false;
            }
            catch (ArgumentException argexc)
            {
                Err.Description = argexc.Message;
                transaction.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Borra todos los registros de la tabla indicada
        /// </summary>
        public override bool TransactionDelete(string table)
        {
            // Runs inside the current transaction, so the deletion becomes permanent only after
            // CommitTransaction.
            string query = "DELETE FROM " + table;
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Borra todos los registros de la tabla que cumplan la condición
        /// </summary>
        public override bool TransactionDelete(string table, string condition)
        {
            // The condition is inserted as raw SQL text and runs inside the current transaction.
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return TransactionalNonQuery(query);
        }

        private bool IsTransactionOpen()
        {
            // Checks the shared connection rather than the transaction. If the connection is open
            // but has no transaction, for example one assigned through TransactionalConnection, a
            // transaction is started here as a side effect.
            if ((transactionCnn != null) && (transactionCnn.State == ConnectionState.Open))
            {
                if (transaction == null)
                {
                    transaction = transactionCnn.BeginTransaction();
                }
                return true;
            }
            return false;
        }

        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    // Same in-place escaping as the static Save, so the caller's array is
                    // rewritten.
                    values[i] = values[i].Replace("'", "''").Replace("\\", "\\\\");
                }
                else
                {
                    values[i] = string.Empty;
                }
            }
            string query = string.Format("INSERT INTO {0} (`{1}`) VALUES ('{2}')", table, string.Join("`,`", columns), string.Join("', '", values));
            return TransactionalNonQuery(query);
        }
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] fields = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
                fields[i] = string.Format("`{0}` = '{1}'", columns[i], values[i].Replace("'", "''").Replace("\\", "\\\\"));

            // key is a raw WHERE condition. An empty key updates every row inside the transaction.
            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", fields));
            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", fields), key);
            return TransactionalNonQuery(query);
        }

        public override bool TransactionalNonQuery(string query)
        {
            try
            {
                ParseQuery(ref query);
                // @note TransactionalQueries cannot be nested with this implementation

                if (!IsTransactionOpen())
                {
                    // The first transactional call opens the connection, begins the transaction
                    // and creates the shared command. Later calls reuse that command and only swap
                    // its text, so statements run in order inside one transaction.
                    transactionCnn = new MySqlConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                    transactionCmd = new MySqlCommand(query, transactionCnn, transaction);
                }
                // Needed for the reuse case. When the command was just created, the text is
                // already set.
                transactionCmd.CommandText = query;
                transactionCmd.ExecuteNonQuery();

                return true;
            }
            catch (MySqlException ex)
            {
                // Here Err.Code takes the server error number, while the other methods store the
                // driver's ErrorCode.
                Err.Code = ex.Number.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            // A failed statement leaves the transaction open, so the caller must choose between
            // RollbackTransaction and CommitTransaction.
            return false;
        }

        /// <summary>
        /// Ejecuta una Query y devuelve el valor de la primera columna de la row devuelta
        /// </summary>
        /// <param name="query">Consulta que se quiere ejecutar</param>
        /// <returns>valor de la primera columna</returns>
        public override long TransactionScalar(string query)
        {
            // Same result rules as Scalar: -1 after a caught error, 0 for NULL or no row, and
            // otherwise the first column as a long.
            long result = -1;
            try
            {
                ParseQuery(ref query);

                // @note TransactionalQueries cannot be nested with this implementation

                if (!IsTransactionOpen())
                {
                    transactionCnn = new MySqlConnection(ConnectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction();
                    transactionCmd = new MySqlCommand(query, transactionCnn, transaction);
                }
                transactionCmd.CommandText = query;

                Object obj = transactionCmd.ExecuteScalar();

                if (obj == DBNull.Value)
                {
                    result = 0;
                }
                else
                {
                    result = Convert.ToInt64(obj);
                }
            }
            catch (MySqlException ex)
            {
                Err.Code = ex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, ex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + ex.Message;
            }
            return result;
        }

        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            #region Set Transaction

            if (!IsTransactionOpen())
            {
                transactionCnn = new MySqlConnection(ConnectionString);
                transactionCnn.Open();
                // When this method starts the transaction itself, it uses Serializable isolation.
                // An already open transaction keeps its own level.
                transaction = transactionCnn.BeginTransaction(IsolationLevel.Serializable);
            }

            #endregion

            // preparando la sentencia sql con los campos y datos y la foto.
            var sql = "UPDATE " + table + " SET " + field + "=?Imagen " + condition;
            // Replaces the shared transactionCmd with this parameterized command, which later
            // transactional calls reuse with new text.
            transactionCmd = new MySqlCommand(sql, transactionCnn, transaction);
            // array de bytes auxiliar al que se le pasaran los valores de la foto
            // recibidos por parámetro
            var ms = new MemoryStream();
            // The image is encoded as JPEG before binding, as in PictureBoxToBD.
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            var imagenData = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(imagenData, 0, (int)ms.Length);

            transactionCmd.Parameters.Add("?Imagen", MySqlDbType.MediumBlob, (int)ms.Length);
            transactionCmd.Parameters["?Imagen"].Value = imagenData;

            try
            {
                transactionCmd.ExecuteNonQuery();
                return true;
            }
            catch (MySqlException sqlex)
            {
                Err.Description = sqlex.Message;
                return false;
            }
            finally
            {
                // Clears the SqlClient pools through IDB.CloseConnection. The MySQL transaction
                // and its connection stay open until commit or rollback.
                CloseConnection();
            }
        }

        public override IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                // The value must be a MySqlConnection, or the cast throws InvalidCastException.
                // IsTransactionOpen begins a transaction on an open connection assigned here.
                transactionCnn = (MySqlConnection)value;
            }
        }

        #endregion

        #endregion

        #endregion


        #region Miembros de IDB


        public override long GetLong(string column)
        {
            return GetLong(column, 0);
        }

        public override long GetLong(string Column, int Default)
        {
            // The int default is widened to long when NULL is found. Other values go through
            // Convert.ToInt64.
            if (m_dr[Column] == DBNull.Value)
            {
                return Default;
            }
            else
            {
                return Convert.ToInt64(m_dr[Column]);
            }
        }

        #endregion


        /// <summary>
        /// Read by every connection this class creates. Set it, for example through
        /// ObtainConnectionString, before any query.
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
    }

}
