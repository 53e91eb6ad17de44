/*
 * Identifies which of two products a database transfer targets.
 */
namespace CommonData.DbTransfer
{
    public enum Software
    {
        ZKTimeLite = 1,
        ZKTimePro = 2
    }
}
