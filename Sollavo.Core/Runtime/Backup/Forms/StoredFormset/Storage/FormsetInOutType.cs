/*
 * Tells the two event kinds apart that FormsetInOutEventArgs.Type carries: export and description.
 */
namespace Sollavo.Runtime.Backup.Forms.StoredFormset.Storage
{
    public enum FormsetInOutType
    {
        Export,
        Description
    }
}
