/*
 * Wraps SQL Server access behind the IDB base. Static members build one shared connection string
 * and run one-off commands, each on its own pooled connection. Instance members hold a data reader
 * and an optional long-lived transaction. A connection string must be set first through
 * ObtainConnectionString or ConnectionString, because every method reads that single static field.
 * Most query text passes through ParseQuery before it runs. Caught SqlException and
 * InvalidOperationException failures are recorded in Err.Code and Err.Description and reported as
 * false, -1 or HasErrors rather than thrown.
 */
using System;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;

namespace BD{
    public class SQLServer : IDB
    {
        /// <summary>
        /// Shared by every instance and every static call, and each connection this class opens is
        /// built from it. Changing it only affects connections opened afterwards.
        /// </summary>
        private static string connectionString = string.Empty;
        /// <summary>
        /// Connection that carries the current transaction. It is created on the first
        /// transactional call and reused for as long as its State is Open.
        /// </summary>
        private SqlConnection transactionCnn;
        /// <summary>
        /// Transaction bound to transactionCnn. Every command run on that connection must be given
        /// it, because SqlClient rejects a command without it while a local transaction is pending.
        /// </summary>
        private SqlTransaction transaction;

        public SQLServer()
        {

        }

        /// <summary>
        /// Runs query at once through the one-argument Query, so the new object's reader sits
        /// before the first row. Check HasErrors, then call Read before using any getter.
        /// </summary>
        public SQLServer(string query)
        {
            Query(query);
        }
        /// <summary>
        /// Builds the shared string from the server address and authentication mode in
        /// ConnectionSettings. Example: user u, password p, database d and server s give Data
        /// Source=s;Database=d;User ID=u;Password=p;Pooling=true;Trusted_Connection=No; and the
        /// TrustedConnection mode ends it with Trusted_Connection=Yes; instead. The credentials
        /// stay in the string in both cases.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database)
        {
            string cnn = string.Empty;
            string serverAddress = ConnectionSettings.ServerAddress;

            cnn = string.Format("Data Source={0};Database=" + database + ";User ID={1};Password={2};Pooling=true;", serverAddress, user, password);
            AuthentificationSystem authentification = ConnectionSettings.AuthentificationSystem;

            if (authentification == AuthentificationSystem.TrustedConnection)
            {
                cnn += "Trusted_Connection=Yes;";
            }
            else
            {
                cnn += "Trusted_Connection=No;";
            }

            connectionString = cnn;
        }

        /// <summary>
        /// Builds the same string as the three-argument overload, but takes the server and mode
        /// from its parameters. Any nonzero AuthentificationType, such as 1 or -1, selects
        /// Trusted_Connection=Yes, and 0 selects No.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress)
        {
            string cnn = string.Empty;
            bool TrustedConnection = false;
            if (AuthentificationType != 0)
                TrustedConnection = true;

            cnn = string.Format("Data Source={0};Database=" + database + ";User ID={1};Password={2};Pooling=true;", ServerAddress, user, password);
            if (TrustedConnection)
                cnn += "Trusted_Connection=Yes;";
            else
                cnn += "Trusted_Connection=No;";

            connectionString = cnn;


        }

        /// <summary>
        /// Builds the same text as the five-argument ObtainConnectionString but returns it, leaving
        /// the shared connectionString unchanged.
        /// </summary>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {
            string[] address = serverAddress.Split(',');
            string cnn;
            bool TrustedConnection = false;
            if (authentificationType != 0)
                TrustedConnection = true;

            cnn = string.Format("Data Source={0};Database={1};User ID={2};Password={3};Pooling=true;", serverAddress, database, user, password);
            if (TrustedConnection)
                cnn += "Trusted_Connection=Yes;";
            else
                cnn += "Trusted_Connection=No;";

            return cnn;
        }

        /// <summary>
        /// The three-argument call replaces connectionString first, so each call appends the
        /// encryption options exactly once.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, bool encryptConnection, bool acceptAnyCertificate)
        {
            ObtainConnectionString(user, password, database);
            connectionString += GetEncryptionOptions(encryptConnection, acceptAnyCertificate);
        }

