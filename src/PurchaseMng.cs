/*
 * Wraps BillingStore for in-app purchases. GetProductList reports store products and purchases
 * that are not yet consumed, RequestPurchase buys one product tagged with a server transaction ID,
 * and FinalizePurchase consumes a purchase by the token in its receipt. Each method calls
 * BillingStore synchronously and answers through its callback before returning. isExistDeferred is
 * state shared between them and is set whenever a pending purchase is seen.
 */
using System.Collections.Generic;
using UnityEngine;
using GooglePlayBilling;

/// <summary>
/// 課金管理。ストア（GooglePlayBilling）に商品情報・未完了の購入を問い合わせ、購入を依頼し、
/// サーバーへのDeposit後に購入を完了（消費）させる。コールバックはストアの応答を受けて呼ぶ。
/// </summary>
public class PurchaseMng : SingletonMonoBehaviour<PurchaseMng>
{
	// ストア側の商品情報
	public struct ProductInfoStruct
	{
		public string productId;
		public string price;			// ストアの価格（数字のみ）。無ければnull
	}

	// ストアの購入情報（レシート）
	public struct PurchaseInfoStruct
	{
		public string productId;
		public long reserveId;			// 購入依頼時に渡したサーバー取引ID
		public string reciept;			// 購入データ(JSON)
		public string dataSignature;	// 購入データの署名
	}

	public delegate void cbProductList(ProductInfoStruct[] productInfoList, PurchaseInfoStruct[] unfinished, string errorMsg);
	public delegate void cbPurchase(PurchaseInfoStruct purchaseInfo, string errorMsg);
	public delegate void cbFinalize(bool stat, string errorMsg);

	// 承認待ち（ファミリー共有等で保護者の承認待ち）の購入を表すエラー文字列
	public readonly string STATE_STRING_DEFFERED = "STATE_DEFERRED";

	// 承認待ちの購入が存在するか（GetProductListで更新）
	public bool isExistDeferred = false;

	/// <summary>
	/// Set only around the BillingStore.Buy call, so a RequestPurchase that arrives during that
	/// call is refused with PURCHASE_IN_PROGRESS.
	/// </summary>
	bool isPurchasing = false;

	// 購入可能か
	public bool IsEnablePurchase()
	{
		return BillingStore.IsBillingSupported;
	}

	// 商品情報と未完了の購入を取得
	public void GetProductList(string[] productIdList, cbProductList cb)
	{
		List<ProductInfoStruct> products = new List<ProductInfoStruct>();
		foreach(Product product in BillingStore.QueryProducts(productIdList))
		{
			ProductInfoStruct info = new ProductInfoStruct();
			info.productId = product.productId;
			info.price = product.price;
			products.Add(info);
		}
		List<PurchaseInfoStruct> unfinished = new List<PurchaseInfoStruct>();
		// Reset first so the flag reflects only this query; a pending purchase found in the loop
		// sets it again.
		isExistDeferred = false;
		foreach(Purchase purchase in BillingStore.QueryPurchases())
		{
			if(purchase.purchaseState == PurchaseState.Pending)
			{	// 承認待ちはまだ完了できない
				isExistDeferred = true;
				continue;
			}
			// Purchases in any other state are returned as unfinished, for the caller to deposit
			// and then finalize.
			unfinished.Add(ToPurchaseInfo(purchase));
		}
		if(cb != null)
		{
			cb(products.ToArray(), unfinished.ToArray(), null);
		}
	}

	// 購入依頼。reserveIdはサーバー取引ID（購入データに残る）
	public void RequestPurchase(string productId, cbPurchase cb, string reserveId)
	{
		PurchaseInfoStruct info = new PurchaseInfoStruct();
		if(isPurchasing)
		{
			if(cb != null)
			{
				// info is still the default struct here, so productId and reciept are null and
				// reserveId is 0.
				cb(info, "PURCHASE_IN_PROGRESS");
			}
			return;
		}
		isPurchasing = true;
		Purchase purchase;
		string error = BillingStore.Buy(productId, reserveId, out purchase);
		isPurchasing = false;
		// A pending result becomes STATE_STRING_DEFFERED with an empty info; any other non-null
		// error is passed through unchanged, also with an empty info.
		if(error == BillingStore.ERROR_PENDING)
		{
			isExistDeferred = true;
			error = STATE_STRING_DEFFERED;
		}else if(error == null)
		{
			info = ToPurchaseInfo(purchase);
		}
		if(cb != null)
		{
			cb(info, error);
		}
	}

	// 購入を完了させる（ストア側で消費）
	public void FinalizePurchase(PurchaseInfoStruct info, cbFinalize cb)
	{
		string token = null;
		if(!string.IsNullOrEmpty(info.reciept))
		{
			Dictionary<string, object> json = MiniJSON.Json.Deserialize(info.reciept) as Dictionary<string, object>;
			if(json != null && json.ContainsKey("purchaseToken"))
			{
				token = json["purchaseToken"] as string;
			}
		}
		// Consume runs only when a purchaseToken string was found; an empty receipt, or one
		// without that key, gives false and ERROR_ITEM_NOT_OWNED.
		bool stat = (token != null) && BillingStore.Consume(token);
		if(cb != null)
		{
			cb(stat, stat ? null : BillingStore.ERROR_ITEM_NOT_OWNED);
		}
	}

	PurchaseInfoStruct ToPurchaseInfo(Purchase purchase)
	{
		PurchaseInfoStruct info = new PurchaseInfoStruct();
		info.productId = purchase.productId;
		long reserveId = 0;
		// developerPayload carries the reserveId string given to Buy; if it is absent or not a
		// number, reserveId stays 0.
		long.TryParse(purchase.developerPayload, out reserveId);
		info.reserveId = reserveId;
		info.reciept = purchase.originalJson;
		info.dataSignature = purchase.signature;
		return info;
	}
}
