/*
 * Player data holding the count of experience stones per grade, keyed by the grade as a string
 * such as "3". Counts are read with GetExpStonesCount, raised with AddExpStones or AddExpStone,
 * and lowered with UseExpStones or UseExpStone. Serialize and Deserialize convert the counts to
 * and from a "STONES" dictionary whose keys carry a "GRADE" prefix, stored next to the version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenriVo;
using UnityEngine;
using Player.Hero;

namespace Player.ExpStones
{
    public class ExpStonesData : BaseData
    {
        private Dictionary<string, int> _expStones = new Dictionary<string, int>();

        public ExpStonesData(PlayerData playerData)
        {
            this.playerData = playerData;
            version = 100;
        }

        #region 경험치석

        public Dictionary<string, int> expStones
        {
            get { return _expStones; }
        }

        /// <summary>
        /// A grade that was never added returns 0 rather than failing.
        /// </summary>
        public int GetExpStonesCount(int grade)
        {
            string gradeKey = grade.ToString();
            if (_expStones.ContainsKey(gradeKey))
            {
                return _expStones[gradeKey];
            }
            return 0;
        }

        public bool AddExpStones(string grade, int count)
        {
            if (count < 0)
            {
                return false;
            }

            // A grade string that is not a number makes Convert.ToInt32 throw; a null string
            // converts to 0 and is then rejected by the range check.
            int parsedGrade = Convert.ToInt32(grade);
            if (parsedGrade < 1 || parsedGrade > 6)
            {
                return false;
            }

            if (_expStones.ContainsKey(grade) == false)
            {
                _expStones.Add(grade, count);
            }
            else
            {
                _expStones[grade] += count;
            }

            return true;
        }

        /// <summary>
        /// Each grade is checked on its own: a grade the player lacks or holds too few of is
        /// skipped, while the others are still deducted, e.g. stock {"1":5,"2":1} with use
        /// {"1":3,"2":2} leaves {"1":2,"2":1}.
        /// </summary>
        public void UseExpStones(Dictionary<string, int> usedExpStones)
        {
            foreach (var usedExpStone in usedExpStones)
            {
                if (_expStones.Keys.Contains(usedExpStone.Key))
                {
                    if (_expStones[usedExpStone.Key] >= usedExpStone.Value)
                    {
                        _expStones[usedExpStone.Key] -= usedExpStone.Value;
                    }
                }
            }
        }

        /// <summary>
        /// 경험치석 개별 사용
        /// </summary> 
        public void UseExpStone(int grade, int count)
        {
            if (_expStones.ContainsKey(grade.ToString()) && _expStones[grade.ToString()] >= count)
            {
                _expStones[grade.ToString()] -= count;
            }
        }

        /// <summary>
        /// 경험치석 개별 추가
        /// </summary> 
        public void AddExpStone(int grade, int count)
        {
            // Unlike AddExpStones, this checks neither the grade range nor the sign of count.
            if (_expStones.ContainsKey(grade.ToString()) == false)
            {
                _expStones.Add(grade.ToString(), count);
            }
            else
            {
                _expStones[grade.ToString()] += count;
            }
        }

        #endregion

        #region BaseData

        public override void ArrangeData() { }
        public override void ResetGamePlayData() { }
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dicParent = new Dictionary<string, object>();

            #region Expstones

            Dictionary<string, object> stoneDic = new Dictionary<string, object>();
            foreach (var kvp in _expStones)
            {
                // e.g. grade "3" with 7 stones is written as "GRADE3": 7.
                string key = "GRADE" + kvp.Key;
                int value = kvp.Value;
                stoneDic.Add(key, value);
            }
            dicParent.Add("STONES", stoneDic);

            #endregion

            dicParent.Add("VER", version);

            return dicParent;
        }

        public override void Deserialize(Dictionary<string, object> stones)
        {
            // Clearing first makes the loaded data replace the current counts instead of adding to
            // them.
            _expStones.Clear();

            //0. 버전체크(반드시 처음에 호출)
            if (stones.ContainsKey("VER")) //version
            {
                version = stones.GetInt("VER");
            }

            //1. Expstones
            if (stones.ContainsKey("STONES")) //stones
            {
                Dictionary<string, object> dic = stones.GetObject("STONES") as Dictionary<string, object>;

                foreach (KeyValuePair<string, object> pair in dic)
                {
                    // Takes the single character after the five-letter "GRADE" prefix, so "GRADE3"
                    // becomes key "3".
                    string gradeKey = pair.Key.Substring(5, 1);
                    int value = Convert.ToInt32(pair.Value);
                    _expStones.Add(gradeKey, value);
                }
            }
        }

        #endregion
    }
}
