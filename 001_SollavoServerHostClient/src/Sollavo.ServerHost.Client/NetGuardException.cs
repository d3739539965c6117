using System;

namespace Sollavo.ServerHost.Client
{
    /// <summary>
    /// Wraps a lower-level failure; the only constructor requires both message and inner exception.
    /// </summary>
    public class NetGuardException : Exception
    {
        public NetGuardException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
