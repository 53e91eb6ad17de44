/*
 * Internal interface, since it has no access modifier, for producing, restoring and scheduling
 * backups. The backup calls take a path and a map from string keys to lists of DbGroup values.
 */
using System;
using System.Collections.Generic;
using BD;

namespace DB.BackupClasses
{
    interface DbBackup
    {
        void GenerateBackup(string path, Dictionary<string, List<DbGroup>> list);

        void RestoreBackup(string path, Dictionary<string, List<DbGroup>> list);

        /// <summary>
        /// Schedules combine the DB.Enums values with a list of weekdays, and the name given here
        /// is what DelAutomaticBackup takes.
        /// </summary>
        void AddNewAutomaticBackup(string name, Dictionary<string, List<DbGroup>> list, string path, Enums.ApplicationState atStart,
                                    Enums.BackupFrecuency frecuency, List<DayOfWeek> days, Enums.MomentOfTheMonth momentOfMonth);

        void DelAutomaticBackup(string name);

        bool checkIfBackup(Enums.ApplicationState atStart);
    }
}
