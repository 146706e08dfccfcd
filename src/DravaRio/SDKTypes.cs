global using AndroidPermissionStatusResponse = DravaRio.AndroidPermissionStatus;
global using NativeAndroidPermissionStatus = DravaRio.AndroidPermissionStatus;
using System;
using UnityEngine.Purchasing;

namespace DravaRio {
	/// <summary>A native dialog: title, message and one or two button labels.</summary>
	[Serializable]
	public class DialogConfig {
		public string title;
		public string message;
		public string positiveButton;
		public string negativeButton;

		public DialogConfig(string title, string message, string positiveButton, string negativeButton = null) {
			this.title = title;
			this.message = message;
			this.positiveButton = positiveButton;
			this.negativeButton = negativeButton;
		}
	}

	/// <summary>An amount of one of the game's currencies or items.</summary>
	[Serializable]
	public class EconomyWrapper {
		public string currency;
		public int amount;
	}

	public class AdsError {
		public readonly int Code;
		public readonly string Description;

		public AdsError(int code, string description) {
			Code = code;
			Description = description;
		}
	}

	public class AdsPlacement {
		public readonly string PlacementName;
		public readonly string RewardName;
		public readonly int RewardAmount;

		public AdsPlacement(string placementName, string rewardName, int rewardAmount) {
			PlacementName = placementName;
			RewardName = rewardName;
			RewardAmount = rewardAmount;
		}
	}

	/// <summary>A store product: the game's name for it and its id in each store.</summary>
	public class CrossPlatformProduct {
		public readonly string ReferenceName;
		public readonly string IosId;
		public readonly string AndroidId;
		public readonly ProductType Type;

		public CrossPlatformProduct(string referenceName, string iosId, string androidId, ProductType type) {
			ReferenceName = referenceName;
			IosId = iosId;
			AndroidId = androidId;
			Type = type;
		}
	}

	/// <summary>The customer-support session. This build ships without a support desk.</summary>
	public class CustomerSupportManager { }

	/// <summary>Android's answer to a permission check.</summary>
	public enum AndroidPermissionStatus { Denied = -1, Granted = 0, PERMISSION_DENIED = Denied }

	[Serializable]
	public class AndroidPermissionRequestResult {
		public string Permission;
		public AndroidPermissionStatus Status;
		public bool NeverAskAgain;
	}
}
