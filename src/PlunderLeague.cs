/*
 * Reports launch and engagement events to an HTTP event endpoint as GET query strings. Initialize
 * sets the client_app value that every event carries, so it must run before any report.
 * ReportEvent merges the base parameters with any extras, BuildUrl flattens them into a URL, and
 * TTWebApi only logs success or failure.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///  Implement the Plunder League API as described in their developer docs https://plunderleague.com/plmnode/dev/
/// </summary>
public class PlunderLeague {
	private static readonly string PLUNDERLEAGUE_EVENT_URL = "https://e.meedmobile.com/api/event";
	private static string CLIENT_APP;

	public static void Initialize( string clientApp ) {
		CLIENT_APP = clientApp;
	}

	public static void ReportLaunch() {
		ReportEvent( "launch" );
	}

	public static void ReportEngagement( long score ) {
		var args = new Dictionary<string, string>
		{
			{ "name", "leaderboard_earnings" },
			{ "value01", score.ToString() }
		};
		
		// The score travels as a string in "value01", next to the event name.
		ReportEvent( "engagement", args );
	}

	private static void ReportEvent( string eventType, Dictionary<string, string> args = null ) {
		Dictionary<string,string> queryParams = new Dictionary<string, string> {
			{"type", eventType},
			{"client_app", CLIENT_APP},
			{"ip_address", TTNativeUtils.Instance.GetIpAddress()}
		};
		
		if( args != null ) {
			foreach( var kvp in args ) {
				// The indexer overwrites entries, so an extra with the same key as a base
				// parameter, such as "type", replaces it.
				queryParams[ kvp.Key ] = kvp.Value;
			}
		}
		
		TTWebApi.Get<Response>( BuildUrl( PLUNDERLEAGUE_EVENT_URL, queryParams ), response => {
			Logger.Debug( $"Successfully reported {eventType} to Plunder League" );
		}, () => {
			Logger.Error( $"Failed to report {eventType} to Plunder League" );
		} );
	}

	private static string BuildUrl( string url, Dictionary<string, string> queryParams, bool encodeQueryParams = true ) {
		// If there are query params, and there isn't already a "?" at the end of the
		// base url, append one.
		if( queryParams.Count > 0 && !url.EndsWith( "?" ) ) {
			url += "?";
		}

		// The counter puts "&" only between pairs. For example, {type: launch, client_app: x}
		// gives base + "?type=launch&client_app=x".
		int i = 0;
		foreach( var kvp in queryParams ) {
			url += encodeQueryParams ? WWW.EscapeURL( kvp.Key ) + "=" + WWW.EscapeURL( kvp.Value ) : kvp.Key + "=" + kvp.Value;

			++i;

			if( i < queryParams.Count ) {
				url += "&";
			}
		}

		return url;
	}

	/// <summary>
	/// Empty type used only as the target type for TTWebApi.Get; no fields are read from the reply.
	/// </summary>
	private class Response {}
}
