/*
 * Builds export services from a configuration string passed to Build.
 */
namespace Sollavo.StorageServices.Export
{
    public interface IExportServiceBuilder
    {
        void Build(string configuration);
    }
}
