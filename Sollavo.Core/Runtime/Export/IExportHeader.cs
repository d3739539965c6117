/*
 * Read-only view of an export header: its name, error text and validity flags.
 */
namespace Sollavo.Runtime.Export
{
    public interface IExportHeader
    {
        string FullName { get; }
        string Errors { get; }
        bool HasErrors { get; }
        bool IsInvalidExport { get; }
        bool IsAcceptable { get; }
        bool ValidBrand { get; }
    }
}
