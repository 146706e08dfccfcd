/*
 * Checks that every country has a non-empty sprite name and a championship region index that maps
 * back to the same country. The region indices 999 and 0 both resolve to USA.
 */
using Xunit;

public class TTCountryTests
{
	[Fact]
	public void CountriesMapToSpritesAndChampionshipRegionsBothWays()
	{
		Assert.Equal("UK", TTCountry.GetSpriteNameFromCountry(CountryEnum.UnitedKingdom));
		Assert.Equal("UAE", TTCountry.GetSpriteNameFromCountry(CountryEnum.UnitedArabEmirates));
		Assert.Equal(2, TTCountry.GetChampionshipRegionIndex(CountryEnum.UnitedKingdom));
		Assert.Equal(10, TTCountry.GetChampionshipRegionIndex(CountryEnum.UnitedArabEmirates));
		// The round trip covers each enum value, so two countries sharing one index would fail
		// here.
		foreach (CountryEnum country in System.Enum.GetValues(typeof(CountryEnum)))
		{
			Assert.NotEqual(string.Empty, TTCountry.GetSpriteNameFromCountry(country));
			Assert.Equal(country, TTCountry.GetCountryFromRegion(TTCountry.GetChampionshipRegionIndex(country)));
		}
		Assert.Equal(CountryEnum.USA, TTCountry.GetCountryFromRegion(999));
		Assert.Equal(CountryEnum.USA, TTCountry.GetCountryFromRegion(0));
	}
}
