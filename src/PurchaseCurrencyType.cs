/// <summary>
/// Currency kinds a purchase can use; real money is the only one.
/// </summary>
public enum PurchaseCurrencyType
{
	RealMoney
}
