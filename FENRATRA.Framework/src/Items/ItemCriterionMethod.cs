  
/*
 * Enumerates comparisons with implicit values from Part = 0 to TrimLowerNotEqual = 14, so
 * inserting one renumbers those after it.
 */
namespace FENRATRA.Items
{
    public enum ItemCriterionMethod
    {
        Part,
        Begining,
        Ending,
        InSet,
        NotInSet,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        NotEqual,
        Equal,
        TrimEqual,
        TrimNotEqual,
        TrimLowerEqual,
        TrimLowerNotEqual
    }
}
