using Microsoft.Practices.Prism.Events;

namespace Sollavo.StorageServices.Backup { public class RestoreCompletedEvent : CompositePresentationEvent<BackupEventArgs> { } }
