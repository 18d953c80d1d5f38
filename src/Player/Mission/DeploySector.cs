/*
 * Twelve deploy sectors, three per side in the order left, right, top, bottom; LENGTH is 12.
 */
namespace Player.Mission
{
	[Beebyte.Obfuscator.Skip]
	public enum DeploySector 
	{
		LEFT_TOP = 0,
		LEFT_CENTER,
		LEFT_BOTTOM,
		RIGHT_TOP,
		RIGHT_CENTER,
		RIGHT_BOTTOM,
		TOP_LEFT,
		TOP_CENTER,
		TOP_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		LENGTH,
	}
}
