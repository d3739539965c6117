/*
 * DictionaryMetadata subtype that adds nothing and is built without a change callback.
 */
namespace Sollavo.Core.Metadata
{
    public class DynamicMetadata : DictionaryMetadata
    {
    }
}
