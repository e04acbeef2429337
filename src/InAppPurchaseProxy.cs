using App.Controllers;
using Unity.Components.Events;
using UnityEngine;

/// <summary>
/// Goes between the game and the store (UnityIAP): buys the destinies pack and hands every bought
/// or restored pack to Logic.AddPack. PurchaseEnded carries 1 when the pack was bought, 0 when the
/// purchase failed and -1 when the store could not take it.
/// </summary>
public class InAppPurchaseProxy : MonoBehaviour
{
	public const string PACK_SKU = "destinies0";

	public static InAppPurchaseProxy Instance { get; private set; }

	public WeakEvent PurchaseStarted = new WeakEvent();
	public WeakEvent<int> PurchaseEnded = new WeakEvent<int>();

	private IIAP _iap;
	private bool _purchasing;

	void Awake()
	{
		Instance = this;
		_iap = gameObject.AddComponent<UnityIAP>();
		_iap.Init(this);
	}

	public void BuyPack()
	{
		_purchasing = true;
		PurchaseStarted.Invoke();
		_iap.Buy(PACK_SKU);
	}

	public void Restore()
	{
		_iap.Restore();
	}

	/// <summary>
	/// Also called for packs the store restores on start, which end no purchase.
	/// </summary>
	public void OnPurchaseOk(string sku)
	{
		Logic.AddPack(sku);
		EndPurchase(1);
	}

	public void OnPurchaseFailed(string sku)
	{
		EndPurchase(0);
	}

	public void OnPurchaseNotPossible(string sku)
	{
		EndPurchase(-1);
	}

	private void EndPurchase(int result)
	{
		if (!_purchasing)
			return;
		_purchasing = false;
		PurchaseEnded.Invoke(result);
	}
}
