/*
 * Public entry point for building the internal container-backed repository. Callers get it only as
 * IStoredFormsetRepository, whose StoredFormsets returns that same object.
 */
using Sollavo.Core.Storage;
using Sollavo.Core.Storage.Zip;
using Sollavo.Runtime.Structure.Forms.Data;

namespace Sollavo.Runtime.Structure.Forms.StoredFormset.Storage
{
    public static class FormsetRepositoryFactory
    {
        public static IStoredFormsetRepository Create(ZipContainerContext context, IFormsetDataFactory dataFactory, IContainerBuilder reader, IContainerBuilder writer)
        {
            return new ContainerFormsetRepository(context, dataFactory, reader, writer);
        }
    }
}
