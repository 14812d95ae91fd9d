// Stand-in for the billing service (Ultimate Mobile UM_InAppPurchaseManager): connects on the next frame and answers unpaid; only TestMarkPurchased, a test's own call, makes a product owned.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_InAppProduct
{
    public string id;
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
}

public class UM_InAppPurchaseManager : SA_Singleton<UM_InAppPurchaseManager>
{
    public static event Action<UM_BillingConnectionResult> OnBillingConnectFinishedAction;
    public static event Action<UM_PurchaseResult> OnPurchaseFlowFinishedAction;

    private bool inited;
    private bool connecting;
    // What the store holds for this player (only a test puts anything there) and what this
    // client has learnt of it (on connection, a successful purchase or a restore).
    private readonly HashSet<string> owned = new HashSet<string>();
    private readonly HashSet<string> purchased = new HashSet<string>();
    private readonly Dictionary<string, UM_InAppProduct> products = new Dictionary<string, UM_InAppProduct>();

    public bool IsInited
    {
        get { return inited; }
    }

    public bool IsPurchasingAvailable
    {
        get { return inited; }
    }

    public void TestMarkPurchased(string productId)
    {
        owned.Add(productId);
    }

    public void Init()
    {
        if (connecting)
        {
            return;
        }
        connecting = true;
        Debug.Log("Billing: connecting");
        ServiceLoop.Later(() =>
        {
            connecting = false;
            inited = true;
            purchased.UnionWith(owned);
            Debug.Log("Billing: connected, owned products: " + List(purchased));
            UM_BillingConnectionResult _result = new UM_BillingConnectionResult { isSuccess = true };
            if (OnBillingConnectFinishedAction != null)
            {
                // Handlers whose target object the engine has destroyed are skipped here, whereas
                // raising the event directly would call them as well.
                foreach (Delegate _h in OnBillingConnectFinishedAction.GetInvocationList())
                {
                    if (ServiceLoop.IsLive(_h))
                    {
                        ((Action<UM_BillingConnectionResult>)_h)(_result);
                    }
                }
            }
        });
    }

    public UM_InAppProduct GetProductById(string id)
    {
        UM_InAppProduct _product;
        if (!products.TryGetValue(id, out _product))
        {
            // Any id gets a product here, made on first request with only its id set; no title,
            // price or other store data is filled in.
            _product = new UM_InAppProduct { id = id };
            products[id] = _product;
        }
        return _product;
    }

    public bool IsProductPurchased(string id)
    {
        return inited && purchased.Contains(id);
    }

    public void Purchase(string id)
    {
        Debug.Log("Billing: purchase of " + id + " started");
        ServiceLoop.Later(() =>
        {
            bool _paid = inited && owned.Contains(id);
            if (_paid)
            {
                purchased.Add(id);
            }
            Debug.Log("Billing: purchase of " + id + (_paid ? " done" : " failed (not paid)"));
            UM_PurchaseResult _result = new UM_PurchaseResult { isSuccess = _paid };
            if (OnPurchaseFlowFinishedAction != null)
            {
                // Handlers whose target object the engine has destroyed are skipped here, whereas
                // raising the event directly would call them as well.
                foreach (Delegate _h in OnPurchaseFlowFinishedAction.GetInvocationList())
                {
                    if (ServiceLoop.IsLive(_h))
                    {
                        ((Action<UM_PurchaseResult>)_h)(_result);
                    }
                }
            }
        });
    }

    // Asks the store again for what the player owns.
    public void RestorePurchases()
    {
        if (!inited)
        {
            Debug.Log("Billing: restore failed, not connected");
            return;
        }
        purchased.UnionWith(owned);
        Debug.Log("Billing: restored, owned products: " + List(purchased));
    }

    private static string List(HashSet<string> _ids)
    {
        return _ids.Count == 0 ? "none" : string.Join(", ", _ids);
    }
}
