using Microsoft.Practices.Prism.Events;

namespace Sollavo.StorageServices.Backup { public class BackupItemCompletedEvent : CompositePresentationEvent<BackupEventArgs> { } }
