/*
 * Task kinds for device commands. The values are implicit from zero, so adding or moving a member
 * renumbers every member after it.
 */
namespace CommonData.MOU
{
    public enum CommandTaskType
    {
        SaveFingerprint,
        UpdateFingerprint,
        DeleteFingerprint,
        SaveEmployee,
        UpdateEmployee,
        DeleteEmployee,
        SaveCard,
        UpdateCard,
        DeleteCard,
        SaveCombinationLogin,
        UpdateCombinationLogin,
        DeleteCombinationLogin,
        SavePassword,
        /// <summary>
        /// SavePunch sits between the password members, so the members are not grouped strictly by
        /// entity.
        /// </summary>
        SavePunch,
        UpdatePassword,
        DeletePassword,
        UpdateEmployeePhoto,
        DeleteEmployeePhoto,
        Operation,
        EnrollFingerprint
    }
}
