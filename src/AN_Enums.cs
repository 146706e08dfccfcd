/*
 * Declares plain enumerations, grouped by name prefix, with no logic of their own. Members given
 * explicit values can be cast to and from raw integer codes, so those values must stay as written.
 * Members without values are numbered 0, 1, 2 in declaration order, so reordering or inserting one
 * changes every later stored or cast value.
 */
using UnityEngine;


/// <summary>
/// RESULT_OK is -1 and RESULT_CANCELED is 0, the numbers Android uses for activity results, so an
/// integer result code cast to this enum lands on the matching member.
/// </summary>
public enum AdroidActivityResultCodes {
	RESULT_OK       =  -1,
	RESULT_CANCELED =  0,
	RESULT_FIRST_USER =  1,
}



public enum AndroidCameraImageFormat {
	JPG,
	PNG
}


/// <summary>
/// No explicit values: YES is 0 and CLOSED is 5, so inserting a member in the middle renumbers
/// every member after it.
/// </summary>
public enum AndroidDialogResult  {
	YES,
	NO,
	RATED,
	REMIND,
	DECLINED,
	CLOSED
}


public enum FB_RequestActionType {
	Send,
	AskFor,
	Turn,
	Undefined
}

public enum FB_AppRequestState {
	Pending,
	Deleted
}

public enum FB_HttpMethod {
	GET,
	POST,
	DELETE
}


/// <summary>
/// Member names are lowercase, so ToString() on a value yields text such as "large" or "square".
/// </summary>
public enum FB_ProfileImageSize {
	large,
	normal,
	small,
	square
}

/// <summary>
/// Numbering starts at 1, so default(FB_Gender), which is 0, matches no named member;
/// Enum.IsDefined tells such an unset value apart.
/// </summary>
public enum FB_Gender {
	Male = 1,
	Female = 2
}

public enum FB_PermissionStatus {
	Granted,
	Declined
}


public enum GP_QuestState {
	STATE_UPCOMING  = 1,
	STATE_OPEN      = 2,
	STATE_ACCEPTED  = 3,
	STATE_COMPLETED = 4,
	STATE_EXPIRED   = 5,
	STATE_FAILED    = 6
}


public enum GP_InvitationType {
	INVITATION_TYPE_REAL_TIME = 0,
	INVITATION_TYPE_TURN_BASED = 1
}

public enum GP_TBM_MatchStatus {
	MATCH_STATUS_AUTO_MATCHING = 0,
	MATCH_STATUS_ACTIVE = 1,
	MATCH_STATUS_COMPLETE = 2,
	MATCH_STATUS_EXPIRED = 3,
	MATCH_STATUS_CANCELED = 4
}


/// <summary>
/// GP_RTM_MessageType, GP_RTM_PackageType and GK_MatchSendDataMode all number the reliable case 0
/// and the unreliable case 1.
/// </summary>
public enum GP_RTM_MessageType {
	Reliable,
	Unreliable
}

public enum GP_RTM_PackageType {
	RELIABLE,
	UNRELIABLE
}

public enum GP_TBM_ParticipantResult {
	/// <summary>
	/// MATCH_RESULT_UNINITIALIZED is -1 and lies outside the 0 to 5 range of real outcomes, so it
	/// marks a participant whose result was never set.
	/// </summary>
	MATCH_RESULT_UNINITIALIZED = -1,
	/** Flag for match result indicating victory. */
	MATCH_RESULT_WIN = 0,
	/** Flag for match result indicating loss. */
	MATCH_RESULT_LOSS = 1,
	/** Flag for match result indicating a tie. */
	MATCH_RESULT_TIE = 2,
	/** Flag for match result indicating that no result is available for this participant. */
	MATCH_RESULT_NONE = 3,
	/** Flag for match result indicating disconnection. */
	MATCH_RESULT_DISCONNECT = 4,
	/** Flag for match result indicating that participants disagreed on the outcome. */
	MATCH_RESULT_DISAGREED = 5,
};

public enum GP_RTM_ParticipantStatus {
	STATUS_NOT_INVITED_YET = 0,
	STATUS_INVITED = 1,
	STATUS_JOINED = 2,
	STATUS_DECLINED = 3,
	STATUS_LEFT = 4,
	STATUS_FINISHED = 5,
	STATUS_UNRESPONSIVE = 6
}


