/// <summary>
/// Holds one store product: its category, platform product id, the premium, cash and energy amounts
/// it grants, its costUsd value, title and description, all fixed by the constructor and read
/// through getters. Two parts are filled in afterwards by the catalogue: storeItemId, and a tag
/// list that HasTag searches linearly with List.Contains. Description is empty unless given.
/// </summary>
public class StoreItem {
	private string _category;
	private string _productId;
	private int _premium;
	private int _cash;
	private int _energy;
	private int _costUsd;
	private string _title;
	private string _description;
	
	public StoreItem(string category, string productId, int premium, int cash, int energy, int costUsd, string title, string description = "")
	{
		this._category = category;
		this._productId = productId;
		this._premium = premium;
		this._cash = cash;
		this._energy = energy;
		this._costUsd = costUsd;
		this._title = title;
		this._description = description;
	}

	public string category {
		get { return _category; }
	}
	public string productId {
		get { return _productId; }
	}
	public int premium {
		get { return _premium; }
	}
	public int cash {
		get { return _cash; }
	}
	public int energy {
		get { return _energy; }
	}
	public int costUsd {
		get { return _costUsd; }
	}
	public string title {
		get { return _title; }
	}
	public string description {
		get { return _description; }
	}

	/// <summary>The catalogue's key for this item, e.g. "CASH_A", set when the catalogue is built.</summary>
	public string storeItemId { get; internal set; }

	internal readonly System.Collections.Generic.List<TTStoreItemTag> tags = new System.Collections.Generic.List<TTStoreItemTag>();

	public bool HasTag(TTStoreItemTag tag) {
		return tags.Contains(tag);
	}
}
