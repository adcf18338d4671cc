/*
 * The buy-now screen: offers the full game through the registered store and buys it when Buy is
 * pressed. Where no store is registered, or it does not offer the full game, the screen says the
 * store is not available and the game stays locked.
 */
using UnityEngine;

public class BuyNowController : MonoBehaviour
{
	[SerializeField]
	private SpriteText _storeText;

	bool storeOffersFullGame
	{
		get { return PurchaseSystem.hasInstance && PurchaseSystem.instance.IsProductAvailable(PurchaseDatabase.fullGameProduct); }
	}

	void OnMenuShown()
	{
		_storeText.Text = storeOffersFullGame ? PurchaseSystem.instance.GetProductDescription(PurchaseDatabase.fullGameProduct) + ": " + PurchaseSystem.instance.GetProductFormattedPrice(PurchaseDatabase.fullGameProduct) : "The store is not available.";
	}

	void BuyPressed()
	{
		if (!storeOffersFullGame)
		{
			_storeText.Text = "The store is not available.";
			return;
		}
		PurchaseSystem.instance.PurchaseProduct(PurchaseDatabase.fullGameProduct, 1, (id, response) =>
			_storeText.Text = response == PurchaseResponse.Successful ? "The full game is unlocked." : "The purchase failed.");
	}
}
