/*
 * Runs the backup path end to end against a locally started server host. It reserves a free
 * loopback port, starts the host over a temporary folder, reads the raven and data endpoints, and
 * wires the storage services through both MEF and Unity. With automatic backup on, it stores a
 * return's descriptor and data item and listens for backup manifest changes. It then publishes
 * ReturnClosedEvent and waits up to 30 seconds for a manifest in a final state. Finally it checks
 * the heartbeat's online lock, tears everything down and deletes the folder; the exit code is 0
 * only for a completed backup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Threading;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Raven.Client;
using Raven.Client.Document;
using ServerHostStandIn;
using Sollavo.Core.Data;
using Sollavo.Core.Data.Accessor;
using Sollavo.Core.Document;
using Sollavo.Core.Preferences;
using Sollavo.Core.Values;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.ServerHost.Client;
using Sollavo.ServerHost.Client.Administration;
using Sollavo.ServerHost.Client.BackupRestore;
using Sollavo.ServerHost.Client.Data;
using Sollavo.StorageServices.Backup;
using Sollavo.StorageServices.Document;
using Sollavo.StorageServices.Network;
using Sollavo.StorageServices.Raven;
using Sollavo.Taxes.Messages;
using Unity;

namespace Sollavo.Example
{
    // The host's part of the product's shell: starts the server host, composes the storage services, closes a return.
    static class Program
    {
        // A return's data item on the data server: FormsetData/{guid}.
        [DataAccess("FormsetData")]
        public class ReturnData
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Descriptor published with the event; it reuses the Guid under which the descriptor and
        /// data item are stored.
        /// </summary>
        class ClosedReturn : IFormsetDescriptor
        {
            public FormsetId Id { get; set; }
            public string Name { get; set; }
        }

        // The shell's service locator over its container.
        class UnityServiceLocator : ServiceLocatorImplBase
        {
            readonly IUnityContainer _container;

            public UnityServiceLocator(IUnityContainer container)
            {
                _container = container;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return _container.Resolve(serviceType, key);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _container.ResolveAll(serviceType);
            }
        }

        static int Main()
        {
            var folder = Path.Combine(Path.GetTempPath(), "sollavo-example-" + Guid.NewGuid().ToString("N"));
            // Port 0 makes the OS assign a free port; the listener stops right after reading it so
            // the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var host = new Host(port, folder);
            host.Start();
            Console.WriteLine("server host: started at {0} over {1}", host.EndpointsUrl, folder);

            var servers = new ServerInfoProvider(host.EndpointsUrl);
            var endpoints = new ServerInfoInitializer(() => servers);
            Console.WriteLine("endpoints: raven {0}, data {1}, server version {2}", endpoints["raven"], endpoints["data"], endpoints.Version);

            // The lambda reads endpoints["raven"] only when it runs, not at this line.
            var store = new LazyDocumentStore(() => new DocumentStore { Url = endpoints["raven"], Conventions = { JsonContractResolver = new DictionaryContractResolver() } }.Initialize());
            var database = new RavenDatabase(store);
            var unity = new UnityContainer();
            var events = new EventAggregator();
            var preferences = new PreferenceRepository();
            var locator = new UnityServiceLocator(unity);
            // From here on, anything that reads ServiceLocator.Current gets the Unity container.
            ServiceLocator.SetLocatorProvider(() => locator);
            var heartbeat = new HeartbeatService();
            // The locking service is installed globally before the heartbeat runs; the online-lock
            // check at the end reads back through it.
            LockingService.Current = new RavenLockingService(store, heartbeat, "ATX");
            heartbeat.Run();
            var dataAccessor = new WebDataAccessor { BaseUri = endpoints["data"] };
            // The serializer is registered for ReturnData so the Save further down can serialize
            // that type.
            dataAccessor.RegisterSerializer<ReturnData>(new JsonDataSerializer());

            // These instances are exported so MEF parts from the two assemblies can import them.
            var batch = new CompositionBatch();
            batch.AddExportedValue<IUnityContainer>(unity);
            batch.AddExportedValue<IEventAggregator>(events);
            batch.AddExportedValue(preferences);
            batch.AddExportedValue<IDocumentStore>(store);
            batch.AddExportedValue<IDatabase>(database);
            batch.AddExportedValue(servers);
            batch.AddExportedValue<IDataAccessor>(dataAccessor);
            var catalog = new TypeCatalog(LoadableTypes(typeof(ServerBackupService).Assembly).Concat(LoadableTypes(typeof(BackupModule).Assembly)));
            var mef = new CompositionContainer(catalog);
            mef.Compose(batch);
            // Throws unless exactly one IBackupService export exists.
            var backupService = mef.GetExportedValue<IBackupService>();
            Console.WriteLine("MEF: {0} parts of the two assemblies; IBackupService is {1}", catalog.Parts.Count(), backupService.GetType().Name);

            // The same instances go into Unity, so modules built through Unity share the objects
            // the MEF parts use.
            unity.RegisterInstance<IEventAggregator>(events);
            unity.RegisterInstance(preferences);
            unity.RegisterInstance<IDatabase>(database);
            unity.RegisterInstance<IServerInfoProvider>(servers);
            unity.RegisterInstance(LockingService.Current);
            unity.RegisterInstance(backupService);
            unity.Resolve<NetworkModule>().Initialize();
            unity.Resolve<BackupModule>().Initialize();
            Console.WriteLine("modules: NetworkModule and BackupModule initialized, INetworkPathResolver is {0}", unity.Resolve<INetworkPathResolver>().GetType().Name);

            var console = new ConsoleTraceListener();
            Trace.Listeners.Add(console);
            preferences.Metadata[BackupPreferences.AutoBackup] = Variant.Create(true);

            var id = Guid.NewGuid();
            using (var session = store.OpenSession())
            {
                // The descriptor key uses the Guid's default hyphenated form, while the data item
                // below uses the braced "B" form of the same Guid.
                session.Store(new FormsetDescriptor { Id = "FormsetDescriptors/" + id, Name = "Smith", SavedLast = DateTimeOffset.UtcNow });
                session.SaveChanges();
            }

            dataAccessor.Save(new ReturnData { Id = id.ToString("B"), Name = "Smith" });
            Console.WriteLine("return: stored FormsetDescriptors/{0} and data item FormsetData/{1}", id, id.ToString("B"));

            // ToTask subscribes immediately, so building this before publishing means no manifest
            // change is missed. Each change blocks on a status lookup, is logged, and the first
            // manifest out of the non-final states completes the task. After 30 seconds it faults
            // instead.
            var final = database.Changes().ForDocumentsStartingWith("BackupManifests/")
                .Select(c => backupService.GetBackupStatusAsync(c.Id).Result)
                .Do(m => Console.WriteLine("backup {0} \"{1}\": {2}", m.Id, m.Description, m.Status))
                .FirstAsync(m => !ServerBackupService.NotInFinalState(m))
                .Timeout(TimeSpan.FromSeconds(30))
                .ToTask();
            events.GetEvent<ReturnClosedEvent>().Publish(new ReturnClosedEventArgs(new ClosedReturn { Id = new FormsetId(id), Name = "Smith" }, false));
            Console.WriteLine("shell: published ReturnClosedEvent for Smith");

            BackupManifest backup = null;
            try
            {
                // Result blocks; a timeout or any other fault arrives wrapped in
                // AggregateException.
                backup = final.Result;
                Console.WriteLine("backup {0}: documents {1}; files {2}", backup.Id, string.Join(", ", backup.BackupDocuments), string.Join(", ", backup.BackupFiles));
            }
            catch (AggregateException e)
            {
                Console.WriteLine("backup: none completed ({0})", e.InnerException.Message);
            }

            // Lock key of the form "onlinelock.<UserKey>.<machine name>".
            var onlineLock = "onlinelock." + DocumentStorage.UserKey + "." + Environment.MachineName;
            // Polls for up to 5000 ms and reports "held" once the lock info is non-null.
            Console.WriteLine("heartbeat: {0} {1}", onlineLock, SpinWait.SpinUntil(() => LockingService.Current.GetLockInfo(onlineLock) != null, 5000) ? "held" : "missing");

            // Teardown runs in reverse order of setup; the folder is deleted recursively, and only
            // after the host working over it has been disposed.
            Trace.Listeners.Remove(console);
            heartbeat.Shutdown();
            mef.Dispose();
            unity.Dispose();
            database.Dispose();
            host.Dispose();
            Directory.Delete(folder, true);
            Console.WriteLine("done: backup {0}", backup == null ? "not completed" : backup.Status.ToString());
            // Exit code 0 only when a manifest was obtained and its status is Completed.
            return backup != null && backup.Status == BackupStatus.Completed ? 0 : 1;
        }

        // As the shell's catalog over the assembly, less the types that need WPF, which does not load under Mono.
        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            IEnumerable<Type> types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // On a partial load the exception still carries the loaded types, with null for
                // each type that failed; the nulls are dropped.
                types = e.Types.Where(t => t != null);
            }

            return types.Where(t =>
            {
                try
                {
                    // Building each type's own catalog and forcing its parts surfaces a
                    // TypeLoadException for types that cannot load, and those types are dropped.
                    // Any other exception propagates, and the outer ToList runs this check exactly
                    // once.
                    new TypeCatalog(t).Parts.ToList();
                    return true;
                }
                catch (TypeLoadException)
                {
                    return false;
                }
            }).ToList();
        }
    }
}
