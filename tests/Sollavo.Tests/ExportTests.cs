/*
 * Tests the export and import manager that MEF composes from the runtime assembly, using an
 * in-memory Returns repository in place of the host's formsets. Each test gets its own temp
 * folder, which is set as the export-location preference and deleted on dispose. Compose builds a
 * Unity container and a composition batch holding the preferences, an event aggregator and the
 * repository, then resolves IExportManager. Data saves only the return's name as UTF-8 text, so
 * the tests check a restore by reading each formset's data name. Further tests cover header status
 * rules, a field-format filter, export to streams and legacy .ret export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Sollavo.Core.Metadata;
using Sollavo.Core.Preferences;
using Sollavo.Core.Storage;
using Sollavo.Core.Values;
using Sollavo.Runtime.Backup;
using Sollavo.Runtime.Export;
using Sollavo.Runtime.Structure.Forms.Client;
using Sollavo.Runtime.Structure.Forms.Common;
using Sollavo.Runtime.Structure.Forms.Data;
using Sollavo.Runtime.Structure.Forms.StoredFormset;
using Sollavo.StorageServices.Export;
using Sollavo.StorageServices.ExportLegacy;
using Sollavo.UI.Wpf.UI.Progress;
using Unity;
using Xunit;

namespace Sollavo.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Every export and import here goes through this service name; "ExportPayers" is used once
        /// as a service the manager does not count.
        /// </summary>
        private const string Service = "ExportFormsets";
        /// <summary>
        /// Each test instance gets its own folder, because xUnit builds a new class instance per
        /// test, so tests never see each other's files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid());
        /// <summary>
        /// Shared by every container Compose builds and by FormsetToStreamExporter, so a preference
        /// a test sets reaches everything it builds afterwards.
        /// </summary>
        private readonly PreferenceRepository _preferences = new PreferenceRepository();

        public ExportTests()
        {
            Directory.CreateDirectory(_folder);
            // The manager writes its export files here, so the assertions list _folder to see what
            // was exported.
            _preferences.Metadata[ExportPreferences.ExportLocation] = _folder;
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the exported files.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task ExportWritesOneFilePerReturnAndReportsSuccess()
        {
            var returns = new Returns("Smith", "Jones");
            var progress = await Task.Run(() => new ExportProgressViewModel(returns.Names));

            // Export runs synchronously, and progress events reach the view model through its
            // EventProgress sink.
            Compose(returns).Export(Service, returns.Ids, progress.EventProgress);

            // Expects one file per id, named id + ".atx16Export". Both sides are sorted because
            // the directory listing order is not fixed.
            Assert.Equal(returns.Ids.Select(id => id + ".atx16Export").OrderBy(n => n), Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(OperationStatus.Succeed, progress.OverallStatus);
            // The first two sections are the per-return sections; the last section holds the
            // summary text.
            Assert.All(progress.Sections.Take(2), s => Assert.Equal(OperationStatus.Succeed, s.Status));
            Assert.Equal("2 of 2 returns  exported to " + _folder, progress.Sections.Last().UpToDateDescription);
        }

        [Fact]
        public async Task ImportIntoAnEmptyRepositoryRestoresEveryFile()
        {
            var returns = new Returns("Smith", "Jones");
            // Passing null as the progress sink shows the manager runs without one.
            Compose(returns).Export(Service, returns.Ids, null);
            var target = new Returns();
            var progress = await Task.Run(() => new ImportProgressViewModel());

            Compose(target).Import(new DirectoryInfo(_folder).GetFiles(), null, progress.EventProgress);

            // Each id comes back with its original name, so the import keeps the exported formset
            // ids.
            Assert.Equal(new[] { "Smith", "Jones" }, returns.Ids.Select(id => target.DataName(id)));
            Assert.Equal(OperationStatus.Success, progress.OverallStatus);
            // One section counts both imported files.
            Assert.Equal(2, progress.Sections.Single().CompletedItems);
        }

        /// <summary>
        /// Each case gives the answer to the overwrite question, how many questions are expected,
        /// and how many of the two local returns end up replaced.
        /// </summary>
        [Theory]
        [InlineData(ServiceAction.Replace_Skip, 2, 2)]
        [InlineData(ServiceAction.ModifyAll_ReplaceAll, 1, 2)]
        [InlineData(ServiceAction.Ignore_SkipAll, 2, 0)]
        [InlineData(ServiceAction.StopProcessing_CancelAll, 1, 0)]
        public async Task ImportOverExistingReturnsFollowsTheAnswer(ServiceAction answer, int asked, int replaced)
        {
            var returns = new Returns("Smith", "Jones", "Brown");
            Compose(returns).Export(Service, returns.Ids, null);
            var target = new Returns();
            // Ids 0 and 1 already exist locally with "(local)" names, so importing them conflicts;
            // Brown (id 2) has no local copy and imports without a question.
            target.Add(returns.Ids[0], "Smith (local)");
            target.Add(returns.Ids[1], "Jones (local)");
            var questions = new List<string>();
            var progress = await Task.Run(() => new ImportProgressViewModel());

            // This overload takes the service and ids instead of files. The handler runs once per
            // conflict and answers by setting e.Action.
            Compose(target).Import(Service, returns.Ids, CancellationToken.None, (s, e) =>
                                                                                 {
                                                                                     questions.Add(e.ItemName);
                                                                                     e.Action = answer;
                                                                                 }, progress.EventProgress);

            Assert.Equal(new[] { "Smith", "Jones" }.Take(asked), questions);
            // Counts, among the two conflicting ids, the returns whose name no longer ends in
            // "(local)", which means they were replaced.
            Assert.Equal(replaced, returns.Ids.Take(2).Count(id => !target.DataName(id).EndsWith("(local)")));
            var cancelled = answer == ServiceAction.StopProcessing_CancelAll;
            // Brown has no conflict, so it is imported unless the import was cancelled first.
            Assert.Equal(cancelled ? null : "Brown", target.DataName(returns.Ids[2]));
            Assert.Equal(cancelled ? OperationStatus.Canceled : OperationStatus.Success, progress.OverallStatus);
        }

        [Fact]
        public async Task CancelStopsTheExport()
        {
            var returns = new Returns("Smith", "Jones", "Brown");
            var progress = await Task.Run(() => new ExportProgressViewModel(returns.Names));
            var cancellation = new CancellationTokenSource();
            // Cancels as soon as the first item-completed event arrives, so only one return gets
            // exported.
            progress.ProgressChanged += (s, e) =>
                                        {
                                            if (e.Data.EventType == typeof(ExportItemCompletedEvent))
                                            {
                                                cancellation.Cancel();
                                            }
                                        };

            await Compose(returns).ExportAsync(Service, returns.Ids, cancellation.Token, progress.EventProgress);

            Assert.Single(Directory.GetFiles(_folder));
            Assert.Equal(OperationStatus.Cancelled, progress.OverallStatus);
            // The first section succeeded; the two returns that were never reached are marked
            // Cancelled.
            Assert.Equal(new[] { OperationStatus.Succeed, OperationStatus.Cancelled, OperationStatus.Cancelled }, progress.Sections.Take(3).Select(s => s.Status).ToArray());
        }

        [Fact]
        public void CountsWhatCanBeExportedAndImported()
        {
            var returns = new Returns("Smith", "Jones");
            var manager = Compose(returns);
            var services = new List<string> { Service };
            // Nothing has been exported yet, so the folder offers nothing to import.
            Assert.Equal(0, manager.GetAvailableForImportCount(services).Single().Item2);

            manager.Export(Service, returns.Ids.Take(1), null);

            // The export count is every return in the repository (2), not the one just exported.
            Assert.Equal(Tuple.Create(Service, 2), manager.GetAvailableExportCount(services).Single());
            // The import count is the single file now in the folder.
            Assert.Equal(Tuple.Create(Service, 1), manager.GetAvailableForImportCount(services).Single());
            // A service the manager does not know yields no tuple at all.
            Assert.Empty(manager.GetAvailableExportCount(new List<string> { "ExportPayers" }));
        }

        /// <summary>
        /// A null header gives None. Nonempty errors give Header. A brand other than ATX gives
        /// Brand, and tax year 2015 gives Version. With a valid header, action Full gives Overwrite
        /// and action Import gives Merge.
        /// </summary>
        [Theory]
        [InlineData(null, "", "", "", ImportIssue.None)]
        [InlineData("ATX", "2016", "bad header", "Full", ImportIssue.Header)]
        [InlineData("", "", "", "Full", ImportIssue.None)]
        [InlineData("Other", "2016", "", "Full", ImportIssue.Brand)]
        [InlineData("ATX", "2015", "", "Full", ImportIssue.Version)]
        [InlineData("ATX", "2016", "", "Full", ImportIssue.Overwrite)]
        [InlineData("ATX", "2016", "", "Import", ImportIssue.Merge)]
        public void ImportDataStatusFollowsTheHeader(string brand, string taxYear, string errors, string action, ImportIssue expected)
        {
            // An empty brand builds a header with an empty id, which the case expects to give
            // None.
            var id = brand == "" ? Variant.Empty : (Variant)Guid.NewGuid();
            var header = brand == null ? null : new ExportHeader("", brand, "a.atx16Export", "Smith", taxYear, id, errors);
            // An empty action means ServiceAction.Write; any other value is parsed as the enum
            // member's name.
            var eventArgs = new ExportEventArgs { Header = header, Action = action == "" ? ServiceAction.Write : (ServiceAction)Enum.Parse(typeof(ServiceAction), action) };

            Assert.Equal(expected, new ImportData(eventArgs).Status);
        }

        [Fact]
        public void FieldFormatFilterDashesNineDigitsAndALetter()
        {
            var key = new MetadataKey { Name = "Ein" };
            // Only nine digits followed by a letter are formatted. Eight digits plus a letter, and
            // ten digits, are left as they are.
            var items = new[] { "123456789A", "12345678A", "1234567890" }.Select(v => new StoredItem(key, v)).ToList();

            new FieldFormatFilter(key).Execute(items);

            // "123456789A" gets a dash after its fourth character and becomes "1234-56789A".
            Assert.Equal(new[] { "1234-56789A", "12345678A", "1234567890" }, items.Select(i => i.Metadata.GetMetadataValue(key).Value.AsString));
        }

        [Fact]
        public void FormsetToStreamExporterReturnsOneStreamPerReturnAndLeavesNoFiles()
        {
            var returns = new Returns("Smith", "Jones");
            // A random extension, set before the exporter is built; each stream name must be the
            // id plus this extension.
            var extension = "." + Guid.NewGuid().ToString("N");
            _preferences.Metadata[ExportPreferences.ExportExtension] = extension;
            var exporter = new FormsetToStreamExporter(returns, returns, _preferences);
            // Reads the exporter's private working folder by reflection so the test can check it
            // stays empty and is removed.
            var exportPath = (string)typeof(FormsetToStreamExporter).GetField("_exportPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(exporter);

            var streams = exporter.Export(returns.Ids).ToList();

            Assert.Equal(returns.Ids, streams.Select(s => s.Item1));
            Assert.All(streams, s => Assert.Equal(s.Item1 + extension, s.Item2));
            // The exporter returns the streams but leaves no files in its working folder.
            Assert.Empty(Directory.GetFiles(exportPath));
            exporter.Dispose();
            // Dispose removes the working folder itself.
            Assert.False(Directory.Exists(exportPath));
            // Writes the streams into the export folder and imports them, which shows each stream
            // is a complete export of its return.
            streams.ForEach(s => File.WriteAllBytes(Path.Combine(_folder, s.Item2), s.Item3.ToArray()));
            var target = new Returns();
            Compose(target).Import(new DirectoryInfo(_folder).GetFiles(), null, null);
            Assert.Equal(returns.Names, returns.Ids.Select(target.DataName));
        }

        [Fact]
        public void ExportToLegacyWritesNumberedRetFiles()
        {
            var returns = new Returns("Smith");
            var legacy = new ExportToLegacy();

            // Exporting the same return twice keeps the first file and writes the second as
            // Smith(1).ret.
            Assert.True(legacy.Export(returns, returns.Ids[0], _folder));
            Assert.True(legacy.Export(returns, returns.Ids[0], _folder));
            // An id the repository lacks makes Export return false and write no file.
            Assert.False(legacy.Export(returns, new FormsetId(Guid.NewGuid()), _folder));

            Assert.Equal(new[] { "Smith(1).ret", "Smith.ret" }, Directory.GetFiles(_folder).Select(Path.GetFileName).OrderBy(n => n));
            // The .ret content is the return's data, which for Returns is just its name.
            Assert.Equal("Smith", File.ReadAllText(Path.Combine(_folder, "Smith(1).ret")));
        }

        private IExportManager Compose(Returns returns)
        {
            var unity = new UnityContainer();
            unity.RegisterInstance(_preferences);
            var batch = new CompositionBatch();
            batch.AddExportedValue<IUnityContainer>(unity);
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue<IFormsetEnvironment>(returns);
            batch.AddExportedValue(_preferences);
            // The catalog takes every loadable type from the assembly holding ExportManager, so
            // MEF finds the manager and the parts it imports.
            var container = new CompositionContainer(new TypeCatalog(LoadableTypes(typeof(ExportManager).Assembly)));
            container.Compose(batch);
            // Resolving IExportManager composes it with the values the batch supplied.
            return container.GetExportedValue<IExportManager>();
        }

        // As the shell's catalog over the assembly, less the types that need WPF, which does not load under Mono
        // (a dialog loads, but its fields of WPF types do not).
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, e.Types holds null in their places; the rest are
                // kept only if their members load too.
                return e.Types.Where(t => t != null && MembersLoad(t));
            }
        }

        private static bool MembersLoad(Type type)
        {
            try
            {
                // Resolving every member forces their field and signature types to load, which
                // throws TypeLoadException when one of them cannot.
                type.GetMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        // The host's formsets: an in-memory repository whose formset data is the return's name.
        private class Returns : IFormsetEnvironment, IFormsetDataFactory, IStoredFormsetRepository, IStoredFormsetCollection
        {
            /// <summary>
            /// Formsets kept in insertion order; ids are unique because Store first removes any
            /// formset with the same id.
            /// </summary>
            private readonly List<Formset> _formsets = new List<Formset>();

            public Returns(params string[] names)
            {
                foreach (var name in names)
                {
                    Add(new FormsetId(Guid.NewGuid()), name);
                }
            }

            public IList<FormsetId> Ids
            {
                // Returns a copy of the ids in list order, so later changes to the repository do
                // not alter it.
                get { return _formsets.Select(f => f.Id).ToList(); }
            }

            public IList<string> Names
            {
                get { return _formsets.Select(f => f.Name).ToList(); }
            }

            public IFormsetDataFactory FormsetDataFactory
            {
                // One object plays every repository role the environment exposes.
                get { return this; }
            }

            public IStoredFormsetRepository StoredFormsetRepository
            {
                get { return this; }
            }

            public IStoredFormsetCollection StoredFormsets
            {
                get { return this; }
            }

            public void Add(FormsetId id, string name)
            {
                Store(new Formset { Id = id, Name = name }, new Data(name));
            }

            public string DataName(FormsetId id)
            {
                var formset = GetItem(id);
                // Returns null for an unknown id, which the tests use to show a return was never
                // imported.
                return formset == null ? null : formset.LoadSecure().ToString();
            }

            public IFormsetData Load(Stream stream)
            {
                // Reverses Data.Save: the whole stream text becomes the return's name.
                return new Data(new StreamReader(stream).ReadToEnd());
            }

            public IStoredFormset GetItem(FormsetId id)
            {
                return _formsets.FirstOrDefault(f => f.Id.Equals(id));
            }

            public void Store(IFormsetDescriptor descriptor, IFormsetData formsetData)
            {
                // Storing an existing id replaces it but moves it to the end of the list, which
                // changes the order of Ids and Names.
                _formsets.RemoveAll(f => f.Id.Equals(descriptor.Id));
                _formsets.Add(new Formset { Id = descriptor.Id, Name = descriptor.Name, Data = formsetData });
            }

            public IEnumerator<IStoredFormset> GetEnumerator()
            {
                return _formsets.Cast<IStoredFormset>().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            private class Formset : IStoredFormset
            {
                public FormsetId Id { get; set; }
                public string Name { get; set; }
                public IFormsetData Data { get; set; }

                public IFormsetData LoadSecure()
                {
                    return Data;
                }
            }

            private class Data : IFormsetData, IMetadataValueCollection
            {
                private readonly DictionaryMetadata _metadata = new DictionaryMetadata();

                public Data(string name)
                {
                    _metadata[StandardMetadataTypes.Name] = name;
                }

                public IMetadataValueCollection MetadataValues
                {
                    get { return this; }
                }

                public IMetadataValue GetItem(MetadataKey key)
                {
                    return _metadata.GetMetadataValue(key);
                }

                public void Save(Stream stream)
                {
                    var bytes = Encoding.UTF8.GetBytes(ToString());
                    stream.Write(bytes, 0, bytes.Length);
                }

                public override string ToString()
                {
                    // The name metadata value, read as a string, is the whole content of the
                    // formset.
                    return _metadata[StandardMetadataTypes.Name].AsString;
                }
            }
        }

        /// <summary>
        /// A minimal stored item carrying one metadata value, enough for FieldFormatFilter to read
        /// and rewrite; its Id is always empty.
        /// </summary>
        private class StoredItem : IStoredItemDescriptor
        {
            public StoredItem(MetadataKey key, string value)
            {
                var metadata = new DictionaryMetadata();
                metadata[key] = value;
                Metadata = metadata;
            }

            public Variant Id
            {
                get { return Variant.Empty; }
            }

            public IMetadata Metadata { get; private set; }
        }
    }
}