/// <summary>
/// Codes are not contiguous: general codes run 0 to 7, then jump to 14 and 15, and write codes
/// start at 2000, so a range check such as value &lt;= 7 misses the interrupted and timeout cases.
/// </summary>
public enum GP_AppStateStatusCodes {
	/** All went well with this operation */
	STATUS_OK = 0,
	/* Developer errors, file a bug report (https://developers.google.com/games/services/help) */
	STATUS_INTERNAL_ERROR = 1,
	/* GMSCore/AppState server has issued authorization errors */
	STATUS_CLIENT_RECONNECT_REQUIRED = 2,
	/* Network error, again retry */
	STATUS_NETWORK_ERROR_STALE_DATA = 3,
	/* Network error, retry. This error happens if network is not accessible */
	STATUS_NETWORK_ERROR_NO_DATA = 4,
	/* Network error, retry */
	STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5,
	/* Network error, retry */
	STATUS_NETWORK_ERROR_OPERATION_FAILED = 6,
	/* Request with invalid/incorrect arguments/arguments */
	STATUS_DEVELOPER_ERROR = 7,
	
	/* Operation was interrupted */
	STATUS_INTERRUPTED = 14,
	/* operation time out */
	STATUS_TIMEOUT = 15,
	
	//Write status codes
	
	/* Data version for the update call is stale */
	STATUS_WRITE_OUT_OF_DATE_VERSION = 2000,
	/* The size of the state exceeded its limit */
	STATUS_WRITE_SIZE_EXCEEDED = 2001,
	/* The specified key is not found */
	STATUS_STATE_KEY_NOT_FOUND = 2002,
	/* The key has reached its quota */
	STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003	
}


/// <summary>
/// The first three members repeat the Android activity result numbers (-1, 0, 1); the game-specific
/// results run consecutively from 10001 to 10008.
/// </summary>
public enum GP_GamesActivityResultCodes {           
	RESULT_OK =  -1,
	RESULT_CANCELED = 0,
	RESULT_FIRST_USER = 1,
	RESULT_RECONNECT_REQUIRED = 10001,
	RESULT_SIGN_IN_FAILED = 10002,
	RESULT_LICENSE_FAILED = 10003,
	RESULT_APP_MISCONFIGURED = 10004,
	RESULT_LEFT_ROOM = 10005,
	RESULT_NETWORK_FAILURE = 10006,
	RESULT_SEND_REQUEST_FAILED = 10007,
	RESULT_INVALID_ROOM = 10008,
}

public enum GP_TBM_MatchTurnStatus {
	MATCH_TURN_STATUS_INVITED = 0,
	MATCH_TURN_STATUS_MY_TURN = 1,
	MATCH_TURN_STATUS_THEIR_TURN = 2,
	MATCH_TURN_STATUS_COMPLETE = 3
}

/// <summary>
/// ROOM_VARIANT_DEFAULT is -1 and shares this enum with the room status values 0 to 3.
/// </summary>
public enum GP_RTM_RoomStatus {
	ROOM_VARIANT_DEFAULT = -1,
	ROOM_STATUS_INVITING = 0,
	ROOM_STATUS_AUTO_MATCHING = 1,
	ROOM_STATUS_CONNECTING = 2,
	ROOM_STATUS_ACTIVE = 3,
}


public enum GP_TBM_MatchesSortOrder {
	SORT_ORDER_MOST_RECENT_FIRST = 0,
	SORT_ORDER_SOCIAL_AGGREGATION = 1,
}


public enum GP_QuestSortOrder {
	SORT_ORDER_RECENTLY_UPDATED_FIRST = 0,
	SORT_ORDER_ENDING_SOON_FIRST = 1,
}


/// <summary>
/// Members are declared from largest to smallest value; ALL_TIME is 2 and TODAY is 0, so the
/// default value of this enum is TODAY, not the first member listed.
/// </summary>
public enum GPBoardTimeSpan {
	ALL_TIME = 2,
	WEEK = 1,
	TODAY = 0,
    
}

/// <summary>
/// GLOBAL is 0 and FRIENDS is 1 here, the reverse of GK_CollectionType, so converting between the
/// two by integer cast swaps them; mapping by member name keeps the meaning.
/// </summary>
public enum GPCollectionType {
	GLOBAL = 0,
	FRIENDS = 1,
}

public enum GPAchievementState {
	STATE_UNLOCKED = 0,
	STATE_REVEALED = 1,
	STATE_HIDDEN = 2
}
public enum GPAchievementType {
	TYPE_STANDARD = 0,
	TYPE_INCREMENTAL = 1
}
/// <summary>
/// Values are not sequential and SERVICE_UPDATING (18) is listed out of numeric order, so nothing
/// may assume these members form a 0-based run.
/// </summary>
public enum GP_PlayServicesStatus {
   SUCCESS                           = 0,
   SERVICE_MISSING                   = 1,
   SERVICE_UPDATING                  = 18,
   SERVICE_VERSION_UPDATE_REQUIRED   = 2,
   SERVICE_DISABLED                  = 3,
   SERVICE_INVALID                   = 9
}

public enum GoogleGender {
	Unknown,
	Male,
	Female
}

public enum GPConnectionState {
	STATE_UNCONFIGURED,
	STATE_DISCONNECTED,
	STATE_CONNECTING,
	STATE_CONNECTED
}

