using System;

namespace Sollavo.ServerHost.Client.Data {
	/// <summary>
	/// Thrown in place of a 500 response whose Sollavo-ServerStatus header is DataMissing. The
	/// original WebException is kept as the inner exception.
	/// </summary>
	public class ServerDataUnavailableException : Exception {
		public ServerDataUnavailableException( string message, Exception innerException )
			: base( message, innerException ) {
		}
	}
}
