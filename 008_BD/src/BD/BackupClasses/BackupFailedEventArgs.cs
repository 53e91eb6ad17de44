/*
 * Carries an optional failure message to the handler of a failed backup and lets that handler set
 * whether the backup should go on; both constructors start that flag as false.
 */
namespace BD.BackupClasses
{
	public sealed class BackupFailedEventArgs
    {
        private bool m_continue;
        private string m_message;

        public BackupFailedEventArgs()
        {
            m_continue = false;
        }

        public BackupFailedEventArgs(string message)
		{ 
			m_continue = false; 
            m_message = message;
		}

        public string Message 
        {
            get
            {
                return this.m_message;
            }
        }

        public bool ContinueWithBackup
        {
            get
            {
                return this.m_continue;
            }
            set
            {
                this.m_continue = value;
            }
        }
    }
}