public enum GPLogLevel {
	VERBOSE,
	INFO,
	WARNING,
	ERROR
}


public enum GoogleAnalyticsHitType {
	PAGEVIEW,
	APPVIEW,
	EVENT,
	TRANSACTION,
	ITEM,
	SOCIAL,
	EXCEPTION,
	TIMING,
	SCREENVIEW
}

/// <summary>
/// Granted is 0 and denied is -1, the numbers Android's permission check returns.
/// </summary>
public enum AN_PermissionState {
	PERMISSION_GRANTED = 0,
	PERMISSION_DENIED = -1
}

public enum AN_LicenseErrorCode {
	ERROR_NONE = 0,
	ERROR_RETRY = 1,
	ERROR_CHECK_IN_PROGRESS = 2,
	ERROR_INVALID_PACKAGE_NAME = 3,
	ERROR_INVALID_PUBLIC_KEY = 4,
	ERROR_MISSING_PERMISSION = 5,
	ERROR_NON_MATCHING_UID = 6,
	ERROR_NOT_MARKET_MANAGED = 7,
	ERROR_UNKNOWN = 8
}

public enum AN_LicenseStatusCode {
	RESULT_ALLOW = 0,//licensed
	RESULT_DONTALLOW = 1,//not licensed
	RESULT_ERROR = 2
}

public enum GPGameRequestType {
	TYPE_GIFT = 1,
	TYPE_WISH = 2
}

public enum AN_ExternalStorageType {
	Music,
	Podcasts,
	Ringtones,
	Alarms,
	Notifications,
	Pictures,
	Movies,
	Download,
	DCIM,
	Documents
}


/// <summary>
/// Yes is 0 and No is 1, so a field of this type left unassigned reads as Yes.
/// </summary>
public enum AN_Bool {
	Yes,
	No
}

public enum AN_CameraCaptureType {
	Thumbnail,
	FullSizePhoto
}

public enum AN_PlusBtnAnnotation {
	ANNOTATION_NONE = 0,
	ANNOTATION_BUBBLE = 1,
	ANNOTATION_INLINE = 2
}

public enum AN_PlusBtnSize {
	SIZE_SMALL = 0,
	SIZE_MEDIUM = 1,
	SIZE_TALL = 2,
	SIZE_STANDARD = 3
}

public enum AN_InAppType {
	Consumable,
	NonConsumable,
	Subscription 
}

/// <summary>
/// Sizes start at 1; 0 is not a named member.
/// </summary>
public enum GADBannerSize {
	BANNER = 1,
    SMART_BANNER = 2,
    FULL_BANNER = 3,
    LEADERBOARD = 4,
    MEDIUM_RECTANGLE = 5
}

public enum GADInAppResolution {
	RESOLUTION_SUCCESS,
	RESOLUTION_FAILURE,
	RESOLUTION_INVALID_PRODUCT,
	RESOLUTION_CANCELLED
}


/// <summary>
/// FRIENDS is 0 and GLOBAL is 1, the reverse of GPCollectionType.
/// </summary>
public enum GK_CollectionType {
	GLOBAL = 1,
	FRIENDS = 0
}


public enum GK_MatchSendDataMode {
	RELIABLE,
	UNRELIABLE
}

/// <summary>
/// Same numbers as GPBoardTimeSpan (TODAY 0, WEEK 1, ALL_TIME 2), so an integer cast between the
/// two keeps the meaning.
/// </summary>
public enum GK_TimeSpan {
	ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
}

public enum GK_MatchType {
	TurnBased,
    RealTime
}

public enum GK_TurnBasedMatchStatus {
	Unknown, 
    Open,
    Ended,
    Matching
}


public enum GK_TurnBasedParticipantStatus {
	Unknown,
    Invited,
    Declined,
    Matching,
    Active,
    Done
}

public enum GK_InviteRecipientResponse {
	Accepted, 
    Declined, 
    Failed, 
    Incompatible, 
    UnableToConnect, 
    NoAnswer
}

public enum GK_PlayerConnectionState {
	Unknown,
    Connected,
    Disconnected
}

public enum GK_PhotoSize {
	GKPhotoSizeSmall,
    GKPhotoSizeNormal
}


public enum AN_SoomlaSocialProvider {
	FACEBOOK = 1,
    TWITTER = 2,
    GOOGLE = 3,
    INSTAGRAM = 4,
}

public enum AN_SoomlaEventType {
	SOOMLA_EVENT_STARTED = 1,
    SOOMLA_EVENT_FINISHED = 2,
    SOOMLA_EVENT_CNACELED = 3,
    SOOMLA_EVENT_FAILED = 4,
}

/// <summary>
/// Only Google has an explicit value; OneSignal and Parse follow as 1 and 2.
/// </summary>
public enum AN_PushNotificationService {
	Google = 0,
	OneSignal,
	Parse
}
