/*
 * Wraps MySQL access for the TELVORIA base type. The constructor builds a pooled connection string
 * from DbSettings. One-off statements each open and close their own connection, while reads leave
 * a forward-only reader in m_dr that the typed getters read row by row. Every transactional method
 * shares one lazily opened connection and transaction held in fields, which CommitTransaction or
 * RollbackTransaction ends. Before most queries run, ParseQuery replaces each "[c]" with the
 * company id. Failures are mostly reported through Err and HasErrors plus a false or -1 result
 * rather than thrown.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;
using MySql.Data.MySqlClient;

namespace BD
{
  /// <summary>
  /// An instance holds at most one current reader in m_dr, so a caller must run Query, loop on
  /// Read, then call CloseReader before starting another read.
  /// </summary>
  public class NSMySQL : TELVORIA
  {
    private MySqlConnection cnn = null;
    private MySqlCommand command = null;
    /// <summary>
    /// The three transaction fields are shared by Query(..., true), TransactionalNonQuery,
    /// TransactionScalar and TransactionalPictureBoxToBD. They are null until the first
    /// transactional call.
    /// </summary>
    private MySqlCommand transactionCmd = null;
    /// <summary>
    /// After CloseTransaction this connection is closed but not nulled. IsTransactionOpen then
    /// reports false, so the next transactional call opens a fresh connection and transaction.
    /// </summary>
    private MySqlConnection transactionCnn = null;
    private MySqlTransaction transaction = null;
    /// <summary>
    /// Set once by the constructor through ObtainConnectionString. Most methods read this field,
    /// and a few read the same value through the ConnectionString property.
    /// </summary>
    private string connectionString;

    public NSMySQL(DbSettings databaseSettings)
    {
      // m_dbSettings is kept so Previous/Next can build sibling instances on the same database and
      // TestConnection can rebuild a masked connection string.
      m_dbSettings = databaseSettings;
      m_companyId = databaseSettings.CompanyId;
      ObtainConnectionString(databaseSettings.User, databaseSettings.Password,
                             databaseSettings.Database, (int) databaseSettings.DbAuthentificationSystem,
                             databaseSettings.ServerAddress);
      CurrentServer = ServerType.MySql;
    }

    public override bool CreateDatabase(string databaseName)
    {
      // The name is concatenated unquoted. It goes through NonQuery, so any "[c]" in it is also
      // replaced.
      return NonQuery(@"CREATE DATABASE " + databaseName);
    }

    /// <summary>
    /// serverAddress is either "host" or "host,port". For example "db1,3307" gives Data Source=db1
    /// and Port=3307. With more than one comma, only the first two parts are used. Treat Tiny As
    /// Boolean=false keeps TINYINT columns numeric, which is why GetBool goes through
    /// Convert.ToBoolean.
    /// </summary>
    private void ObtainConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
    {
      string[] sqlInstance = serverAddress.Split(',');
      if (sqlInstance.Length == 1)
        ConnectionString = string.Format("Data Source={0};Database={1};User ID={2};Password={3};pooling=true;SslMode=none;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8", serverAddress,
          database, user, password);
      else
        ConnectionString = string.Format("Data Source={0};Port={1}; Database={2};User ID={3};Password={4};pooling=true;SslMode=none;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8", sqlInstance[0], sqlInstance[1],
          database, user, password);

      
      //Close all opened connections because the connection string is new and the old conections might be using the wrong database name
      MySqlConnection.ClearAllPools();
    }

    /// <summary>
    /// Uses the same format as ObtainConnectionString, but it returns the string instead of storing
    /// it and leaves the pools alone. TestConnection calls it with "****" as the password for error
    /// text.
    /// </summary>
    public string ReturnConnectionString(string user, string password, string database, int authentificationType, string serverAddress)
    {
      string returnString;
      string[] sqlInstance = serverAddress.Split(',');
      if (sqlInstance.Length == 1)
        returnString = string.Format("Data Source={0};Database={1};User ID={2};Password={3};pooling=true;SslMode=none;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8", serverAddress,
          database, user, password);
      else
        returnString = string.Format("Data Source={0};Port={1}; Database={2};User ID={3};Password={4};pooling=true;SslMode=none;connection lifetime = 300; Treat Tiny As Boolean = false; character set=utf8", sqlInstance[0], sqlInstance[1],
          database, user, password);

      return returnString;
    }

    /// <summary>
    /// Runs one statement on its own new connection, outside any transaction. Returns true only
    /// when ExecuteNonQuery completes. On failure Err receives the query text and the error
    /// message, and the method returns false.
    /// </summary>
    public override bool NonQuery(string query)
    {
      bool retVal = false;

      // These locals shadow the cnn and command fields, so the fields are not touched here.
      MySqlConnection cnn = new MySqlConnection(connectionString);
      try
      {
        // ParseQuery rewrites query by ref inside the try, so the error descriptions show the text
        // after "[c]" substitution.
        ParseQuery(ref query);

        cnn.Open();
        MySqlCommand command = new MySqlCommand(query, cnn);
        command.ExecuteNonQuery();
        retVal = true;
      }
      catch (MySqlException e)
      {
        Err.Code = e.ErrorCode.ToString();
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, e.Message, '\r');
      }
      catch (System.InvalidOperationException e)
      {
        Err.Code = "-1";
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, e.Message, '\r');
      }
      catch (Exception e)
      {
        Err.Code = "-1";
        Err.Description = string.Format("Query: {2}{0}{2}\r\nMySQL Error: {2}{1}",query, e.Message,'\r');
      }
      finally
      {
        // The finally also runs when Open failed, so the connection object is released on every
        // path that reaches it.
        cnn.Close();
        cnn.Dispose();
      }
      return retVal;
    }

    /// <summary>
    /// Succeeds only if a connection can be opened with the stored string. MySqlException codes go
    /// to Err.Code, with 4060 remapped as the inline comment shows.
    /// </summary>
    public override bool TestConnection()
    {
      try
      {
        using (MySqlConnection conn = new MySqlConnection(connectionString))
        {
          conn.Open();
          conn.Close();
          conn.Dispose();
        }
        return true;

      }
      catch (MySqlException e)
      {
        Err.Code = e.ErrorCode.ToString();
        if (e.ErrorCode == 1)
          Err.Code = "1";
        else if (e.ErrorCode == 4060)
          Err.Code = "6"; //User without access

        Err.Description = e.Message;
      }
      catch (Exception e)
      {
        Err.Code = "-1";
        // The password is replaced by "****" so the message carries server, database and user
        // without the real password.
        Err.Description = (string.Format("ConnectionString = {0} {2} {1}",
          ReturnConnectionString(m_dbSettings.User, "****", m_dbSettings.Database, (int) m_dbSettings.DbAuthentificationSystem, m_dbSettings.ServerAddress),
          e.Message, '\r'));
      }

      return false;
    }
    
    /// <summary>
    /// Returns -1 when a caught error occurs and 0 for DBNull. An empty result set makes
    /// ExecuteScalar return null, which Convert.ToInt64 also turns into 0. Conversion exceptions
    /// such as FormatException are not among the caught types and reach the caller.
    /// </summary>
    public override long Scalar(string query)
    {
      long retVal = -1;

      MySqlConnection cnn = new MySqlConnection(connectionString);
      try
      {
        ParseQuery(ref query);

        cnn.Open();
        MySqlCommand command = new MySqlCommand(query, cnn);
        object result = command.ExecuteScalar();

        if (result == DBNull.Value)
          retVal = 0;
        else
          retVal = Convert.ToInt64(result);
      }
      catch (MySqlException e)
      {
        Err.Code = e.ErrorCode.ToString();
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, e.Message, '\r');
      }
      catch (System.InvalidOperationException e)
      {
        Err.Code = "-1";
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, e.Message, '\r');
      }
      finally
      {
        cnn.Close();
        cnn.Dispose();
      }
      return retVal;
    }

    /// <summary>
    /// Escapes the values in place, so the caller's array is changed. For example O'Brien becomes
    /// O''Brien and a\b becomes a\\b. A null entry throws at Replace; TransactionSave maps null to
    /// empty instead. Columns {"A","B"} with values {"x","y"} give INSERT INTO t (`A`,`B`) VALUES
    /// ('x', 'y').
    /// </summary>
    public override bool Save(string table, string[] columns, string[] values)
    {
      for (int i = 0;i < values.Length;i ++)
      {
        values[i] = values[i].Replace("'", "''").Replace("\\", "\\\\");
      }
      string query = string.Format(@"INSERT INTO {0} (`{1}`) VALUES ('{2}')", table, string.Join("`,`", columns), string.Join("', '", values) );

      return NonQuery(query);
    }

    /// <summary>
    /// key is raw WHERE text and is inserted unescaped. An empty key updates every row of the
    /// table. values must have at least columns.Length entries. The caller's array is not modified
    /// here.
    /// </summary>
    public override bool Save(string table, string[] columns, string[] values, string key)
    {
      string query;

      string[] assignments = new string[columns.Length];
      for (int i = 0; i < columns.Length; i++)
      {
        assignments[i] = string.Format(@"`{0}` = '{1}'", columns[i], values[i].Replace("'","''").Replace("\\", "\\\\"));
      }

      if (key == string.Empty)
        query = string.Format(@"UPDATE {0} SET {1}", table, string.Join(", ", assignments));
      else
        query = string.Format(@"UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", assignments), key);

      return NonQuery(query);
    }

    public override bool Delete(string table)
    {
      // No "[c]" handling is done here because NonQuery's ParseQuery performs it.
      string query = "DELETE FROM " + table;

      return NonQuery(query);
    }

    public override bool Delete(string table, string condition)
    {
      string query = "DELETE FROM " + table + " WHERE " + condition;

      return NonQuery(query);
    }

    public override TELVORIA Previous(string table, string id)
    {
      // DefaultKey comes from the base type.
      return Previous(table, DefaultKey, id);
    }

    /// <summary>
    /// Returns a new instance whose open reader holds the row with the largest idField below
    /// idValue. If there is none and no error occurred, it wraps around to the table's last row.
    /// With ids 1,2,3 and idValue "1", the result is row 3. The caller must Read and CloseReader on
    /// the returned object. This instance's own reader is untouched.
    /// </summary>
    public override TELVORIA Previous(string table, string idField, string idValue)
    {
      string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeSqliteLiteral(idValue));

      NSMySQL invalidCurrent = new NSMySQL(m_dbSettings);
      invalidCurrent.Query(query);

      // A failed first query is not retried, so its error stays in the returned object's Err and
      // HasErrors.
      if (!invalidCurrent.HasRows && !invalidCurrent.HasErrors)
      {
        invalidCurrent.CloseReader();
        query = string.Format("SELECT * FROM {0} ORDER BY {1} DESC LIMIT 1", table, idField);
        invalidCurrent.Query(query);
      }

      return invalidCurrent;
    }

    /// <summary>
    /// The constantKey = constantValue filter appears in both the neighbour query and the
    /// wrap-around query, so wrapping stays inside that group.
    /// </summary>
    public override TELVORIA Previous(string table, string idField, string idValue, string constantKey, string constantValue)
    {
      string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND {3} = '{4}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeSqliteLiteral(idValue), constantKey, EscapeSqliteLiteral(constantValue));

      NSMySQL invalidCurrent = new NSMySQL(m_dbSettings);
      invalidCurrent.Query(query);

      if (!invalidCurrent.HasRows && !invalidCurrent.HasErrors)
      {
        invalidCurrent.CloseReader();
        query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC LIMIT 1", table, constantKey, EscapeSqliteLiteral(constantValue), idField);
        invalidCurrent.Query(query);
      }

      return invalidCurrent;
    }

    /// <summary>
    /// Works like the scoped Previous, with the group column fixed to Tipo.
    /// </summary>
    public override TELVORIA PreviousReport(string table, string idField, string idValue, string idType)
    {
      string query = string.Format("SELECT * FROM {0} WHERE {1} < '{2}' AND Tipo = '{3}' ORDER BY {1} DESC LIMIT 1", table, idField, EscapeSqliteLiteral(idValue), EscapeSqliteLiteral(idType));

      NSMySQL invalidCurrent = new NSMySQL(m_dbSettings);
      invalidCurrent.Query(query);

      if (!invalidCurrent.HasRows && !invalidCurrent.HasErrors)
      {
        invalidCurrent.CloseReader();
        query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} DESC LIMIT 1", table, EscapeSqliteLiteral(idType), idField);
        invalidCurrent.Query(query);
      }

      return invalidCurrent;
    }

    public override TELVORIA Next(string table, string id)
    {
      return Next(table, DefaultKey, id);
    }

    /// <summary>
    /// Mirror of Previous. It takes the smallest idField above idValue and wraps to the first row
    /// when none exists. With ids 1,2,3 and idValue "3", the result is row 1.
    /// </summary>
    public override TELVORIA Next(string table, string idField, string idValue)
    {
      string query = string.Format("SELECT * FROM {0} WHERE {1} >'{2}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeSqliteLiteral(idValue));

      NSMySQL invalidCurrent = new NSMySQL(m_dbSettings);
      invalidCurrent.Query(query);

      if (!invalidCurrent.HasRows && !invalidCurrent.HasErrors)
      {
        invalidCurrent.CloseReader();
        query = string.Format("SELECT * FROM {0} ORDER BY {1} ASC LIMIT 1", table, idField);
        invalidCurrent.Query(query);
      }

      return invalidCurrent;
    }

    /// <summary>
    /// The wrap-around query keeps the constantKey filter, so the first row returned is the group's
    /// first, not the table's.
    /// </summary>
    public override TELVORIA Next(string table, string idField, string idValue, string constantKey, string constantValue)
    {
      string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND {3} = '{4}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeSqliteLiteral(idValue), constantKey, EscapeSqliteLiteral(constantValue));

      NSMySQL invalidCurrent = new NSMySQL(m_dbSettings);
      invalidCurrent.Query(query);

      if (!invalidCurrent.HasRows && !invalidCurrent.HasErrors)
      {
        invalidCurrent.CloseReader();
        query = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} ASC LIMIT 1", table, constantKey, EscapeSqliteLiteral(constantValue), idField);
        invalidCurrent.Query(query);
      }

      return invalidCurrent;
    }

    /// <summary>
    /// Works like the scoped Next, with the group column fixed to Tipo.
    /// </summary>
    public override TELVORIA NextReport(string table, string idField, string idValue, string idType)
    {
      string query = string.Format("SELECT * FROM {0} WHERE {1} > '{2}' AND Tipo = '{3}' ORDER BY {1} ASC LIMIT 1", table, idField, EscapeSqliteLiteral(idValue), EscapeSqliteLiteral(idType));

      NSMySQL invalidCurrent = new NSMySQL(m_dbSettings);
      invalidCurrent.Query(query);

      if (!invalidCurrent.HasRows && !invalidCurrent.HasErrors)
      {
        invalidCurrent.CloseReader();
        query = string.Format("SELECT * FROM {0} WHERE Tipo = '{1}' ORDER BY {2} ASC LIMIT 1", table, EscapeSqliteLiteral(idType), idField);
        invalidCurrent.Query(query);
      }

      return invalidCurrent;
    }

    /// <summary>
    /// Binds data as ?Dato0..?DatoN-1 and the photo as ?Imagen last. fields must therefore list the
    /// data columns first and the image column last, giving data.Length + 1 names in total. Null
    /// data becomes an empty string. The table is not passed through ParseQuery. Only
    /// MySqlException is caught, so failures in Open or a null photo reach the caller.
    /// </summary>
    public override bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
    {
      bool retVal = false;

      using (MySqlConnection conn = new MySqlConnection(ConnectionString))
      {
        conn.Open();

        string[] dataParameters = new string[data.Length];
        for (int i = 0; i < data.Length; i++)
          dataParameters[i] = "?Dato" + i;

        // fields {"Name","Face"} with data {"Ann"} gives INSERT INTO t (`Name`,`Face`) VALUES
        // (?Dato0, ?Imagen).
        MySqlCommand command = new MySqlCommand(string.Format("INSERT INTO {0} (`{1}`) VALUES ({2}, ?Imagen)", table, string.Join("`,`", fields), string.Join(",", dataParameters)), conn);
        for (int i = 0; i < data.Length; i++)
          command.Parameters.AddWithValue(dataParameters[i], data[i] ?? string.Empty);
        command.Parameters.Add("?Imagen", MySqlDbType.Blob, photo.Length);
        command.Parameters["?Imagen"].Value = photo;

        try
        {
          command.ExecuteNonQuery();
          retVal = true;
        }
        catch (MySqlException e)
        {
          Err.Description = e.Message;
          retVal = false;
        }

        conn.Close();
        conn.Dispose();

        return retVal;
      }
    }

    /// <summary>
    /// No WHERE keyword is added: condition is appended after a space, so it must start with "WHERE
    /// ...". An empty condition updates every row. There is no "[c]" substitution.
    /// </summary>
    public override bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
    {
      bool retVal = false;

      using (MySqlConnection conn = new MySqlConnection(ConnectionString))
      {
        conn.Open();

        MySqlCommand command = new MySqlCommand("UPDATE " + table + " SET " + field + "=?Imagen " + condition, conn);

        command.Parameters.Add("?Imagen", MySqlDbType.Blob, image.Length);
        command.Parameters["?Imagen"].Value = image;

        try
        {
          command.ExecuteNonQuery();
          retVal = true;
        }
        catch (MySqlException e)
        {
          Err.Description = e.Message;
          retVal = false;
        }

        conn.Close();
        conn.Dispose();

        return retVal;
      }
    }

    /// <summary>
    /// Re-encodes the image as JPEG in memory and stores those bytes as a blob, with the same
    /// condition rules as ModifyFaceInDB.
    /// </summary>
    public override bool PictureBoxToBD(Image image, string table, string field, string condition)
    {
      bool retVal = false;

      using (MySqlConnection conn = new MySqlConnection(ConnectionString))
      {
        conn.Open();

        MySqlCommand command = new MySqlCommand("UPDATE " + table + " SET " + field + "=?Imagen " + condition, conn);

        MemoryStream ms = new MemoryStream();
        image.Save(ms, ImageFormat.Jpeg);
        byte[] infoImage = new byte[ms.Length];
        // Image.Save leaves the stream positioned at its end. Without rewinding, Read would copy
        // nothing and the array would stay all zeros.
        ms.Position = 0;
        ms.Read(infoImage, 0, (int)ms.Length);

        command.Parameters.Add("?Imagen", MySqlDbType.Blob, (int)ms.Length);
        command.Parameters["?Imagen"].Value = infoImage;

        try
        {
          command.ExecuteNonQuery();
          retVal = true; 
        }
        catch (MySqlException e)
        {
          Err.Description = e.Message;
          retVal = false;
        }

        conn.Close();
        conn.Dispose();

        return retVal;
      }
    }

    public override object GetData(string Column)
    {
      return GetData(Column, string.Empty);
    }

    /// <summary>
    /// Reads the current row of m_dr, so Query must have run and Read must have returned true.
    /// DBNull yields Default, which is string.Empty from the one-argument overload.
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
    /// The cast requires a string column; any other type throws InvalidCastException. Leading and
    /// trailing whitespace is trimmed from the result.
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

    public override int GetInt(string Column, int Default)
    {
      // Convert.ToInt32 throws OverflowException for values outside int range, for example a
      // BIGINT holding 3000000000.
      if (m_dr[Column] == DBNull.Value)
        return Default;
      else
        return Convert.ToInt32(m_dr[Column]);
    }

    public override decimal GetDecimal(string Column)
    {
      return GetDecimal(Column, 0);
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

    public override bool GetBool(string Column, bool Default)
    {
      // TINYINT values arrive as numbers here. Convert.ToBoolean maps 0 to false and any other
      // value to true.
      if (m_dr[Column] == DBNull.Value)
        return Default;
      else
        return Convert.ToBoolean(m_dr[Column]);
    }

    /// <summary>
    /// Returns null for DBNull and for bytes that do not decode as an image, since decode errors
    /// are swallowed. The byte[] cast is outside the try, so a non-blob column throws.
    /// </summary>
    public override Image GetFoto(string column)
    {
      if (m_dr[column] != DBNull.Value)
      {
        byte[] data = (byte[])m_dr[column];
        
        try
        {
          return Image.FromStream(new MemoryStream(data));
        }
        catch { }
      }
      return null;
    }

    public override bool Read()
    {
      // Returns false when there is no reader, for example after a failed Query.
      return m_dr != null && m_dr.Read();
    }

    /// <summary>
    /// For non-transactional queries the reader was opened with CloseConnection, so closing it also
    /// closes its connection. Nulling m_dr makes Read, HasRows and FieldCount report empty.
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
    /// Sets HasErrors on every caught failure instead of throwing.
    /// </summary>
    public override void Query(string query, bool useTransaction)
    {
      try
      {
        ParseQuery(ref query);
        if (!useTransaction)
        {
          // This connection is owned by the reader and is released only when CloseReader closes
          // it.
          MySqlConnection conn = new MySqlConnection(connectionString);
          MySqlCommand cmd = new MySqlCommand(query, conn);
          conn.Open();
          m_dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
        else
        {
          // The transactional path joins the shared transaction, opening it first if needed. MySQL
          // allows one open reader per connection, so this reader must be closed before the next
          // command on the transaction connection.
          if (!IsTransactionOpen())
          {
            transactionCnn = new MySqlConnection(connectionString);
            transactionCnn.Open();
            transaction = transactionCnn.BeginTransaction();
          }
          MySqlCommand cmd = new MySqlCommand(query, transactionCnn, transaction);
          m_dr = cmd.ExecuteReader();
        }

        HasErrors = false;
      }
      catch (MySqlException e)
      {
        Err.Code = e.ErrorCode.ToString();
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, e.Message, '\r');
        HasErrors = true;
      }
      catch (System.InvalidOperationException e)
      {
        Err.Code = "-1";
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server error: {2}{1}", query, e.Message, '\r');
        HasErrors = true;
      }
    }

    /// <summary>
    /// Ends the transaction objects without committing. The transaction field is nulled, while
    /// transactionCnn is only closed.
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
    /// Returns true when no transaction was open. The finally always releases the transaction and
    /// its connection, even when Rollback fails.
    /// </summary>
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
      catch (InvalidOperationException ioe)
      {
        Err.Description = ioe.Message;
        return false;
      }
      catch (ArgumentException ae)
      {
        Err.Description = ae.Message;
        return false;
      }
      finally
      {
        CloseTransaction();
      }
    }

    /// <summary>
    /// Returns true when no transaction exists. CloseTransaction can run twice here; the second run
    /// finds transaction null and only closes the already closed connection again.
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
      catch (InvalidOperationException ioe)
      {
        Err.Description = ioe.Message;
        return false;
      }
      catch (ArgumentException ae)
      {
        Err.Description = ae.Message;
        return false;
      }
      finally
      {
        CloseTransaction();
      }
    }

    protected bool IsTransactionOpen()
    {
      // Openness is judged by the connection state alone, not by whether transaction is set.
      if (transactionCnn != null && transactionCnn.State == ConnectionState.Open)
        return true;

      return false;
    }

    /// <summary>
    /// Unlike Save, null values become empty strings. The caller's array is still escaped in place.
    /// </summary>
    public override bool TransactionSave(string table, string[] columns, string[] values)
    {
      for (int i = 0; i < values.Length; i++)
      {
        if (values[i] != null)
          values[i] = values[i].Replace("'", "''").Replace("\\", "\\\\");
        else
          values[i] = string.Empty;
      }

      string query = string.Format(@"INSERT INTO {0} (`{1}`) VALUES ('{2}')", table, string.Join("`,`", columns), string.Join("', '",values) );

      return TransactionalNonQuery(query);
    }

    /// <summary>
    /// Builds the same UPDATE as the keyed Save but runs it in the shared transaction. A null value
    /// throws at Replace.
    /// </summary>
    public override bool TransactionSave(string table, string[] columns, string[] values, string key)
    {
      string query;

      string[] assignments = new string[columns.Length];
      for (int i = 0; i < columns.Length; i++)
      {
        assignments[i] = string.Format(@"`{0}` = '{1}'", columns[i], values[i].Replace("'", "''").Replace("\\", "\\\\"));
      }

      if (key == string.Empty)
        query = string.Format(@"UPDATE {0} SET {1}", table, string.Join(", ", assignments));
      else
        query = string.Format(@"UPDATE {0} SET {1} WHERE {2}", table, string.Join(", ", assignments), key);

      return TransactionalNonQuery(query);
    }

    public override bool TransactionDelete(string table)
    {
      // "[c]" is replaced in the table name here. ParseQuery in TransactionalNonQuery then handles
      // any "[c]" in the condition.
      string query = "DELETE FROM " + table.Replace("[c]", m_companyId);

      return TransactionalNonQuery(query);
    }

    public override bool TransactionDelete(string table, string condition)
    {
      string query = "DELETE FROM " + table.Replace("[c]", m_companyId) + " WHERE " + condition;

      return TransactionalNonQuery(query);
    }

    /// <summary>
    /// Opens the shared connection and transaction on first use, then reuses transactionCmd by
    /// swapping its CommandText. Err.Code takes the MySQL error Number here. Nothing is rolled back
    /// on failure; the caller decides whether to roll back. The result is the negation of
    /// HasErrors.
    /// </summary>
    public override bool TransactionalNonQuery(string query)
    {
      try
      {
        ParseQuery(ref query);
        if (!IsTransactionOpen())
        {
          transactionCnn = new MySqlConnection(ConnectionString);
          transactionCnn.Open();
          transaction = transactionCnn.BeginTransaction();
          transactionCmd = new MySqlCommand(query, transactionCnn, transaction);
        }

        // After CloseTransaction a new connection exists, so a command still tied to the old
        // connection is rebuilt here.
        if (transactionCmd == null || transactionCmd.Connection != transactionCnn)
          transactionCmd = new MySqlCommand(query, transactionCnn, transaction);

        transactionCmd.CommandText = query;
        transactionCmd.ExecuteNonQuery();

        HasErrors = false;
      }
      catch (MySqlException e)
      {
        Err.Code = e.Number.ToString();
        Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, e.Message, '\r');
        HasErrors = true;
      }
      catch (System.InvalidOperationException e)
      {
        Err.Code = "-1";
        Err.Description = string.Format("Query: {2}{0}\r\nMySQL Error: {2}{1}", query, e.Message, '\r');

        HasErrors = true;
      }

      return !HasErrors;
    }

    /// <summary>
    /// Runs in the shared transaction, opening it if needed. Returns -1 on a caught error, and 0
    /// for DBNull or no row. HasErrors is not changed here.
    /// </summary>
    public override long TransactionScalar(string query)
    {
      long retVal = -1;

      try
      {
        ParseQuery(ref query);
        if (!IsTransactionOpen())
        {
          transactionCnn = new MySqlConnection(connectionString);
          transactionCnn.Open();
          transaction = transactionCnn.BeginTransaction();
        }

        object result;
        using (MySqlCommand command = new MySqlCommand(query, transactionCnn, transaction))
        {
          result = command.ExecuteScalar();
        }

        if (result == DBNull.Value)
          retVal = 0;
        else
          retVal = Convert.ToInt64(result);

      }
      catch (MySqlException e)
      {
        Err.Code = e.ErrorCode.ToString();
        Err.Description = string.Format("Query: {2}{0}\r\nSql Server Error: {2}{1}", query, e.Message, '\r');
      }
      catch (System.InvalidOperationException e)
      {
        Err.Code = "-1";
        Err.Description = query + '\r' + e.Message;
      }

      return retVal;
    }

    public override bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition)
    {
      if (!IsTransactionOpen())
      {
        transactionCnn = new MySqlConnection(ConnectionString);
        transactionCnn.Open();
        // Serializable isolation applies only when this call opens the transaction. Otherwise it
        // joins the existing one at whatever level it was started with.
        transaction = transactionCnn.BeginTransaction(IsolationLevel.Serializable);
      }

      bool retVal = false;

      string query = "UPDATE " + table + " SET " + field + "=?Imagen " + condition;
      // Replaces the shared transactionCmd with a new command that carries the ?Imagen parameter.
      // The query does not pass through ParseQuery.
      transactionCmd = new MySqlCommand(query, transactionCnn, transaction);

      MemoryStream ms = new MemoryStream();
      image.Save(ms, ImageFormat.Jpeg);
      byte[] infoImage = new byte[ms.Length];
      ms.Position = 0;
      ms.Read(infoImage, 0, (int)ms.Length);

      transactionCmd.Parameters.Add("?Imagen", MySqlDbType.Blob, (int)ms.Length);
      transactionCmd.Parameters["?Imagen"].Value = infoImage;

      try
      {
        transactionCmd.ExecuteNonQuery();
        retVal = true;
      }
      catch (MySqlException e)
      {
        Err.Description = e.Message;
        retVal = false;
      }

      return retVal;
    }

    /// <summary>
    /// Exposes or replaces the shared transaction connection. The setter casts, so a
    /// non-MySqlConnection throws InvalidCastException. The transaction field is left as it was.
    /// </summary>
    public override IDbConnection TransactionalConnection
    {
      get
      {
        return transactionCnn;
      }
      set
      {
        transactionCnn = (MySqlConnection)value;
      }
    }

    public override string GetFieldName(int i)
    {
      // Requires a live reader; i runs from 0 to FieldCount - 1.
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
        return (m_dr != null && m_dr.HasRows);
      }
    }

    public override long GetLong(string column)
    {
      return GetLong(column, 0);
    }

    /// <summary>
    /// Default is an int widened to long.
    /// </summary>
    public override long GetLong(string Column, int Default)
    {
      if (m_dr[Column] == DBNull.Value)
        return Default;
      else
        return Convert.ToInt64(m_dr[Column]);
    }

    /// <summary>
    /// Checks inside the shared transaction, limited to the connection's current database by
    /// DATABASE(). A query error yields -1, so failure and absence both return false.
    /// </summary>
    public bool TransactionTableExists(string tableName)
    {
      long count = TransactionScalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '" + EscapeMySqlLiteral(tableName) + "'");
      if (count <= 0)
        return false;
      else
        return true;
    }

    public override bool DatabaseExists(string name)
    {
      // A query error yields -1 from Scalar, so it also reports false.
      long Count = Scalar("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE (SCHEMA_NAME = '" + EscapeMySqlLiteral(name) + "')"); return Count > 0;
    }

    /// <summary>
    /// Selects the whole table inside the transaction only to read its column names. The match
    /// ignores case through ToUpper and stops at the first hit. The reader is closed on both
    /// branches so the transaction connection is free for the next command.
    /// </summary>
    public FieldExists TransactionFieldExits(string table, string field)
    {
      FieldExists result = FieldExists.FieldNotExists;

      Query("SELECT * FROM " + table, true);

      if (this.HasErrors)
      {
        CloseReader();
        return FieldExists.DbError;
      }
      else
      {
        for (int i = 0; result == FieldExists.FieldNotExists && i < this.FieldCount; i++)
        {
          if (GetFieldName(i).ToUpper() == field.ToUpper())
            result = FieldExists.FieldExits;
        }
        CloseReader();
      }

      return result;
    }

    /// <summary>
    /// Returns fixed separators "." and "," and true without asking the server.
    /// </summary>
    public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
    {
      decimalSeparator = ".";
      thousandSeparator = ",";

      return true;
    }

    private static string EscapeMySqlLiteral(string value)
    {
      // Doubles single quotes and backslashes, and null becomes empty. For example a'b\c becomes
      // a''b\\c.
      return value == null ? string.Empty : value.Replace("'", "''").Replace("\\", "\\\\");
    }

    private static string EscapeSqliteLiteral(string value)
    {
      // Only single quotes are doubled; backslashes pass through unchanged.
      return value == null ? string.Empty : value.Replace("'", "''");
    }

    private string ParseQuery(ref string query)
    {
      // Replaces every "[c]". With company "07", "SELECT * FROM t[c]" becomes "SELECT * FROM t07".
      // A null query throws NullReferenceException.
      query = query.Replace("[c]", m_companyId);
      return query;
    }

    public string ConnectionString
    {
      get { return connectionString; }
      set { connectionString = value; }
    }

    /// <summary>
    /// Run a stored procedure by its name on MySQL.
    /// </summary>
    public override bool ExecuteProcedure(string procedureName, string[] parameters)
    {
      // Each parameter is escaped and quoted, then the trailing comma is trimmed. {"a","b"} gives
      // CALL p('a','b'), and an empty array gives CALL p().
      string query = string.Format("CALL {0}(", procedureName);
      foreach (string parameter in parameters)
        query = string.Format("{0}'{1}',", query, EscapeMySqlLiteral(parameter));
      return NonQuery(query.TrimEnd(',') + ")");
    }
  }
}
