/*
 * Builds one list entry for an enhancement material, which is either an exp stone shown with a
 * count or a hero that can be consumed, and reports clicks on it to a delegate the caller
 * supplies. Init must run first. It caches the HeroListComponent on the same object and stores the
 * material and count. CreateButtonLayout then fills the visuals by material kind and records level
 * and grade. Last, CreateButtonType wires either an image button or a checkbox to call
 * OnClickHeroEnhanceListButton by name. GetTotalValue and GetSingleValue turn the material into
 * the exp it would give a chosen target hero.
 */
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;
using Player.ExpStones;
using Player.Hero;
using UnityEngine;
using RenriVo.GUI.BaseSystem.Buttons;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Components;

public class HeroEnhanceMaterial : MonoBehaviour
{
	[SkipAttribute]
	public enum ContentsType
	{
		DEFAULT_CONTENTS,
		IMAGEBUTTON_CONTENTS,
		CHECKBOX_CONTENTS
	}

	/// <summary>
	/// Handlers receive the entry itself, so they can read its material and count.
	/// </summary>
	public delegate void EnhanceMaterialButtonDelegate(HeroEnhanceMaterial handler);

	private HeroEnhanceMaterial.EnhanceMaterialButtonDelegate _enhanceMaterialButtonClick;

	private Player.Common.Interface.IHeroEnhanceMaterial _heroEnhanceMaterial;

	public Player.Common.Interface.IHeroEnhanceMaterial heroEnhanceMaterial
	{
		get { return this._heroEnhanceMaterial; }
		set { this._heroEnhanceMaterial = value; }
	}

	private int _marbleCountByTargetHeroGrade;

	public int marbleCountByTargetHeroGrade
	{
		get { return this._marbleCountByTargetHeroGrade; }
		set { this._marbleCountByTargetHeroGrade = value; }
	}

	private HeroListComponent _heroListComponent;

	public HeroListComponent heroListComponent
	{
		get
		{
			return this._heroListComponent;
		}
	}

	private int _count = 0;

	public int count
	{
		get
		{
			return this._count;
		}
		set
		{
			this._count = value;
			// Keeps the label in the same "name\n(xN)" form that CreateButtonLayout writes, so
			// setting count to 3 shows "(x3)" under the stone name.
			this._heroListComponent.nameLabel.text = (this._heroEnhanceMaterial as Player.ExpStones.ExpStone).name + "\n(x" + this._count + ")";
		}
	}

	/// <summary>
	/// Set to true only when a hero material is in HERO_SHIP state, and cleared again on every
	/// Init.
	/// </summary>
	public bool isDispatchedHero = false;
	
	private int _heroLevel;
	private int _heroGrade;
	private Texture2D _normalHeroFaceTexture;
	UIDraggablePanel _parentDraggablePanel;
	private long _oldRemainTime;
	
	private string _btnMsgFunctionName;		// 버튼에서 호출될 함수명

	/// <summary>
	/// Returns false when the material is null or the object has no HeroListComponent; the
	/// material, count and handler are not stored in those cases.
	/// </summary>
	public bool Init(Player.Common.Interface.IHeroEnhanceMaterial heroEnhanceMaterial, int count, EnhanceMaterialButtonDelegate handler, ContentsType contentsType = ContentsType.DEFAULT_CONTENTS, bool isChecked = false)
	{
		if (heroEnhanceMaterial == null)
		{
            return false;
        }

        _heroListComponent = GetComponent<HeroListComponent>();
		if (_heroListComponent == null)
		{
            return false;
        }

        _enhanceMaterialButtonClick = handler;

        // Clears the dispatched state, cooldown overlay, badge and checkbox lock, because only the
        // layout step below turns them back on.
        isDispatchedHero = false;
		_heroListComponent.cooltimeImage.gameObject.SetActive(false);
		_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
		_heroListComponent.checkboxGo.GetComponent<UICheckbox>().enabled = true;

        _heroEnhanceMaterial = heroEnhanceMaterial;
        _count = count;
        // Must be set before CreateButtonType, which copies it into the button message components.
        _btnMsgFunctionName = "OnClickHeroEnhanceListButton";
		
		// Layout runs first because it sets _heroGrade, which the button step uses to pick the
		// button skin.
		CreateButtonLayout(isChecked);
		CreateButtonType(contentsType);

        return true;
	}


