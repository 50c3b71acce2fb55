/*
 * Runs the in-app shop panel on top of the store library's events and local inventory. Goods with
 * a positive balance in the store inventory are treated as purchases awaiting the game server.
 * Each frame, unless a request is outstanding or an error has occurred, the first such good is
 * reported, and a success reply takes one unit away. When no balances remain after a reply marked
 * processed, the panel closes and tells the profile view whether a purchase or a restore finished.
 */
using Soomla.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ShopViewController : MonoBehaviour, IFocusable
{
    public GameObject shopPanel;
    public RectTransform shopList;
    public Transform shopCellPrefab;
    public GameObject mainLayout;
    public GameObject processingLayout;
    public ProfileViewController profileViewController;

    /// <summary>
    /// Cell of the life limit upgrade, found while building the list; null until that good appears.
    /// </summary>
    private GameObject lifeLimitUpgradeCell;
    /// <summary>
    /// True from sending a server request until its reply, which pauses ProcessInventory.
    /// </summary>
    private bool processingPurchase = false;
    /// <summary>
    /// Set by a reply marked processed; it closes the panel once the inventory holds no more
    /// balances.
    /// </summary>
    private bool processedPurchase = false;
    private bool restoringPurchases = false;
    /// <summary>
    /// Set when the server rejects a request; it stops all polling until Open clears it.
    /// </summary>
    private bool errorOccurred = false;

    void Start()
    {
        StoreEvents.OnGoodBalanceChanged += OnGoodBalanceChanged;
        StoreEvents.OnItemPurchased += OnItemPurchased;
        StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
        StoreEvents.OnMarketPurchase += OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
        StoreEvents.OnMarketRefund += OnMarketRefund;
        StoreEvents.OnMarketItemsRefreshStarted += OnMarketItemsRefreshStarted;
        StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
        StoreEvents.OnRestoreTransactionsStarted += OnRestoreTransactionsStarted;
        StoreEvents.OnRestoreTransactionsFinished += OnRestoreTransactionsFinished;
        StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;

        // Handlers are attached before initializing, and the list is built afterward from the
        // goods the store then knows.
        SoomlaStore.Initialize(new BattleshipAssets());
        BuildShopList();
        PrintInventory();
    }

    void OnDestroy()
    {
        // Every handler added in Start is removed here so the store's events stop calling this
        // destroyed component.
        StoreEvents.OnGoodBalanceChanged -= OnGoodBalanceChanged;
        StoreEvents.OnItemPurchased -= OnItemPurchased;
        StoreEvents.OnMarketPurchaseStarted -= OnMarketPurchaseStarted;
        StoreEvents.OnMarketPurchase -= OnMarketPurchase;
        StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
        StoreEvents.OnMarketRefund -= OnMarketRefund;
        StoreEvents.OnMarketItemsRefreshStarted -= OnMarketItemsRefreshStarted;
        StoreEvents.OnMarketItemsRefreshFinished -= OnMarketItemsRefreshFinished;
        StoreEvents.OnRestoreTransactionsStarted -= OnRestoreTransactionsStarted;
        StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
        StoreEvents.OnUnexpectedErrorInStore -= OnUnexpectedErrorInStore;
    }

    void Update() {
        if (!processingPurchase && !errorOccurred) {
            ProcessInventory();
        }
    }

    private void ProcessInventory() {
        // Take one purchased item first
        foreach (VirtualGood virtualGood in StoreInfo.Goods) {
            if (StoreInventory.GetItemBalance(virtualGood.ItemId) > 0) {
                SendPurchaseRequest(virtualGood.ItemId);
                return;
            }
        }

        // Close panel if all the purchases in the queue have been processed
        if (processedPurchase) {
            processedPurchase = false;
            Close();
            if (restoringPurchases) {
                restoringPurchases = false;
                profileViewController.PurchaseRestoreDone();
            }
            else {
                profileViewController.PurchaseDone();
            }
        }
    }

    private List<VirtualGood> GetSortedGoods() {
        // Order comes from a fresh BattleshipAssets list, but the objects added are the matching
        // ones from StoreInfo.Goods; ids missing from StoreInfo are dropped.
        VirtualGood[] goods = new BattleshipAssets().GetGoods();
        List<VirtualGood> sortedGoods = new List<VirtualGood>();
        List<VirtualGood> myGoods = StoreInfo.Goods;
        for (int i = 0; i < goods.Length; ++i) {
            foreach (var item in myGoods) {
                if (item.ItemId.Equals(goods[i].ItemId)) {
                    sortedGoods.Add(item);
                    break;
                }
            }
        }
        return sortedGoods;
    }

    private void PrintInventory() {
        Debug.Log("########## INVENTORY ##########");
        List<VirtualGood> myGoods = GetSortedGoods();
        foreach (var item in myGoods) {
            Debug.Log("Item itemId=" + item.ItemId + " balance=" + StoreInventory.GetItemBalance(item.ItemId));
        }
    }

    private void SendPurchaseRequest(string itemId) {
        processingPurchase = true;
        ShowProcessingPanel();

        // The user id and item id go as form fields; processingPurchase is set first so Update
        // starts no second request meanwhile.
        WWWForm form = new WWWForm();
        form.AddField("userId", Online.Instance.userId.ToString());
        form.AddField("itemId", itemId);

        HTTP.Request request = new HTTP.Request(Online.GetURL("battleship/purchaseItem"), form);
        request.Send(PurchaseRequestCallback);
    }

    private void PurchaseRequestCallback(HTTP.Request request) {
        processingPurchase = false;
        HideProcessingPanel();

        HTTP.Response response = request.response;
        // A 200 reply must carry itemId and processed keys, and the unit taken is the one the
        // server names.
        if (response.status == 200) {
            Hashtable receiptData = MiniJsonExtensions.hashtableFromJson(response.Text);

            // Take the item from the queue
            StoreInventory.TakeItem(receiptData["itemId"].ToString(), 1);

            // If server processed the item, set processedPurchase=true to close the panel when all the purchases have been processed
            bool processed = bool.Parse(receiptData["processed"].ToString());
            // A reply with processed false still removes the unit but does not schedule the panel
            // to close.
            if (processed) {
                processedPurchase = true;
            }
        }
        else {
            // The balance is untouched, so the item is sent again once Open clears errorOccurred.
            errorOccurred = true;
            Close();
            AlertViewController.Instance.Show(Localization.Instance.Localize("PurchaseRequestError"), null);
        }
    }

    public void Open(bool purchasedLifeLimitUpgrade) {
        FocusController.Instance.Push(this);
        shopPanel.SetActive(true);
        // Clearing the error lets Update resume sending pending balances.
        errorOccurred = false;

        // Start IAB service in background
        SoomlaStore.StartIabServiceInBg();

        // Disable Life Limit Upgrade product if it has already been purchased
        if (lifeLimitUpgradeCell != null) {
            // Has no effect until BuildShopList has created that cell.
            lifeLimitUpgradeCell.SetActive(!purchasedLifeLimitUpgrade);
        }
    }

    public void Close () {
        FocusController.Instance.Remove(this);
        shopPanel.SetActive(false);

        // Stop IAB service in background
        SoomlaStore.StopIabServiceInBg();

        // Hide processing panel if it's showing
        HideProcessingPanel();
    }

    private void Buy(string itemId) {
        ShowProcessingPanel();
        // The processing layout stays up until OnMarketPurchase, OnMarketPurchaseCancelled or
        // OnMarketRefund hides it; the payload is empty.
        SoomlaStore.BuyMarketItem(itemId, string.Empty);
    }

    private void BuildShopList() {
        // Clears cells from any earlier build, since a market refresh rebuilds the list.
        for (int i = shopList.childCount-1; i >= 0; --i) {
            Destroy(shopList.GetChild(i).gameObject);
        }

        List<VirtualGood> sortedGoods = GetSortedGoods();
        for (int i = 0; i < sortedGoods.Count; ++i) {
            VirtualGood good = sortedGoods[i];
            RectTransform shopCell = (RectTransform)Instantiate(shopCellPrefab);
            shopCell.SetParent(shopList, false);

            ShopCell shopCellController = shopCell.GetComponent<ShopCell>();
            shopCellController.Init(i, good);
            // good is declared inside the loop, so each button's handler captures its own item.
            shopCellController.buyButton.onClick.AddListener(() => Buy(good.ItemId));

            // Remembered so Open can hide this product once it has been bought.
            if (good.ItemId.Equals("com.belbevel.battleship.lifelimitupgrade")) {
                lifeLimitUpgradeCell = shopCell.gameObject;
            }
        }
    }

    public void RestorePurchases() {
        // This flag only makes the eventual close report PurchaseRestoreDone instead of
        // PurchaseDone, and it is cleared at that point.
        restoringPurchases = true;
        ShowProcessingPanel();
        SoomlaStore.RestoreTransactions();
    }

    public void OnGoodBalanceChanged(VirtualGood good, int balance, int amountAdded)
    {
        Debug.Log("OnGoodBalanceChanged id=" + good.ItemId + " balance=" + balance + " amountAdded=" + amountAdded );
    }

    public void OnItemPurchased(PurchasableVirtualItem item, string payload)
    {
        Debug.Log("OnItemPurchased id=" + item.ItemId + " payload=" + payload );
    }

    public void OnMarketPurchaseStarted(PurchasableVirtualItem item)
    {
        Debug.Log("OnMarketPurchaseStarted id=" + item.ItemId);
    }

    public void OnMarketPurchase(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
    {
        Debug.Log("OnMarketPurchase id=" + item.ItemId + " payload="+payload+" extra=" + extra.toJson());
        HideProcessingPanel();
    }
    
    public void OnMarketPurchaseCancelled(PurchasableVirtualItem item)
    {
        Debug.Log("OnMarketPurchaseCancelled id=" + item.ItemId);
        HideProcessingPanel();
    }

    public void OnMarketRefund(PurchasableVirtualItem item)
    {
        Debug.Log("OnMarketRefund id=" + item.ItemId);
        HideProcessingPanel();
    }

    public void OnMarketItemsRefreshStarted()
    {
        Debug.Log("OnMarketItemsRefreshStarted");
    }

    public void OnMarketItemsRefreshFinished(List<MarketItem> items) {
        BuildShopList();
    }

    public void OnRestoreTransactionsStarted() {
        Debug.Log("OnRestoreTransactionsStarted");
        ShowProcessingPanel();
    }

    public void OnRestoreTransactionsFinished(bool success) {
        Debug.Log("OnRestoreTransactionsFinished success=" + success);
        // Success only uncovers the list; closing and the profile notice come from
        // ProcessInventory.
        if (success) {
            HideProcessingPanel();
        }
        else {
            Close();
            AlertViewController.Instance.Show(Localization.Instance.Localize("RestorePurchasesError"), null);
        }
    }

    public void OnUnexpectedErrorInStore(string message) {
        Close();
        // The localized text is used as a format string with the store's message as its first
        // argument.
        AlertViewController.Instance.Show(string.Format(Localization.Instance.Localize("UnexpectedStoreError"), message), null);
    }

    /// <summary>
    /// Show and Hide swap between the list layout and the processing layout.
    /// </summary>
    private void ShowProcessingPanel() {
        mainLayout.SetActive(false);
        processingLayout.SetActive(true);
    }

    private void HideProcessingPanel() {
        mainLayout.SetActive(true);
        processingLayout.SetActive(false);
    }
}
