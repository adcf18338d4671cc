/*
 * Whether the store offers a product now.
 */
public enum ProductStatus
{
	Available,
	Unavailable
}
