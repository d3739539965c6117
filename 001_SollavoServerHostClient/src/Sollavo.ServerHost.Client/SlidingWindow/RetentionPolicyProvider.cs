/*
 * Keeps retention policies as RavenDB documents and exposes them for querying, registering,
 * updating, deleting and watching. The document store comes from a task created once in the
 * constructor. Synchronous members block on its Result while async ones await it, and each
 * operation opens and disposes its own session. PolicyChanges turns store change notifications for
 * ids starting with RetentionPolicy into PolicyChange objects whose policy is loaded only when
 * first read.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Raven.Abstractions.Data;
using Raven.Client;
using Sollavo.ServerHost.Client.Raven;

namespace Sollavo.ServerHost.Client.SlidingWindow {
	[Export( typeof( IRetentionPolicyProvider ) )]
	public class RetentionPolicyProvider : IRetentionPolicyProvider {
		private readonly System.Reactive.Subjects.Subject<System.Reactive.Unit> _policyChanges;
		private readonly Task<IDocumentStore> _docStoreProvider;

		private IDisposable _subscription;

		[ImportingConstructor]
		public RetentionPolicyProvider( Func<Task<IDocumentStore>> docStoreProvider ) {
			_policyChanges = new System.Reactive.Subjects.Subject<System.Reactive.Unit>();
			// The factory is invoked once here and its task is shared by all members, so every
			// call works against the same store.
			_docStoreProvider = docStoreProvider();
		}

		public IQueryable<RetentionPolicy> QueryPolicies() {
			using ( IDocumentSession session = _docStoreProvider.Result.OpenSession() ) {
				// WaitForNonStaleResultsAsOfNow makes the query wait for the index to catch up
				// with recent writes. ToList materializes the results before the session is
				// disposed, so the returned queryable wraps an in-memory list.
				return session
					.Query<RetentionPolicy>()
					.Customize( x => x.WaitForNonStaleResultsAsOfNow() )
					.ToList()
					.AsQueryable();
			}
		}

		/// <summary>
		/// Stores the policy unless a policy with the same identifier already exists.
		/// </summary>
		///
		/// <param name="policy">Information describing the policy.</param>
		public async Task<bool> TryRegisterPolicyAsync( RetentionPolicy policy ) {
			IDocumentStore docStore = await _docStoreProvider;
			using ( IAsyncDocumentSession session = docStore.OpenAsyncSession() ) {
				RetentionPolicy existingPolicy = await session.LoadAsync<RetentionPolicy>( policy.Id ).ConfigureAwait( false );

				if ( existingPolicy != null ) {
					return false;
				}

				await session.StoreAsync( policy, policy.Id ).ConfigureAwait( false );
				await session.SaveChangesAsync().ConfigureAwait( false );

				return true;
			}
		}

		/// <summary>
		/// Deletes a policy given it's unique identifier.
		/// </summary>
		/// <param name="id">The unique identifier of the policy.</param>
		public async Task DeletePolicyAsync( string id ) {
			IDocumentStore docStore = await _docStoreProvider;
			using ( IAsyncDocumentSession session = docStore.OpenAsyncSession() ) {
				RetentionPolicy existingPolicy = await session.LoadAsync<RetentionPolicy>( id ).ConfigureAwait( false );
				if ( existingPolicy != null ) {
					session.Delete( existingPolicy );
				}

				// Changes are saved even when nothing was found, so a missing id is ignored rather
				// than reported.
				await session.SaveChangesAsync().ConfigureAwait( false );
			}
		}

		public IObservable<PolicyChange> PolicyChanges {
			get {
				// Each read blocks until the store is ready, then builds a new filtered and
				// projected observable over the store's change feed.
				return _docStoreProvider
					.Result
					.Changes()
					.ForDocumentsStartingWith( "RetentionPolicy" )
					.Select( change => new PolicyChange(GetPolicyChangeType(change.Type),
						GetPolicySection( change.Id ),
						GetLazyPolicy( change.Id ) ));
			}
		}

		/// <summary>
		/// Stores the policy, replacing any existing policy with the same identifier.
		/// </summary>
		///
		/// <param name="policy">Information describing the policy.</param>
		public async Task UpdatePolicyAsync( RetentionPolicy policy ) {
			IDocumentStore docStore = await _docStoreProvider;
			using ( IAsyncDocumentSession session = docStore.OpenAsyncSession() ) {
				await session.StoreAsync( policy, policy.Id ).ConfigureAwait( false );
				await session.SaveChangesAsync().ConfigureAwait( false );
			}
		}

		private static string GetPolicySection( string id ) {
			// Strips everything up to the first slash: RetentionPolicy/Logs gives Logs, and an id
			// without a slash is returned whole.
			int p = id.IndexOf( '/' );
			return p > -1 ? id.Substring( p + 1 ) : id;
		}

		private static PolicyChangeType GetPolicyChangeType( DocumentChangeTypes changeType ) {
			switch ( changeType ) {
				case DocumentChangeTypes.Put:
					return PolicyChangeType.Put;
				case DocumentChangeTypes.Delete:
					return PolicyChangeType.Delete;
				default:
					// Change kinds other than Put and Delete map to Unknown.
					return PolicyChangeType.Unknown;
			}
		}

		private RetentionPolicy GetPolicy( string id ) {
			using ( IDocumentSession session = _docStoreProvider.Result.OpenSession() ) {
				return session.Load<RetentionPolicy>( id );
			}
		}

		private Lazy<RetentionPolicy> GetLazyPolicy( string id ) {
			// The policy is read with its own synchronous session only when Value is first
			// accessed, so for a deleted document the load returns null.
			return new Lazy<RetentionPolicy>( () => GetPolicy( id ) );
		}
	}

	public class PolicyChange {
		public PolicyChangeType Type { get; set; }
		public string Section { get; set; }
		public Lazy<RetentionPolicy> Policy { get; set; }

		public PolicyChange( PolicyChangeType type, string section, System.Lazy<RetentionPolicy> policy ) {
			Type = type;
			Section = section;
			Policy = policy;
		}
	}
}
