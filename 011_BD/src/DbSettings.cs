/*
 * Holds one set of database connection parameters. Every value is fixed at construction except the
 * password, which can be replaced later. NSAccess reads these values in its constructor to build
 * its connection string. It also keeps the object so it can create further instances with the same
 * settings.
 */
namespace BD
{
    /// <summary>
    /// Settings to connect to a database
    /// </summary>
    public class DbSettings
    {
        #region Attributes
        private string m_Id;
        private ServerType m_serverType;
        private string m_serverAddress;
        private string m_user;
        private string m_password;
        private string m_database;
        /// <summary>
        /// NSAccess substitutes this value for every "[c]" placeholder in the queries it runs.
        /// </summary>
        private string m_companyId;
        /// <summary>
        /// NSAccess casts this to int and adds user and password to the connection string only when
        /// the value is 0.
        /// </summary>
        private AuthentificationSystem m_authentificationSystem;
        /// <summary>
        /// These two flags are carried as given; NSAccess does not read them.
        /// </summary>
        private bool m_encryptConnection;
        private bool m_acceptAnyCertificate;
        #endregion

        #region Properties
        public bool EncryptConnection => m_encryptConnection;
        public bool AcceptAnyCertificate => m_acceptAnyCertificate;
        public string CompanyId => m_companyId;
        public string Id => m_Id;
        public ServerType DbServerType => m_serverType;
        public string ServerAddress => m_serverAddress;
        public string User => m_user;
        /// <summary>
        /// The only writable member, so a password can be supplied after the object has been built.
        /// </summary>
        public string Password { get => m_password; set => m_password = value; }
        public string Database => m_database;
        public AuthentificationSystem DbAuthentificationSystem => m_authentificationSystem;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="Id">Indentifications keys</param>
        /// <param name="dbServerType">Type of the server</param>
        /// <param name="serverAddress">Server direction</param>
        /// <param name="user">User login</param>
        /// <param name="password">Password</param>
        /// <param name="database">Database</param>
        /// <param name="dbAuthentificationSystem">Authentification type</param>
        public DbSettings(string Id, ServerType dbServerType, string serverAddress,
            string user, string password, string database, AuthentificationSystem dbAuthentificationSystem, string companyId, 
            bool encryptConnection, bool acceptAnyCertificate)
        {
            // Values are stored exactly as passed, with no null checks or validation.
            m_Id = Id;
            m_serverType = dbServerType;
            m_serverAddress = serverAddress;
            m_user = user;
            m_password = password;
            m_database = database;
            m_authentificationSystem = dbAuthentificationSystem;
            m_companyId = companyId;
            m_encryptConnection = encryptConnection;
            m_acceptAnyCertificate = acceptAnyCertificate;
        }
        #endregion
    }
}
