/*
 * Immutable pair of a classification and a name that PathProvider turns into a folder under its
 * root.
 */
namespace Sollavo.Core.IO
{
    public class PathDescriptor
    {
        public PathDescriptor(PathClassifications classification, string name)
        {
            Classification = classification;
            Name = name;
        }

        public PathClassifications Classification { get; private set; }

        public string Name { get; private set; }
    }
}
