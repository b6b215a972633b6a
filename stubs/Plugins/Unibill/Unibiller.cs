// A small replacement for the Unibill billing plugin, written from the game's callers; not the vendor's code.
// A billing stand-in with no store behind it: it answers unpaid. Items come from the inventory resource
// "unibillInventory.json"; a purchase is only ever completed by a test's own call to CompletePurchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

public enum PurchaseType { Consumable, NonConsumable }

public class PurchasableItem
{
	public string Id { get; private set; }
	public string name { get; private set; }
	public PurchaseType PurchaseType { get; private set; }

	internal PurchasableItem(string id, string name, PurchaseType purchaseType)
	{
		Id = id;
		this.name = name;
		PurchaseType = purchaseType;
	}
}

public class PurchaseEvent
{
	public PurchasableItem PurchasedItem { get; private set; }

	internal PurchaseEvent(PurchasableItem item)
	{
		PurchasedItem = item;
	}
}

public static class Unibiller
{
	public static event Action<UnibillState> onBillerReady;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseRefunded;

	static PurchasableItem[] items = new PurchasableItem[0];
	static Dictionary<string, int> purchases = new Dictionary<string, int>();

	public static bool Initialised { get; private set; }

	public static PurchasableItem[] AllNonConsumablePurchasableItems
	{
		get { return items.Where(i => i.PurchaseType == PurchaseType.NonConsumable).ToArray(); }
	}

	// Reads the inventory {"purchasableItems": [{"id": ..., "name": ..., "purchaseType": "NonConsumable"}, ...]}.
	public static void Initialise()
	{
		TextAsset inventory = (TextAsset)Resources.Load("unibillInventory.json");
		XElement root = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(inventory.text), XmlDictionaryReaderQuotas.Max));
		items = root.Element("purchasableItems").Elements().Select(e => new PurchasableItem((string)e.Element("id"), (string)e.Element("name"),
			(PurchaseType)Enum.Parse(typeof(PurchaseType), (string)e.Element("purchaseType")))).ToArray();
		Initialised = true;
		if(onBillerReady != null)
			onBillerReady(UnibillState.SUCCESS);
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		return purchases.TryGetValue(item.Id, out count) ? count : 0;
	}

	public static void initiatePurchase(string purchasableId)
	{
		Debug.Log("Unibiller: no payment for " + purchasableId);
		if(onPurchaseFailed != null)
			onPurchaseFailed(Find(purchasableId));
	}

	public static void restoreTransactions()
	{
		if(onTransactionsRestored != null)
			onTransactionsRestored(true);
	}

	// For tests only: the store reports the item paid for.
	public static void CompletePurchase(string purchasableId)
	{
		PurchasableItem item = Find(purchasableId);
		purchases[item.Id] = GetPurchaseCount(item) + 1;
		if(onPurchaseCompleteEvent != null)
			onPurchaseCompleteEvent(new PurchaseEvent(item));
	}

	// For tests: forget the handlers, the items and the purchases, as a fresh start of the app.
	public static void Reset()
	{
		onBillerReady = null;
		onTransactionsRestored = null;
		onPurchaseCancelled = null;
		onPurchaseFailed = null;
		onPurchaseCompleteEvent = null;
		onPurchaseRefunded = null;
		items = new PurchasableItem[0];
		purchases.Clear();
		Initialised = false;
	}

	static PurchasableItem Find(string id)
	{
		return items.First(i => i.Id == id);
	}
}
