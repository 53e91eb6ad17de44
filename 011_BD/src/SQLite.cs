using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace BD
{
	internal class SQLite : IDB
	{
        private static string	connectionString = string.Empty;

		/// <summary>
		/// Conexión que se abre cuando se hace una transacción
		/// </summary>
        private SQLiteConnection	transactionCnn;
						
		/// <summary>
		/// Transacción que se abre para bloquear las tablas de la bd.
		/// Sirve para poder realizar querys que hagan un cambio atómico
		/// </summary>
		private SQLiteTransaction	transaction;

		/// <summary>
		/// Crea un objeto de Base de Datos
		/// </summary>
		public SQLite ()
		{
		}

		/// <summary>
		/// Crea un objeto de BD con una query: lo ejecuta
		/// </summary>
		/// <param name="SQLQuery">SQL a ejecutar</param>
		public SQLite (string SQLQuery)
		{
			this.Query(SQLQuery);
		}

        /// <summary>
        /// Propiedad para obtener y para configurar la cadena de conexión
        /// </summary>
        public static string ConnectionString
        {
            get { return connectionString; }
            set 
            {
                connectionString = value;
            }
        }

        /// <summary>
        /// Crea una base de datos nueva, si no existía.
        /// </summary>
        /// <param name="databaseName">Base de datos que hay que crear.</param>
        /// <returns>Verdadero si se ha creado bien.</returns>
        public static bool CreateDatabase(string databaseName)
        {
            SQLiteConnection.CreateFile(databaseName);
            return (true);
        }
        /// <summary>
        /// Consigue la cadena de conexión en la base de datos.
        /// </summary>
        /// <param name="user">Usuario a acceder.</param>
        /// <param name="password">Password del usuario.</param>
        /// <param name="database">Base de datos de conexión.</param>
        public static void ObtainConnectionString(string user, string password, string database)
        {
            connectionString = "data source=" + database + ";FailIfMissing=True";
        } // ObtainConnectionString

        /// <summary>
        /// Regenera la cadena de conexión
        /// </summary>
        /// <param name="user">Usuario</param>
        /// <param name="password">Su contraseña</param>
        /// <param name="database">Base de datos en la que trabajará</param>
        public static string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
        {		
            return "data source=" + database + ";FailIfMissing=True"; 
        }

		/// <summary>
		/// Hace un insert, update o delete en donde no se devuelven resultados
		/// </summary>
		/// <param name="query">Consulta a ejecutar</param>
		/// <returns>true si todo ha ido bien, false en caso contrario.</returns>
        public static bool NonQuery(string query)
        {
            bool result = false;

            SQLiteConnection cnn = new SQLiteConnection(connectionString);

			try
			{
				// Abrimos la conexión
				cnn.Open();

                // Creamos el comando
                using (SQLiteCommand sqlCommand = new SQLiteCommand(query, cnn))
                {
                    // La ejecutamos
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }
				result = true;
			}
			catch(SQLiteException ex)
			{
				IDB.Err.Code = ex.ErrorCode.ToString ();
				IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
            }
            catch (InvalidOperationException ex)
			{
				IDB.Err.Code= "-1";
				IDB.Err.Description = string.Format ("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
			}
			finally
			{
                if (cnn.State != ConnectionState.Closed)
                    cnn.Close();
                cnn.Dispose();
			}

			return(result);
		}

		/// <summary>
		/// Prueba la conexión.
		/// </summary>
		/// <returns></returns>
        public static bool TestConnection()
        {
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
                IDB.Err.Code = ex.ErrorCode.ToString();
                if (ex.ErrorCode == 1)
                    IDB.Err.Code = "1";
                else if (ex.ErrorCode == 4060)
                    IDB.Err.Code = "6";

                IDB.Err.Description = ex.Message;
            }
            catch (Exception ex)
            {
                IDB.Err.Code = "-1";
                IDB.Err.Description = string.Format("ConnectionString = {0} {2} {1}", connectionString, ex.Message, '\r');
            }

            return false;
        }

		/// <summary>
		/// Hace un scalar: ejecuta el query y devuelve un dato que no sea null.
		/// </summary>
		/// <param name="query">Consulta a ejecutar</param>
		/// <returns>-1 si roy un SQLiteException, o lo que devuelva el ExecuteScalar.</returns>
        public static long Scalar(string query)
        {
            long		iRetValue = -1;

            SQLiteConnection cnn = new SQLiteConnection(connectionString);

            try
            {
                cnn.Open();

                using (SQLiteCommand sqlCommand = new SQLiteCommand(query, cnn))
                {
                    object obj = sqlCommand.ExecuteScalar();

                    if (obj == DBNull.Value)
                        iRetValue = 0;
                    else
                        iRetValue = Convert.ToInt64(obj);

                    sqlCommand.Dispose();
                }
            }
            catch (SQLiteException ex)
            {
                IDB.Err.Code = ex.ErrorCode.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
            }
            catch (InvalidOperationException ex)
            {
                IDB.Err.Code = "-1";
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }
            return(iRetValue);
        }

		#region Static Methods

		/// <summary>
		/// hace un Insert estático
		/// </summary>
		/// <param name="table">Tabla donde guardar el Insert</param>
		/// <param name="columns">Lista de valores que se va a guardar</param>
		/// <param name="values">La correspondiente lista de valores</param>
		/// <returns>true o false, dependiendo del éxito de la ejecución</returns>
		public static bool Save(string table, string[] columns, string[] values)
		{
			// Sustituimos las comillas para que no haya problemas en la query
			for (int i = 0; i < values.Length; i++ )
			{
				values[i] = values[i].Replace("'", "''");
			}

			// Creamos la query
			string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
				table,
				string.Join("],[", columns),
				string.Join("', '", values));

			return NonQuery(query);
		}

		/// <summary>
		/// hace un Update estático
		/// </summary>
		/// <param name="table">Tabla donde hacer update</param>
		/// <param name="columns">lista de campos a cambiar</param>
		/// <param name="values">lista de valores a cambiar</param>
		/// <param name="key">la clave: el WHERE, sin poner WHERE</param>
		/// <returns>true o false, depende del éxito de la query</returns>
		public static bool Save(string table, string[] columns, string[] values, string key)
		{
			// Sustituimos las comillas para que no haya problemas en la query
			string[] mypair = new string[columns.Length];
			for(int i=0; i<columns.Length; i++)
			{
				mypair[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
			}

			string query;
			// Vemos si hay condición o no
			if (key == string.Empty)
			{
				// Creamos la query
				query = string.Format("UPDATE {0} SET {1}",
					table,
					string.Join(", ", mypair));
			}
			else
			{
				// Creamos la query
				query = string.Format("UPDATE {0} SET {1} WHERE {2}",
					table,
					string.Join(", ", mypair),
					key);
			}

			return NonQuery(query);
		}

		/// <summary>
		/// hace un Delete estático
		/// </summary>
		/// <param name="table">Tabla donde borrar</param>
		/// <returns>true o false, depende del éxito de la query</returns>
		public static bool Delete(string table)
		{
			return NonQuery("DELETE FROM " + table);
		}

		/// <summary>
		/// hace un Delete estático
		/// </summary>
		/// <param name="table">Tabla donde borrar</param>
		/// <param name="condition">condición WHERE, sin poner WHERE</param>
		/// <returns>true o false, depende del éxito de la query</returns>
		public static bool Delete(string table, string condition)
		{
			return NonQuery("DELETE FROM " + table + " WHERE " + condition);
		}
		#endregion

		#region Query Builders

		/// <summary>
		/// Ejecuta la BD con la clave por defecto
		/// </summary>
		/// <param name="table"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public static IDB Previous(string table, string id)
		{
			return Previous(table, DefaultKey, id);
		}

		/// <summary>
		/// Ejecuta la query que devuelve el registro anterior
		/// </summary>
		/// <param name="table">tabla en la que buscar el id anterior</param>
		/// <param name="idField">campo id</param>
		/// <param name="idValue">valor actual del id</param>
		/// <returns>IDB query con la consulta</returns>
		public static IDB Previous(string table, string idField, string idValue)
		{
			// Montamos la consulta principal
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 1",
				table,
				idField,
				EscapeLiteral(idValue));

			// Ejecutamos
			IDB idb = new SQLite();
			idb.Query(query);

			// si no devuelve filas es porque estabamos en el principio, así 
			// que ejecutamos una query sacandonoslo del final
			if (!idb.HasRows && !idb.HasErrors)
			{
				// Hay que cerrar el reader, porque si no revienta
				idb.CloseReader();

				// Montamos la consulta por el final
                query = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 1", 
					table,
					idField);

				// ejecutamos y devolvemos
				idb.Query(query);
			}

			return idb;
		}

		/// <summary>
		/// Ejecuta la query que busca el anterior id con una clave extra
		/// </summary>
		/// <param name="table">tabla en la que buscar el id anterior</param>
		/// <param name="idField">campo id</param>
		/// <param name="idValue">valor actual del id</param>
		/// <returns>IDB query con la consulta</returns>
		public static IDB Previous(string table, string idField, string idValue, 
			string constantKey, string constantValue)
		{
			// Montamos la consulta 
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 1",
				table,
				idField,
				EscapeLiteral(idValue),
				constantKey,
				EscapeLiteral(constantValue));

			// Ejecutamos
			IDB idb = new SQLite();
			idb.Query(query);

			// si no devuelve filas es porque estabamos en el principio, así 
			// que ejecutamos una query sacandonoslo del final
			if (!idb.HasRows && !idb.HasErrors)
			{
				// Hay que cerrar el reader, porque si no revienta
				idb.CloseReader();

				// Montamos la consulta por el final
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 1", 
					table,
					constantKey,
					EscapeLiteral(constantValue),
					idField);

				// Ejecutamos y devolvemos
				idb.Query(query);
			}

			return idb;
		}

		public static IDB PreviousReport(string table, string idField, string idValue, string idType)
		{
			// Montamos la consulta principal
            string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 1",
				table,
				idField,
				EscapeLiteral(idValue),
				EscapeLiteral(idType));

			// Ejecutamos
			IDB idb = new SQLite();
			idb.Query(query);

			// si no devuelve filas es porque estabamos en el principio, así 
			// que ejecutamos una query sacandonoslo del final
			if (!idb.HasRows && !idb.HasErrors)
			{
				// Hay que cerrar el reader, porque si no revienta
				idb.CloseReader();

				// Montamos la consulta por el final
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 1", 
					table,
					EscapeLiteral(idType),
					idField);

				// ejecutamos y devolvemos
				idb.Query(query);
			}

			return idb;
		}

		/// <summary>
		/// Ejecuta la BD con la clave por defecto
		/// </summary>
		/// <param name="table"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public static IDB Next(string table, string id)
		{
			return Next(table, DefaultKey, id);
		}

		/// <summary>
		/// Ejecuta la query que busca el siguiente id
		/// </summary>
		/// <param name="table">tabla en la que buscar el id anterior</param>
		/// <param name="idField">campo id</param>
		/// <param name="idValue">valor actual del id</param>
		/// <returns>IDB query con la consulta</returns>
		public static IDB Next(string table, string idField, string idValue)
		{
			// Montamos la consulta principal
            string query = string.Format("SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC LIMIT 1",
				table,
				idField,
				EscapeLiteral(idValue));

			// Ejecutamos
			IDB idb = new SQLite();
			idb.Query(query);

			// si no devuelve filas es porque estabamos en el final, así 
			// que ejecutamos una query por el principio
			if (!idb.HasRows && !idb.HasErrors)
			{
				// Hay que cerrar el reader, porque si no revienta
				idb.CloseReader();

				// Montamos la consulta por el principio
                query = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 1", 
					table,
					idField);

				// ejecutamos y devolvemos
				idb.Query(query);
			}

			return idb;
		}

		/// <summary>
		/// Ejecuta la query que busca el siguiente id con una clave extra
		/// </summary>
		/// <param name="table">tabla en la que buscar el id anterior</param>
		/// <param name="idField">campo id</param>
		/// <param name="idValue">valor actual del id</param>
		/// <returns>IDB query con la consulta</returns>
		public static IDB Next(string table, string idField, string idValue, 
			string constantKey, string constantValue)
		{
			// Montamos la consulta principal
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 1",
				table,
				idField,
				EscapeLiteral(idValue),
				constantKey,
				EscapeLiteral(constantValue));

			// Ejecutamos
			IDB idb = new SQLite();
			idb.Query(query);

			// si no devuelve filas es porque estabamos en el final, así 
			// que ejecutamos una query por el principio
			if (!idb.HasRows && !idb.HasErrors)
			{
				// Hay que cerrar el reader, porque si no revienta
				idb.CloseReader();

				// Montamos la consulta por el principio
                query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 1", 
					table,
					constantKey,
					EscapeLiteral(constantValue),
					idField);

				// Ejecutamos y devolvemos
				idb.Query(query);
			}

			return idb;
		}

		/// <summary>
		/// Ejecuta la query que busca el siguiente id con una clave extra
		/// </summary>
		/// <param name="table">tabla en la que buscar el id anterior</param>
		/// <param name="idField">campo id</param>
		/// <param name="idValue">valor actual del id</param>
		/// <returns>IDB query con la consulta</returns>
		public static IDB NextReport(string table, string idField, string idValue, string idType)
		{
			// Montamos la consulta 
            string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 1",
				table,
				idField,
				EscapeLiteral(idValue),
				EscapeLiteral(idType));

			// Ejecutamos
			IDB idb = new SQLite();
			idb.Query(query);

			// si no devuelve filas es porque estabamos en el final, así 
			// que ejecutamos una query por el principio
			if (!idb.HasRows && !idb.HasErrors)
			{
				// Hay que cerrar el reader, porque si no revienta
				idb.CloseReader();

				// Montamos la consulta por el principio
                query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 1", 
					table,
					EscapeLiteral(idType),
					idField);

				// Ejecutamos y devolvemos
				idb.Query(query);
			}

			return idb;
		}

		#endregion


        #region Face recognition

        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            return false;
        }

        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            return false;
        }


        /// <summary>
        /// Guarda las imágenes dentro de BD.
        /// </summary>
        /// <param name="image">Imagen a guardar</param>
        /// <param name="table">Tabla que contiene los datos</param>
        /// <param name="field">Campo que se va a guardar la imagen</param>
        /// <param name="condition">Condición SQL, sin poner el WHERE delante</param>
        /// <returns></returns>
        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            return false;
        }
        #endregion

		#region Métodos de datos

		/// <summary>
		/// Devuelve un campo cualquiera del tipo que sea
		/// </summary>
		/// <param name="Column">Columna a devolver</param>
		/// <returns>Cualquier objeto</returns>
		public override object GetData(string Column)
		{
			return(this.GetData(Column, string.Empty));
		}

        /// <summary>
        /// Devuelve un campo cualquiera del tipo que sea
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <param name="Default">Valor por defecto</param>
        /// <returns>Cualquier objeto</returns>
		public override object GetData(string Column, object Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;
			else
                return m_dr[Column];
		}

        /// <summary>
        /// Devuelve un campo string de la BD y lo limpia
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <returns>Cadena limpia</returns>
		public override string GetString(string Column)
		{
			return(this.GetString(Column, string.Empty));
		}

        /// <summary>
        /// Devuelve un campo cualquiera del tipo que sea
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <param name="Default">Valor por defecto</param>
        /// <returns>Cadena limpia</returns>
		public override string GetString(string Column, string Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;
			else
				return( ((string)m_dr[Column]).Trim() );
		}

        /// <summary>
        /// Devuelve un campo int de la BD
        /// </summary> 
        /// <param name="Column">Columna a devolver</param>
        /// <returns>Int con el contenido, sino vale 0</returns>
		public override int GetInt(string Column)
		{
			return(this.GetInt(Column, 0));
		}

        /// <summary>
        /// Devuelve un campo int de la BD
        /// </summary> 
        /// <param name="Column">Columna a devolver</param>
        /// <param name="Default">Valor por defecto</param>
        /// <returns>Int con el contenido</returns>
		public override int GetInt(string Column, int Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;
			else
				return( Convert.ToInt32(m_dr[Column]));
		}

        /// <summary>
        /// Devuelve un campo decimal de la BD
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <returns>Decimal con el contenido</returns>
		public override decimal GetDecimal(string Column)
		{
			return(this.GetDecimal(Column, 0));
		}

        /// <summary>
        /// Devuelve un campo decimal de la BD
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <param name="Default">Valor por defecto</param>
        /// <returns>Decimal con el contenido</returns>
		public override decimal GetDecimal(string Column, decimal Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;
			else
				return(Convert.ToDecimal(m_dr[Column]));
		}

        /// <summary>
        /// Consigue los campos bool de la BD
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <returns>Verdadero sino hay nada en el campo</returns>
		public override bool GetBool(string Column)
		{
			return(this.GetBool(Column, false));
		}

        /// <summary>
        /// Consigue los campos bool de la BD
        /// </summary>
        /// <param name="Column">Columna a devolver</param>
        /// <param name="Default">Valor por defecto</param>
        /// <returns>Contenido del campo convertido en bool</returns>
		public override bool GetBool(string Column, bool Default)
		{
			if (m_dr[Column] == DBNull.Value)
				return Default;
			else
				return(Convert.ToBoolean(m_dr[Column]));
		}

        /// <summary>
        /// Consigue los campos foto de la BD
        /// </summary>
        /// <param name="column">Columna a devolver</param>
        /// <returns>Imagen con la foto</returns>
		public override Image GetFoto(string column)
		{
            if (m_dr[column] != DBNull.Value)
            {
                byte[] Picture = (byte[])m_dr[column];
                try
                {
                    return Image.FromStream(new MemoryStream(Picture));
                }
                catch
                {
                }
            }
			return(null);
		}
		#endregion

		#region Métodos necesarios de la Interfaz
		/// <summary>
		/// Lee si hay más en el buffer
		/// </summary>
		/// <returns>true o false</returns>
		public override bool Read()
		{
			if (m_dr != null)
				return( m_dr.Read() );
			else
				return(false);
		}

		public override void CloseReader()
		{
            if (m_dr != null)
            {
                m_dr.Close();
                m_dr = null;
            }
        }

		/// <summary>
		/// Hace la query
		/// </summary>
		/// <param name="query">Consulta a ejecutar</param>
		/// <param name="useTransaction">true si la query forma parte de una transacción</param>
		public override void Query(string query, bool useTransaction)
		{
			query = query.Replace("[c]", IDB.m_companyId);

			try
			{
				// Si usamos transacciones abrimos una nueva conexión si no existe ya
				if (useTransaction == false)
				{
                    SQLiteConnection cnn = new SQLiteConnection( connectionString );
                    using (SQLiteCommand sqlCommand = new SQLiteCommand(query, cnn))
                    {
                        // Abrimos la conexión. Es importante cerrarla pero el cierre lo hacemos sólo cuando se haya cerrado
                        // el reader
                        cnn.Open();

                        // The using block disposes the command once; it stays usable until the reader closes.
                        m_dr = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    }
                }
				else
				{
					if (IsTransactionOpen() == false)
					{
                        transactionCnn = new SQLiteConnection( connectionString );
                        transactionCnn.Open();

                        transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
					}
                    using (SQLiteCommand sqlCommand = new SQLiteCommand(query, transactionCnn, transaction))
                    {
                        // Ejecutamos el reader, pero no cerramos la conexión ya que se abrió dentro de una transacción
                        m_dr = sqlCommand.ExecuteReader();
                    }
				}

                HasErrors = false;
			}
			catch(SQLiteException ex)
			{
				IDB.Err.Code = ex.ErrorCode.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
                HasErrors = true;
			}
			catch (InvalidOperationException ex)
			{
				IDB.Err.Code = "-1";
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
                HasErrors = true;
			}
		}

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
			catch(InvalidOperationException ex)
			{
				IDB.Err.Description = ex.Message;
				return false;
			}
            catch (ArgumentException ex)
			{
				IDB.Err.Description = ex.Message;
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
                if (transaction != null)
                {
                    transaction.Commit();
                }
                return true;
			}
			catch(InvalidOperationException ex)
			{
				IDB.Err.Description = ex.Message;
				return false;
			}
            catch (ArgumentException ex)
			{
				IDB.Err.Description = ex.Message;
				return false;
			}
			finally
			{
				this.CloseTransaction();
			}
		}

		/// <summary>
		/// Comprueba si hay una transacción abierta
		/// </summary>
		/// <returns></returns>
		protected bool IsTransactionOpen()
		{
            if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
				return true;
			else
				return false;
		}

        /// <summary>
        /// Igual que el insert estático
        /// </summary>
        /// <param name="table">Tabla donde guardar el Insert</param>
        /// <param name="columns">Lista de valores que se va a guardar</param>
        /// <param name="values">La correspondiente lista de valores</param>
        /// <returns>true o false, dependiendo del éxito de la ejecución</returns>
        public override bool TransactionSave(string table, string[] columns, string[] values)
        {
            // Sustituimos las comillas para que no haya problemas en la query
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = values[i].Replace("'", "''");
            }

            // Creamos la query
            string query = string.Format("INSERT INTO {0} ([{1}]) VALUES ('{2}')",
                                        table.Replace("[c]", IDB.m_companyId),
                                        String.Join("],[", columns),
                                        String.Join("', '", values));

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Igual que el update estático
        /// </summary>
        /// <param name="table">Tabla donde hacer update</param>
        /// <param name="columns">lista de campos a cambiar</param>
        /// <param name="values">lista de valores a cambiar</param>
        /// <param name="key">la clave: el WHERE, sin poner WHERE</param>
        /// <returns>true o false, depende del éxito de la query</returns>
        public override bool TransactionSave(string table, string[] columns, string[] values, string key)
        {
            // Sustituimos las comillas para que no haya problemas en la query
            string[] mypair = new string[columns.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                mypair[i] = string.Format("[{0}] = '{1}'", columns[i], values[i].Replace("'", "''"));
            }

            string query;
            // Vemos si hay condición o no
            if (key == string.Empty)
            {
                // Creamos la query
                query = string.Format("UPDATE {0} SET {1}",
                                            table.Replace("[c]", IDB.m_companyId),
                                            String.Join(", ", mypair));
            }
            else
            {
                // Creamos la query
                query = string.Format("UPDATE {0} SET {1} WHERE {2}",
                                            table.Replace("[c]", IDB.m_companyId),
                                            String.Join(", ", mypair),
                                            key);
            }

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Hace un delete estático
        /// </summary>
        /// <param name="table">Tabla donde borrar</param>
        /// <returns>true o false, depende del éxito de la query</returns>
        public override bool TransactionDelete(string table)
        {
            string query = "DELETE FROM " + table.Replace("[c]", IDB.m_companyId);

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// hace un delete en una transacción
        /// </summary>
        /// <param name="table">Tabla donde borrar</param>
        /// <param name="condition">condición WHERE, sin poner WHERE</param>
        /// <returns>true o false, depende del éxito de la query</returns>
        public override bool TransactionDelete(string table, string condition)
        {
            string query = "DELETE FROM " + table.Replace("[c]", IDB.m_companyId) + " WHERE " + condition;

            return TransactionalNonQuery(query);
        }

        /// <summary>
        /// Hace un insert, update o delete en donde no se devuelven resultados pero la query
        /// forma parte de una transacción
        /// </summary>
        /// <param name="query">Consulta a ejecutar</param>
        /// <returns>true si todo ha ido bien, false en caso contrario.</returns>
        public override bool TransactionalNonQuery(string query)
        {	
			query = query.Replace("[c]", IDB.m_companyId);

			try
			{
                // Si la transacción no está abierta la abrimos
                if (IsTransactionOpen() == false)
                {
                    transactionCnn = new SQLiteConnection(connectionString);
                    transactionCnn.Open();

                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                using (SQLiteCommand sqlCommand = new SQLiteCommand(query, this.transactionCnn))
                {
                    // Ejecutamos
                    sqlCommand.Transaction = transaction;
                    sqlCommand.ExecuteNonQuery();

                    return true;
                }
            }
			catch(SQLiteException ex)
			{
				IDB.Err.Code = ex.ErrorCode.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
			}
			catch(InvalidOperationException ex)
			{
				IDB.Err.Code= "-1";
				IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
            }

            return(false);
        }

        /// <summary>
        /// Hace un scalar: ejecuta el query y devuelve un dato que no sea null.
        /// </summary>
        /// <param name="query">Consulta a ejecutar</param>
        /// <returns>-1 si roy un SQLiteException, o lo que devuelva el ExecuteScalar.</returns>
        public override long TransactionScalar(string query)
        {	
			query = query.Replace("[c]", IDB.m_companyId);
            long		iRetValue = -1;
        
			try
			{
				// Si la transacción no está abierta la abrimos
				if (IsTransactionOpen() == false)
				{
                    transactionCnn = new SQLiteConnection(connectionString);
                    transactionCnn.Open();

                    transaction = transactionCnn.BeginTransaction(IsolationLevel.ReadCommitted);
                }

                object obj;
                using (SQLiteCommand cmd = new SQLiteCommand(query, this.transactionCnn, transaction))
                {
                    obj = cmd.ExecuteScalar();
                }

				if (obj == DBNull.Value)
					iRetValue = 0;
				else
					iRetValue = Convert.ToInt64(obj);
			}
			catch(SQLiteException ex)
			{
				IDB.Err.Code = ex.ErrorCode.ToString();
                IDB.Err.Description = string.Format("Query: {2}{0}\r\nSQLite Error: {2}{1}", query, ex.Message, '\r');
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
			}
			catch(InvalidOperationException ex)
			{
				IDB.Err.Code = "-1";				
				IDB.Err.Description = query + '\r' + ex.Message;
#if DEBUG
                CommonData.Data.SaveException(ex);
#endif
            }
			
            return(iRetValue);
        }

        /// <summary>
        /// Guarda las imágenes dentro de BD.
        /// </summary>
        /// <param name="image">Imagen a guardar</param>
        /// <param name="table">Tabla que contiene los datos</param>
        /// <param name="field">Campo que se va a guardar la imagen</param>
        /// <param name="condition">Condición SQL, sin poner el WHERE delante</param>
        /// <returns></returns>
        public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
        {
            return false;
        }
        #endregion

        #region Propiedades

        /// <summary>
        /// Propiedad que maneja la conexión a la base de datos
        /// </summary>
        public override IDbConnection TransactionalConnection
        {
            get
            {
                return this.transactionCnn;
            }
            set
            {
                this.transactionCnn = (SQLiteConnection)value;
            }
        }


        /// <summary>
        /// Propiedad que devuelve el nombre del campo
        /// </summary>
        /// <param name="i">posición del campo</param>
        /// <returns></returns>
        public override string GetFieldName(int i)
        {
            return this.m_dr.GetName(i);
        }

        /// <summary>
        ///  Tamaño de campos
        /// </summary>
        public override int FieldCount
        {
            get
            {
                if (this.m_dr != null)
                    return this.m_dr.FieldCount;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Function to check if we have rows in the reader
        /// </summary>
        /// <returns></returns>
        public override bool HasRows
        {
            get
            {
                return this.m_dr != null && this.m_dr.HasRows;
            }
        }

        /// <summary>
        /// Gets the column as long
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public override long GetLong(string column)
        {
            return this.GetLong(column, 0);
        }

        /// <summary>
        /// Gets the column as int
        /// </summary>
        /// <param name="Column"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public override long GetLong(string Column, int Default)
        {
            if (m_dr[Column] == DBNull.Value)
                return Default;
            else
                return Convert.ToInt64(m_dr[Column]);
        }
        #endregion

        public bool TransactionTableExists(string tableName)
        {
            return TransactionScalar("SELECT count(name) FROM sqlite_master WHERE type='table' AND name='" + EscapeLiteral(tableName) + "'") > 0;
        }

        /// <summary>
        /// Duplica las comillas simples de un valor que va entre comillas en la query
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static bool DatabaseExists(string name)
        {
            return File.Exists(name);
        }

        public FieldExists TransactionFieldExits(string table, string field)
        {
            FieldExists result = FieldExists.FieldNotExists;

            this.Query("SELECT * FROM " + table, true);
            if (this.HasErrors)
            {
                this.CloseReader();
                return FieldExists.DbError;
            }
            for (int i = 0; result != FieldExists.FieldExits && i < FieldCount; i++)
            {
                if (this.GetFieldName(i).ToUpper() == field.ToUpper())
                {
                    result = FieldExists.FieldExits;
                }
            }
            this.CloseReader();
            return result;
        }

        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            decimalSeparator = ".";
            thousandSeparator = ",";
            return true;
        }
    }
}
