/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

using RenriVo;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopHeroProductButton : MonoBehaviour
	{
		
	}
}
