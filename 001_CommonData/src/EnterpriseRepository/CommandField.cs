/*
 * Numbers the fields a device command can carry, running from 0 to 44 with no gaps. They cover
 * employee identity, credentials, attendance, event and operation data, and enrollment flags.
 * Every member has an explicit value.
 */
using System;

namespace CommonData.EnterpriseRepository
{
    public enum CommandField
    {
        /// <summary>
        /// Because the values are explicit, inserting a member does not renumber the others. New
        /// members should start at 45 to keep the sequence free of gaps.
        /// </summary>
        Alias = 0,
        Card = 1,
        CardId = 2,
        CardValue = 3,
        EmployeeId = 4,
        EmployeeInternalCode = 5,
        Password = 6,
        Group = 7,
        Privileges = 8,
        Face = 9,
        Status = 10,
        Name = 11,
        Surname = 12,
        Address = 13,
        Birthdate = 14,
        Phone = 15,
        NationalId = 16,
        Email = 17,
        LoginCombination = 18,
        FingerprintId = 19,
        BiokeyVersion = 20,
        FingerprintValue = 21,
        FingerprintSize = 22,
        PasswordId = 23,
        PasswordValue = 24,
        Protocol = 25,
        EmployeePhoto = 26,
        AttendanceEventId = 27,
        AttendanceDate = 28,
        AttendanceTime = 29,
        TimeZone = 30,
        Stamp = 31,
        DeviceId = 32,
        EventId = 33,
        EventDescription = 34,
        OperationType = 35,
        OperationDate = 36,
        OperationTime = 37,
        OperationAdminId = 38,
        OperationValue1 = 39,
        OperationValue2 = 40,
        OperationValue3 = 41,
        OperationValue4 = 42,
        EnrollOverwrite = 43,
        EnrollRetry =44,
    }
}
