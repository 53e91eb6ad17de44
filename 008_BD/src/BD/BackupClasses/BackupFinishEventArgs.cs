/*
 * Reports how a backup ended: an error flag plus two maps from a string key to DbGroup lists, one
 * for failed and one for backed-up entries, all set once in the constructor.
 */
namespace BD.BackupClasses
{
    using System.Collections.Generic;

    public sealed class BackupFinishEventArgs
    {
        #region Campos

        private Dictionary<string, List<DbGroup>> m_listFailed;
        private Dictionary<string, List<DbGroup>> m_listBackuped;
        private bool m_withErrors;

        #endregion

        public BackupFinishEventArgs(Dictionary<string, List<DbGroup>> listFailed, Dictionary<string, List<DbGroup>> listBackuped, bool errors)
        {
            this.m_withErrors = errors;
            m_listFailed = listFailed;
            m_listBackuped = listBackuped;
        }

        public bool Errors 
        { 
            get
            {
                return this.m_withErrors;
            }
        }

        /// <summary>
        /// Both dictionary properties return the very dictionaries given to the constructor, not
        /// copies, so a change made through one is seen by every holder of these args.
        /// </summary>
        public Dictionary<string,List<DbGroup>> Failed 
        {
            get
            {
                return m_listFailed;
            }
        }
        public Dictionary<string, List<DbGroup>> Backuped
        {
            get
            {
                return m_listBackuped;
            }
        }

    }
}
