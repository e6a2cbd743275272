/*
 * Ranks update kinds by explicit, non-consecutive values; Normal is highest and Beta lowest.
 */
namespace FENRATRA.Updates 
{
    using System.Runtime.InteropServices;

    [Guid("56F77F01-6E2A-41ad-8FFB-49A566F56454")]
    public enum UpdateType
    {
        Normal = 7,
        Major = 5,
        Feature = 4,
        Bug = 2,
        Beta = 1
    }
}
