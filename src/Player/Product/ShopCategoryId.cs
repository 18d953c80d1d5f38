/*
 * Shop category ids 0 to 5, CHAR_UPPER first and CHAR_GLOVES last.
 */
namespace Player.Product
{
	[Beebyte.Obfuscator.Skip]
    public enum ShopCategoryId
    {
        CHAR_UPPER = 0,
        CHAR_LOWER,
        CHAR_ACCESSORY,
        CHAR_BEAUTY,
        CHAR_SHOES,
        CHAR_GLOVES,
    }
}
