/*
 * Streams every result of a RavenDB query as an observable by paging through it in batches on a
 * background task. The public overloads validate their arguments, apply the caller's query shaping
 * to session.Query<T>(), and hand the shaped query to QueryAllInternal. QueryAllInternal raises
 * the session's request limit to cover the expected number of batches.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Raven.Client;
using Raven.Client.Document;

namespace Sollavo.ServerHost.Client.Raven {
	public static class RavenExtensions {
		public static IObservable<T> QueryAll<T>( this IDocumentSession session,
			string nameOfLeadThatHasApprovedUsageOfThisTerribleIdea, Func<IQueryable<T>, IQueryable<T>> query = null ) {
			return QueryAll<T, T>( session,
				nameOfLeadThatHasApprovedUsageOfThisTerribleIdea,
				query ?? ( q => q ) );
		}

		public static IObservable<TResult> QueryAll<T, TResult>( this IDocumentSession session, string nameOfLeadThatHasApprovedUsageOfThisTerribleIdea, Func<IQueryable<T>, IQueryable<TResult>> query ) {
			if ( session == null ) {
				throw new ArgumentNullException( "session", "session is null." );
			}

			if ( query == null ) {
				throw new ArgumentNullException( "query","query is null." );
			}

			// A null or whitespace value for this argument throws InvalidOperationException before
			// any query runs.
			if ( string.IsNullOrWhiteSpace(nameOfLeadThatHasApprovedUsageOfThisTerribleIdea ) ) {
				throw new InvalidOperationException( "This is a bad idea; ask leads if you should be doing this! Then pass true to the agreement parameter." );
			}

			return QueryAllInternal<TResult>( query( session.Query<T>() ), session );
		}

		private static IObservable<T> QueryAllInternal<T>( IQueryable<T> source, IDocumentSession session = null, int batchSize = 1024 ) {
			return Observable.Create<T>( o => {
				var cts = new CancellationTokenSource();

				Task.Factory
					.StartNew( () => {
						try {
							double count = source.Count();
							if ( session != null ) {
								// count is a double, so the division is not truncated before
								// rounding up: 2500 items at 1024 per batch allows 3 extra
								// requests.
								int estimatedNumberOfBatches = ( int ) Math.Ceiling( count/batchSize );
								session.Advanced.MaxNumberOfRequestsPerSession += estimatedNumberOfBatches;
							}

							int iSkip = 0;
							while ( !cts.IsCancellationRequested && iSkip < count ) {
								int numberRetrieved = 0;
								foreach ( T item in source.Skip( iSkip ).Take( batchSize ) ) {
									o.OnNext( item );
									if ( cts.IsCancellationRequested ) {
										break;
									}

									iSkip++;
									numberRetrieved++;
								}

								// A short batch means the end was reached. With 2500 items the
								// batches hold 1024, 1024 and 452, and the loop stops after the
								// third.
								if ( numberRetrieved < batchSize ) {
									break;
								}
							}

							o.OnCompleted();
						} catch ( Exception e ) {
							o.OnError( e );
						}
					}, cts.Token );

				// Disposing the subscription cancels the token; the loop checks it after each item
				// and before each batch.
				return Disposable.Create( () => cts.Cancel() );
			} );
		}
	}
}
