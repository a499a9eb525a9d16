/*
 * Checks DMUtils against a JSON-parsed profile dictionary, and checks that a UTC time survives
 * conversion to its string form and back.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class DMUtilsTests
{
	[Fact]
	public void ProfileNumbersFromJsonAreRead()
	{
		IDictionary<string, object> profile = (IDictionary<string, object>)MiniJSON.Json.Deserialize("{\"coins\":120,\"lives\":\"\"}");
		Assert.Equal(120, DMUtils.GetIntValueFromDict(profile, "coins", 5));
		// An empty string yields 0 rather than the default; only the absent key "stars" yields 5.
		Assert.Equal(0, DMUtils.GetIntValueFromDict(profile, "lives", 5));
		Assert.Equal(5, DMUtils.GetIntValueFromDict(profile, "stars", 5));
	}

	[Fact]
	public void DatesRoundTripThroughTheirStringForm()
	{
		DateTime when = new DateTime(2014, 3, 9, 17, 5, 42, DateTimeKind.Utc);
		Assert.Equal(when, DMUtils.StringToDateTime(DMUtils.DateTimeToString(when), true));
	}
}
