/*
 * Gives the program one database-neutral entry point. A static layer picks one of five engine
 * classes (SQL Server, MySQL, Access, Oracle, SQLite) from the shared CurrentServer value and
 * forwards most calls to that class's static method of the same shape. An abstract instance
 * contract covers reading rows and running transactions. Callers choose the engine with
 * SetCurrentServer or by assigning CurrentServer, build connection strings with
 * ObtainConnectionString, and set CompanyId before any call whose text holds the "[c]"
 * placeholder. Instances come from Create; rows are read with Read and the Get accessors, then
 * released with CloseReader or Dispose. Engine-specific SQL, such as row limits and catalog
 * lookups for existence checks, is built here by switching on CurrentServer.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using DB.Enums;
using CommonData.ErrorCodes;
using Library.ExtensionMethods;

namespace BD
{
    /// <summary>
    /// Base of the engine classes: Create returns one of its subclasses, and the abstract members
    /// below are what each subclass supplies for querying, reading and transactions. Each instance
    /// has its own error flag and reader. The engine choice, company id and error detail are
    /// static, so every instance shares them.
    /// </summary>
    public abstract class IDB : IDisposable
    {
        #region Variables
        /// <summary>
        /// Variable para indicar si la base de datos ha generado
        /// un error debido a la ejecución de alguna sentencia.
        /// </summary>
        private bool m_hasErrors;
        /// <summary>
        /// Variable en la que se puede indicar que tipo de error
        /// produjo la ejecución de un comando.
        /// </summary>
        public static ExtendedError Err;
        #endregion

        #region "Shared variables"

        /// <summary>
        /// Read by every static dispatch and by the instance SQL builders (QueryTop,
        /// TransactionTableExists, GetNumericSeparators). It is process-wide, so changing it
        /// redirects all later calls at once. The default is SQL Server.
        /// </summary>
        public static ServerType CurrentServer = ServerType.SqlServer;
        /// <summary>
        /// Backing field of CompanyId. Its value replaces each "[c]" in the table names, conditions
        /// and queries given to the static methods; for example, with id "07", table "T_[c]"
        /// becomes "T_07".
        /// </summary>
        internal static string m_companyId;
        /// <summary>
        /// Column name offered to callers as a default key; no member of this class reads it.
        /// </summary>
        public static string DefaultKey = "Codigo";
        #endregion

        #region Propiedades

        /// <summary>
        /// Para que un formulario pueda almacenar un DataReader tiene que tener una referencia
        /// al DataReader, pero como es abstracto tendra que referirse al padre del DataReader,
        /// por eso implementa la clase DbDataReader.
        /// </summary>
        public DbDataReader m_dr;

        /// <summary>
        /// Nos dice si la base de datos ha generado un error.
        /// </summary>
        public bool HasErrors
        {
            // Per-instance flag that the engine subclasses set. FieldExits, TransactionFieldExits,
            // the Access branches of the existence checks and GetNumericSeparators read it to turn
            // a failed command into their result.
            get
            {
                return m_hasErrors;
            }
            set
            {
                m_hasErrors = value;
            }
        }

        /// <summary>
        /// Must be assigned before any method that substitutes "[c]", since the substitution reads
        /// the backing field directly at call time.
        /// </summary>
        public static String CompanyId
        {
            get { return m_companyId; }
            set { m_companyId = value; }
        }



        /// <summary>
        /// Reads the string held by the active engine class. Access throws
        /// InvalidOperationException instead of returning one, and an engine without a case here,
        /// such as SQLite, yields an empty string.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                switch (CurrentServer)
                {
                    case ServerType.SqlServer:
                        return SQLServer.ConnectionString;
                    case ServerType.MySql:
                        return MySQL.ConnectionString;
                    case ServerType.Oracle:
                        return Oracle.ConnectionString;
                    case ServerType.Access:
                        throw new InvalidOperationException("Esto no es un motor de base de datos, usa algo de verdad");
                }
                return string.Empty;
            }
        }
        #endregion

        #region Funcion Factoria

        /// <summary>
        /// Crea una instancia del tipo de la clase actual, sin hacer ninguna consulta
        /// </summary>
        public static IDB Create()
        {
            // Returns a new, unqueried instance of the subclass matching CurrentServer. An enum
            // value outside the five cases gives null, so callers that use the result at once rely
            // on CurrentServer holding one of them.
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return new SQLServer();
                case ServerType.MySql:
                    return new MySQL();
                case ServerType.Access:
                    return new Access();
                case ServerType.Oracle:
                    return new Oracle();
                case ServerType.SQLite:
                    return new SQLite();
            }
            return null;
        }

        /// <summary>
        /// Crea una instancia del tipo de la clase actual, haciendo la consulta especificada
        /// </summary>
        public static IDB Create(string Query)
        {
            // Same choice as the parameterless Create, but the query goes to the subclass
            // constructor. TableExists and DatabaseExists call that constructor form directly and
            // read HasRows right after it.
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return new SQLServer(Query);
                case ServerType.MySql:
                    return new MySQL(Query);
                case ServerType.Access:
                    return new Access(Query);
                case ServerType.Oracle:
                    return new Oracle(Query);
                case ServerType.SQLite:
                    return new SQLite(Query);
            }
            return null;
        }
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Cambia  el servidor de bases de datos actual.
        /// </summary>
        /// <param name="newServer">Servidor nuevo</param>
        public static void SetCurrentServer(string newServer)
        {
            // Maps display names to the enum by exact, case-sensitive match on "SQL Server",
            // "MySQL" and "Access". Any other string, "SQLite" included, selects Oracle, so SQLite
            // can only be chosen by assigning CurrentServer directly.
            switch (newServer)
            {
                case "SQL Server":
                    CurrentServer = ServerType.SqlServer;
                    break;
                case "MySQL":
                    CurrentServer = ServerType.MySql;
                    break;
                case "Access":
                    CurrentServer = ServerType.Access;
                    break;
                default:
                    CurrentServer = ServerType.Oracle;
                    break;
            }
        }

        /// <summary>
        /// Prepara las cadenas de conexión para que puedan ser utilizadas por el sistema.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, bool encryptConnection, bool acceptAllCertificates)
        {
            // Chooses the engine from ConnectionSettings.ServerType, not CurrentServer, so the two
            // must agree for ConnectionString to return the string built here. SQL Server and
            // MySQL get their system databases ("master", "mysql"), Access gets an empty database,
            // and Oracle gets ConnectionSettings.ServerAddress in the database position. SQLite
            // has no case, so nothing is built for it.
            switch (ConnectionSettings.ServerType)
            {
                case ServerType.SqlServer:
                    SQLServer.ObtainConnectionString(user, password, "master", encryptConnection, acceptAllCertificates);
                    break;
                case ServerType.MySql:
                    MySQL.ObtainConnectionString(user, password, "mysql", encryptConnection, acceptAllCertificates);
                    break;
                case ServerType.Access:
                    Access.ObtainConnectionString(user, password, string.Empty);
                    break;
                case ServerType.Oracle:
                    Oracle.ObtainConnectionString(user, password, ConnectionSettings.ServerAddress);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch on ConnectionSettings.ServerType, but with a caller-chosen database, and
        /// unlike the first overload it handles SQLite. Access, Oracle and SQLite receive no
        /// encryption or certificate flags.
        /// </summary>
        public static void ObtainConnectionString(string user, string password, string database, bool encryptConnection, bool acceptAllCertificates)
        {
            switch (ConnectionSettings.ServerType)
            {
                case ServerType.SqlServer:
                    SQLServer.ObtainConnectionString(user, password, database, encryptConnection, acceptAllCertificates);
                    break;
                case ServerType.MySql:
                    MySQL.ObtainConnectionString(user, password, database, encryptConnection, acceptAllCertificates);
                    break;
                case ServerType.Access:
                    Access.ObtainConnectionString(user, password, database);
                    break;
                case ServerType.Oracle:
                    Oracle.ObtainConnectionString(user, password, database);
                    break;
                case ServerType.SQLite:
                    SQLite.ObtainConnectionString(user, password, database);
                    break;
            }
        }

        /// <summary>
        /// Prepara las cadenas de conexión para tratar de efectuar la conexión
        /// </summary>
        /// <param name="user">Nombre de usuario</param>
        /// <param name="password">Contraseña de inicio de sesión</param>
        /// <param name="database">Nombre de la base de datos destino de la conexión</param>
        /// <param name="authentificationType">Tipo de autenticación a utilizar (Windows=0, Server=1)</param>
        /// <param name="serverAddress">Dirección o ruta de acceso al servidor</param>
        public static void ObtainConnectionString(string user, string password, string database, int authentificationType, string serverAddress, bool encryptConnection, bool acceptAllCertificates)
        {
            // Unlike the two overloads above, this one dispatches on CurrentServer and passes an
            // explicit authentication type and server address. SQLite receives only the user,
            // password and database.
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    SQLServer.ObtainConnectionString(user, password, database, authentificationType, serverAddress,
                        encryptConnection, acceptAllCertificates);
                    break;
                case ServerType.MySql:
                    MySQL.ObtainConnectionString(user, password, database, authentificationType,
                        serverAddress, encryptConnection, acceptAllCertificates);
                    break;
                case ServerType.Access:
                    Access.ObtainConnectionString(user, password, database, authentificationType, serverAddress);
                    break;
                case ServerType.Oracle:
                    Oracle.ObtainConnectionString(user, password, database, authentificationType, serverAddress);
                    break;
                case ServerType.SQLite:
                    SQLite.ObtainConnectionString(user, password, database);
                    break;
            }
        }

        /// <summary>
        /// Prepara las cadenas de conexión para tratar de efectuar la conexión
        /// </summary>
        /// <param name="user">Nombre de usuario</param>
        /// <param name="password">Contraseña de inicio de sesión</param>
        /// <param name="database">Nombre de la base de datos destino de la conexión</param>
        /// <param name="authentificationType">Tipo de autenticación a utilizar (Windows=0, Server=1)</param>
        /// <param name="serverAddress">Dirección o ruta de acceso al servidor</param>
        public static string ReturnConnectionString(ServerType server, string user, string password, string database, int authentificationType,
            string serverAddress, bool encryptConnection, bool AcceptAnyCertificate)
        {
            // The engine comes from the parameter, so CurrentServer is neither read nor changed,
            // and the built string is returned to the caller. An engine without a case gives an
            // empty string.
            switch (server)
            {
                case ServerType.SqlServer:
                    return SQLServer.ReturnConnectionString(user, password, database, authentificationType, serverAddress,
                        encryptConnection, AcceptAnyCertificate);
                case ServerType.MySql:
                    return MySQL.ReturnConnectionString(user, password, database, authentificationType,
                        serverAddress, encryptConnection, AcceptAnyCertificate);
                case ServerType.Access:
                    return Access.ReturnConnectionString(user, password, database, authentificationType, serverAddress);
                case ServerType.Oracle:
                    return Oracle.ReturnConnectionString(user, password, database, authentificationType, serverAddress);
                case ServerType.SQLite:
                    return SQLite.ReturnConnectionString(user, password, database, authentificationType, serverAddress);
            }
            return string.Empty;
        }

        public static bool NonQuery(string query)
        {
            // The "[c]" substitution runs before dispatch, so every engine class sees the final
            // text. An engine outside the switch returns true without running anything.
            query = query.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.NonQuery(query);
                case ServerType.MySql:
                    return MySQL.NonQuery(query);
                case ServerType.Access:
                    return Access.NonQuery(query);
                case ServerType.Oracle:
                    return Oracle.NonQuery(query);
                case ServerType.SQLite:
                    return SQLite.NonQuery(query);
            }
            return true;
        }

        /// <summary>
        /// Needs no substitution. An engine without a case reports false, unlike NonQuery, Save and
        /// Delete, which fall back to true.
        /// </summary>
        public static bool TestConnection()
        {
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.TestConnection();
                case ServerType.MySql:
                    return MySQL.TestConnection();
                case ServerType.Access:
                    return Access.TestConnection();
                case ServerType.Oracle:
                    return Oracle.TestConnection();
                case ServerType.SQLite:
                    return SQLite.TestConnection();
            }
            return false;
        }

        /// <summary>
        /// Ejecuta una consulta que devuelve un simple numero
        /// </summary>
        public static long Scalar(string query)
        {
            // An engine without a case gives 0. TableExists and DatabaseExists test the result
            // with > 0, so for them 0 means "not found".
            query = query.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Scalar(query);
                case ServerType.MySql:
                    return MySQL.Scalar(query);
                case ServerType.Oracle:
                    return Oracle.Scalar(query);
                case ServerType.Access:
                    return Access.Scalar(query);
                case ServerType.SQLite:
                    return SQLite.Scalar(query);
            }
            return 0;
        }

        /// <summary>
        /// Only the table name is substituted; the columns and values arrays are forwarded as
        /// given. An engine without a case returns true.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Save(table, columns, values);
                case ServerType.MySql:
                    return MySQL.Save(table, columns, values);
                case ServerType.Oracle:
                    return Oracle.Save(table, columns, values);
                case ServerType.Access:
                    return Access.Save(table, columns, values);
                case ServerType.SQLite:
                    return SQLite.Save(table, columns, values);
            }
            return true;
        }

        /// <summary>
        /// Overload that also forwards a key column name to the engine's Save. Substitution and the
        /// fallback of true match the keyless form.
        /// </summary>
        public static bool Save(string table, string[] columns, string[] values, string key)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Save(table, columns, values, key);
                case ServerType.MySql:
                    return MySQL.Save(table, columns, values, key);
                case ServerType.Oracle:
                    return Oracle.Save(table, columns, values, key);
                case ServerType.Access:
                    return Access.Save(table, columns, values, key);
                case ServerType.SQLite:
                    return SQLite.Save(table, columns, values, key);
            }
            return true;
        }

        /// <summary>
        /// Forwards just the substituted table name; which rows are removed is decided by the
        /// engine class. An unmatched engine returns true.
        /// </summary>
        public static bool Delete(string table)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Delete(table);
                case ServerType.MySql:
                    return MySQL.Delete(table);
                case ServerType.Access:
                    return Access.Delete(table);
                case ServerType.Oracle:
                    return Oracle.Delete(table);
                case ServerType.SQLite:
                    return SQLite.Delete(table);
            }
            return true;
        }

        /// <summary>
        /// Both the table and the condition are substituted; for example, with id "07", condition
        /// "Empresa='[c]'" becomes "Empresa='07'" before dispatch.
        /// </summary>
        public static bool Delete(string table, string condition)
        {
            table = table.Replace("[c]", m_companyId);
            condition = condition.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Delete(table, condition);
                case ServerType.MySql:
                    return MySQL.Delete(table, condition);
                case ServerType.Access:
                    return Access.Delete(table, condition);
                case ServerType.Oracle:
                    return Oracle.Delete(table, condition);
                case ServerType.SQLite:
                    return SQLite.Delete(table, condition);
            }
            return true;
        }

        /// <summary>
        /// Returns the IDB produced by the engine class, or null for an unmatched engine, so
        /// callers must check for null before reading. Only the table is substituted; the id passes
        /// unchanged.
        /// </summary>
        public static IDB Previous(string table, string id)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Previous(table, id);
                case ServerType.MySql:
                    return MySQL.Previous(table, id);
                case ServerType.Access:
                    return Access.Previous(table, id);
                case ServerType.Oracle:
                    return Oracle.Previous(table, id);
                case ServerType.SQLite:
                    return SQLite.Previous(table, id);
            }
            return null;
        }

        /// <summary>
        /// Variant that names the id column explicitly. Field and value are forwarded without
        /// substitution.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Previous(table, idField, idValue);
                case ServerType.MySql:
                    return MySQL.Previous(table, idField, idValue);
                case ServerType.Access:
                    return Access.Previous(table, idField, idValue);
                case ServerType.Oracle:
                    return Oracle.Previous(table, idField, idValue);
                case ServerType.SQLite:
                    return SQLite.Previous(table, idField, idValue);
            }
            return null;
        }

        /// <summary>
        /// Adds a constant column and value that the engine class receives alongside the id;
        /// neither is substituted.
        /// </summary>
        public static IDB Previous(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Previous(table, idField, idValue, constantKey, constantValue);
                case ServerType.MySql:
                    return MySQL.Previous(table, idField, idValue, constantKey, constantValue);
                case ServerType.Access:
                    return Access.Previous(table, idField, idValue, constantKey, constantValue);
                case ServerType.Oracle:
                    return Oracle.Previous(table, idField, idValue, constantKey, constantValue);
                case ServerType.SQLite:
                    return SQLite.Previous(table, idField, idValue, constantKey, constantValue);
            }
            return null;
        }

        /// <summary>
        /// Adds an idType argument that is forwarded unchanged to the engine class. An unmatched
        /// engine gives null.
        /// </summary>
        public static IDB PreviousReport(string table, string idField, string idValue, string idType)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.PreviousReport(table, idField, idValue, idType);
                case ServerType.MySql:
                    return MySQL.PreviousReport(table, idField, idValue, idType);
                case ServerType.Access:
                    return Access.PreviousReport(table, idField, idValue, idType);
                case ServerType.Oracle:
                    return Oracle.PreviousReport(table, idField, idValue, idType);
                case ServerType.SQLite:
                    return SQLite.PreviousReport(table, idField, idValue, idType);
            }
            return null;
        }

        /// <summary>
        /// Forward counterpart of Previous(table, id), with the same substitution of the table only
        /// and the same null fallback.
        /// </summary>
        public static IDB Next(string table, string id)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Next(table, id);
                case ServerType.MySql:
                    return MySQL.Next(table, id);
                case ServerType.Access:
                    return Access.Next(table, id);
                case ServerType.Oracle:
                    return Oracle.Next(table, id);
                case ServerType.SQLite:
                    return SQLite.Next(table, id);
            }
            return null;
        }

        /// <summary>
        /// Forward counterpart of Previous with an explicit id column.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Next(table, idField, idValue);
                case ServerType.MySql:
                    return MySQL.Next(table, idField, idValue);
                case ServerType.Access:
                    return Access.Next(table, idField, idValue);
                case ServerType.Oracle:
                    return Oracle.Next(table, idField, idValue);
                case ServerType.SQLite:
                    return SQLite.Next(table, idField, idValue);
            }
            return null;
        }

        /// <summary>
        /// Forward counterpart of Previous with a constant column and value.
        /// </summary>
        public static IDB Next(string table, string idField, string idValue, string constantKey, string constantValue)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.Next(table, idField, idValue, constantKey, constantValue);
                case ServerType.MySql:
                    return MySQL.Next(table, idField, idValue, constantKey, constantValue);
                case ServerType.Access:
                    return Access.Next(table, idField, idValue, constantKey, constantValue);
                case ServerType.Oracle:
                    return Oracle.Next(table, idField, idValue, constantKey, constantValue);
                case ServerType.SQLite:
                    return SQLite.Next(table, idField, idValue, constantKey, constantValue);
            }
            return null;
        }

        /// <summary>
        /// Forward counterpart of PreviousReport; idType passes unchanged.
        /// </summary>
        public static IDB NextReport(string table, string idField, string idValue, string idType)
        {
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.NextReport(table, idField, idValue, idType);
                case ServerType.MySql:
                    return MySQL.NextReport(table, idField, idValue, idType);
                case ServerType.Access:
                    return Access.NextReport(table, idField, idValue, idType);
                case ServerType.Oracle:
                    return Oracle.NextReport(table, idField, idValue, idType);
                case ServerType.SQLite:
                    return SQLite.NextReport(table, idField, idValue, idType);
            }
            return null;
        }

        /// <summary>
        /// Duplica las comillas simples para usar el valor dentro de un literal SQL
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            // Doubles every single quote so the value can sit inside '...' in SQL text; for
            // example, it's becomes it''s. A null value stays null through the ?. operator. Only
            // values placed inside quotes go through it; table names put after FROM are
            // concatenated as written.
            return value?.Replace("'", "''");
        }

        public static bool TableExists(string tableName)
        {
            // Starts at true, so an engine without a case reports the table as present.
            var exists = true;
            tableName = tableName.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    // SQL Server counts user tables (xtype 'U') in sysobjects whose name equals
                    // the substituted name.
                    exists = Scalar("SELECT count(name) FROM sysobjects WHERE xtype = 'U' AND name='" + EscapeLiteral(tableName) + "'") > 0;
                    break;
                case ServerType.MySql:
                    // MySQL decides by whether SHOW TABLES LIKE returned any row. The reader is
                    // closed straight after, since the instance is not kept.
                    var my = new MySQL("SHOW TABLES LIKE '" + EscapeLiteral(tableName) + "'");
                    exists = my.HasRows;
                    my.CloseReader();
                    break;
                case ServerType.Access:
                    // Access has no catalog lookup here. It selects from the table and treats the
                    // absence of an error as existence.
                    var ac = new Access("SELECT TOP 1 * FROM " + tableName);
                    exists = !ac.HasErrors;
                    ac.CloseReader();
                    break;
                case ServerType.Oracle:
                    // Oracle stores unquoted names in upper case, so the name is upper-cased
                    // before comparing with USER_TABLES, which lists the tables owned by the
                    // current user.
                    exists = Scalar("SELECT COUNT(*) FROM USER_TABLES WHERE TABLE_NAME = '" + EscapeLiteral(tableName.ToUpper()) + "'") > 0;
                    break;
                case ServerType.SQLite:
                    // SQLite runs the transactional check on a throwaway instance. The using block
                    // disposes it, which closes its reader and transaction.
                    using (IDB lite = new SQLite())
                        exists = lite.TransactionTableExists(tableName);
                    break;
            }
            return exists;
        }

        /// <summary>
        /// Comprueba que la base de datos del servidor con el servidor abierto existe
        /// </summary>
        /// <param name="name">Nombre de la base de datos</param>
        /// <returns>True si existe</returns>
        public static bool DatabaseExists(string name)
        {
            // Starts at true, so an engine without a case reports the database as present.
            var exists = true;
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    // SQL Server looks the name up in sysdatabases.
                    exists = Scalar("SELECT COUNT(*) FROM sysdatabases WHERE (name = '" + EscapeLiteral(name) + "')") > 0;
                    break;
                case ServerType.MySql:
                    var my = new MySQL("SHOW DATABASES LIKE '" + EscapeLiteral(name) + "'");
                    // If the name as given finds nothing and raised no error, the reader is closed
                    // and the search repeated with the lower-cased name. For example, "Ventas" is
                    // retried as "ventas", and the second result decides.
                    if (!my.HasRows && !my.HasErrors)
                    {
                        my.CloseReader();
                        my.Query("SHOW DATABASES LIKE '" + EscapeLiteral(name.ToLower()) + "'");
                    }
                    exists = my.HasRows;
                    my.CloseReader();
                    break;
                case ServerType.Oracle:
                    //Oracle requiere de la base de datos del sistema ya abierta previamente 
                    //por lo que no se necesita esta operación que es muy costosa
                    return true;
                case ServerType.Access:
                    // For Access the name is not used. Existence means the Empresas table could be
                    // read, judged by HasErrors after the reader is closed.
                    var ac = new Access("SELECT Codigo FROM Empresas");
                    ac.CloseReader();
                    exists = !ac.HasErrors;
                    break;
                case ServerType.SQLite:
                    // SQLite delegates to its own static check with the given name.
                    return SQLite.DatabaseExists(name);
            }
            return exists;
        }

        public static void CloseConnection()
        {
            // Only Access has a shared connection closed here. The SQL Server, Oracle and MySQL
            // cases do nothing, and SQLite has no case.
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    break;
                case ServerType.Oracle:
                    break;
                case ServerType.Access:
                    Access.CloseConnection();
                    break;
                case ServerType.MySql:
                    break;
            }
        }

        #region "Imagenes en BD"
        public static bool PictureBoxToBD(Image image, string table, string field, string condition)
        {
            // Only the table is substituted; the condition passes unchanged. Access returns true
            // without storing the image, and unmatched engines return false.
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.PictureBoxToBD(image, table, field, condition);
                case ServerType.MySql:
                    return MySQL.PictureBoxToBD(image, table, field, condition);
                case ServerType.Access:
                    return true;
                case ServerType.Oracle:
                    return Oracle.PictureBoxToBD(image, table, field, condition);
                case ServerType.SQLite:
                    return SQLite.PictureBoxToBD(image, table, field, condition);
            }
            return false;
        }

        public static bool SaveNewFaceToBD(string table, string[] fields, string[] data, byte[] photo)
        {
            // Access throws NotSupportedException with the library's message text. The other
            // engines receive the field list, data and raw photo bytes as given.
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.SaveNewFaceToBD(table, fields, data, photo);
                case ServerType.MySql:
                    return MySQL.SaveNewFaceToBD(table, fields, data, photo);
                case ServerType.Access:
                    throw new NotSupportedException(DB.Texts.ExceptionTexts.OperationNotSupportedInDatabaseManager);
                case ServerType.Oracle:
                    return Oracle.SaveNewFaceToBD(table, fields, data, photo);
                case ServerType.SQLite:
                    return SQLite.SaveNewFaceToBD(table, fields, data, photo);
            }
            return false;
        }

        public static bool ModifyFaceInDB(string table, string field, string condition, byte[] image)
        {
            // Access and Oracle return true without writing the image; only SQL Server, MySQL and
            // SQLite forward it.
            table = table.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    return SQLServer.ModifyFaceInDB(table, field, condition, image);
                case ServerType.MySql:
                    return MySQL.ModifyFaceInDB(table, field, condition, image);
                case ServerType.Access:
                    return true;
                case ServerType.Oracle:
                    return true;
                case ServerType.SQLite:
                    return SQLite.ModifyFaceInDB(table, field, condition, image);
            }
            return false;
        }

        #endregion

        public static FieldExists FieldExits(string table, string field)
        {
            // Works on a new instance from Create and a plain, non-transactional query over the
            // whole table. The table name is not "[c]"-substituted here.
            var p = Create();
            var retV = FieldExists.FieldNotExists;
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                case ServerType.Access:
                    string.Concat("SELECT TOP 1 * FROM ", table);
                    break;
                case ServerType.MySql:
                    string.Concat("SELECT * FROM ", table, " LIMIT 0, 1");
                    break;
                case ServerType.Oracle:
                    string.Concat("SELECT * FROM ", table.ToUpper(), " WHERE ROWNUM = 1");
                    break;
            }
            p.Query("SELECT * FROM " + table);
            // Only the column list of the result matters. Each field name is upper-cased and
            // compared with the upper-cased target, and the loop stops at the first match, so
            // "codigo" matches "CODIGO".
            for (var i = 0; retV == FieldExists.FieldNotExists && i < p.FieldCount; i++)
            {
                if (p.GetFieldName(i).ToUpper() == field.ToUpper())
                {
                    retV = FieldExists.FieldExits;
                }
            }
            p.CloseReader();
            // HasErrors is checked after the reader is closed and overrides any match, so a failed
            // query returns DbError.
            if (p.HasErrors)
                retV = FieldExists.DbError;
            return retV;
        }


        /// <summary>
        /// Builds a row-limited SELECT for the active engine without "[c]" substitution. For top 5,
        /// columns "*", table "T" and condition "A=1": SQL Server gives "SELECT TOP (5) * FROM T
        /// WHERE A=1", Access gives "TOP 5", and MySQL and SQLite give "SELECT * FROM T WHERE A=1
        /// LIMIT 5". An engine without a case runs nothing.
        /// </summary>
        public void QueryTop(int top, string columns, string table, string condition = null)
        {
            var whereCondition = string.IsNullOrEmpty(condition) ? string.Empty : $" WHERE {condition}";
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    Query($"SELECT TOP ({top}) {columns} FROM {table}{whereCondition}");
                    break;
                case ServerType.Access:
                    Query($"SELECT TOP {top} {columns} FROM {table}{whereCondition}");
                    break;
                case ServerType.MySql:
                case ServerType.SQLite:
                    Query($"SELECT {columns} FROM {table}{whereCondition} LIMIT {top}");
                    break;
                case ServerType.Oracle:
                    // Oracle puts the limit in the WHERE clause through ROWNUM. It is joined with
                    // AND when a condition exists, giving " WHERE A=1 AND ROWNUM <= 5", or it
                    // stands alone as " WHERE ROWNUM <= 5".
                    var rowLimit = string.IsNullOrEmpty(condition) ? $" WHERE ROWNUM <= {top}" : $"{whereCondition} AND ROWNUM <= {top}";
                    Query($"SELECT {columns} FROM {table}{rowLimit}");
                    break;
            }
        }

        /// <summary>
        /// Non-transactional shortcut, so subclasses implement only the two-argument form.
        /// </summary>
        public void Query(string query)
        {
            Query(query, false);
        }

        /// <summary>
        /// TransactionFieldExits and TransactionTableExists pass true here so their queries use
        /// this instance's transaction rather than a plain query.
        /// </summary>
        public abstract void Query(string query, bool useTransaction);

        /// <summary>
        /// Column accessors for the row positioned by Read. Each second overload takes a fallback
        /// value, and the subclass decides when it is returned.
        /// </summary>
        public abstract object GetData(string Column);
        public abstract object GetData(string Column, object Default);

        public abstract string GetString(string Column);
        public abstract string GetString(string Column, string Default);

        public abstract int GetInt(string Column);
        public abstract int GetInt(string Column, int Default);

        public abstract decimal GetDecimal(string Column);
        public abstract decimal GetDecimal(string Column, decimal Default);

        public abstract bool GetBool(string Column);
        public abstract bool GetBool(string Column, bool Default);

        /// <summary>
        /// Reads an image column, the read-side partner of the picture-writing methods above.
        /// </summary>
        public abstract Image GetFoto(string column);


        /// <summary>
        /// Metodo para leer la siguiente linea del DataReader actual
        /// </summary>
        public abstract bool Read();

        /// <summary>
        /// Metodo que cierra el DataReader actual
        /// </summary>
        public abstract void CloseReader();


        #region Funciones Transacciones

        /// <summary>
        /// Transactional counterparts of the static Save overloads, run on this instance rather
        /// than dispatched by engine.
        /// </summary>
        public abstract bool TransactionSave(string table, string[] columns, string[] values);
        public abstract bool TransactionSave(string table, string[] columns, string[] values, string key);

        /// <summary>
        /// Name of the column at index i of the open reader, from 0 to FieldCount - 1. Both field
        /// checks loop over it.
        /// </summary>
        public abstract string GetFieldName(int i);

        /// <summary>
        /// Metodo que cierra la transaccion abierta.
        /// </summary>
        public abstract void CloseTransaction();

        /// <summary>
        /// Ejecuta sentencias dentro de la transacción que hemos creado antes usarlos,
        /// ya que a este metodo no se le pasa la transacción, cogen la que hay creada en la clase
        /// </summary>
        public abstract bool TransactionalNonQuery(string query);

        /// <summary>
        /// Scalar inside the transaction. TransactionTableExists compares its result with &gt; 0.
        /// </summary>
        public abstract long TransactionScalar(string query);

        /// <summary>
        /// Ends the transaction opened on this instance, either keeping or discarding the work done
        /// through the Transaction methods.
        /// </summary>
        public abstract bool CommitTransaction();
        public abstract bool RollbackTransaction();
        /// <summary>
        /// Transactional counterparts of the static Delete overloads; no "[c]" substitution happens
        /// on this path.
        /// </summary>
        public abstract bool TransactionDelete(string table);
        public abstract bool TransactionDelete(string table, string condition);
        #endregion

        /// <summary>
        /// Transactional counterpart of PictureBoxToBD, implemented by each subclass, including
        /// Access.
        /// </summary>
        public abstract bool TransactionalPictureBoxToBD(Image image, string table, string field, string condition);


        /// <summary>
        /// Long accessors; unlike the other typed pairs, the fallback overload takes an int
        /// default.
        /// </summary>
        public abstract long GetLong(string column);
        public abstract long GetLong(string Column, int Default);

        /// <summary>
        ///     Nos indica si el DataReader tiene mas lineas
        /// </summary>
        public abstract bool HasRows { get; }
        /// <summary>
        /// Column count of the open reader, the upper bound of the loops in FieldExits and
        /// TransactionFieldExits.
        /// </summary>
        public abstract int FieldCount { get; }
        /// <summary>
        /// Connection the subclass uses for transactional work, exposed for reading and assignment.
        /// </summary>
        public abstract IDbConnection TransactionalConnection { get; set; }

        /// <summary>
        /// Same search as FieldExits, but on this instance inside its transaction. Errors are
        /// checked before scanning, and the reader is closed on both paths. The table name is not
        /// substituted.
        /// </summary>
        public FieldExists TransactionFieldExits(string table, string field)
        {
            var retV = FieldExists.FieldNotExists;
            Query("SELECT * FROM " + table, true);
            if (HasErrors)
            {
                CloseReader();
                return FieldExists.DbError;
            }
            for (var i = 0; retV == FieldExists.FieldNotExists && i < FieldCount; i++)
            {
                if (GetFieldName(i).ToUpper() == field.ToUpper())
                {
                    retV = FieldExists.FieldExits;
                }
            }
            CloseReader();
            return retV;
        }

        #region "Method for verifying location specific properties"

        public bool GetNumericSeparators(out string decimalSeparator, out string thousandSeparator)
        {
            // Defaults are "." for decimals and "," for thousands. Only Oracle queries the
            // session, so other engines keep them.
            var separators = string.Empty;
            decimalSeparator = ".";
            thousandSeparator = ",";
            if (CurrentServer == ServerType.Oracle)
            {
                var query = "SELECT * FROM nls_session_parameters WHERE parameter = 'NLS_NUMERIC_CHARACTERS'";
                Query(query);
                if (Read())
                {
                    separators = GetString("VALUE");
                    // The Oracle VALUE string is read by position: the first character is the
                    // decimal separator and the second the thousands separator. For example, ",."
                    // gives decimal "," and thousands ".".
                    decimalSeparator = separators[0].ToString();
                    thousandSeparator = separators[1].ToString();
                }
                CloseReader();
            }
            // Reports success as the absence of an error flag, which on non-Oracle engines
            // reflects whatever this instance already recorded.
            return !HasErrors;
        }
        #endregion

        #region "Métodos Transaccionales"

        /// <summary>
        /// Comprueba que la tabla indicada existe o no en la base de datos.
        /// NO ES 100% FIABLE!! HAY QUE COMPROBARLO YA QUE EN ACCESS NO SABE 
        /// RECONOCER LOS ALIAS EN VEZ DEL NOMBRE DE LA TABLA!!!
        /// </summary>
        /// <param name="tableName">Nombre de la tabla</param>
        /// <returns>Verdadero si existe</returns>
        public bool TransactionTableExists(string tableName)
        {
            // Starts at true, so an engine without a case reports the table as present. Each
            // branch uses this instance's transaction through TransactionScalar or Query(...,
            // true).
            var exists = true;
            tableName = tableName.Replace("[c]", m_companyId);
            switch (CurrentServer)
            {
                case ServerType.SqlServer:
                    exists = TransactionScalar("SELECT count(name) FROM sysobjects WHERE xtype = 'U' AND name='" + EscapeLiteral(tableName) + "'") > 0;
                    break;
                case ServerType.MySql:
                    // MySQL decides by whether the transactional SHOW TABLES LIKE returned rows,
                    // then closes the reader so the instance can be reused.
                    Query("SHOW TABLES LIKE '" + EscapeLiteral(tableName) + "'", true);
                    exists = HasRows;
                    CloseReader();
                    break;
                case ServerType.Access:
                    // Access treats a successful transactional SELECT from the table as existence,
                    // the same rule as the static TableExists.
                    Query("SELECT TOP 1 * FROM " + tableName, true);
                    exists = !HasErrors;
                    CloseReader();
                    break;
                case ServerType.Oracle:
                    // Oracle here checks ALL_TABLES rather than USER_TABLES, so any table visible
                    // to the session with that upper-cased name counts, not only the user's own.
                    exists = TransactionScalar("SELECT COUNT(*) FROM ALL_TABLES WHERE TABLE_NAME = '" + EscapeLiteral(tableName.ToUpper()) + "'") > 0;
                    break;
                case ServerType.SQLite:
                    // SQLite looks the name up among 'table' entries in sqlite_master.
                    exists = TransactionScalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='" + EscapeLiteral(tableName) + "'") > 0;
                    break;
            }
            return exists;
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Closes the reader before the transaction. Both calls are abstract, so the subclass
        /// decides what happens when no reader or transaction is open.
        /// </summary>
        public void Dispose()
        {
            CloseReader();
            CloseTransaction();
        }

        #endregion

        #endregion

    }
}
