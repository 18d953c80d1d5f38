using System.Collections.Generic;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Hud;
using Player;
using UnityEngine;
using MainController = RenriVo.Controller.Main;

namespace Player.Vip
{
	/// <summary>
	/// A player's grade, points and highest grade ever reached, with the perks for the current
	/// grade cached.
	/// </summary>
	public class VipData : BaseData
	{
		/// <summary>
		/// VIP 마지막 갱신 시각 (현재 사용 하지 않음)
		/// </summary>
		public long lastUpdatedTime { get; private set; }
		/// <summary>
		/// VIP 최고등급 (일괄 포인트 충전에 사용 됨)
		/// </summary>
		public int topGrade { get; private set; }
		/// <summary>
		/// VIP 등급 상태
		/// </summary>
		public bool isVipEffectOn = MainController.instance.myPlayerDataManager.vipOn;
		/// <summary>
		/// VIP 등급
		/// </summary>
		public int grade { get; private set; }
		/// <summary>
		/// VIP 포인트
		/// </summary>
		public long vipPoint { get; private set; }
		/// <summary>
		/// VIP 첫 달성 보상으로 받은 포인트량
		/// </summary>
		public long vipPointAdded { get; private set; }
		/// <summary>
		/// VIP Table 저장
		/// </summary>
		public VipRewardTable cachedCurrentVipRewardTable { get; private set; }

		public VipData(PlayerData playerData)
		{
			this.playerData = playerData;
			this.version = 100;
		}

		public override void ResetGamePlayData()
		{
		}

		public override void ArrangeData()
		{
		}

		public void SetDefaultValue()
		{
			this.lastUpdatedTime = 0;
			this.topGrade = 0;
			this.grade = 0;
			this.vipPoint = 0;
			this.vipPointAdded = 0;
		}

		/// <summary>
		/// VIP 포인트 추가 및 VIP 등급업 체크
		/// </summary>
		/// <param name="value"></param>
		public void AddVipPoint(int value)
		{
			// While the effect is off, nothing is recorded, not even vipPointAdded.
			if (!isVipEffectOn) return;

			vipPointAdded += value;

			long tempVipPoint = this.vipPoint + value;
			var prevGrade = this.grade;

			// First-reach points are added to tempVipPoint, so one call can climb several grades.
			// Example: at grade 0, adding 100 when grade 1 needs 100, grade 2 needs 150 and grade
			// 1's first reward is 50 gives 150 and reaches grade 2.
			for (int i = this.grade + 1; i < VipTable.instance.vipPointTables.Count + 1; i++)
			{
				if (tempVipPoint >= VipTable.instance.GetVipPointTableByGrade(i).upgradePoint)
				{
					this.grade++;

					//최고 등급보다 높을 경우 첫 달성보상으로 주어지는 VIP 포인트를 계산.
					if (this.grade > this.topGrade)
					{
						this.vipPointAdded += VipTable.instance.GetVipFirstRewardTable(i).point;
						tempVipPoint += VipTable.instance.GetVipFirstRewardTable(i).point;
						this.topGrade++;
					}
				}
				else
				{
					// Thresholds are checked in grade order, so the first one not met ends the
					// climb.
					break;
				}
			}

			this.vipPoint = tempVipPoint;

			// Only when this call gained at least one grade: refresh the inbox, re-cache the
			// perks, and refresh the VIP button in build mode.
			if (prevGrade != this.grade)
			{
				if (NguiController.instance.buildHud != null)
				{
					MainController.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount, true);
				}

				//VIP 등급이 바뀐경우.
				SetCurrentVipRewardTable();

				if (NguiController.instance.buildHud != null && MainController.instance.gameMode == MainController.GameModeType.BUILD)
				{
					NguiController.instance.buildHud.GetComponent<BuildHud>().RefreshVIPButton();
				}
			}
		}

