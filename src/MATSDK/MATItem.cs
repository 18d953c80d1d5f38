namespace MATSDK
{
	// Class to contain the various parameters related to an item. 

	public struct MATItem
	{

		public string name;             // Mandatory parameter - refers to the name of the item
		public double? unitPrice;       // Optional parameter - Unit Price of the item. 
		public int? quantity;           // Optional parameter - Indicates the quantity of that item.
		public double? revenue;         // Optional attribute - Indicates the revenue associated with this item. 
		// unitPrice * quantity != revenue as there could be taxes and other additional costs associated with the revenue.
		public string attribute1;
		public string attribute2;
		public string attribute3;
		public string attribute4;
		public string attribute5; // Custom attributes that can be used to store additional item data. 

		/// <summary>
		/// Every field except name starts null, so unset optional values stay distinct from zero. A
		/// struct constructor must assign every field before returning, so all of them are listed.
		/// </summary>
		public MATItem(string name)
		{
			this.name = name;
			this.unitPrice = null;
			this.quantity = null;
			this.revenue = null;
			this.attribute1 = null;
			this.attribute2 = null;
			this.attribute3 = null;
			this.attribute4 = null;
			this.attribute5 = null;
		}
	}
}
