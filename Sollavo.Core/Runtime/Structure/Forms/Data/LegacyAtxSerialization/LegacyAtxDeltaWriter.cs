/*
 * Saves formset data into a file that FileInfo.Create creates or overwrites; the stream is closed
 * even when Save throws.
 */
using System.IO;

namespace Sollavo.Runtime.Structure.Forms.Data.LegacyAtxSerialization
{
    public class LegacyAtxDeltaWriter
    {
        public void WriteFormsetToFile(IFormsetData formsetData, FileInfo file)
        {
            using (var stream = file.Create())
            {
                formsetData.Save(stream);
            }
        }
    }
}
