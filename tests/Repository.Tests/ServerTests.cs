/*
 * Runs the shared LiteRepositoryTests cases on two backends, each one supplying DbSettings for the
 * repositories and an open DbConnection for checks. The SQLite variant works on a fresh temporary
 * file deleted after each test; the MariaDB variant drops and recreates one database before each
 * test using the BACKEND_MYSQL_* variables.
 */
using BD;
using MySql.Data.MySqlClient;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace Repository.Tests
{
    /// <summary>The repositories on a temporary SQLite file.</summary>
    public class SQLiteRepositoryTests : LiteRepositoryTests, IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own uniquely named file.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), $"repository_{Guid.NewGuid():N}.db");

        public SQLiteRepositoryTests()
        {
            SQLiteConnection.CreateFile(m_file);
        }

        protected override DbSettings CreateSettings(string database)
        {
            // A null database means the test file; SQLite needs no address or credentials.
            return new DbSettings(nameof(SQLiteRepositoryTests), ServerType.SQLite, string.Empty, string.Empty, string.Empty,
                database ?? m_file, AuthentificationSystem.DatabaseLogin, Company, false, false);
        }

        protected override DbConnection Open()
        {
            var connection = new SQLiteConnection($"data source={m_file}");
            connection.Open();
            return connection;
        }

        public void Dispose()
        {
            // Removes the file made for this test.
            File.Delete(m_file);
        }
    }

    /// <summary>The repositories on MariaDB (BACKEND_MYSQL_* variables), database repository_lite
    /// made anew for each test.</summary>
    public class MariaDbRepositoryTests : LiteRepositoryTests
    {
        private const string Database = "repository_lite";
        private static readonly string Host = Environment.GetEnvironmentVariable("BACKEND_MYSQL_HOST") ?? "127.0.0.1";
        private static readonly string Port = Environment.GetEnvironmentVariable("BACKEND_MYSQL_PORT") ?? "3306";
        private static readonly string User = Environment.GetEnvironmentVariable("BACKEND_MYSQL_USER") ?? "backend";
        private static readonly string Password = Environment.GetEnvironmentVariable("BACKEND_MYSQL_PASSWORD") ?? "backend";

        private static readonly string Server = $"Server={Host};Port={Port};User ID={User};Password={Password};SslMode=none";

        /// <summary>
        /// Dropping and recreating before each test leaves no tables from earlier tests.
        /// </summary>
        public MariaDbRepositoryTests()
        {
            using (var connection = new MySqlConnection(Server))
            using (var command = new MySqlCommand($"DROP DATABASE IF EXISTS {Database}; CREATE DATABASE {Database}", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        protected override DbSettings CreateSettings(string database)
        {
            // The address joins host and port with a comma, as the settings expect.
            return new DbSettings(nameof(MariaDbRepositoryTests), ServerType.MySql, Host + "," + Port, User, Password,
                database ?? Database, AuthentificationSystem.DatabaseLogin, Company, false, false);
        }

        protected override DbConnection Open()
        {
            var connection = new MySqlConnection($"{Server};Database={Database}");
            connection.Open();
            return connection;
        }
    }
}
