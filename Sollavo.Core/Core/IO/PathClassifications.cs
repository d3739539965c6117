/*
 * Classifications for PathDescriptor; PathProvider uses the member name as a folder name.
 */
namespace Sollavo.Core.IO
{
    public enum PathClassifications
    {
        Environment
    }
}
