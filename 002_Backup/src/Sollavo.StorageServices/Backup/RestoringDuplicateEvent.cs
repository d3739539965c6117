using Microsoft.Practices.Prism.Events;

namespace Sollavo.StorageServices.Backup { public class RestoringDuplicateEvent : CompositePresentationEvent<BackupEventArgs> { } }
