namespace MATSDK
{
#if UNITY_IPHONE

    internal struct MATItemIOS
    {
		public string	name;
		public double	unitPrice;
		public int		quantity;
		public double	revenue;
		public string	attribute1;
		public string	attribute2;
		public string	attribute3;
		public string	attribute4;
		public string	attribute5;
    }
#endif
}
