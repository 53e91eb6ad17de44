/*
 * Immutable description of one database connection: engine, address, credentials, database name,
 * authentication mode and company. Every value is set once in the constructor and exposed only
 * through read-only properties. TELVORIAProvider stores these objects by Id, and the TELVORIA
 * providers are built from them.
 */
namespace BD
{
    public class DbSettings
    {
        /// <summary>
        /// Registry key: TELVORIAProvider stores and looks up these settings under this value, and
        /// a later entry with the same Id replaces the earlier one.
        /// </summary>
        string m_Id;
        ServerType m_serverType;
        string m_serverAddress;
        string m_user;
        string m_password;
        string m_database;
        /// <summary>
        /// Surfaced to callers through TELVORIA.CompanyId.
        /// </summary>
        string m_companyId;
        /// <summary>
        /// Stored as given; this class does not check that the mode fits the server type.
        /// </summary>
        AuthentificationSystem m_authentificationSystem;

        #region Public properties

        public string CompanyId
        {
            get { return m_companyId; }
        }

        public string Id
        {
            get { return m_Id; }
        }

        public ServerType DbServerType
        {
            get { return m_serverType; }
        }

        public string ServerAddress
        {
            get { return m_serverAddress; }
        }

        public string User
        {
            get { return m_user; }
        }

        public string Password
        {
            get { return m_password; }
        }

        public string Database
        {
            get { return m_database; }
        }

        public AuthentificationSystem DbAuthentificationSystem
        {
            get { return m_authentificationSystem; }
        }

        #endregion

        /// <summary>
        /// No argument is checked; null or empty values are stored as given. TELVORIAProvider ignores
        /// settings whose Id is null or empty.
        /// </summary>
        public DbSettings(string Id, ServerType server, string serverAddress, string user,
                          string password, string database, AuthentificationSystem authentificationSystem, string companyId)
        {
            m_Id = Id;
            m_serverType = server;
            m_serverAddress = serverAddress;
            m_user = user;
            m_password = password;
            m_database = database;
            m_authentificationSystem = authentificationSystem;
            m_companyId = companyId;
        }
    }
}
