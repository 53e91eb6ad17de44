/*
 * Carries a progress message and a percentage, both fixed at construction and exposed only through
 * getters.
 */
namespace BD
{
    public sealed class BackupProgressEventArgs
    {
        string m_message;
        int m_percentage;

        public BackupProgressEventArgs(string message, int percentage)
        {
            m_percentage = percentage;
            m_message = message;
        }

        public string Message { get { return m_message; } }
        public int Percentage { get { return m_percentage; } }
    }
}
