using System;
using Store;

/// <summary>
/// Buys and restores products through the app store.
/// </summary>
public static class IAPManager {
	public enum TransactionState { Purchased, Failed }

	public static void OnPurchaseProduct(string productId, Action<TransactionState> onResult) {
		AppStore.Purchase(productId, paid => onResult(paid ? TransactionState.Purchased : TransactionState.Failed));
	}

	/// <summary>
	/// Reports Purchased when the store gives back any product the player owns.
	/// </summary>
	public static void OnRestoreIAP(Action<TransactionState> onResult) {
		AppStore.Restore(products => onResult(products.Length > 0 ? TransactionState.Purchased : TransactionState.Failed));
	}
}
