/*
 * Import data that pairs a read-only ImportIssue status with a replaceable header.
 */
namespace Sollavo.Runtime.Export
{
    public interface IImportData
    {
        ImportIssue Status { get; }
        IExportHeader Header { get; set; }
    }
}
