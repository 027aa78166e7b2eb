// Stand-in for Xamarin.InAppBilling (Google Play in-app billing component). The market answers
// unpaid: it sells only the products a test has put on sale (InAppBillingHandler.ProductsOnSale).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling
{
	public delegate void OnConnectedDelegate();

	public delegate void OnGetProductsErrorDelegate(int responseCode, Bundle ownedItems);

	public delegate void OnInvalidOwnedItemsBundleReturnedDelegate(Bundle ownedItems);

	public delegate void OnProductPurchasedErrorDelegate(int responseCode, string sku);

	public delegate void OnPurchaseConsumedErrorDelegate(int responseCode, string token);

	public delegate void InAppBillingProcessingErrorDelegate(string message);

	public delegate void OnProductPurchasedDelegate(int response, Purchase purchase, string purchaseData, string purchaseSignature);

	public static class ItemType
	{
		public const string Product = "inapp";
	}

	public class Product
	{
		public string ProductId { get; set; }
	}

	public class Purchase
	{
		public string OrderId { get; set; }

		public string ProductId { get; set; }

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		public long PurchaseTime { get; set; }

		public string DeveloperPayload { get; set; }

		public string PurchaseToken { get; set; }
	}

	/// <summary>
	/// The connection to the market's billing service.
	/// </summary>
	public class InAppBillingServiceConnection
	{
		public InAppBillingServiceConnection(Activity activity, string publicKey)
		{
		}

		public event OnConnectedDelegate OnConnected;

		public bool Connected { get; private set; }

		/// <summary>
		/// Null until connected.
		/// </summary>
		public InAppBillingHandler BillingHandler { get; private set; }

		/// <summary>
		/// Connects at once and raises OnConnected.
		/// </summary>
		public void Connect()
		{
			BillingHandler = new InAppBillingHandler();
			Connected = true;
			OnConnected?.Invoke();
		}
	}

	/// <summary>
	/// Buys and consumes products. Purchases live as long as the process, across connections.
	/// </summary>
	public class InAppBillingHandler
	{
		const int ItemUnavailable = 4;
		const int ItemNotOwned = 8;

		static readonly List<Purchase> unconsumed = new List<Purchase>();

		/// <summary>
		/// The products the market sells; empty unless a test adds some.
		/// </summary>
		public static ICollection<string> ProductsOnSale { get; } = new HashSet<string>();

		public event OnGetProductsErrorDelegate OnGetProductsError
		{
			add { }
			remove { }
		}

		public event OnInvalidOwnedItemsBundleReturnedDelegate OnInvalidOwnedItemsBundleReturned
		{
			add { }
			remove { }
		}

		public event InAppBillingProcessingErrorDelegate InAppBillingProcesingError
		{
			add { }
			remove { }
		}

		public event OnProductPurchasedErrorDelegate OnProductPurchasedError;

		public event OnPurchaseConsumedErrorDelegate OnPurchaseConsumedError;

		public event OnProductPurchasedDelegate OnProductPurchased;

		/// <summary>
		/// Purchases complete without the market's activity, so there is no result to handle.
		/// </summary>
		public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		/// <summary>
		/// The products of the list that are on sale; the stand-in knows no titles or prices.
		/// </summary>
		public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType) =>
			Task.FromResult<IList<Product>>(skuList.Where(ProductsOnSale.Contains).Select(sku => new Product { ProductId = sku }).ToList());

		/// <summary>
		/// A product on sale is bought at once: the purchase stays unconsumed and OnProductPurchased
		/// reports it on the main thread. Any other product raises OnProductPurchasedError
		/// (item unavailable).
		/// </summary>
		public void BuyProduct(string sku, string itemType, string payload)
		{
			if (!ProductsOnSale.Contains(sku))
			{
				OnProductPurchasedError?.Invoke(ItemUnavailable, sku);
				return;
			}
			var purchase = new Purchase
			{
				OrderId = "GPA." + Guid.NewGuid(),
				ProductId = sku,
				PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				DeveloperPayload = payload,
				PurchaseToken = Guid.NewGuid().ToString()
			};
			lock (unconsumed)
				unconsumed.Add(purchase);
			var json = JsonSerializer.Serialize(purchase, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OnProductPurchased?.Invoke(0, purchase, json, ""));
		}

		/// <summary>
		/// The purchases not yet consumed.
		/// </summary>
		public IList<Purchase> GetPurchases(string itemType)
		{
			lock (unconsumed)
				return unconsumed.ToList();
		}

		/// <summary>
		/// Consumes the purchase; false, with OnPurchaseConsumedError (item not owned), when no
		/// unconsumed purchase has the token.
		/// </summary>
		public bool ConsumePurchase(string purchaseToken)
		{
			int removed;
			lock (unconsumed)
				removed = unconsumed.RemoveAll(p => p.PurchaseToken == purchaseToken);
			if (removed == 0)
				OnPurchaseConsumedError?.Invoke(ItemNotOwned, purchaseToken);
			return removed > 0;
		}
	}
}

namespace Xamarin.InAppBilling.Utilities
{
	public static class Security
	{
		/// <summary>
		/// Decodes nothing: the parts as given, joined.
		/// </summary>
		public static string Unify(string[] parts, int[] order) => string.Concat(parts);
	}
}
