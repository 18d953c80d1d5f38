using Player.Bg;
using UnityEngine;

/// <summary>
/// Keeps a typed reference to its BgGoldStorage; the behavior comes from CompBgStorage.
/// </summary>
public sealed class CompBgGoldStorage : CompBgStorage
{
	#region Private Variables

	// bg gold storage object
	private BgGoldStorage _bgGoldStorage;

	#endregion



	#region Public Methods

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	/// <param name="bgObject">bg object</param>
	public override void Init(BgObject bgObject)
	{
		_bgGoldStorage = bgObject as BgGoldStorage;

		base.Init(bgObject);
	}
	
	#endregion



	#region Unity Methods

	protected override void OnDestroy()
	{
		_bgGoldStorage = null;

		base.OnDestroy();
	}

	#endregion
}
