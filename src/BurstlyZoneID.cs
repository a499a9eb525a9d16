// Names are the ad placement names; values index the ad managers' zone ID arrays.
public enum BurstlyZoneID
{
	icon_banner,
	pregame_interstitial,
	postgame_interstitial
}
