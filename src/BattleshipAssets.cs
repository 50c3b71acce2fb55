/*
 * Declares the in-app store catalog for the Soomla store: no virtual currencies or currency packs,
 * five goods bought with real money through the platform market, and one category that groups
 * them. The product id constants feed both the goods and the category. Each good therefore uses
 * the same string as its item id and its market product id, and that shared string is what lets
 * the category list find the goods. The store reads the catalog through the interface getters
 * below.
 */
using UnityEngine;
using System.Collections.Generic;
using Soomla.Store;

public class BattleshipAssets : IStoreAssets {
	
	public int GetVersion()
	{
		return 11;
	}
	
	/// <summary>
	/// These return empty arrays rather than null, so callers always get a valid list with zero
	/// entries.
	/// </summary>
	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[]{};
	}

	/** Virtual Currency Packs **/

	public VirtualCurrencyPack[] GetCurrencyPacks() {
		return new VirtualCurrencyPack[]{};
	}
	
	/** Virtual Goods **/
	
	#region Product Ids
	
	public const string LIFE_PACK_SMALL_PRODUCT_ID = "com.belbevel.battleship.lifepacksmall";

	public const string LIFE_PACK_MEDIUM_PRODUCT_ID = "com.belbevel.battleship.lifepackmedium";

	public const string LIFE_PACK_BIG_PRODUCT_ID = "com.belbevel.battleship.lifepackbig";

	public const string LIFE_LIMIT_UPGRADE_PRODUCT_ID = "com.belbevel.battleship.lifelimitupgrade";
	
	public const string INFINITE_LIVES_PRODUCT_ID = "com.belbevel.battleship.infinitelives";
	#endregion

	/// <summary>
	/// The category lists goods by item id, so any id added here needs a matching good in GetGoods,
	/// and the other way round.
	/// </summary>
	public static VirtualCategory GENERAL_CATEGORY = new VirtualCategory("General",
		new List<string>(new string[]{
			LIFE_PACK_SMALL_PRODUCT_ID,
			LIFE_PACK_MEDIUM_PRODUCT_ID,
			LIFE_PACK_BIG_PRODUCT_ID,
			LIFE_LIMIT_UPGRADE_PRODUCT_ID,
			INFINITE_LIVES_PRODUCT_ID
		}));

	/// <summary>
	/// SingleUseVG goods are consumable and can be bought again and again; the number passed to
	/// PurchaseWithMarket is the market price.
	/// </summary>
	public static VirtualGood LIFE_PACK_SMALL_GOOD = new SingleUseVG(
		"LifePackSmall", 														// name
		"LifePackSmallDescription", 											// description
		LIFE_PACK_SMALL_PRODUCT_ID,												// product id
		new PurchaseWithMarket(LIFE_PACK_SMALL_PRODUCT_ID, 0.99)				// purchase type
		);
	
	public static VirtualGood LIFE_PACK_MEDIUM_GOOD = new SingleUseVG(
		"LifePackMedium", 														// name
		"LifePackMediumDescription", 											// description
		LIFE_PACK_MEDIUM_PRODUCT_ID,											// product id
		new PurchaseWithMarket(LIFE_PACK_MEDIUM_PRODUCT_ID, 1.99)				// purchase type
		);
	
	public static VirtualGood LIFE_PACK_BIG_GOOD = new SingleUseVG(
		"LifePackBig", 															// name
		"LifePackBigDescription", 												// description
		LIFE_PACK_BIG_PRODUCT_ID,												// product id
		new PurchaseWithMarket(LIFE_PACK_BIG_PRODUCT_ID, 4.99)					// purchase type
		);
	
	/// <summary>
	/// LifetimeVG goods stay owned once bought, unlike the three single-use life packs above.
	/// </summary>
	public static VirtualGood LIFE_LIMIT_UPGRADE_GOOD = new LifetimeVG(
		"LifeLimitUpgrade", 													// name
		"LifeLimitUpgradeDescription", 											// description
		LIFE_LIMIT_UPGRADE_PRODUCT_ID,											// product id
		new PurchaseWithMarket(LIFE_LIMIT_UPGRADE_PRODUCT_ID, 2.99)				// purchase type
		);
		
	public static VirtualGood INFINITE_LIVES_GOOD = new LifetimeVG(
		"InfiniteLives", 														// name
		"InfiniteLivesDescription", 											// description
		INFINITE_LIVES_PRODUCT_ID,												// product id
		new PurchaseWithMarket(INFINITE_LIVES_PRODUCT_ID, 9.99)					// purchase type
		);

	/** Now we export the arrays **/
	
	public VirtualGood[] GetGoods() {                
		// Each call builds a new array, but the array holds the same static good objects every
		// time.
		return new VirtualGood[]{LIFE_PACK_SMALL_GOOD, LIFE_PACK_MEDIUM_GOOD, LIFE_PACK_BIG_GOOD, LIFE_LIMIT_UPGRADE_GOOD, INFINITE_LIVES_GOOD};
	}
	
	/** Virtual Categories **/
	
	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{GENERAL_CATEGORY};
	}
}
