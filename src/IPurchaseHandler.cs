// Told by the power-up preview screen when its purchase ends.
public interface IPurchaseHandler
{
	void OnPurchaseFinished(bool isSuccessful);
}
