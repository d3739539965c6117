/*
 * Reads, writes, deletes and lists serialized objects on an HTTP data server, optionally mirroring
 * them in a local cache keyed by ETag. Each call resolves a DataAccessAttribute for the object or
 * id, turns it into an address relative to BaseUri through DataAccessUriBuilder, and picks a
 * serializer through GetBestSerializer. Network calls run WebClient inside
 * NetGuard.Default.Attempt, and TranslateException turns a server status header on a 500 response
 * into ServerDataUnavailableException. The cache is used only when Cache is set and the attribute
 * does not use versioning, and Load checks a returned ETag against a hash of the downloaded bytes
 * before trusting them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sollavo.Core;
using Sollavo.Core.Data.Accessor;
using Sollavo.Core.Diagnostics;

namespace Sollavo.ServerHost.Client.Data {
	public class WebDataAccessor : IDataAccessorWithSerializers {
		/// <summary>
		/// Composition imports and the RegisterSerializer overloads both add to this one list, and
		/// GetBestSerializer takes the first matching entry.
		/// </summary>
		[ImportMany(typeof(IDataSerializer))]
		private readonly ICollection<Lazy<IDataSerializer, IDataSerializerMetadata>> _serializers = new List<Lazy<IDataSerializer, IDataSerializerMetadata>>();

		/// <summary>
		/// Gets or sets the local data accessor cache.
		/// </summary>

		public IDataAccessorCache Cache { get; set; }

		/// <summary>
		/// Gets or sets the default data serializer.
		/// </summary>

		public IDataSerializer DefaultSerializer { get; set; }

		public string BaseUri { get; set; }

		/// <summary>
		/// Serializes the object and PUTs it to its address. When caching applies and the server
		/// answers with a non-blank ETag, the same serialized bytes and that ETag go to the cache
		/// so a later Load can send the ETag. The result is true whenever the method returns.
		/// </summary>
		public async Task<bool> SaveAsync<T>( T obj ) {
			var attribute = DataAccessAttribute.ResolveAttribute( obj );

			var builder = new DataAccessUriBuilder( attribute );
			var address = builder.Build( BaseUri );

			IDataSerializer serializer = GetBestSerializer( typeof( T ) );
			byte[] serialized = serializer.Serialize( obj );

			WebHeaderCollection headers = await UploadDataAsync( address, serialized ).ConfigureAwait( false );
			if ( CanCache(attribute) && headers != null ) {
				string receivedETag = headers["ETag"];
				if ( !receivedETag.IsNullOrWhiteSpace() ) {
					await Cache.SaveAsync( serialized, attribute ).ConfigureAwait(false);
					Cache.SetETag( attribute, receivedETag );
				}
			}

			return true;
		}

		/// <summary>
		/// Synchronous twin of SaveAsync with the same cache rule; the response body from
		/// UploadData is discarded and only its headers are used.
		/// </summary>
		public bool Save<T>( T obj ) {
			var attribute = DataAccessAttribute.ResolveAttribute( obj );

			var builder = new DataAccessUriBuilder( attribute );
			var address = builder.Build( BaseUri );

			byte[] serialized = GetBestSerializer( typeof( T ) ).Serialize( obj );

			WebHeaderCollection headers;
			UploadData( address, serialized, out headers );

			if ( CanCache( attribute ) && headers != null ) {
				string receivedETag = headers["ETag"];
				if ( !receivedETag.IsNullOrWhiteSpace() ) {
					Cache.Save( serialized, attribute );
					Cache.SetETag( attribute, receivedETag );
				}
			}

			return true;
		}

		/// <summary>
		/// Translate to new exceptions.
		/// </summary>
		private static Exception TranslateException( WebException ex ) {
			// Only an HTTP 500 whose Sollavo-ServerStatus header names ServerStatus.DataMissing is
			// replaced. Every other exception comes back as the same instance, so callers can tell
			// by reference equality whether to rethrow the original.
			var response = ex.Response as HttpWebResponse;
			if(response != null && response.StatusCode == HttpStatusCode.InternalServerError) {
				string serverStatus = response.GetResponseHeader( "Sollavo-ServerStatus" );
				if(!serverStatus.IsNullOrWhiteSpace() &&
					(ServerStatus)Enum.Parse(typeof(ServerStatus), serverStatus) == ServerStatus.DataMissing) {
						return new ServerDataUnavailableException("Data on the server could not be located. Please verify the configured data path is available on the server.", ex);
				}
			}

			//Return the exception unmodified
			return ex;
		}

		protected virtual async Task<WebHeaderCollection> UploadDataAsync( string address, byte[] serialized ) {
			return await NetGuard.Default.Attempt( async () => {
				using ( var wc = new WebClient() ) {
					try {
						wc.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
						await wc.UploadDataTaskAsync( address, "PUT", serialized ).ConfigureAwait(false);
						return wc.ResponseHeaders;
					} catch ( WebException ex ) {
						var newException = TranslateException(ex);
						// A different instance means a translation happened, and the new exception
						// is thrown with the original as its inner exception; otherwise the bare
						// throw keeps the original stack trace.
						if(newException != ex) {
							throw newException;
						}

						throw;
					}
				}
			});
		}

		/// <summary>
		/// Synchronous PUT that returns the response body and passes the response headers out. The
		/// Tuple carries both out of the NetGuard lambda, because a lambda cannot assign an out
		/// parameter.
		/// </summary>
		protected virtual byte[] UploadData( string address, byte[] serialized, out WebHeaderCollection responseHeaders ) {
			var tuple = NetGuard.Default.Attempt( () => {
				using ( var wc = new WebClient() ) {
					wc.Headers[HttpRequestHeader.ContentType] = "application/octet-stream";
					try {
						byte[] response =  wc.UploadData( address, "PUT", serialized );
						return Tuple.Create( wc.ResponseHeaders, response );
					} catch ( WebException ex ) {
						var newException = TranslateException(ex);
						if(newException != ex) {
							throw newException;
						}

						throw;
					}
				}
			} );

			responseHeaders = tuple.Item1;
			return tuple.Item2;
		}

		/// <summary>
		/// Returns the cached copy first when the attribute prefers it; otherwise it downloads with
		/// the cached ETag attached. A hash mismatch drops the cache entry and yields default(T),
		/// and 304 Not Modified reads from the cache. A 404 or a missing body yields default(T).
		/// Otherwise the bytes are deserialized and cached when their ETag changed.
		/// </summary>
		public T Load<T>( string id, int version = 0 ) {
			var att = DataAccessAttribute.ResolveAttribute<T>( id );
			var builder = new DataAccessUriBuilder( att );
			// A positive version becomes a version query parameter; zero or a negative value
			// leaves it off.
			if ( version > 0 ) {
				builder.SetQueryParam( "version", version.ToString(CultureInfo.InvariantCulture) );
			}

			var address = builder.Build( BaseUri );
			var serializer = GetBestSerializer( typeof( T ) );


			if ( CanCache(att) && att.PreferCache ) {
				T item = Cache.Load<T>( att, serializer, version );
				// A cache miss is recognized by default(T), so a cached value equal to default(T)
				// (null, or zero for a value type) also falls through to the server.
				if ( !Equals( item, default(T) ) ) {
					return item;
				}
			}

			string eTag = GetETag( att );
			// The request carries the cached ETag, which is null when there is no cache.
			// DownloadData then overwrites this same variable with the response headers.
			var headers = new WebHeaderCollection { { "ETag", eTag } };
			HttpStatusCode statusCode = HttpStatusCode.OK;

			byte[] bytes = NetGuard.Default.Attempt( () => {
				try {
					return DownloadData( address, headers, out headers, out statusCode );
				} catch ( WebException ex ) {
					//Translate the exception and check to see if it's a new exception entirely.
					var newEx = TranslateException(ex);
					if(newEx != ex) {
						throw newEx;
					}

					throw;
				}
			} );


			string actualResponseETag = null;
			if ( headers != null && headers.AllKeys.Contains( "ETag" ) && bytes != null ) {
				//Confirm the hash of the data matches the stated hash given by the server.
				//This can detect errors introduced by service naunce standards like anty virus scanning
				//Which indiscriminantly changes files as put on the network.
				var hash = HashGenerator.GetHash( bytes );
				// The server's ETag is compared in quoted form, so the computed hash is wrapped in
				// double quotes before the comparison.
				actualResponseETag = string.Format(
					"\"{0}\"",
					hash );

				if ( actualResponseETag != headers["ETag"] ) {
					//boot the cache!
					if ( CanCache( att ) ) {
						Cache.Delete( att );
					}

					//Return the default value of the Type; don't attempt any serialization of the now invalid result
					return default(T);
				}
			}

			// DownloadData absorbs a 304 only when Cache is set, so Cache is non-null here;
			// headers and bytes are both null in this case.
			if ( statusCode == HttpStatusCode.NotModified ) {

				return Cache.Load<T>( att, serializer, version );
			}

			if(bytes == null) {
				//If someone in the callstack of the NetGuard attempt ate the exception
				//that was thrown (Which can and does happen if the wc.DownloadDataTaskAsync is
				//executed in a manner that is not synchronously debug steppable) we want to check for this.
				return default(T);
			}

			var obj = serializer.Deserialize( bytes, typeof( T ), id );
			// Caching is skipped when the response ETag equals the one sent, since the cache
			// already holds those bytes. A failing cache write is only logged, and the loaded
			// object is still returned.
			if ( !string.IsNullOrWhiteSpace( actualResponseETag ) && CanCache(att) && actualResponseETag != eTag ) {
				try {
					Cache.Save( bytes, att );

					Cache.SetETag( att, actualResponseETag );
				} catch ( IOException e ) {
					LogFactory.GetCurrentClassLogger()
						.WarnException( "Unable to save file to local cache.", e );
				}
			}

			return ( T )obj;
		}

		/// <summary>
		/// Downloads with the given request headers and reports the status through statusCode. A
		/// 404, or a 304 while Cache is set, is absorbed: responseHeaders becomes null and the
		/// method returns null. Any other WebException is rethrown.
		/// </summary>
		protected virtual byte[] DownloadData( string address, WebHeaderCollection headers,
			out WebHeaderCollection responseHeaders, out HttpStatusCode statusCode  ) {
			statusCode = HttpStatusCode.OK;
			try {
				using ( var wc = new WebClient() ) {
					wc.Headers = headers;
					byte[] bytes = wc.DownloadData( address );
					responseHeaders = wc.ResponseHeaders;
					return bytes;
				}

			} catch ( WebException ex ) {
				bool rethrow = true;
				var response = ex.Response as HttpWebResponse;
				if ( response != null ) {
					statusCode = response.StatusCode;
					switch ( statusCode ) {
						case HttpStatusCode.NotModified:
							rethrow = Cache == null;
							break;
						case HttpStatusCode.NotFound:
							rethrow = false;
							break;
					}
				}

				if ( rethrow ) {
					throw;
				}
			}

            responseHeaders = null;
		    return null;
		}

		public void Delete<T>( string id ) {
			var att = DataAccessAttribute.ResolveAttribute<T>( id );
			var builder = new DataAccessUriBuilder( att );
			var address = builder.Build( BaseUri );

			// The server delete runs first, so if DeleteData throws, the cache entry is left in
			// place.
			DeleteData( address );

			if ( CanCache(att) ) {
				Cache.Delete( att );
			}
		}

		protected virtual void DeleteData( string address ) {
			NetGuard.Default.Attempt(
				() => {
					try {
						using ( var wc = new WebClient() ) {
							wc.UploadString( new Uri( address ), "DELETE", "" );
						}
					} catch ( WebException ex ) {
						var newEx = TranslateException(ex);
						if(newEx != ex) {
							throw newEx;
						}

						throw;
					}
				});
		}

		public virtual IEnumerable<DataSummary> List(string idPrefix) {
			return NetGuard.Default.Attempt(
				() => {
					try {
						using ( var wc = new WebClient() ) {
							// Path.Combine plus the backslash replacement puts a separator between
							// BaseUri and the query, so base /data with prefix ab gives
							// /data/?prefix=ab; the prefix is inserted as given.
							string subUrl = "?prefix={0}".FormatWith( idPrefix );
							string address = Path.Combine( BaseUri, subUrl )
												 .Replace( '\\', '/' );
							var json = wc.DownloadString( address );
							return JsonConvert.DeserializeObject<IEnumerable<DataSummary>>( json );
						}
					} catch ( WebException ex ) {
						var newEx = TranslateException( ex );
						if ( newEx != ex ) {
							throw newEx;
						}
						throw;
					}
				});
		}


		/// <summary>
		/// List order decides ties. The first entry whose target type is the requested type, one of
		/// its base types or an interface it implements wins, so an entry for object shadows every
		/// entry after it. DefaultSerializer is the fallback, and a call throws when it is missing.
		/// </summary>
		private IDataSerializer GetBestSerializer( Type targetType ) {
			foreach ( Lazy<IDataSerializer, IDataSerializerMetadata> serializerLazy in _serializers ) {
				if ( serializerLazy.Metadata.TargetType.IsAssignableFrom( targetType ) ) {
					return serializerLazy.Value;
				}
			}

			if ( DefaultSerializer == null ) {
				throw new InvalidOperationException( "No suitable serializer found." );
			}

			return DefaultSerializer;
		}

		private string GetETag( DataAccessAttribute attribute ) {
			return Cache == null ? null : Cache.GetETag( attribute );
		}

		/// <summary>
		/// Versioned data never uses the cache, and no call uses it while Cache is null.
		/// </summary>
		private bool CanCache( DataAccessAttribute attribute ) {
			return Cache != null && !attribute.UseVersioning;
		}

		public void RegisterSerializer<T>( IDataSerializer serializer ) {
			RegisterSerializer( serializer, typeof( T ) );
		}

		public void RegisterSerializer( IDataSerializer serializer, Type targetType ) {
			_serializers.Add( new Lazy<IDataSerializer, IDataSerializerMetadata>( () => serializer, new DataSerializerAttribute( targetType ) ) );
		}

		/// <summary>
		/// Adds one entry per DataSerializerAttribute on the serializer's type, all sharing the
		/// same instance; a type with no such attribute throws.
		/// </summary>
		public void RegisterSerializer( IDataSerializer serializer ) {
			var serializerType = serializer.GetType();
			var attributes = serializerType
				.GetCustomAttributes( typeof( DataSerializerAttribute ), false )
				.Cast<DataSerializerAttribute>().ToList();

			if ( attributes.Count == 0 ) {
				throw new InvalidOperationException( "No DataSerializer attributes found on type '{0}'".FormatWith( serializerType.Name ) );
			}

			foreach ( DataSerializerAttribute attribute in attributes ) {
				_serializers.Add( new Lazy<IDataSerializer, IDataSerializerMetadata>( () => serializer, attribute ) );
			}
		}


		/// <summary>
		/// Builds the address as BaseUri/CollectionName/PrimaryKey with an optional query string;
		/// unversioned attributes always carry useversioning=false.
		/// </summary>
		private class DataAccessUriBuilder {
			private readonly DataAccessAttribute _att;
			private Dictionary<string, string> _query;

			public DataAccessUriBuilder( DataAccessAttribute att ) {
				_att = att;
				if ( !_att.UseVersioning ) {
					SetQueryParam( "useversioning", "false" );
				}
			}
			public void SetQueryParam( string name, string value ) {
				if ( _query == null ) {
					_query = new Dictionary<string, string>();
				}

				_query[name] = value;
			}

			public string Build( string baseUri ) {
				string qstring = string.Empty;
                if (_query != null) {
				    qstring = "?" + string.Join("&", _query.Select( x => "{0}={1}".FormatWith( x.Key, x.Value ) ) );
                }

				return Path.Combine( new[] {baseUri, _att.CollectionName, _att.PrimaryKey, qstring}.WhereNotNull()
					                    .ToArray() )
					   .Replace( '\\', '/' );
			}
		}
	}
}
