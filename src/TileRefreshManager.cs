/*
 * Batches deployable-area refreshes: callers register data objects during a frame, and LateUpdate
 * refreshes each registered object once and then clears the batch. The single instance is
 * published through a static property in Awake and cleared in OnDestroy, so it is null before
 * Awake and after destruction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TileRefreshManager : MonoBehaviour
{

#region //! Variables

	private static TileRefreshManager _instance;

	/// <summary>
	/// Set by a registration and cleared after LateUpdate processes the batch.
	/// </summary>
	private bool _isRefreshDeployArea = false;
	private List<Player.Bg.BgData> _bgDataListForRefreshArea = new List<Player.Bg.BgData>();

	public bool hideMode { get; set; }

#endregion //! Variables

#region //! Properties

	public static TileRefreshManager instance
	{
		get { return _instance; }
	}

#endregion //! Properties

#region //! Methods

	//!---------------------------------------------------------------------------
	//! TileRefreshManager
	//!---------------------------------------------------------------------------
	public void RegisterRefreshDeployArea(Player.Bg.BgData refreshEntity)
	{
		// Duplicates are ignored, so an object registered several times in one frame refreshes
		// once; Contains is a linear scan of the list.
		if (!_bgDataListForRefreshArea.Contains(refreshEntity))
		{
			_isRefreshDeployArea = true;

			_bgDataListForRefreshArea.Add(refreshEntity);
		}
	} // RegisterRefreshDeployArea

	public void Log(string message)
	{
	} // Log

	public void Log(string tag, string message)
	{
	} // Log

#endregion //! Methods

#region //! Callback

	//!---------------------------------------------------------------------------
	//! Callback
	//!---------------------------------------------------------------------------
	private void Awake()
	{
		_instance = this;

		// Starts hidden, so refreshed areas are updated with visibility false until hideMode
		// changes.
		hideMode = true;

		_bgDataListForRefreshArea.Clear();
	} // Awake

	//!---------------------------------------------------------------------------
	//! Callback
	//!---------------------------------------------------------------------------
	private void LateUpdate()
	{
		// LateUpdate runs after every Update of the frame, so all registrations made in Update
		// land in the same batch.
		if (_isRefreshDeployArea)
		{
			// Refresh
			foreach (Player.Bg.BgData bgData in _bgDataListForRefreshArea)
			{
				if (bgData != null)
				{
					bgData.RefreshDeployableArea();

					// Passes the inverse of hideMode as the show flag.
					bgData.UpdateCanDeployArea(!hideMode);
				}
			}
			// Cleared after the loop, because changing a List inside foreach over it would throw.
			_bgDataListForRefreshArea.Clear();

			_isRefreshDeployArea = false;
		}
	} // LateUpdate

	//!---------------------------------------------------------------------------
	//! Callback
	//!---------------------------------------------------------------------------
	private void OnDestroy()
	{
		_instance = null;
	} // OnDestroy

#endregion //! Callback

} // TileRefreshManager
