/*
 * Simulates a store inside the editor, where isSupported is true, answering through callbacks
 * after waits of one or two seconds. When fakeNetworkErrors is set, product checks report
 * unavailable and refreshes report failure. Restore lists each database product whose PlayerPrefs
 * ownership key exists. CreateSystem attaches this component to the database's GameObject and
 * registers it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Purchase System/Dummy Purchase System")]
public class DummyPurchaseSystem : PurchaseSystemBase
{
    /// <summary>
    /// Read on every call, so toggling it at runtime affects the next request.
    /// </summary>
    public bool  fakeNetworkErrors;

    public override bool isSupported
    {
        get { return Application.isEditor; }
    }

    public override void Initialise()
    {
        DebugUtils.Log("Dummy purchase system initialised");
    }
    public static void CreateSystem()
    {
        // Skips creation when a system is already registered, and requires the database because
        // the component is added to its GameObject.
        if (!PurchaseSystem.hasInstance && PurchaseDatabase.hasInstance)
        {
            var ps = PurchaseDatabase.instance.gameObject.AddComponent<DummyPurchaseSystem>();
            PurchaseSystem.RegisterSystem(ps);
        }
    }
    public override bool IsProductAvailable(string id)
    {
        if (fakeNetworkErrors) return false;
        return base.IsProductAvailable(id);
    }
    public override void RefreshProducts(Action<bool> responseDelegate)
    {
        StartCoroutine(RefreshProductsRoutine(responseDelegate));     
    }
    private IEnumerator RefreshProductsRoutine(Action<bool> responseDelegate)
    {
        yield return CoroutineUtils.WaitForRealSeconds(2);
        // Read after the wait, so toggling fakeNetworkErrors during the two seconds changes the
        // result.
        responseDelegate(!fakeNetworkErrors);
    }
    public override ProductStatus GetProductStatus(string id)
    {
        if (fakeNetworkErrors) return ProductStatus.Unavailable;
        return base.GetProductStatus(id);
    }

    public override void RestoreTransactions(Action<bool, List<PurchaseDatabase.Product>> response)
    {
        var tempList = new List<PurchaseDatabase.Product>();
        foreach (var p in PurchaseDatabase.instance.products.Values)
        {
            // Only the key's existence marks ownership; its stored value is ignored.
            if (PlayerPrefs.HasKey("DummyPurchaseSystem-NonConsumable-" + p.id)) tempList.Add(p);
        }
        // Restore finishes at once and always reports success.
        if (response != null) response(true, tempList);
    }

    protected override IEnumerator PurchaseProductRoutine(string id, int quantity, Action<string, PurchaseResponse> responseDelegate)
    {
        // An unknown id skips the wait and reports Error immediately.
        PurchaseResponse response = PurchaseResponse.Error;
        if (PurchaseDatabase.instance.products.ContainsKey(id))
        {
            yield return CoroutineUtils.WaitForRealSeconds(1);
            var productInfo = PurchaseDatabase.instance.products[id];

            // An already-owned non-consumable reports Successful and ends the routine early.
            if (productInfo.type == PurchaseDatabase.Product.Type.NonConsumable && PlayerPrefs.HasKey("DummyPurchaseSystem-NonConsumable-" + productInfo.id))
            {
                responseDelegate(id, PurchaseResponse.Successful);
                yield break;
            }
            response = PurchaseResponse.Successful;
            if (productInfo.type == PurchaseDatabase.Product.Type.NonConsumable) PlayerPrefs.SetInt("DummyPurchaseSystem-NonConsumable-" + productInfo.id, 1);
        }
        responseDelegate(id, response);
    }
}
