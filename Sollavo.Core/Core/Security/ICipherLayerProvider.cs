/*
 * Interface declaring no members.
 */
namespace Sollavo.Core.Security
{
    public interface ICipherLayerProvider
    {
    }
}