		/// <summary>
		/// 배속 가능 등급이 나올 때까지
		/// </summary>
		/// <returns></returns>
		public int GetSpeedUpAllowedGrade()
		{
			// Returns the lowest grade whose perks include attack2x, or -1 if no grade has it.
			for (int i = 1; i < VipTable.instance.vipRewardTables.Count + 1; i++)
			{
				if (VipTable.instance.GetVipRewardTable(i).attack2x)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// When the effect is off, grade 0 is looked up, which gives null, so every perk getter
		/// returns 0.
		/// </summary>
		private void SetCurrentVipRewardTable()
		{
			if (isVipEffectOn)
			{
				cachedCurrentVipRewardTable = VipTable.instance.GetVipRewardTable(grade);
			}
			else
			{
				cachedCurrentVipRewardTable = VipTable.instance.GetVipRewardTable(0);
			}
		}

		/// <summary>
		/// 영웅소환 : 기본 소환 증가량 : 일회 소환 지수량
		/// </summary>
		public int normalHeroSummonCardBonus
		{
			get
			{
				int normalHeroSummonCardBonus = 0;
				if (cachedCurrentVipRewardTable != null)
				{
					normalHeroSummonCardBonus = cachedCurrentVipRewardTable.normalHeroSummonCardBonus;
				}
				return normalHeroSummonCardBonus;
			}
		}

		/// <summary>
		/// 영웅소환 : 기본 소환 쿨타임 감소 초
		/// </summary>
		public long normalHeroSummonCooltimeReduce
		{
			get
			{
				long normalHeroSummonCooltimeReduce = 0;
				if (cachedCurrentVipRewardTable != null)
				{
					normalHeroSummonCooltimeReduce = cachedCurrentVipRewardTable.normalHeroSummonCooltimeReduce;
				}
				return normalHeroSummonCooltimeReduce;
			}
		}

		/// <summary>
		/// 자원채집 증가량 ( : 채집)
		/// </summary>
		/// <param name="resourceCnt"></param>
		/// <returns></returns>
		public int GetHarvestBonus(int resourceCnt)
		{
			int getHarvestBonus = 0;

			if (cachedCurrentVipRewardTable != null)
			{
				// Adding 0.01 before flooring keeps float error from losing a unit. Example: 0.2 ×
				// 1000 gives 200; a product of 6.9999995 floors to 7, not 6.
				getHarvestBonus = Mathf.FloorToInt(cachedCurrentVipRewardTable.harvestBonus * resourceCnt + 0.01f);
			}
			return getHarvestBonus;
		}

		/// <summary>
		/// 자원채집 증가 비율 셋팅 이벤트 구현용
		/// </summary>
		/// <returns></returns>
		public float GetharvestRatio()
		{
			float vipRatio = 0f;

			if (cachedCurrentVipRewardTable != null)
			{
				// Example: a bonus of 0.2 gives 100/20 = 5, so the ratio is 5/6 ≈ 0.833.
				int divideNum = (int)(100f / (cachedCurrentVipRewardTable.harvestBonus * 100f));

				vipRatio = (float)divideNum / (float)(divideNum + 1);
			}

			return vipRatio;
		}

		/// <summary>
		/// Only these four keys are written. Missing keys on load keep their current values.
		/// </summary>
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();

			dic.Add("LAST_UPDATED", this.lastUpdatedTime);
			dic.Add("TOP_GRADE", this.topGrade);
			dic.Add("GRADE", this.grade);
			dic.Add("POINT", this.vipPoint);

			return dic;
		}

		public override void Deserialize(Dictionary<string, object> dic)
		{
			if (dic.ContainsKey("VER"))
				this.version = dic.GetInt("VER");

			if (dic.ContainsKey("LAST_UPDATED"))
				this.lastUpdatedTime = dic.GetLong("LAST_UPDATED");

			if (dic.ContainsKey("TOP_GRADE"))
				this.topGrade = dic.GetInt("TOP_GRADE");

			if (dic.ContainsKey("GRADE"))
				this.grade = dic.GetInt("GRADE");

			if (dic.ContainsKey("POINT"))
				this.vipPoint = dic.GetLong("POINT");

			if (dic.ContainsKey("POINT_ADDED"))
				this.vipPointAdded = dic.GetLong("POINT_ADDED");

			// Runs after grade is loaded so the cached perks match the saved grade. Without it,
			// the perk getters return 0 until the next grade change.
			SetCurrentVipRewardTable();
		}
	}
}
