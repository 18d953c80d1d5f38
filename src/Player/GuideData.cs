/*
 * Player data that tracks whether the guide is complete. The flag is kept in PlayerPrefs under a
 * key built from the user id, not in the serialized dictionary, which holds only the version;
 * ArrangeData reloads the flag from PlayerPrefs.
 */
using System.Collections.Generic;
using System;
using RenriVo.Controller;
using UnityEngine;

namespace Player
{
    public class GuideData : BaseData
    {
        public GuideData(PlayerData playerData)
        {   
            this.playerData = playerData;
            version = 100;
        }
        
        private bool _isGuideComplete = false;
        public bool isGuideComplete
        {
            get { return _isGuideComplete; }
            set
            {
                // Writes and saves PlayerPrefs only on an actual change, storing true as 1 and
                // false as 0.
                if (value != _isGuideComplete)
                {
                    _isGuideComplete = value;
                    PlayerPrefs.SetInt(GetGuideCompletePrefKey(), Convert.ToInt32(_isGuideComplete));
                    PlayerPrefs.Save();
                }
            }
        }

        public override void ArrangeData()
        {
            if (PlayerPrefs.HasKey(GetGuideCompletePrefKey()))
            {
                // Any stored value other than 1 reads as false; when the key is missing, the flag
                // keeps its current value.
                isGuideComplete = PlayerPrefs.GetInt(GetGuideCompletePrefKey()) == 1 ? true : false;
            }
        }

        public override void ResetGamePlayData()
        {

        }

        // 게스트의 경우 계정 연동이 되지 않아 userId 를 키로 사용한다.
        private string GetGuideCompletePrefKey()
        {
            // e.g. user id "abc" gives "abc_GuideComplete", so each user on the device keeps a
            // separate flag.
            return Main.instance.myPlayerDataManager.userId + "_GuideComplete";
        }
    
        // 계정 연동이 되지 않아 userId 를 키로 사용한다.
        private string GetGuideCompleteNoticeViewedPrefKey()
        {
            return Main.instance.myPlayerDataManager.userId + "_GuideCompleteNoticeViewed";
        }

        public override Dictionary<string, object> Serialize()
        {
            var dicParent = new Dictionary<string, object>();

            dicParent.Add("VER", version);

            return dicParent;
        }

        public override void Deserialize(Dictionary<string, object> data)
        {
            if(data.ContainsKey("VER"))
            {
                version = data.GetInt("VER");
            }
        }
    }
}
