/*
 * Kind of data change. Delete is zero, and the others follow up to 3.
 */
namespace CommonData.EnterpriseRepository
{
    public enum DataOperationAction
    {
        Delete=0,
        Insert=1,
        Update=2,
        Synchronize=3
    }
}
