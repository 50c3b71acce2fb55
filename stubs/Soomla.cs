// Stand-in for the Soomla store (billing, namespace Soomla.Store): the catalogue comes from the IStoreAssets given to
// SoomlaStore.Initialize; a market purchase never gets paid (started, then cancelled); restoring restores nothing;
// only StoreInventory.GiveItem (a test's own call) gives an item. Balances start at 0.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualGood[] GetGoods();
		VirtualCategory[] GetCategories();
	}

	public abstract class VirtualItem
	{
		public string Name;
		public string Description;
		public string ItemId;

		protected VirtualItem(string name, string description, string itemId)
		{
			Name = name;
			Description = description;
			ItemId = itemId;
		}
	}

	public abstract class PurchaseType
	{
	}

	public class MarketItem
	{
		public string ProductId;
		public double Price;
		// Empty: the market never sends its localised prices here.
		public string MarketPriceAndCurrency = "";

		public MarketItem(string productId, double price)
		{
			ProductId = productId;
			Price = price;
		}
	}

	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;

		public PurchaseWithMarket(string productId, double price)
		{
			MarketItem = new MarketItem(productId, price);
		}
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseType PurchaseType;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId)
		{
			PurchaseType = purchaseType;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	// Bought again and again, adding to its balance.
	public class SingleUseVG : VirtualGood
	{
		public SingleUseVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	// Owned once: its balance is at most 1.
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId)
		{
		}
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public VirtualCurrencyPack(string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	public class VirtualCategory
	{
		public string Name;
		public List<string> GoodItemIds;

		public VirtualCategory(string name, List<string> goodItemIds)
		{
			Name = name;
			GoodItemIds = goodItemIds;
		}
	}

	public static class StoreEvents
	{
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
		public static Action<PurchasableVirtualItem, string> OnItemPurchased;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static Action<PurchasableVirtualItem> OnMarketRefund;
		public static Action OnMarketItemsRefreshStarted;
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
		public static Action OnRestoreTransactionsStarted;
		public static Action<bool> OnRestoreTransactionsFinished;
		public static Action<string> OnUnexpectedErrorInStore;

		static StoreEvents()
		{
			Engine.OnReset += () => {
				OnGoodBalanceChanged = null;
				OnItemPurchased = null;
				OnMarketPurchaseStarted = null;
				OnMarketPurchase = null;
				OnMarketPurchaseCancelled = null;
				OnMarketRefund = null;
				OnMarketItemsRefreshStarted = null;
				OnMarketItemsRefreshFinished = null;
				OnRestoreTransactionsStarted = null;
				OnRestoreTransactionsFinished = null;
				OnUnexpectedErrorInStore = null;
			};
		}
	}

	public static class StoreInfo
	{
		// Empty until SoomlaStore.Initialize.
		public static List<VirtualGood> Goods = new List<VirtualGood>();

		static StoreInfo()
		{
			Engine.OnReset += () => Goods = new List<VirtualGood>();
		}
	}

	public static class StoreInventory
	{
		static Dictionary<string, int> balances = new Dictionary<string, int>();

		static StoreInventory()
		{
			Engine.OnReset += () => balances = new Dictionary<string, int>();
		}

		public static int GetItemBalance(string itemId)
		{
			int balance;
			balances.TryGetValue(itemId, out balance);
			return balance;
		}

		public static void GiveItem(string itemId, int amount)
		{
			ChangeBalance(itemId, amount);
		}

		public static void TakeItem(string itemId, int amount)
		{
			ChangeBalance(itemId, -amount);
		}

		static void ChangeBalance(string itemId, int amount)
		{
			// Only goods given to SoomlaStore.Initialize are looked up here, so a currency or
			// currency pack id throws an ArgumentException. Soomla's StoreInventory also gives and
			// takes currencies and packs, and it throws its own VirtualItemNotFoundException for
			// an unknown id.
			VirtualGood good = StoreInfo.Goods.Find(g => g.ItemId == itemId);
			if (good == null) {
				throw new ArgumentException("no good with item id " + itemId);
			}
			int balance = Math.Max(0, GetItemBalance(itemId) + amount);
			if (good is LifetimeVG) {
				balance = Math.Min(balance, 1);
			}
			balances[itemId] = balance;
			if (StoreEvents.OnGoodBalanceChanged != null) {
				StoreEvents.OnGoodBalanceChanged(good, balance, amount);
			}
		}
	}

	public static class SoomlaStore
	{
		public static void Initialize(IStoreAssets storeAssets)
		{
			// Only the goods are kept. The assets' version, currencies, currency packs and
			// categories are never read, whereas Soomla's StoreInfo keeps all of them.
			StoreInfo.Goods = new List<VirtualGood>(storeAssets.GetGoods());
		}

		/// <summary>
		/// This does nothing in this stub. In Soomla it starts the in-app billing service in the
		/// background on Android.
		/// </summary>
		public static void StartIabServiceInBg()
		{
		}

		/// <summary>
		/// This does nothing in this stub. In Soomla it stops the background in-app billing service
		/// on Android.
		/// </summary>
		public static void StopIabServiceInBg()
		{
		}

		// The market's dialog opens, and the next frame the user has cancelled it.
		public static void BuyMarketItem(string productId, string payload)
		{
			VirtualGood good = StoreInfo.Goods.Find(g => g.PurchaseType is PurchaseWithMarket
				&& ((PurchaseWithMarket)g.PurchaseType).MarketItem.ProductId == productId);
			if (good == null) {
				if (StoreEvents.OnUnexpectedErrorInStore != null) {
					StoreEvents.OnUnexpectedErrorInStore("no item with product id " + productId);
				}
				return;
			}
			if (StoreEvents.OnMarketPurchaseStarted != null) {
				StoreEvents.OnMarketPurchaseStarted(good);
			}
			Engine.Post(() => {
				if (StoreEvents.OnMarketPurchaseCancelled != null) {
					StoreEvents.OnMarketPurchaseCancelled(good);
				}
			});
		}

		// Nothing was ever bought, so nothing comes back; it ends the next frame.
		public static void RestoreTransactions()
		{
			if (StoreEvents.OnRestoreTransactionsStarted != null) {
				StoreEvents.OnRestoreTransactionsStarted();
			}
			Engine.Post(() => {
				if (StoreEvents.OnRestoreTransactionsFinished != null) {
					StoreEvents.OnRestoreTransactionsFinished(true);
				}
			});
		}
	}
}