        /// <summary>
        /// Same reset-then-append order as the overload above, with the server and mode passed in.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, int AuthentificationType, string ServerAddress, bool encryptConnection, bool acceptAnyCertificate)
        {
            ObtainConnectionString(user, password, database, AuthentificationType, ServerAddress);
            connectionString += GetEncryptionOptions(encryptConnection, acceptAnyCertificate);
        }

        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress, bool encryptConnection, bool acceptAnyCertificate)
        {
            return ReturnConnectionString(user, password, database, authentificationType, serverAddress) + GetEncryptionOptions(encryptConnection, acceptAnyCertificate);
        }

        /// <summary>
        /// The bool values format as True or False, so (true, false) yields
        /// Encrypt=True;TrustServerCertificate=False;.
        /// </summary>
        private static string GetEncryptionOptions(bool encryptConnection, bool acceptAnyCertificate)
        {
            return string.Format("Encrypt={0};TrustServerCertificate={1};", encryptConnection, acceptAnyCertificate);
        }


        /// <summary>
        /// Runs a statement on its own connection and returns true once ExecuteNonQuery completes.
        /// The affected row count is not checked, so an UPDATE that matches no rows still returns
        /// true. The finally block closes and disposes the connection on every path, which returns
        /// it to the pool.
        /// </summary>
        public static bool NonQuery(string query)
        {

            bool value = false;
            SqlConnection cnn = new SqlConnection(connectionString);

            try
            {
                // The substitution rewrites query through ref, so the text recorded in Err on
                // failure is the substituted text.
                ParseQuery(ref query);
                cnn.Open();
                using (SqlCommand cmd = new SqlCommand(query, cnn))
                {
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                value = true;
            }
            catch (SqlException sqlex)
            {
                // Only the first server error's number is kept when one batch raises several
                // errors.
                Err.Code = sqlex.Errors[0].Number.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, sqlex.Message, '\r');
            }
            catch (System.InvalidOperationException x)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, x.Message,'\r');
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }

            return value;
        }

        

        /// <summary>
        /// Opens and closes one connection with the shared string to check that the server,
        /// database and credentials are usable. A SQL error stores its first error number in
        /// Err.Code, except 4060, which is stored as 6. Any other exception, such as one from a
        /// malformed connection string, stores -1 and a description with the password masked.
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
            catch (SqlException sqlex)
            {
                Err.Code = sqlex.Errors[0].Number.ToString();
                if (sqlex.Errors[0].Number == 1)
                    Err.Code = "1";
                else if (sqlex.Errors[0].Number == 4060)
                    Err.Code = "6";

                Err.Description = sqlex.Message;
            }
            catch (Exception ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("ConnectionString = {0} {2} {1}", HidePassword(connectionString), ex.Message, '\r');
            }
            return false;
        }

        /// <summary>
        /// Masks the value of any Password or Pwd key up to the next semicolon, ignoring case. For
        /// example, User ID=u;Password=abc; becomes User ID=u;Password=*****;. Null or empty input
        /// is returned unchanged.
        /// </summary>
        private static string HidePassword(string cnn)
        {
            if (string.IsNullOrEmpty(cnn))
                return cnn;
            return Regex.Replace(cnn, @"(?i)(Password|Pwd)\s*=[^;]*", "$1=*****");
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example O'Neil
        /// becomes O''Neil. Null passes through as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }


        ///<summary>
		///Ejecutar la consulta "query". Esta función devuelve un sólo valor que 
		///se obtiene de ejecutar el string "query".
		///Devuelve 0 si el valor es nulo y -1 en caso de error.
		///</summary>
		///<param name="query">Sql request to execute or procedure.</param>
		public static long Scalar(string query)
		{
			long lRes = -1;
            SqlConnection cnn = new SqlConnection(connectionString);

			try
			{
                ParseQuery(ref query);
                cnn.Open();

                using (SqlCommand cmd = new SqlCommand(query, cnn))
                {
                    // ExecuteScalar gives the first column of the first row. With no rows it
                    // returns null, which fails the DBNull test and reaches Convert.ToInt64, and
                    // that turns null into 0. So an empty result also yields 0.
                    object objValue = cmd.ExecuteScalar();

                    // Si el valor es DBNull.Value, retornará el long 0, si no, lo calculará.
                    if (objValue == DBNull.Value)
                        lRes = 0;
                    else
                        lRes = Convert.ToInt64(objValue);
                    
                    cmd.Dispose();
                }
			}
			catch (SqlException  x)
			{
                Err.Code = x.Errors[0].Number.ToString();
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, x.Message, '\r');
				lRes = -1;
			}
			catch (InvalidOperationException ex)
			{
				Err.Code = "-1";
				Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, ex.Message, '\r');
				lRes = -1;
			}
			finally
			{
                cnn.Close();
                cnn.Dispose();
			}
			return lRes;
		}



        /// <summary>
        /// Builds an INSERT with bracketed column names and quoted values, so columns and values
        /// must match in length and order. Example: table T, columns {A, B} and values {x, O'Neil}
        /// give INSERT INTO T ([A],[B]) VALUES ('x', 'O''Neil'). Every value is sent as a string
        /// literal and SQL Server converts it to the column type.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values)
        {
            string query;
            for (int i = 0; i < values.Length; i++)
            {
                // The doubled quotes are written back into the caller's array, so its contents
                // have changed after the call.
                values[i] = values[i].Replace("'", "''");
            }

            query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
                table, string.Join("],[", columns), string.Join("', '", values));
            return NonQuery(query);
        }

        /// <summary>
        /// Pairs columns[i] with values[i] as [col] = 'value', so values needs at least as many
        /// entries as columns. key is appended as the WHERE condition without the keyword, for
        /// example Id = 5.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] setvalues = new string[(columns.Length)];
            for (int i = 0; i < columns.Length; i++)
            {
                setvalues[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            // An empty key leaves out WHERE, so the UPDATE changes every row of the table.
            if (key == String.Empty)
                query = String.Format("UPDATE {0} SET {1}", table, string.Join(", ", setvalues));
            else
                query = String.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", setvalues), key);
            return NonQuery(query);
        }

        /// <summary>
        /// Removes every row of table.
        /// </summary>
        public static bool Delete(string table)
        {
            string query = "DELETE FROM " + table;
            return NonQuery(query);
        }

        /// <summary>
        /// condition is inserted verbatim after WHERE, so it must be valid SQL with any literals
        /// already quoted.
        /// </summary>
        public static bool Delete(string table, string condition)
        {
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return NonQuery(query);
        }

        /// <summary>
        /// Forwards to the three-argument Previous with DefaultKey as the ordering column.
        /// </summary>
        public static IDB Previous(string table, string id)
        {
            return Previous(table, DefaultKey, id);
        }

        /// <summary>
        /// Returns an object whose reader holds the row with the greatest idField below idValue. If
        /// no such row exists and no error occurred, it wraps around to the row with the greatest
        /// idField overall. Example: with ids 1, 2, 3 and idValue 1, the first query finds nothing
        /// and the wrap returns 3. The quoted idValue is converted by SQL Server to idField's type.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue)
        {
            string query;

            query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC",
                table, idField, EscapeLiteral(idValue));
            SQLServer sql = new SQLServer(query);

            if (!sql.HasRows && !sql.HasErrors)
            {
                // The first reader must be closed before Query replaces m_dr. Closing it also
                // closes its connection through CommandBehavior.CloseConnection.
                sql.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} DESC",
                    table, idField);
                sql.Query(query);
            }

            return sql;
        }

        /// <summary>
        /// Same navigation, limited to rows whose constantKey equals constantValue. The wrap query
        /// keeps that filter, so it lands on the last row of the same group rather than the last
        /// row of the table.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query;

            query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC",
                table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));
            SQLServer sql = new SQLServer(query);

            if (!sql.HasRows && !sql.HasErrors)
            {
                sql.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC",
                    table, constantKey, EscapeLiteral(constantValue), idField);
                sql.Query(query);
            }

            return sql;
        }

        /// <summary>
        /// Filtered Previous with the grouping column fixed to Tipo; the wrap returns the last row
        /// of that Tipo.
        /// </summary>
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            string query;

            query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC",
                table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));
            SQLServer sql = new SQLServer(query);

            if (!sql.HasRows && !sql.HasErrors)
            {
                sql.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC",
                    table, EscapeLiteral(idType), idField);
                sql.Query(query);
            }

            return sql;
        }

        /// <summary>
        /// Forwards to the three-argument Next with DefaultKey as the ordering column.
        /// </summary>
        public static IDB Next(string table, string id)
        {
            return Next(table, DefaultKey, id);
        }

        /// <summary>
        /// Mirror of Previous: it finds the smallest idField above idValue and wraps to the first
        /// row overall. With ids 1, 2, 3 and idValue 3, it returns 1.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue)
        {
            string query;

            query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC",
                table, idField, EscapeLiteral(idValue));
            SQLServer sql = new SQLServer(query);

            if (!sql.HasRows && !sql.HasErrors)
            {
                sql.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} ORDER BY {1} ASC",
                    table, idField);
                sql.Query(query);
            }

            return sql;
        }

        /// <summary>
        /// Filtered Next; the wrap also stays within the group where constantKey equals
        /// constantValue.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            string query;

            query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC",
                table, idField, EscapeLiteral(idValue), constantKey, EscapeLiteral(constantValue));
            SQLServer sql = new SQLServer(query);

            if (!sql.HasRows && !sql.HasErrors)
            {
                sql.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC",
                    table, constantKey, EscapeLiteral(constantValue), idField);
                sql.Query(query);
            }

            return sql;
        }

        /// <summary>
        /// Next limited to one Tipo value; the wrap returns the first row of that Tipo.
        /// </summary>
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            string query;

            query = string.Format("SELECT TOP 1 * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC",
                table, idField, EscapeLiteral(idValue), EscapeLiteral(idType));
            SQLServer sql = new SQLServer(query);

            if (!sql.HasRows && !sql.HasErrors)
            {
                sql.CloseReader();
                query = string.Format("SELECT TOP 1 * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC",
                    table, EscapeLiteral(idType), idField);
                sql.Query(query);
            }

            return sql;
        }


         /// <summary>
        /// Insert a new face into DB.
        /// </summary>
        /// <param name="table">SQLServer table into the new face will be inserted.</param>
        /// <param name="fields">SQLServer fields to insert.</param>
        /// <param name="data">SQLServer data to insert.</param>
        /// <param name="photo">Picture in Byte[] format.</param>
        /// <returns>Returns a boolean indicating if the new face added or not to the BD.</returns>
        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            bool bSuccess;
            SqlConnection cnn = new SqlConnection(connectionString);
            try
            {
                cnn.Open();
                // The data values fill the quoted list and the photo is bound last, so fields must
                // name the data columns in order followed by the photo column. Example: fields
                // {Name, Photo} and data {x} give INSERT INTO T ([Name],[Photo]) VALUES
                // ('x',@image). This text skips ParseQuery, so [c] is not substituted.
                string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}',@image)", table,
                                        string.Join("],[", fields), string.Join("','", Array.ConvertAll<string, string>(data, EscapeLiteral)));
                SqlCommand cmd = new SqlCommand(query, cnn);
                // The parameter size is the array length, so the whole byte array is sent. Only
                // SqlException is caught; any other exception reaches the caller after finally
                // closes the connection.
                cmd.Parameters.Add("@image", SqlDbType.Binary, photo.Length);
                cmd.Parameters["@image"].Value = photo;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bSuccess = true;
            }
            catch (SqlException sqlex)
            {
                Err.Description = sqlex.Message;
                bSuccess = false;
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }
            return bSuccess;
        }

        /// <summary>
        /// Update a certain face in the database with a new photo.
        /// </summary>
        /// <param name="table">Table in the database used to update.</param>
        /// <param name="field">Column used to update the database.</param>
        /// <param name="condition">Condition specified to affect a specific field in the database.</param>
        /// <param name="image">The image we'll use to update that field.</param>
        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            bool bSuccess;
            SqlConnection cnn = new SqlConnection(connectionString);
            try
            {
                cnn.Open();
                // condition follows the SET clause verbatim, so it must start with WHERE, and an
                // empty condition updates the column in every row. Here field is bracketed.
                string query = "UPDATE " + table + " SET [" + field + "] = @image " + condition;
                SqlCommand cmd = new SqlCommand(query, cnn);
                cmd.Parameters.Add("@image", SqlDbType.Binary, image.Length);
                cmd.Parameters["@image"].Value = image;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bSuccess = true;
            }
            catch (SqlException sqlex)
            {
                Err.Description = sqlex.Message;
                bSuccess = false;
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }
            return bSuccess;
        }

        /// <summary>
        /// Save a picturebox's image inside a certain table, column and where condition.
        /// </summary>
        /// <param name="image">The Picturebox's image.</param>
        /// <param name="table">Table into the picture will be saved.</param>
        /// <param name="field">Column into the picture will be saved.</param>
        /// <param name="condition">The SqlCondition, making them to be described as the structure of a sqlcommand.Specified with 
        /// the "WHERE [column] = [condition]".</param>
        /// <returns></returns>
        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            bool bSuccess;
            SqlConnection cnn = new SqlConnection(connectionString);
            try
            {
                cnn.Open();
                string query;
                // field goes in without brackets, and condition must carry its own WHERE keyword.
                query = "UPDATE " + table + " SET " + field + "=@image " + condition;
                SqlCommand cmd = new SqlCommand(query, cnn);

                MemoryStream strPhoto = new MemoryStream();
                // The image is re-encoded as JPEG whatever its source format. The stream is then
                // rewound to position 0 and its full length is copied into photo.
                image.Save(strPhoto, ImageFormat.Jpeg);
                byte[] photo = new byte[strPhoto.Length];
                strPhoto.Position = 0;
                strPhoto.Read(photo, 0, (int)strPhoto.Length);

                cmd.Parameters.Add("@image", SqlDbType.Image, (int)strPhoto.Length);
                cmd.Parameters["@image"].Value = photo;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                bSuccess = true;
            }
            catch (SqlException sqlex)
            {
                Err.Description = sqlex.Message;
                bSuccess = false;
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }
            return bSuccess;
        }

        /// <summary>
        /// Parse the sql string and replaces different patterns found.
        /// </summary>
        /// <param name="query">Sql command to parse.</param>
        /// <returns>Returns a sqlstring parsed</returns>
        private static string ParseQuery(ref string query)
        {
            // Replaces every occurrence of the literal [c] with m_companyId. For example, WHERE Co
            // = '[c]' gets the company id between the quotes. The query is changed through ref and
            // also returned.
            query = query.Replace("[c]", m_companyId);
            return query;
        }

        /// <summary>
        /// Reads or replaces the shared string directly, bypassing the builders. A connection that
        /// is already open, such as transactionCnn, keeps its old settings.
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

        public override object GetData(string Column)
        {
            return GetData(Column, string.Empty);
        }

        /// <summary>
        /// Reads the current row of m_dr by column name, so Read must have returned true first. A
        /// DBNull value yields Default, so the one-argument form returns an empty string rather
        /// than null.
        /// </summary>
        public override object GetData(string Column, object Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return m_dr[Column];
        }

        public override string GetString(string Column)
        {
            return GetString(Column, string.Empty);
        }

        /// <summary>
        /// Casts the raw value to string and trims both ends, so a padded char column comes back
        /// without spaces. A column that is not a string throws InvalidCastException rather than
        /// being converted.
        /// </summary>
        public override string GetString(string Column, string Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return ((string)m_dr[Column]).Trim();
        }

        public override int GetInt(string Column)
        {
            return GetInt(Column, 0);
        }

        /// <summary>
        /// Convert.ToInt32 accepts numeric values and throws OverflowException outside the int
        /// range, for example a bigint of 3000000000.
        /// </summary>
        public override int GetInt(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return Convert.ToInt32(m_dr[Column]);
        }

        public override decimal GetDecimal(string Column)
        {
            return GetDecimal(Column, 0M);
        }

        public override decimal GetDecimal(string Column, decimal Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return Convert.ToDecimal(m_dr[Column]);
        }

        public override bool GetBool(string Column)
        {
            return GetBool(Column, false);
        }

        /// <summary>
        /// Convert.ToBoolean maps a bit column directly and treats any nonzero number as true.
        /// </summary>
        public override bool GetBool(string Column, bool Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return Convert.ToBoolean(m_dr[Column]);
        }

        /// <summary>
        /// Decodes the column's bytes into an Image. It returns null when the value is DBNull or
        /// the bytes cannot be decoded. The MemoryStream is left open because Image.FromStream
        /// needs its stream for as long as the image lives.
        /// </summary>
        public override Image GetFoto(string column)
        {
            if (m_dr[column] != DBNull.Value)
            {
                byte[] image = (byte[])m_dr[column];
                try
                {
                    MemoryStream memory = new MemoryStream(image);
                    return Image.FromStream(memory);
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// Advances to the next row, or returns false when there is no reader, such as after a
        /// failed Query or after CloseReader.
        /// </summary>
        public override bool Read()
        {
            return (m_dr != null && m_dr.Read());
        }

        /// <summary>
        /// Closing a reader opened without a transaction also closes its connection. Setting m_dr
        /// to null makes Read, HasRows and FieldCount report no data afterwards.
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
        /// Replaces m_dr with the result of query. Without a transaction it opens a fresh
        /// connection that closes with the reader, so callers must call CloseReader. With
        /// useTransaction it runs on transactionCnn inside the shared transaction, opening both on
        /// first use. That reader must be closed before the next command on the same connection,
        /// since the strings built here never enable multiple active result sets. HasErrors is set
        /// on success and on each caught error.
        /// </summary>
        public override void Query(string query, bool useTransaction)
        {
            try
            {
                ParseQuery(ref query);
                if (!useTransaction)
                {
                    SqlConnection cnn = new SqlConnection(connectionString);
                    SqlCommand cmd = new SqlCommand(query, cnn);
                    cnn.Open();
                    m_dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                    cmd.Dispose();
                }
                else
                {
                    if (!IsTransactionOpen())
                    {
                        transactionCnn = new SqlConnection(connectionString);
                        transactionCnn.Open();
                        transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    }
                    SqlCommand cmd = new SqlCommand(query, transactionCnn, transaction);
                    m_dr = cmd.ExecuteReader();
                }
                HasErrors = false;
            }
            catch (SqlException sqlex)
            {
                Err.Code = sqlex.Errors[0].Number.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, sqlex.Message, '\r');
                HasErrors = true;
            }
            catch (InvalidOperationException x)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, x.Message, '\r');
                HasErrors = true;
            }
        }

        /// <summary>
        /// Disposing the transaction discards any work not yet committed, and then the connection
        /// is closed. transactionCnn keeps its reference, but its Closed state makes
        /// IsTransactionOpen false, so the next transactional call opens a new connection.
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
                transactionCnn.Close();
                transactionCnn.Dispose();
            }
        }

        /// <summary>
        /// Rolls back only when the transaction connection is open, and returns true even when
        /// nothing was open. finally closes the transaction on every path. A caught exception
        /// returns false and sets Err.Description.
        /// </summary>
        public override bool RollbackTransaction()
        {
            try
            {
                if (IsTransactionOpen())
                    transaction.Rollback();
                return true;
            }
            catch (InvalidOperationException e)
            {
                Err.Description = e.Message;
                return false;
            }
            catch (ArgumentException e)
            {
                Err.Description = e.Message;
                return false;
            }
            finally
            {
                CloseTransaction();
            }
        }

        /// <summary>
        /// Commits when a transaction exists and returns true also when none exists. The finally
        /// block closes the transaction whether or not the commit succeeded, so a failed commit
        /// leaves no open transaction to retry on.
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
            catch (InvalidOperationException e)
            {
                Err.Description = e.Message;
                return false;
            }
            catch (ArgumentException e)
            {
                Err.Description = e.Message;
                return false;
            }
            finally
            {
                CloseTransaction();
            }
        }

        /// <summary>
        /// The test looks only at transactionCnn's State. An open connection set through
        /// TransactionalConnection therefore counts as an open transaction, and the stored
        /// transaction is used as it is.
        /// </summary>
        private bool IsTransactionOpen()
        {
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
                return true;
            return false;
        }

        /// <summary>
        /// Builds the same INSERT text as the static Save, including the in-place quote doubling in
        /// values, but runs it inside the shared transaction.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            string query;
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }
            query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
                table, string.Join("],[", columns), string.Join("', '", values));
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// UPDATE built like the static Save, where an empty key updates every row, run within the
        /// transaction.
        /// </summary>
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            string query;
            string[] setvalues = new string[(columns.Length)];
            for (int i = 0; i < columns.Length; i++)
            {
                setvalues[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            if (key == string.Empty)
                query = string.Format("UPDATE {0} SET {1}", table, string.Join(", ", setvalues));
            else
                query = string.Format("UPDATE {0} SET {1} WHERE {2}",
                    table, string.Join(", ", setvalues), key);
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Removes every row of table inside the transaction; nothing is final until
        /// CommitTransaction.
        /// </summary>
        public override bool TransactionDelete(string table)
        {
            string query = "DELETE FROM " + table;
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// condition is inserted verbatim after WHERE and runs inside the transaction.
        /// </summary>
        public override bool TransactionDelete(string table, string condition)
        {
            string query = "DELETE FROM " + table + " WHERE " + condition;
            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Runs a statement inside the shared transaction and begins a transaction named
        /// SqlTransaction on first use; nothing is committed until CommitTransaction. An error
        /// returns false but neither rolls back nor closes the transaction. Earlier statements stay
        /// pending until the caller commits or rolls back.
        /// </summary>
        public override bool TransactionalNonQuery(string query)
        {
            try
            {
                ParseQuery(ref query);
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
                    return true;
                }
            }
            catch (SqlException sqlex)
            {
                Err.Code = sqlex.Errors[0].Number.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, sqlex.Message, '\r');
            }
            catch (InvalidOperationException ex)
            {
                Err.Code = "-1";
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, ex.Message, '\r');
            }

            return false;

        }

        /// <summary>
        /// Scalar inside the shared transaction, so it sees rows written earlier in that
        /// transaction before they are committed. The result rules match Scalar: DBNull or no rows
        /// give 0, and a caught error leaves -1.
        /// </summary>
        public override long TransactionScalar(string query)
        {
            // Ejecuta "query" y devuelve el valor
            long lRes = -1;
            try
            {
                ParseQuery(ref query);
                if (!IsTransactionOpen())
                {
                    transactionCnn = new SqlConnection(connectionString);
                    transactionCnn.Open();
                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }
                object objValue;

                using (SqlCommand cmd = new SqlCommand(query, transactionCnn, transaction))
                {
                    objValue = cmd.ExecuteScalar();
                }

                // Si el valor es DBNull.Value, retornará el long 0, si no, lo calculará.
                if (objValue == DBNull.Value)
                    lRes = 0;
                else
                    lRes = Convert.ToInt64(objValue);

            }
            catch (SqlException sqlex)
            {
                // Here Err.Code takes the exception's ErrorCode rather than the first error number
                // used elsewhere.
                Err.Code = sqlex.ErrorCode.ToString();
                Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, sqlex.Message, '\r');
            }
            catch (InvalidOperationException e)
            {
                Err.Code = "-1";
                Err.Description = query + '\r' + e.Message;
            }
            return lRes;
        }

        /// <summary>
        /// Save a picturebox's image inside a certain table, column and where condition.
        /// </summary>
        /// <param name="image">The Picturebox's image.</param>
        /// <param name="table">Table into the picture will be saved.</param>
        /// <param name="field">Column into the picture will be saved.</param>
        /// <param name="condition">The SqlCondition, making them to be described as the structure of a sqlcommand.Specified with 
        /// the "WHERE [column] = [condition]".</param>
        /// <returns></returns>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            // Opens the transaction if needed, encodes the image as JPEG and updates it inside the
            // transaction, where condition must start with WHERE. Only execution is guarded: a
            // SqlException returns false, while failures opening the connection or encoding the
            // image reach the caller.
            if (!IsTransactionOpen())
            {
                transactionCnn = new SqlConnection(connectionString);
                transactionCnn.Open();
                transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted, "SqlTransaction");
            }

            string query;
            query = "UPDATE " + table + " SET " + field + "=@image " + condition;

            SqlCommand cmd = new SqlCommand(query, transactionCnn, transaction);

            MemoryStream strPhoto = new MemoryStream();

            image.Save(strPhoto, ImageFormat.Jpeg);
            byte[] photo = new byte[strPhoto.Length];

            strPhoto.Position = 0;
            strPhoto.Read(photo, 0, (int)strPhoto.Length);
            cmd.Parameters.Add("@image", SqlDbType.Image, (int)strPhoto.Length);
            cmd.Parameters["@image"].Value = photo;

            try
            {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return true;
            }
            catch (SqlException sqlex)
            {
                Err.Description = sqlex.Message;
                return false;
            }
        }



        /// <summary>
        /// The setter casts to SqlConnection, so any other IDbConnection throws
        /// InvalidCastException. It leaves the transaction field unchanged.
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get
            {
                return transactionCnn;
            }
            set
            {
                transactionCnn = (SqlConnection)value;
            }
        }

        /// <summary>
        /// Name of the column at the zero-based index of the current reader; a reader must exist.
        /// </summary>
        public override string GetFieldName(int index)
        {
            return m_dr.GetName(index);
        }

        /// <summary>
        /// Reports 0 when there is no reader, for example after CloseReader or a failed Query.
        /// </summary>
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

        /// <summary>
        /// False when there is no reader, so after Query both HasRows and HasErrors must be checked
        /// to tell an empty result from an error.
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
            return GetLong(column, 0);
        }

        /// <summary>
        /// Default is an int widened to long. DBNull returns it, and any other value goes through
        /// Convert.ToInt64.
        /// </summary>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return Convert.ToInt64(m_dr[Column]);
        }
    }
}
