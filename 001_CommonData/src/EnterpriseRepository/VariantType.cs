/*
 * Says whether a suggested variant may be replaced by the best fit or must be used.
 */
namespace CommonData.EnterpriseRepository
{
    public enum VariantType
    {
        SuggestedButPickBestFit = 0,
        ForceVariant = 1,
    }

}
