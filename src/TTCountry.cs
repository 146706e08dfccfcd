/*
 * Maps country enum values to sprite name strings and to championship region numbers 1 to 10, and
 * maps those numbers back to countries.
 */
using UnityEngine;

// Country enum helpers for sprite names and championship regions
static public class TTCountry
{
	/// <summary>
	/// Countries outside the ten listed get string.Empty instead of a sprite name.
	/// </summary>
	public static string GetSpriteNameFromCountry (CountryEnum country)
	{
		string countryString = string.Empty;
		
		switch(country) {
		case CountryEnum.UnitedKingdom:
			countryString = "UK";
			break;
		case CountryEnum.Ireland:
			countryString = "Ireland";
			break;
		case CountryEnum.France:
			countryString = "France";
			break;
		case CountryEnum.HongKong:
			countryString = "HongKong";
			break;
		case CountryEnum.Japan:
			countryString = "Japan";
			break;
		case CountryEnum.Canada:
			countryString = "Canada";
			break;
		case CountryEnum.Australia:
			countryString = "Australia";
			break;
		case CountryEnum.USA:
			countryString = "USA";
			break;
		case CountryEnum.UnitedArabEmirates:
			countryString = "UAE";
			break;
		case CountryEnum.Germany:
			countryString = "Germany";
			break;
		default:
			break;
		}
		
		return countryString;
	}
	
	
	/// <summary>
	/// Region numbers run from 1 to 10 in the order below; any other country gets 999.
	/// </summary>
	public static int GetChampionshipRegionIndex(CountryEnum country) {
		int regionIndex = 999;
		switch(country) {
		case CountryEnum.USA:
			regionIndex = 1;
			break;
		case CountryEnum.UnitedKingdom:
			regionIndex = 2;
			break;
		case CountryEnum.Ireland:
			regionIndex = 3;
			break;
		case CountryEnum.France:
			regionIndex = 4;
			break;
		case CountryEnum.HongKong:
			regionIndex = 5;
			break;
		case CountryEnum.Japan:
			regionIndex = 6;
			break;
		case CountryEnum.Canada:
			regionIndex = 7;
			break;
		case CountryEnum.Australia:
			regionIndex = 8;
			break;
		case CountryEnum.Germany:
			regionIndex = 9;
			break;
		case CountryEnum.UnitedArabEmirates:
			regionIndex = 10;
			break;
		default:
			break;
		}
		return regionIndex;
	}
	
	/// <summary>
	/// Inverse of GetChampionshipRegionIndex for 1 to 10, so Germany gives 9 and 9 gives Germany
	/// back; any other number, including 999, yields USA.
	/// </summary>
	public static CountryEnum GetCountryFromRegion(int Idx) {
		CountryEnum country = CountryEnum.USA; 
		switch (Idx) {
		case 1:
			country = CountryEnum.USA;
			break;
		case 2:
			country = CountryEnum.UnitedKingdom;
			break;
		case 3:
			country = CountryEnum.Ireland;
			break;
		case 4:
			country = CountryEnum.France;
			break;
		case 5:
			country = CountryEnum.HongKong;
			break;
		case 6:
			country = CountryEnum.Japan;
			break;
		case 7:
			country = CountryEnum.Canada;
			break;
		case 8:
			country = CountryEnum.Australia;
			break;
		case 9:
			country = CountryEnum.Germany;
			break;
		case 10:
			country = CountryEnum.UnitedArabEmirates;
			break;
		default:
			break;
		}
		return country;
	}
}
