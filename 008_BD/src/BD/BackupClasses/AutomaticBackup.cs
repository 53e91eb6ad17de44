/*
 * Describes one scheduled backup: which companies' table groups to save, where to save them,
 * whether the backup is complete, and when it should run. ShouldExecuteNow compares the configured
 * state and frequency with a given application state and date. GenerateBackup builds a timestamped
 * file name and passes it, with the stored tables and mode, to the inherited three-argument
 * GenerateBackup. BackupManager creates, stores and persists these objects.
 */
using System;
using DB;
using System.Collections.Generic;

using DB.Enums;
using System.Windows.Forms;

namespace BD.BackupClasses
{
    public class AutomaticBackup: Backup
    {
        DB.Enums.BackupFrecuency m_frecuency;
        DB.Enums.ApplicationState m_state;
        List<DayOfWeek> m_daysOfWeek;
        DB.Enums.MomentOfTheMonth m_momentOfMonth;
        Dictionary<string, List<DbGroup>> m_tableList;
        string m_path;
        string m_name;
        bool m_complete;

        public AutomaticBackup(DbManagerBase manager, bool complete, Dictionary<string, List<DbGroup>> tableList, string path, string name, DB.Enums.BackupFrecuency frecuency, DB.Enums.ApplicationState state, List<DayOfWeek> daysOfWeek, DB.Enums.MomentOfTheMonth momentOfMonth): base(manager)
        {
            m_complete = complete;
            m_path = path;
            m_name = name;
            // Copying keeps later key changes in the caller's dictionary out of this backup, but
            // the List<DbGroup> values stay shared. A null tableList or daysOfWeek throws here.
            // The days list copy also matters because LoadAutomaticBackups reuses and clears one
            // list for every entry.
            m_tableList = new Dictionary<string, List<DbGroup>>(tableList);
            m_frecuency = frecuency;
            m_state = state;
            m_daysOfWeek = new List<DayOfWeek>(daysOfWeek);
            m_momentOfMonth = momentOfMonth;            
        }

        /// <summary>
        /// True si es completa, false si en diferencial
        /// </summary>
        public bool Complete { get { return m_complete; } set { m_complete = value; } }
        /// <summary>
        /// Unlike DaysOfWeek, whose setter keeps the given list itself, this setter copies the
        /// dictionary.
        /// </summary>
        public Dictionary<string, List<DbGroup>> Tables { get { return m_tableList; } set { m_tableList = new Dictionary<string, List<DbGroup>>(value); } }
        public ApplicationState ApplicationState { get { return m_state; } set { m_state = value; } }
        public BackupFrecuency BackupFrecuency { get { return m_frecuency; } set { m_frecuency = value; } }
        public MomentOfTheMonth MomentOfMonth { get { return m_momentOfMonth; } set { m_momentOfMonth = value; } }
        public List<DayOfWeek> DaysOfWeek { get { return m_daysOfWeek; } set { m_daysOfWeek = value; } }
        public string Path { get { return m_path; } set { m_path = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }

        /// <summary>
        /// Daily ignores the date. Weekly also needs the date's DayOfWeek in DaysOfWeek. Monthly
        /// fires only on the 1st, the 15th or the month's last day, each matched to one
        /// MomentOfMonth value.
        /// </summary>
        public bool ShouldExecuteNow(ApplicationState applicationSate, DateTime day)
        {
            switch (BackupFrecuency)
            {
                case BackupFrecuency.Daily:
                    return ApplicationState == applicationSate;
                case BackupFrecuency.Weekly:
                    return ApplicationState == applicationSate && DaysOfWeek.Contains(day.DayOfWeek);
                case BackupFrecuency.Monthly:
                    if (day.Day == 1)
                        return ApplicationState == applicationSate && MomentOfMonth == MomentOfTheMonth.FirstOfTheMonth;
                    else if (day.Day == 15)
                        return ApplicationState == applicationSate && MomentOfMonth == MomentOfTheMonth.HalfwayThroughTheMonth;
                    else if (day.Day == DateTime.DaysInMonth(day.Year, day.Month))
                        return ApplicationState == applicationSate && MomentOfMonth == MomentOfTheMonth.EndOfTheMonth;
                    // Any other day of the month, and any frequency not listed, falls through to
                    // false.
                    break;
            }

            return false;
        }

        public void GenerateBackup()
        {
            //Se obtiene el nombre del archivo de respaldo
            string filePath = m_path + "\\" + Application.ProductName + " - " + m_name +
                              DateTime.Now.ToString(" yyyy-MM-dd HH.mm.bak");

            // The file is path\ProductName - Name yyyy-MM-dd HH.mm.bak, with dots in place of
            // colons, which Windows file names reject. Because the time is only to the minute, two
            // runs in the same minute get the same name.
            GenerateBackup(filePath, m_tableList, m_complete);
        }
    }
}
