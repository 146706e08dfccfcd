/// <summary>What a store item is for, beyond its category: the energy refill, the offers shown full screen.</summary>
public enum TTStoreItemTag {
	energy,
	interstitial
}