	private void CreateButtonLayout(bool isChecked)
	{
		//경험치, 고화 개체 생성
		if (_heroEnhanceMaterial is ExpStone)
		{
            // 경험치
			var expStone = _heroEnhanceMaterial as ExpStone;
			if (expStone == null)
				return;

			// Exp stones have no level or grade, so the button skin is chosen with grade 0.
			_heroLevel = 0;
			_heroGrade = 0;
			_normalHeroFaceTexture = null;

			// Looks up the thumbnail by the stone's grade as a string; if there is no table entry,
			// the texture is left unchanged.
			var heroExpStoneTable = HeroTable.instance.GetHeroExpStoneTable(expStone.grade.ToString());
			if (heroExpStoneTable != null)
			{
                _heroListComponent.mainTexture.mainTexture = heroExpStoneTable.thumbnail;
            }
            _heroListComponent.nameLabel.text = expStone.name + "\n(x" + _count + ")";
			_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
			_heroListComponent.sleepingGo.SetActive(false);
			_heroListComponent.heroGradeComponent.gameObject.SetActive(false);

		}
		else if (_heroEnhanceMaterial is HeroObject)
		{
			//고화
			var heroObject = _heroEnhanceMaterial as HeroObject;
			if (heroObject == null)
				return;

            _heroLevel = heroObject.heroProductTable.level;
            _heroGrade = heroObject.heroProductTable.grade;

            _normalHeroFaceTexture = heroObject.heroResourceTable.heroFaceTexture;
			_heroListComponent.mainTexture.mainTexture = _normalHeroFaceTexture;
			_heroListComponent.mainTexture.MakePixelPerfect();

            _heroListComponent.nameLabel.text = string.Format("Lv{0}", _heroLevel);

            if(heroObject.isMaxLevel)
            {
                _heroListComponent.nameLabel.text += "[MAX]";
            }

			_heroListComponent.heroGradeComponent.gameObject.SetActive(true);
			_heroListComponent.heroGradeComponent.Init(heroObject.heroProductTable, true);

			//출격중 또는 new 또는 없음.
			if (heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTempleId != string.Empty)
			{
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
				_heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
			}
			else if (heroObject.isNewHero)
			{
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                _heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_NewButton_Normal";
                // The new flag is cleared once the badge has been displayed.
                heroObject.isNewHero = false;
			}
			else if (heroObject.state == Player.Hero.HeroState.HERO_SHIP)
			{
				// A dispatched hero gets a full cooldown overlay and a disabled checkbox, so it
				// cannot be picked.
				isDispatchedHero = true;
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
                _heroListComponent.newOrPlacedSprite.spriteName = "CommonIcon_HeroShip";
                _heroListComponent.cooltimeImage.gameObject.SetActive(true);
				_heroListComponent.cooltimeImage.fillAmount = 1;

                UICheckbox checkbox = _heroListComponent.checkboxGo.GetComponent<UICheckbox>();
				checkbox.enabled = false;
			}
			else
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);

			_heroListComponent.queueIndexGo.SetActive(false);
			_heroListComponent.sleepingGo.SetActive(false);
            // Only hero materials take the caller's checked state.
            _heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = isChecked;
        }
    }


	private void CreateButtonType(ContentsType contentsType)
	{
		switch (contentsType)
		{
			case ContentsType.DEFAULT_CONTENTS:
                CreateImageButton(true);
				// The default layout hides any badge set during the layout step.
				_heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
				break;
			case ContentsType.IMAGEBUTTON_CONTENTS:
                CreateImageButton(false);
                break;
			case ContentsType.CHECKBOX_CONTENTS:
                CreateCheckbox(contentsType);
                break;
		}
	}


	private void CreateImageButton(bool isEmptyButton)
	{
		_heroListComponent.imageButtonGo.SetActive(true);
		_heroListComponent.checkboxGo.SetActive(false);

		//등급에 따라 버튼 셋팅
		UIImageButton imageButton = _heroListComponent.imageButtonGo.GetComponent<UIImageButton>();
        NguiController.instance.ChangeHeroImageButton(imageButton, _heroGrade, false);
        
		if(isEmptyButton)
        {
            //빈버튼 일경우에는 normal 이미지를 pressed imagae로 사용한다
            imageButton.pressedSprite = imageButton.normalSprite;
        }

        UIButtonRepeatMessage imageButtonMessage = _heroListComponent.imageButtonGo.GetComponent<UIButtonRepeatMessage>();
		imageButtonMessage.target = gameObject;
		imageButtonMessage.functionName = _btnMsgFunctionName;
		// Wires the held button to send _btnMsgFunctionName to this object on repeat.
		imageButtonMessage.trigger = UIButtonRepeatMessage.TriggerType.ON_REPEAT;
	}


	private void CreateCheckbox(ContentsType type)
	{
        _heroListComponent.imageButtonGo.SetActive(false);
        _heroListComponent.checkboxGo.SetActive(true);

		UICheckbox checkbox = _heroListComponent.checkboxGo.GetComponent<UICheckbox>();

		if (checkbox == null)
		    return;
		
		// The checkbox's first child holds the sprite that is skinned by grade.
		UISprite sprite = _heroListComponent.checkboxGo.transform.GetChild(0).GetComponent<UISprite>();
		NguiController.instance.ChangeHeroButton(sprite, _heroGrade, false, true);

		UIButtonMessage message = _heroListComponent.checkboxGo.GetComponent<UIButtonMessage>();
		message.target = gameObject;
		message.functionName = _btnMsgFunctionName;
		message.trigger = UIButtonMessage.Trigger.OnClick;
	}


	/// <summary>
	/// Called by name from the button message components; it passes this entry to the handler given
	/// to Init.
	/// </summary>
	void OnClickHeroEnhanceListButton()
	{
		UICheckbox checkbox = _heroListComponent.checkboxGo.GetComponent<UICheckbox> ();
		if (checkbox == null)
		{
		    return;
		}

        _enhanceMaterialButtonClick(this);
	}

	private void OnDestroy()
	{
		_heroListComponent = null;
	}	


	private void Update()
	{
	}

	public int GetTotalValue(HeroObject targetHeroObject)
	{
		return this.GetValue(targetHeroObject, this.count);
	}
	public int GetSingleValue(HeroObject targetHeroObject)
	{
		return this.GetValue(targetHeroObject, 1);
	}
	/// <summary>
	/// Exp stones give their per-target-grade value times numCount, for example 100 × 3 = 300. A
	/// hero material gives the expected exp from hero data and ignores numCount, so its total and
	/// single values match. Any other material gives 0.
	/// </summary>
	private int GetValue(HeroObject targetHeroObject, int numCount)
	{
		int value = 0;
		if (this._heroEnhanceMaterial is ExpStone)
		{
			ExpStone expStone = this._heroEnhanceMaterial as ExpStone;
			value = expStone.GetHeroEnhanceMaterialValue(targetHeroObject.heroProductTable.grade) * numCount;
		}
		else if (this._heroEnhanceMaterial is HeroObject)
		{
			HeroObject heroObject = this._heroEnhanceMaterial as HeroObject;
			value = Main.instance.myPlayerDataManager.playerData.heroData.GetExpectedHeroExp(targetHeroObject, heroObject);
		}
		return value;
	}
}
