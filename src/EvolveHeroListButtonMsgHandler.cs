/*
 * Shows one stage of a hero evolution tree, using the product table's name and face. On a tap it
 * marks itself as the window's selection and asks the window to refresh the hero info.
 */
using UnityEngine;

using Player.Hero;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Components.ListComponentUtility;

public class EvolveHeroListButtonMsgHandler : MonoBehaviour {

	public HeroObject buttonHeroObject{get; private set;}

	private HeroProductTable _heroProductTable;

	public HeroListComponent buttonHeroListComponent{get; private set;}

	private HeroEvolutionTreeWindow _heroEvolutionTreeWindow;

	public void Init(HeroEvolutionTreeWindow heroEvolutionTreeWindow, HeroProductTable heroProductTable, bool isLast)
	{
		_heroEvolutionTreeWindow = heroEvolutionTreeWindow;

		_heroProductTable = heroProductTable;

		// Init makes no null checks, so the table, its resource table and a HeroListComponent on
		// this object are all required.
		buttonHeroListComponent = gameObject.GetComponent<HeroListComponent>();

		buttonHeroListComponent.mainTexture.mainTexture = _heroProductTable.heroResourceTable.heroFaceTexture;

	   	buttonHeroListComponent.nameLabel.text = _heroProductTable.name;

		buttonHeroListComponent.heroGradeComponent.Init(_heroProductTable, true);

		if(isLast)
			buttonHeroListComponent.NextArrow.SetActive(false);

		// NGUI 버튼 이벤트 포커싱하기 힘드니까 버튼 처리 다시
		UIButtonMessage sendMessage = buttonHeroListComponent.imageButtonGo.GetComponent<UIButtonMessage>();
		sendMessage.target = gameObject;
		sendMessage.functionName = "OnClickHeroListButton";
		sendMessage.trigger = UIButtonMessage.Trigger.OnClick;
	}
	
	void OnClickHeroListButton()
	{
		// This button turns its own effect on after HideAllSelectedEffect returns, so that call
		// cannot undo it.
		_heroEvolutionTreeWindow.HideAllSelectedEffect();
		
		buttonHeroListComponent.selectedEffectGo.SetActive(true);
		
		// 선택한 캐릭터 정보 
		_heroEvolutionTreeWindow.selectedheroProductTable = _heroProductTable;
		
		// 현재 영웅정보 세팅
		_heroEvolutionTreeWindow.SetHeroInfo();
	}
}
