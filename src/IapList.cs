/*
 * Fills a UI list with one item per in-app product, rebuilding it on enable and again when the app
 * signals main-ready. When the whitelist has entries, it alone decides which products appear and
 * in what order. Otherwise every manager product appears in manager order. The blacklist removes
 * products in both cases.
 */
using System.Collections.Generic;
using UnityEngine;

public class IapList : BaseList<IapListItem>
{
    [SerializeField] private List<string> _whitelist = new List<string>();
    [SerializeField] private List<string> _blacklist = new List<string>();

    // ------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        AppManager.sigAppMainReady += () =>
        {
            RefreshList();
        };
    }
    // ------------------------------------------------------
    private void OnEnable()
    {
        RefreshList();
    }
    // ------------------------------------------------------
    public override void RefreshList()
    {
        // These early returns come before Clear, so existing items stay when content or the
        // manager is missing.
        if(_listContent == null)
        {
            return;
        }

        if(SingletonBehaviour<InAppPurchaseManager>.Instance == null)
        {
            return;
        }
        Clear();

        if(_whitelist.Count > 0)
        {
            for(int whitelistIndex = 0; whitelistIndex < _whitelist.Count; whitelistIndex++)
            {
                // An unknown whitelist id logs an error and is skipped, so the rest of the list
                // still builds.
                var product = SingletonBehaviour<InAppPurchaseManager>.Instance.FindProduct(_whitelist[whitelistIndex]);
                
                if (product == null)
                {
                    Debug.LogError("IapList - could not find product " + _whitelist[whitelistIndex]);
                    continue;
                }

                // check blacklist
                if(_blacklist.Contains(product.Id))
                {
                    continue;
                }

                var item = SpawnItem();
                item.SetProduct(product);
            }
        }
        else
        {
            // With an empty whitelist, products follow the manager's order, which is the CSV row
            // order.
            var products = SingletonBehaviour<InAppPurchaseManager>.Instance.Products;

            for (int i = 0; i < products.Count; i++)
            {
                var product = products[i];
                // check blacklist
                if(_blacklist.Contains(product.Id))
                {
                    continue;
                }

                var item = SpawnItem();
                item.SetProduct(product);
            }
        }
    }
    // ------------------------------------------------------
}
