/*
 * Price currencies with explicit values: 1 to 4 name one currency each, 5 to 9 pair two of them.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum ProductPriceType
	{
        NONE = 0,
    
        GOLD = 1,
        FOOD = 2,
        NECTAR = 3,
        GEM = 4,
    
        /// <summary>
        /// Each pair's first currency follows the order GOLD, FOOD, NECTAR, GEM.
        /// </summary>
        GOLD_FOOD = 5,
        GOLD_NECTAR = 6,
        GOLD_GEM = 7,
    
        FOOD_NECTAR = 8,
        FOOD_GEM = 9
	}
}
