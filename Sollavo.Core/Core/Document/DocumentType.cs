/*
 * Two kinds of document, carried on each Lock as its DocType.
 */
namespace Sollavo.Core.Document
{
    public enum DocumentType
    {
        Exclusive,
        Persistent
    }
}
