using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenmeTec {
	/// <summary>
	/// Takes a list of config locations, downloads them, combines them if there are
	/// no conflicting root keys, and invokes a callback with the product on
	/// completion.
	/// </summary>
	public class ConfigurationConsolidator {
		private static readonly Logger _logger = new Logger( "ConfigurationConsolidator" );

		private readonly object _lockObj = new object();
		private int _numberOfDownloadsRequested;
		private int _numberOfDownloadsComplete;
		private readonly List<Dictionary<string, JObject>> _retrievedConfigurations = new List<Dictionary<string, JObject>>();

		/// <summary>
		/// Maps a "root key" that was downloaded to the URLs that returned it.
		/// </summary>
		private readonly Dictionary<string, List<string>> _rootKeyRequestingResources = new Dictionary<string, List<string>>();

		private readonly HashSet<string> _sourceUrls;
		private readonly Action<Dictionary<string, JObject>> _callback;

		public ConfigurationConsolidator(
			HashSet<string> sourceUrls,
			Action<Dictionary<string, JObject>> onConsolidatedCallback
		) {
			_sourceUrls = sourceUrls;
			_callback = onConsolidatedCallback;

			if( _callback == null ) {
				_logger.Error( "Registered a null callback with " + GetType() );
			}
		}

		/// <summary>
		/// Resets counters and collected results, so one instance can run again, but not while an
		/// earlier run is still pending.
		/// </summary>
		public void Consolidate() {
			_numberOfDownloadsRequested = _sourceUrls.Count;
			_numberOfDownloadsComplete = 0;
			_retrievedConfigurations.Clear();
			_rootKeyRequestingResources.Clear();

			foreach( string url in _sourceUrls ) {
				// Make a copy since it will be captured in the closure, which will run at a later time
				// after the above loop has finished. This closure is invoked by TTWebApi upon successful
				// completion of the configuration URL download, so we need to pass in the source URL.
				var urlCopy = url;

				try {
					TTWebApi.Get<Dictionary<string, JObject>>(
						url,
						configuration => { HandleRetrievedConfiguration( urlCopy, configuration ); },
						() => {
							_logger.Error( "Failed to download configuration from " + urlCopy );
							HandleRetrievedConfiguration( urlCopy );
						} );
				} catch( Exception e ) {
					_logger.Error( e.Message );
					// A synchronous throw still counts as a completed download, so the completion
					// count can still reach the requested total.
					HandleRetrievedConfiguration( urlCopy );
				}
			}
		}

		/// <summary>
		/// Every source must reach here exactly once, on success or failure, or the callback never
		/// fires.
		/// </summary>
		private void HandleRetrievedConfiguration(
			string sourceUrl,
			Dictionary<string, JObject> configuration = null
		) {
			// TTWebAPI callbacks operate on worker threads, so this needs to be thread safe
			lock( _lockObj ) {
				++_numberOfDownloadsComplete;
				_logger.Debug( $"Processing config download {_numberOfDownloadsComplete} of {_numberOfDownloadsRequested}" );

				if( configuration != null ) {
					_retrievedConfigurations.Add( configuration );

					// Track the keys sent down from a particular url
					foreach( var rootKey in configuration.Keys ) {
						if( !_rootKeyRequestingResources.ContainsKey( rootKey ) ) {
							_rootKeyRequestingResources[ rootKey ] = new List<string>();
						}

						_rootKeyRequestingResources[ rootKey ].Add( sourceUrl );
					}
				}

				// With an empty URL set no download completes and the callback is never invoked.
				if( _numberOfDownloadsComplete >= _numberOfDownloadsRequested ) {
					// Check for duplicate root keys from multiple sources
					foreach( var kvp in _rootKeyRequestingResources ) {
						string configKey = kvp.Key;
						List<string> sourceUrls = kvp.Value;

						if( sourceUrls.Count <= 1 ) {
							continue; // only one configuration with this key; grand!
						}

						_logger.Error( "Detected conflicting values for config " + configKey + " in " + string.Join( ", ", sourceUrls.ToArray() ) );

						// remove configurations with conflicting keys
						foreach( var config in _retrievedConfigurations ) {
							if( config.ContainsKey( configKey ) ) {
								config.Remove( configKey );
							}
						}
					}

					if( _callback != null ) {
						// Combine the configurations into one large set of (root key -> data object) pairs
						var finalConfiguration = _retrievedConfigurations
							.SelectMany( kvp => kvp ) // select all the key-value pairs in all the configs...
							.ToDictionary( kvp => kvp.Key, kvp => kvp.Value ); // and make a dictionary out of them

						_callback( finalConfiguration );
					}
				}
			}
		}
	}
}
