/*
 * Defines a plain external object with no helpers. Init, Serialize and Deserialize only call the
 * base, ResetGamePlayData does nothing, and a double touch opens the daily mission window.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace Player.Bg
{
	public sealed class BgNoticeBoard : BgExternalObject
	{
		public CompBgNoticeBoard compBgNotice;

		#region inherited functions

		//init
		public override void Init(string id, BgProductTable bgProductTable, BgData bgData)
		{
			base.Init(id, bgProductTable, bgData);
		}

		//create
		public static BgObject CreateBgObject()
		{
			return new BgNoticeBoard();
		}

		//create Go
		public override void CreateBgObjectGo()
		{
			base.CreateBgObjectGo();
			compBgNotice = compBgObject as CompBgNoticeBoard;
		}

		/// <summary>
		/// Does not call the base ArrangeData; only isMine is set.
		/// </summary>
		public override void ArrangeData(bool isMine)
		{
			this.isMine = isMine;
		}

		//reset Game play data
		public override void ResetGamePlayData()
		{
			
		}

		//add component
		protected override CompBgObject AddComponent( GameObject bgGo)
		{
			//check if component exists
			CompBgObject ret = bgGo.GetComponent<CompBgNoticeBoard>();
			// An existing CompBgNoticeBoard is reused.
			if (null == ret)
				return bgGo.AddComponent<CompBgNoticeBoard>();
			return ret;
		}

		//double toched
		public override void OnDoubleTouched()
		{
			// The daily mission window is opened with no arguments.
			WindowManager.instance.PushWindow<DailyMissionWindow>();
		}

		//serialize
		public override Dictionary<string, object> Serialize()
		{
			return base.Serialize();
		}

		//de-serialize
		public override void Deserialize(Dictionary<string, object> bgObjectInfo)
		{
			base.Deserialize(bgObjectInfo);
		}

		#endregion
	}
}
