namespace DB.Clases
{
    public partial class DBStoredProcedure
    {
        /// <summary>
        /// The SQL Server script that creates this procedure for the company. The scripts belong to
        /// the caller's schema: a procedure class of the caller's overrides this with its text.
        /// </summary>
        protected virtual string GetSQLServerStoredProcedure(string companyID)
        {
            return string.Empty;
        }
    }
}
