/*
 * Abstract base for a platform purchase component that answers product queries from the
 * PurchaseDatabase singleton's product dictionary, keyed by product id. Subclasses supply
 * isSupported and Initialise, which PurchaseSystem.RegisterSystem checks and calls after loading
 * products, and they also supply the purchase routine and transaction restore. PurchaseProduct
 * starts the subclass routine as a coroutine on this MonoBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class PurchaseSystemBase : MonoBehaviour
{
    public abstract bool isSupported { get; }
    public string errorMessage { get; protected set; }

    private void Start ()
    {
        // Until Start runs, errorMessage is null.
        errorMessage = "Unknown error";
    }

    public abstract void Initialise();

    public virtual ProductStatus GetProductStatus(string id)
    {
        // These lookups need PurchaseDatabase.instance to be set, and an unknown id gives
        // Unavailable or null rather than throwing.
        if (PurchaseDatabase.instance.products.ContainsKey(id))
        {
            return ProductStatus.Available;
        }

        return ProductStatus.Unavailable;
    }

    public virtual bool IsProductAvailable(string id)
    {
        return PurchaseDatabase.instance.products.ContainsKey(id);
    }

    public virtual string GetProductDescription(string id)
    {
        if (PurchaseDatabase.instance.products.ContainsKey(id))
        {
            return PurchaseDatabase.instance.products[id].description;
        }

        return null;
    }

    public virtual string GetProductFormattedPrice(string id)
    {
        if (PurchaseDatabase.instance.products.ContainsKey(id))
        {
            // The stored price string gets a dollar sign in front, so "0.99" becomes "$0.99".
            return "$" + PurchaseDatabase.instance.products[id].price;
        }

        return null;
    }

    public virtual string GetProductPrice(string id)
    {
        if (PurchaseDatabase.instance.products.ContainsKey(id))
        {
            return PurchaseDatabase.instance.products[id].price;
        }

        return null;
    }

    public virtual void RefreshProducts(System.Action<bool> responseDelegate)
    {
        // By default the delegate is called at once with success, before this method returns.
        responseDelegate(true);
    }

    public Coroutine PurchaseProduct(string id, int quantity, System.Action<string, PurchaseResponse> responseDelegate)
    {
        return StartCoroutine(PurchaseProductRoutine(id, quantity, responseDelegate));
    }

    protected abstract IEnumerator PurchaseProductRoutine(string id, int quantity, System.Action<string, PurchaseResponse> responseDelegate);

    public abstract void RestoreTransactions(System.Action<bool, List<PurchaseDatabase.Product>> response);
}
