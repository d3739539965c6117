/*
 * Kinds of import issue; None is the zero value and therefore the default.
 */
namespace Sollavo.Runtime.Export
{
    public enum ImportIssue
    {
        None,
        Header,
        Version,
        Brand,
        Overwrite,
        Merge
    }
}
