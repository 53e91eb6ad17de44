/*
 * Defines the abstract contract a database backend implements: reading rows forward through a
 * shared data reader, typed column getters with fallback defaults, and transactional operations
 * that run on one connection until commit or rollback. Static members hold state shared by all
 * instances: the last error, the company id put into query text, and a factory that picks the
 * concrete backend from a DBType. Callers get an instance, run Query, loop with Read and the Get
 * methods, and then release the reader with CloseReader.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using RenreBex.Util;

namespace BD
{
    // Tipo de dato para saber que tipo de BD estamos usando y devolver la instancia correcta.
    public enum DBType
    {
        MySQL,
        SQLServer,

    }

    public abstract partial class IDB : IDisposable
    {

        #region "Private Variables"

        // Control para objetos BMP
        protected System.Windows.Forms.PictureBox bmp;
        /// <summary>
        /// Error holder shared by all instances. Backend methods write the code and description of
        /// the latest failure here, so a later failure overwrites an earlier one.
        /// </summary>
        protected static BD.Error m_errorInfo;
        /// <summary>
        /// Company id substituted for the [c] placeholder in query text. It is static, so changing
        /// it affects queries from every instance.
        /// </summary>
        protected static string m_companyId = "ALL";

        #endregion

        /// <summary>
        /// Reader of the current result set. The typed getters read its current row, so Read must
        /// have returned true before they are called.
        /// </summary>
        protected System.Data.IDataReader m_dr;
        /// <summary>
        /// Holds the outcome of the most recent Query call on this instance.
        /// </summary>
        protected bool m_bErrors;

        public bool HasErrors
        {
            get
            {
                return m_bErrors;
            }
            set
            {
                m_bErrors = value;
            }
        }

        #region "Métodos abstractos. Estos métodos que no se pueden usar directamente deberán ser implementados por las respectivas clases."

        public abstract bool HasRows { get; }

        public abstract bool Read();

        public abstract void CloseReader();

        public abstract void Query(string query, bool useTransaction);

        public abstract string GetFieldName(int i);

        public abstract int FieldCount { get; }

        public abstract object GetData(string column);
        public abstract object GetData(string column, object Default);
        public abstract string GetString(string column);
        public abstract string GetString(string column, string Default);
        public abstract int GetInt(string column);
        public abstract int GetInt(string column, int Default);
        public abstract long GetLong(string column);
        public abstract long GetLong(string column, int Default);
        public abstract decimal GetDecimal(string column);
        public abstract decimal GetDecimal(string column, decimal Default);
        public abstract bool GetBool(string column);
        public abstract bool GetBool(string column, bool Default);
        public abstract System.Drawing.Image GetFoto(string column);

        public abstract void CloseTransaction();
        public abstract bool RollbackTransaction();
        public abstract bool CommitTransaction();
        public abstract bool TransactionDelete(string table);
        public abstract bool TransactionDelete(string table, string condition);
        public abstract bool TransactionSave(string table, string[] columns, string[] values);
        public abstract bool TransactionSave(string table, string[] columns, string[] values, string key);
        public abstract bool TransactionalNonQuery(string query);
        public abstract long TransactionScalar(string query);
        public abstract bool TransactionalPictureBoxToBD(System.Drawing.Image bmp, string table, string field, string condition);
        public abstract IDbConnection TransactionalConnection { get; set; }

        #endregion

        #region "Métodos estáticos para gestionar conexiones, leer configuración y devolver la instancia correcta."

        /// <summary>
        /// Obtiene que clase de acceso a base de datos debe crearse y la devuelve
        /// </summary>
        /// <returns>IDB con el objeto de la base de datos elegido.</returns>
        public static IDB InstanceBD(DBType db, string strIP, string strPort)
        {
            // Only DBType.MySQL produces an instance. Any other value, SQLServer included, returns
            // null, so callers must check the result.
            switch (db)
            {
                case DBType.MySQL:
                    return new MySQL();
                default:
                    return null;
            }
        }

        // Matar la conexión a la base de datos si sigue abierta.
        public static void CloseConnection()
        {
            // Clears every pooled connection of the SqlClient provider.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }




        #endregion


        #region "Propiedades de los objetos predefinidos"


        public static Error Err
        {
            get { return m_errorInfo; }
            set { m_errorInfo = value; }
        }

        public static string CompanyId
        {
            get
            {
                return m_companyId;
            }
            set
            {
                m_companyId = value;
            }
        }

        public static DateTime WebClientTime
        {
            set
            {
                DateTime currentTime = DateTime.Now;
                // The offset is client time minus local time. A client clock 1.5 s ahead gives
                // TimeDiff 1500, and one 2 s behind gives -2000. The int cast drops any fractional
                // milliseconds.
                TimeSpan timediff = value.Subtract(currentTime);
                // Assigning a client time also marks the connection type as WEB.
                TypeConnection = "WEB";
                ConnectionSettings.TimeDiff = ((int)timediff.TotalMilliseconds);
            }
        }

        #endregion
    }
}
