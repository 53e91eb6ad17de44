/*
 * Mutable value type grouping a DbGroup with source and destination strings and a description for
 * each, every one behind a plain get/set property. Being a struct, it is copied on assignment and
 * when passed by value, so a change made through one copy leaves the others as they were.
 */
namespace BD.BackupClasses
{
	public struct BackupRestoreInfo
    {
        /// <summary>
        /// No constructor sets these, so a default instance holds each field's default value, null
        /// for the four strings.
        /// </summary>
        DbGroup m_group;
        string m_source;
        string m_destination;
        string m_sourceDescription;
        string m_destinationDescription;

        public DbGroup Group
        {
            get
            {
                return m_group;
            }
            set
            {
                this.m_group = value;
            }
        }

        public string Source
        {
            get
            {
                return this.m_source;
            }
            set
            {
                this.m_source = value;
            }
        }

        public string Destination
        {
            get
            {
                return this.m_destination;
            }
            set
            {
                this.m_destination = value;
            }
        }

        public string SourceDescription
        {
            get
            {
                return this.m_sourceDescription;
            }
            set
            {
                this.m_sourceDescription = value;
            }
        }

        public string DestinationDescription
        {
            get
            {
                return this.m_destinationDescription;
            }
            set
            {
                this.m_destinationDescription = value;
            }
        }
    }
}
