// Stand-in for Prism 4's Microsoft.Practices.Prism.Modularity (not served here): the module contract a shell initializes.
namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
