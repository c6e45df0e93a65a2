/*
 * Shows or hides its own GameObject by a product's purchased flag. With _showIfPurchased true it
 * is visible only once the product is bought; with false, only until it is bought. It finds the
 * product in Start and then follows its purchased-changed event.
 */
using UnityEngine;

public class IapPurchasedOnly : MonoBehaviour
{
    [SerializeField] private string _productId;
    [SerializeField] private bool _showIfPurchased;

    InAppProduct _product;

    // ------------------------------------------------------
    void Start()
    {
        InitProductCallback();
    }
    // ------------------------------------------------------
    void InitProductCallback()
    {
        // product may not be available during awake
        if (_product == null)
        {
            _product = SingletonBehaviour<InAppPurchaseManager>.Instance.FindProduct(_productId);
            if (_product != null)
            {
                _product.sigPurchasedChanged += OnProductPurchased;

                // update display right away
                OnProductPurchased(_product, _product.Purchased);
            }
        }
    }
    // ------------------------------------------------------
    void OnProductPurchased(InAppProduct product, bool purchased) 
    {
        // The subscription stays while the object is inactive, so a later purchase can show it
        // again.
        gameObject.SetActive(_showIfPurchased == purchased);
    }
    // ------------------------------------------------------
}
