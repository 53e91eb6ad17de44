/*
 * Exception whose Message is fixed at construction: the DB.Idioma.Error.DatabaseConnectionError
 * text by default, or the text the caller passes.
 */
using System;

namespace DB.Exceptions
{
    public class DatabaseConnectionErrorException : Exception
    {
        private string m_message;

        public DatabaseConnectionErrorException()
        {
            this.m_message = DB.Idioma.Error.DatabaseConnectionError;
        }

        public DatabaseConnectionErrorException(string message)
        {
            this.m_message = message;
        }

        /// <summary>
        /// Overrides Message so the text comes from m_message; the base Exception never receives a
        /// message.
        /// </summary>
        public override string Message
        {
            get
            {
                return this.m_message;
            }
        }
    }
}
