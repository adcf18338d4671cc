/*
 * How a store answered a purchase.
 */
public enum PurchaseResponse
{
	Successful,
	Error
}
