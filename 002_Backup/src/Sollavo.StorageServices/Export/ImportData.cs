/*
 * Classifies an export event into one ImportIssue status at construction, checking the header
 * first and the requested action last.
 */
using System;
using Sollavo.Runtime.Export;

namespace Sollavo.StorageServices.Export
{
    public class ImportData : IImportData
    {
        public ImportData(ExportEventArgs eventArgs)
        {
            Header = eventArgs.Header;
            
            // The order of checks matters: a header with errors reports Header even if it is also
            // an invalid export, while a missing or invalid-export header reports None.
            if (Header == null)
            {
                Status = ImportIssue.None;
                return;
            }

            if (Header.HasErrors)
            {
                Status = ImportIssue.Header;
                return;
            }

            if (Header.IsInvalidExport)
            {
                Status = ImportIssue.None;
                return;
            }

            if (!Header.IsAcceptable)
            {
                // An unacceptable header is a Version issue when its brand is valid, and otherwise
                // a Brand issue.
                Status = Header.ValidBrand ? ImportIssue.Version : ImportIssue.Brand;
                return;
            }

            // Only an acceptable header reaches here: a Full action gives Overwrite and any other
            // action gives Merge.
            switch (eventArgs.Action)
            {
                case Runtime.Backup.ServiceAction.Full:
                    Status = ImportIssue.Overwrite;
                    return;

                default:
                    Status = ImportIssue.Merge;
                    return;
            }
        }

        public ImportIssue Status { get; private set; }

        /// <summary>
        /// Setting Header later does not recompute Status.
        /// </summary>
        public IExportHeader Header { get; set; }
    }
}
