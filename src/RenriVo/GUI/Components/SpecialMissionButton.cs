/*
 * Sets up one special-mission button. Init compares the third underscore-separated part of this
 * mission's id with the player's next available mission id, marks the mission locked, open or
 * completed, and shows the matching state object. A click is passed on only when the
 * special-mission window is the current window. That window calls SetSelected, which reads the
 * flags Init set, so Init must run first.
 */
using UnityEngine;

using System;
using System.Linq;

using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.GUI.Windows;
using Player.Mission;
using Player.Bg;
using RenriVo.AssistantSystem.J;

namespace RenriVo.GUI.Components
{
	public class SpecialMissionButton : MonoBehaviour {
		public GameObject lockStateGo;
		public GameObject openStateGo;
		public GameObject doneStateGo;

		public GameObject selectedRingGo;

		public bool locked = false;
		public bool completed = false;

		MissionType _missionType = MissionType.ATTACK;

		public string missionId { get; private set; }

        public void Init(string id)
        {
			if (id == null)
				id = string.Empty;

			missionId = id;

			// This stays 0 when no next mission id is recorded, so every mission with a positive
			// number counts as locked unless all stages are cleared.
			int unlockedInfoMissionIdNumber = 0;
			string unlockedInfoMissionId = string.Empty;
			if (Main.instance.myPlayerDataManager.playerData.specialMissionData.nextAvailableMissionId != null)
			{
				unlockedInfoMissionId = Main.instance.myPlayerDataManager.playerData.specialMissionData.nextAvailableMissionId;
				// The third underscore-separated part is the mission number, so "a_b_12" gives 12.
				// An id with fewer than three parts, or a third part that is not an integer,
				// throws here and again at the ElementAt/ToInt32 below.
				var splittedId = unlockedInfoMissionId.Split('_');
				unlockedInfoMissionIdNumber = System.Convert.ToInt32(splittedId.ElementAt(2));
			}


			string curMissionId = missionId;
			var splittedId_cur = curMissionId.Split('_');
			var missionIdNumber = System.Convert.ToInt32(splittedId_cur.ElementAt(2));
			// Clearing every stage marks all buttons completed, whatever their numbers. Otherwise,
			// with a next number of 5, mission 3 is completed, 5 is open and 7 is locked.
			if (Main.instance.myPlayerDataManager.playerData.specialMissionData.isAllStagesCleared)
			{
				this.locked = false;
				this.completed = true;
			}
			else if (unlockedInfoMissionIdNumber > missionIdNumber)
			{
				this.locked = false;
				this.completed = true;
			}
			else if (unlockedInfoMissionIdNumber == missionIdNumber)
			{
				this.locked = false;
				this.completed = false;
			}
			else if (unlockedInfoMissionIdNumber < missionIdNumber)
			{
				this.locked = true;
				this.completed = false;
			}



            if (selectedRingGo != null)
                selectedRingGo.SetActive(false);

			if( openStateGo != null )
				openStateGo.SetActive(false);

            // Init never sets locked and completed together, so one of these three branches always
            // runs. An open mission hides both the lock and done objects.
            if ( locked && !completed )
            {
                lockStateGo.SetActive(true);
                doneStateGo.SetActive(false);
            }
            else if ( !locked && !completed )
            {
                lockStateGo.SetActive(false);
                doneStateGo.SetActive(false);
            }
            else if ( !locked && completed )
            {
                lockStateGo.SetActive(false);
                doneStateGo.SetActive(true); 
            }
        }

		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickMissionButton()
		{
			SpecialMissionWindow swindow = null;
			bool isOpenSpecialMissionWindow = (WindowManager.instance.curWindow is SpecialMissionWindow);
			if(isOpenSpecialMissionWindow)
			{
				swindow = WindowManager.instance.GetWindow<SpecialMissionWindow>();
				if( swindow != null )
					swindow.OnClickMissionButton(this);
			}
		}


		public void SetSelected(bool p_select = true)
		{
			if (selectedRingGo != null)
				selectedRingGo.SetActive(p_select);

			// The open-state object appears only for an open mission, so selecting a locked or
			// completed one shows just the ring.
			if (p_select)
			{
				if (openStateGo != null
					&& this.locked == false
					&& this.completed == false )
					openStateGo.SetActive(true);
			}
			else
			{
				if (openStateGo != null)
					openStateGo.SetActive(false);
			}
		}
	}
}
