/*
 * A button click handler that opens the purchase confirmation for its configured product id, and
 * does nothing if no purchase manager exists.
 */
using UnityEngine;

public class AskPurchaseIap : OnClickHandler
{
	[SerializeField] private string _productId;

	protected override void OnClick()
	{
		if(SingletonBehaviour<InAppPurchaseManager>.Instance != null)
		{
			SingletonBehaviour<InAppPurchaseManager>.Instance.AskPurchase(_productId);
		}
	}
}
