/// <summary>
/// In-app store products; ShopScreen offers the four gem packages.
/// </summary>
public enum EProducts
{
	AdFreeBoosts,
	GemPackage_Small,
	GemPackage_Medium,
	GemPackage_Large,
	GemPackage_XtraLarge,
	WelcomeOffer,
	Invalid
}
