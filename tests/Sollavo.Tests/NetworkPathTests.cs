/*
 * Checks NetworkPathUtil.TryResolveToUnc: a UNC path resolves to itself without its trailing
 * backslash, and a GUID-named local folder that does not exist fails and leaves an empty string.
 */
using System;
using System.IO;
using Sollavo.StorageServices;
using Xunit;

namespace Sollavo.Tests
{
    public class NetworkPathTests
    {
        [Fact]
        public void AUncPathIsItsOwnAndAMissingLocalFolderHasNone()
        {
            string unc;

            Assert.True(NetworkPathUtil.TryResolveToUnc(@"\\server\share\Returns\", out unc));
            Assert.Equal(@"\\server\share\Returns", unc);
            Assert.False(NetworkPathUtil.TryResolveToUnc(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), out unc));
            Assert.Equal(string.Empty, unc);
        }
    }
}
