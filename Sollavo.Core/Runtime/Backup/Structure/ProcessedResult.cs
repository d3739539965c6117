/*
 * Holds the nested FamilyResults enumeration, whose only member is ProcessedInvalid.
 */
namespace Sollavo.Runtime.Backup.Structure
{
    public class ProcessedResult
    {
        public enum FamilyResults
        {
            ProcessedInvalid
        }
    }
}
