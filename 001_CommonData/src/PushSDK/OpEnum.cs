/*
 * Operation log codes, numbered explicitly and continuously from 0 to 33. They cover power events,
 * enrollment and deletion of credentials, card handling, settings changes, door events and alarms.
 * Incoming numeric codes map onto these members by value, so each member's number must stay as it
 * is.
 */
namespace CommonData.PushSDK
{
    /// <summary>
    /// This is a zkteco proprietary enum for the operation log payload 
    /// </summary>
    public enum OpEnum
    {
        /// <summary>
        /// A code above 33 has no member here, so a cast from such a code produces an unnamed
        /// value.
        /// </summary>
        PowerOnDevice=0,
        PowerOffDevice=1,
        FailVerification=2,
        GenerateAnAlarm=3,
        EnterMenu=4,
        ModifyConfiguration=5,
        EnrollFingerprint=6,
        EnrollPassword=7,
        EnrollHIDCard=8,
        DeleteOneUser=9,
        DeleteFingerprint=10,
        DeletePassword=11,
        DeleteRFCard=12,
        PurgeData=13,
        CreateMFCard=14,
        EnrollMFCard=15,
        RegisterMFCard=16,
        DeleteMFCard=17,
        CleanMFCard=18,
        CopyDataToCard=19,
        CopyCDToDevice=20,
        SetNewTime=21,
        FactorySetting=22,
        DeleteAttRecords=23,
        CleanAdminPrivilege=24,
        ModifyGroupSettings=25,
        ModifyUserACSettings=26,
        ModifyTimeZone=27,
        ModifyUnlockSettings=28,
        OpenDoorLock=29,
        EnrollOneUser=30,
        ModifyFPTemplate=31,
        DuressAlarm=32,
        Bullshit =33
        
    }
}
