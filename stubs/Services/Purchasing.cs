// Stand-in for Unity IAP (no store here): a billing service that initializes with the products the
// builder adds, has no receipts, and answers every purchase as failed (unpaid).
//
// Price strings: a consumable product shows "¥120", a non-consumable or subscription "¥360".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {

/// <summary>
/// The builder gathers product definitions, UnityPurchasing.Initialize wraps them as Products in
/// one controller, and that controller answers each purchase by calling the listener. ProductType
/// here lacks the Subscription value that Unity's enum has.
/// </summary>
public enum ProductType { Consumable, NonConsumable }

public enum PurchaseProcessingResult { Complete }

public enum PurchaseFailureReason { PurchasingUnavailable }

public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

public enum FakeStoreUIMode { StandardUser }

public interface IStoreListener {
	void OnInitializeFailed(InitializationFailureReason error);
	void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	void OnInitialized(IStoreController controller, IExtensionProvider extensions);
}

public interface IStoreController {
	ProductCollection products { get; }
	void InitiatePurchase(Product product);
}

public interface IExtensionProvider {}

public interface IPurchasingModule {}

public interface IStoreConfiguration {}

public interface IGooglePlayConfiguration : IStoreConfiguration {
	void SetPublicKey(string key);
}

public class ProductDefinition {
	internal ProductDefinition(string id, ProductType type) {
		this.id = id;
		this.type = type;
	}

	public string id { get; private set; }
	public ProductType type { get; private set; }
}

public class ProductMetadata {
	internal ProductMetadata(string localizedPriceString) { this.localizedPriceString = localizedPriceString; }

	public string localizedPriceString { get; private set; }
}

public class Product {
	internal Product(ProductDefinition definition) {
		this.definition = definition;
		metadata = new ProductMetadata(definition.type == ProductType.Consumable ? "¥120" : "¥360");
	}

	public ProductDefinition definition { get; private set; }
	public ProductMetadata metadata { get; private set; }
	// Nothing is ever paid for here, so no product has a receipt.
	public string receipt { get { return null; } }
	public bool hasReceipt { get { return receipt != null; } }
}

public class ProductCollection {
	internal ProductCollection(Product[] products) { all = products; }

	public Product[] all { get; private set; }

	public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
}

public class PurchaseEventArgs {
	public Product purchasedProduct { get; }
}

public class StandardPurchasingModule : IPurchasingModule {
	static StandardPurchasingModule instance;

	StandardPurchasingModule() {}

	public static StandardPurchasingModule Instance() { return instance ?? (instance = new StandardPurchasingModule()); }

	public FakeStoreUIMode useFakeStoreUIMode { get; set; }
}

public class ConfigurationBuilder {
	readonly GooglePlayConfiguration googlePlay = new GooglePlayConfiguration();
	internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

	ConfigurationBuilder() {}

	/// <summary>
	/// The modules are ignored here, whereas Unity uses them to pick the store.
	/// </summary>
	public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

	public T Configure<T>() where T : IStoreConfiguration {
		if (googlePlay is T) return (T)(object)googlePlay;
		throw new ArgumentException("No store here is configured by " + typeof(T).Name);
	}

	// A product added twice is kept once.
	public ConfigurationBuilder AddProduct(string id, ProductType type) {
		if (!products.Any(p => p.id == id)) products.Add(new ProductDefinition(id, type));
		return this;
	}

	sealed class GooglePlayConfiguration : IGooglePlayConfiguration {
		// No store checks receipts here, so the key is not needed.
		public void SetPublicKey(string key) {}
	}
}

public static class UnityPurchasing {
	/// <summary>
	/// The listener is called before this returns, unlike Unity, which reports the result later,
	/// once the store has answered.
	/// </summary>
	public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
		if (builder.products.Count == 0) {
			Debug.Log("Purchasing: no products to sell");
			listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
			return;
		}
		var controller = new StoreController(listener, builder.products.Select(d => new Product(d)).ToArray());
		Debug.Log("Purchasing: initialized with " + string.Join(", ", builder.products.Select(d => d.id)));
		listener.OnInitialized(controller, controller);
	}

	sealed class StoreController : IStoreController, IExtensionProvider {
		readonly IStoreListener listener;

		public StoreController(IStoreListener listener, Product[] products) {
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public ProductCollection products { get; private set; }

		// No billing service answers: every purchase fails unpaid.
		public void InitiatePurchase(Product product) {
			Debug.Log("Purchasing: " + (product == null ? "(no product)" : product.definition.id) + " was not paid (no billing service here)");
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
		}
	}
}
}
