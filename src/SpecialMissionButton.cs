/*
 * Sets up one special mission button as locked, available or completed. It does this by comparing
 * the number in its mission id with the player's next available mission. SpecialMissionWindow
 * receives clicks and controls the selection highlight through SetSelected.
 */
using System.Linq;
using UnityEngine;

public class SpecialMissionButton : MonoBehaviour
{
    public GameObject lockStateGo;
    public GameObject openStateGo;
    public GameObject doneStateGo;
	public GameObject selectedRingGo;
    public bool locked = false;
    public bool completed = false;

    private Player.Mission.MissionType _missionType;
    /// <summary>
    /// The number is taken from the third underscore-separated part of this id.
    /// </summary>
    public string missionId { get; private set; }

    /// <summary>
    /// Init resets the selection ring and open marker, so SetSelected has to be called after it to
    /// show a selection.
    /// </summary>
    public void Init(string id)
    {
        if (id == null)
        {
            id = string.Empty;
        }

        missionId = id;

        // Stays 0 when there is no next available mission. Every mission numbered above 0 is then
        // locked unless all stages are cleared.
        int nextAvailableMissionNumber = 0;

        string nextAvailableMissionId = string.Empty;

        if (Main.instance.myPlayerDataManager.playerData.specialMissionData.nextAvailableMissionId != null)
        {
            nextAvailableMissionId = Main.instance.myPlayerDataManager.playerData.specialMissionData.nextAvailableMissionId;
            // Example: an id such as "a_b_12" yields 12.
            nextAvailableMissionNumber = System.Convert.ToInt32(nextAvailableMissionId.Split('_').ElementAt(2));
        }

        string localMissionId = missionId;        
        int localMissionNumber = System.Convert.ToInt32(localMissionId.Split('_').ElementAt(2));

        // 전체 스테이지 완료라는 것은 모든 스테이지에서 준비된 퀘스트와 완료한 퀘스트를 의미하므로,
        if (Main.instance.myPlayerDataManager.playerData.specialMissionData.isAllStagesCleared)
        {
            // 자물쇠가 안 채워진 - 완료한 퀘스트
            locked = false;
            completed = true;
        }
        else
        {
            // Missions before the next available one count as completed, the next one is open, and
            // later ones are locked.
            if (nextAvailableMissionNumber > localMissionNumber)
            {
                // 자물쇠 채워지지 않은 - 완료한 퀘스트
                locked = false;
                completed = true;
            }
            else if (nextAvailableMissionNumber == localMissionNumber)
            {
                // 자물쇠가 안 채워진 - 준비된(갈 수 있는) 퀘스트
                locked = false;
                completed = false;
            }
            else if (nextAvailableMissionNumber < localMissionNumber)
            {
                // 자물쇠가 채워진 - 준비되지 않은
                locked = true;
                completed = false;
            }
        }

        if (selectedRingGo != null)
        {
            selectedRingGo.SetActive(false);
        }

        if (openStateGo != null)
        {
            openStateGo.SetActive(false);
        }


        // Locked and completed together are never set by the code above, so three branches cover
        // every state.
        if (locked && !completed)
        {
            lockStateGo.SetActive(true);
            doneStateGo.SetActive(false);
        }
        else if (!locked && !completed)
        {
            lockStateGo.SetActive(false);
            doneStateGo.SetActive(false);
        }
        else if (!locked && completed)
        {
            lockStateGo.SetActive(false);
            doneStateGo.SetActive(true);
        }
    }

    /// <summary>
    /// Ignored unless the special mission window is the current one.
    /// </summary>
    private void OnClickMissionButton()
    {
        if (WindowManager.instance.curWindow is SpecialMissionWindow)
        {
            var specialMissionWindow = WindowManager.instance.GetWindow<SpecialMissionWindow>();

            if (specialMissionWindow != null)
            {
                specialMissionWindow.OnClickMissionButton(this);            
            }
        }
    }

    /// <summary>
    /// The open marker only appears on selection for a mission that is neither locked nor
    /// completed. Deselecting always hides it.
    /// </summary>
    public void SetSelected(bool p_select = true)
    {
        if (selectedRingGo != null)
        {
            selectedRingGo.SetActive(p_select);
        }

        if (p_select)
        {
            if (openStateGo != null)
            {
                if (!locked && !completed)
                {
                    openStateGo.SetActive(true);
                }                                
            }
        }
        else
        {
            if (openStateGo != null)
            {
                openStateGo.SetActive(false);
            }
        }
    }
}
