/*
 * Keeps the scheduled backups in memory and persists them as XML in Backup.mel under the user's
 * application-data folder. The constructor loads the file once. Callers then add, look up or
 * remove entries, and must call SaveData for changes to outlast the process. GetAutomaticToProcess
 * asks each entry whether it should run for a given application state and date. SaveData and
 * LoadAutomaticBackups must agree on element and attribute names, since each reads what the other
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DB;
using DB.Enums;
using System.Linq;

namespace BD.BackupClasses
{
    public class BackupManager
    {
        /// <summary>
        /// Despite the name, this is the full path of the file, not a folder.
        /// </summary>
        readonly string DIRECTORY = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + Application.ProductName + @"\Backup.mel";

        List<AutomaticBackup> m_automaticBackups;
        DbManagerBase m_manager;

        public List<AutomaticBackup> AutomaticBackups { get { return m_automaticBackups; } }
                
        public BackupManager(DbManagerBase manager)
        {
            m_manager = manager;
            m_automaticBackups = new List<AutomaticBackup>();

            // Any load error is swallowed, including a missing file. Entries parsed before the
            // error stay in the list, so a damaged file can leave a partial list.
            try { LoadAutomaticBackups(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Static and independent of the stored schedules; it only wraps the given database manager
        /// in a plain Backup.
        /// </summary>
        public static Backup GetManualBackup(DbManagerBase manager)
        {
            return new Backup(manager);
        }

        public AutomaticBackup GetAutomaticBackup(string name)
        {
            // Returns the first entry whose name matches exactly and case-sensitively, or null
            // when none does.
            foreach (AutomaticBackup backup in m_automaticBackups)
                if (name == backup.Name)
                    return backup;

            return null;
        }

        public List<AutomaticBackup> GetAutomaticToProcess(ApplicationState state, DateTime day)
        {
            // ToList builds a new list, so changing the result does not change m_automaticBackups.
            return (from backup in m_automaticBackups where backup.ShouldExecuteNow(state, day) select backup).ToList<AutomaticBackup>();
        }

        public void SaveData()
        {
            XmlDocument document = new XmlDocument();
            XmlNode global = document.CreateElement("AutomaticBackups");

            // With a null list nothing is written and any existing file is left as it was.
            if (m_automaticBackups == null)
                return;

            foreach (AutomaticBackup backup in m_automaticBackups)
            {
                XmlNode node = document.CreateElement("AutomaticBackup");
                XmlAttribute name = document.CreateAttribute("Name");
                name.Value = backup.Name;
                XmlAttribute path = document.CreateAttribute("Path");
                path.Value = backup.Path;
                XmlAttribute frecuency = document.CreateAttribute("Frecuency");
                frecuency.Value = backup.BackupFrecuency.ToString();
                XmlAttribute state = document.CreateAttribute("State");
                state.Value = backup.ApplicationState.ToString();
                XmlAttribute momentOfTheMonth = document.CreateAttribute("MomentOfMonth");
                momentOfTheMonth.Value = backup.MomentOfMonth.ToString();
                XmlAttribute complete = document.CreateAttribute("Complete");
                complete.Value = backup.Complete.ToString();

                XmlNode daysNode = document.CreateElement("DaysOfBackup");
                
                // Each day becomes an attribute whose name and value are both the DayOfWeek text,
                // for example Monday="Monday".
                if (backup.DaysOfWeek != null)
                    for (int i = 0; i < backup.DaysOfWeek.Count; i++)
                    {
                        XmlAttribute day = document.CreateAttribute(backup.DaysOfWeek[i].ToString());
                        day.Value = backup.DaysOfWeek[i].ToString();
                        daysNode.Attributes.Append(day);
                    }

                XmlNode tables = document.CreateElement("Tables");
                foreach (KeyValuePair<string, List<DbGroup>> table in backup.Tables)
                {
                    // Each dictionary key becomes a Company element with a Code attribute. Each
                    // DbGroup becomes an empty child element named after the enum value, which
                    // LoadAutomaticBackups parses back from the element name.
                    XmlNode companyNode = document.CreateElement("Company");
                    XmlAttribute companyCode = document.CreateAttribute("Code");
                    companyCode.Value = table.Key;
                    companyNode.Attributes.Append(companyCode);
                    foreach (DbGroup group in table.Value)
                    {
                        XmlNode dbGroup = document.CreateElement(group.ToString());
                        companyNode.AppendChild(dbGroup);
                    }
                    tables.AppendChild(companyNode);
                }

                node.Attributes.Append(name);
                node.Attributes.Append(path);
                node.Attributes.Append(frecuency);
                node.Attributes.Append(state);
                node.Attributes.Append(momentOfTheMonth);
                node.Attributes.Append(complete);

                node.AppendChild(daysNode);
                node.AppendChild(tables);

                global.AppendChild(node);
            }

            document.AppendChild(global);
            // Save replaces the whole file, so entries removed from the list also disappear from
            // it.
            document.Save(DIRECTORY);
        }

        public void LoadAutomaticBackups()
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched.
            document.XmlResolver = null;
            // These values live outside the loop. An entry lacking an attribute keeps the value
            // read for the previous entry, or these defaults for the first one.
            string name = null;
            string path = null;
            DB.Enums.BackupFrecuency frecuency = DB.Enums.BackupFrecuency.Daily;
            DB.Enums.ApplicationState state = DB.Enums.ApplicationState.OnClosing;
            List<DayOfWeek> daysFrecuency = new List<DayOfWeek>();
            DB.Enums.MomentOfTheMonth momentOfTheMonth = DB.Enums.MomentOfTheMonth.FirstOfTheMonth;
            bool complete = false;
            document.Load(DIRECTORY);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                Dictionary<string, List<DbGroup>> tables = new Dictionary<string, List<DbGroup>>();
                // One days list is reused for every entry; clearing it is possible because the
                // AutomaticBackup constructor copies it.
                daysFrecuency.Clear();

                foreach (XmlAttribute atribute in node.Attributes)
                    switch (atribute.Name)
                    {
                        case "Name": name = atribute.Value; break;
                        // A bad Complete, Frecuency or State value throws and ends the load in the
                        // constructor's catch. A bad MomentOfMonth is ignored and keeps the
                        // earlier value.
                        case "Complete": complete = bool.Parse(atribute.Value); break;
                        case "Path": path = atribute.Value; break;
                        case "Frecuency": frecuency = (DB.Enums.BackupFrecuency)Enum.Parse(typeof(DB.Enums.BackupFrecuency), atribute.Value); break;
                        case "State": state = (DB.Enums.ApplicationState)Enum.Parse(typeof(DB.Enums.ApplicationState), atribute.Value); break;
                        case "MomentOfMonth": { try { momentOfTheMonth = (DB.Enums.MomentOfTheMonth)Enum.Parse(typeof(DB.Enums.MomentOfTheMonth), atribute.Value); } catch (Exception) { } } break;
                    }
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    switch (subNode.Name)
                    {
                        case "DaysOfBackup":
                            foreach (XmlAttribute atribute in subNode.Attributes)
                                try
                                {
                                    // Unparsable days are skipped one by one. Only the attribute
                                    // value is read; its name is ignored.
                                    daysFrecuency.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), atribute.Value));
                                }
                                catch (Exception) { }
                            break;
                        case "Tables":
                            foreach (XmlNode companyNode in subNode.ChildNodes)
                            {
                                List<DbGroup> companyTables = new List<DbGroup>();
                                foreach (XmlNode tableNode in companyNode.ChildNodes)
                                    companyTables.Add((DbGroup)Enum.Parse(typeof(DbGroup), tableNode.Name));
                                // The first attribute is taken as Code, as SaveData writes it. A
                                // company code repeated within one entry makes Add throw.
                                tables.Add(companyNode.Attributes[0].Value, companyTables);
                            }
                            break;
                    }
                }
                AutomaticBackup backup = new AutomaticBackup(m_manager, complete, tables, path, name, frecuency, state, daysFrecuency, momentOfTheMonth);
                m_automaticBackups.Add(backup);
            }
        }

        public bool CheckIfExistsName(string name)
        {
            bool exist = false;
            int i = 0;
            // The count check makes index 0 valid before the first pass of the do-while. The loop
            // stops at the first match, and a null or empty list gives false.
            if (m_automaticBackups != null && m_automaticBackups.Count != 0)
            {
                do
                {
                    exist = m_automaticBackups[i].Name == name;
                    i++;
                }
                while (!exist && i < m_automaticBackups.Count);
            }
            return exist;
        }

        /// <summary>
        /// Añade un AutomaticBackup a la lista de copias automáticas.
        /// </summary>
        /// <param name="complete">True si es completa, false si es diferencial</param>
        public void AddAutomaticBackup(DbManagerBase manager, bool complete, Dictionary<string, List<DbGroup>> list, string path, string name, DB.Enums.BackupFrecuency frecuency, DB.Enums.ApplicationState state, List<DayOfWeek> daysofweek, DB.Enums.MomentOfTheMonth momentOfMonth)
        {
            // No duplicate-name check is made here; CheckIfExistsName is separate. The change
            // stays in memory until SaveData runs. The manager argument is used, not m_manager.
            m_automaticBackups.Add(new AutomaticBackup(manager, complete, list, path, name, frecuency, state, daysofweek, momentOfMonth));
        }

        public bool DelAutomaticBackup(AutomaticBackup backup)
        {
            // List.Remove drops the first entry equal to the argument and returns false when there
            // is none.
            return m_automaticBackups.Remove(backup);
        }
    }
}
