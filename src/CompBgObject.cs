using NGUI;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.Troop;
using UnityEngine;
using LocalizationSystem;
using RenriVo.Base;

/// <summary>
/// 배경 오브젝트 인터페이스를 구현하는 식별 컴포넌트
/// </summary>
public abstract class CompBgObject : MonoBehaviour
{
	/// <summary>
	/// The order of these values is the index into _points, so it must not be rearranged.
	/// </summary>
	public enum PointType
	{
		N = 0,
		S,
		E,
		W,
		NE,
		NW,
		SE,
		SW,
		CENTER,
	}
	
	/// <summary>
	/// 정보창 타입
	/// </summary>
	public enum InfoUiType
	{
		/// <summary>
		/// NONE must stay 0 because LateUpdate compares against it to decide whether to hide the
		/// UI.
		/// </summary>
		NONE = 0,
		TOUCH_ACITON_BUTTON,
		INFORMATION_ICON,
	}
	

	/// <summary>
	/// 배경 오브젝트 객체
	/// </summary>
	protected BgObject _bgObject = null;

	/// <summary>
	/// 배경 오브젝트 테이블
	/// </summary>
    protected BgProductTable _bgProductTable = null;

	/// <summary>
	/// 배경 오브젝트 리소스 테이블
	/// </summary>
    protected BgResourceTable _bgResourceTable = null;

	/// <summary>
	/// 플레이어 데이터
	/// </summary>
	protected PlayerData _playerData = null;
    
	/// <summary>
	/// HP를 표시할 위치
	/// </summary>
	protected Transform _transHpPos = null;
    
	/// <summary>
	/// OneClick 버튼을 표시할 위치
	/// </summary>
    protected Transform _transOneClickPos = null;

	/// <summary>
	/// 이전 정보 UI 타입
	/// </summary>
	private InfoUiType _oldInfoUiType;

	/// <summary>
	/// 터치 액션 버튼
	/// </summary>
	protected TouchActionButton _touchActionButton = null;

	/// <summary>
	/// 인포메이션 아이콘
	/// </summary>
	protected InformationIcon _informationIcon = null;

	/// <summary>
	/// UI 체력이 가득 찼는지 여부
	/// </summary>
	private bool _isMaxHp = false;

	/// <summary>
	/// 좌표 계산이 끝났는지 여부
	/// </summary>
	protected bool _isDonePointsCalc = false;
	
	/// <summary>
	/// 4면 8꼭지점 + 중앙의 좌표를 저장할 배열
	/// </summary>
    protected Vector3[] _points = new Vector3[9];//4면 8꼭지점 + 중앙좌표.

	/// <summary>
	/// 중앙 게임 오브젝트
	/// </summary>
	public GameObject centerGo
	{
		get;
		protected set;
	}

	/// <summary>
	/// 리소스 게임 오브젝트
	/// </summary>
    public GameObject resourceGo
    {
        get;
        protected set;
    }

	/// <summary>
	/// 체력게이지를 표현할 위치
	/// </summary>
	public Vector3 hpPos
	{
		// Returns zero when no HP anchor has been assigned.
		get
		{
			if(_transHpPos != null)
			{
				return _transHpPos.position;
			}
			
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// 입구의 위치
	/// </summary>
	public virtual Vector3 doorPos
	{
		get
		{
			return Vector3.zero;
		}
	}

	/// <summary>
	/// 터치 액션 버튼을 표현할 위치
	/// </summary>
	public Vector3 touchActionButtonPos
	{
		get
		{
			if(_transOneClickPos != null)
			{
				return _transOneClickPos.position;
			}
			
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// 터치 이벤트를 받았을때 실행할 함수
	/// </summary>
	public CallbackDelegate OnTouchAction
	{
		get;
		protected set;
	}
	
	/// <summary>
	/// 정보를 표기할 UI 타입(TouchActionButton 또는 InformatinIcon)
	/// </summary>
	public InfoUiType infoUiType
	{
		get;
		set;
	}

	/// <summary>
	/// 터치 액션 버튼을 활성화 한다.
	/// </summary>
	/// <param name="active">활성화 체크</param>
	public virtual void ActiveTouchActionButton(bool active = true)
	{
		if(_touchActionButton != null)
		{
			_touchActionButton.Activate(active);
		}
	}
	
	/// <summary>
	/// 인포메이션 아이콘을 활성화 한다.
	/// </summary>
	/// <param name="active">활성화 체크</param>
	public virtual void ActiveInformationIcon(bool active = true)
	{
		if(_informationIcon != null)
		{
			_informationIcon.Activate(active);
		}
	}

	/// <summary>
	/// 터치 이벤트를 실행한다.
	/// </summary>
	public virtual void RunTouchAction()
	{
		// Clears the UI type first, so the icon or button is hidden on the next LateUpdate unless
		// Update sets it again.
		infoUiType = InfoUiType.NONE;
		
		if(OnTouchAction != null)
		{
			OnTouchAction();
		}
	}
	
	/// <summary>
	/// 정보 UI를 갱신한다.
	/// </summary>
	/// <returns>
	/// 인포메이션 아이콘이 활성화 되면 true를 리턴한다.
	/// </returns>
	protected virtual bool UpdateInformationUi()
	{
		// Reset every call, so subclasses that call base must set the type again each frame. A
		// false return tells them to leave it at NONE.
		infoUiType = InfoUiType.NONE;
		
		if(Main.instance.gameMode != Main.GameModeType.BUILD)
		{
			return false;
		}

		// UI 체력이 가득찬 경우에만 보여준다.(기존 실제 체력이 가득찬게 아닌 HP 바가 가득차는 것)
		if(_isMaxHp == false && _bgObject is IDestructible)
		{
			IDestructible destructible = _bgObject as IDestructible;

			if(destructible.progressHP != 1.0f)
			{
				return false;
			}
			
			_isMaxHp = true;
		}
		
		// 업그레이드 중일 경우에는 보여주지 않는다.
		IBgUpgradable upgradable = _bgObject as IBgUpgradable;
		
		if(upgradable != null && upgradable.isBeingUpgraded == true)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// 정보 UI를 활성화 한다.
	/// </summary>
	/// <returns>
	/// 활성화되어 있으면 true를 리턴 한다.
	/// </returns>
	public virtual bool ActivateInformationUi()
	{
		return true;
	}

	/// <summary>
	/// 정보 UI를 비활성화 한다.
	/// </summary>
	protected virtual void DeactivateInformationUi()
	{
		// Drops the cached references so the next activation fetches fresh UI.
		NguiController.instance.DestroyInformationUi(_bgObject.id, false);

		_touchActionButton = null;
		_informationIcon = null;
	}
	
	/// <summary>
	/// 초기화 한다.
	/// </summary>
	/// <param name="bgObject"></param>
	public virtual void Init(BgObject bgObject)
	{
        _bgObject = bgObject;
		_playerData = bgObject.bgData.playerData;
        _bgProductTable = bgObject.bgProductTable;
        _bgResourceTable = bgObject.bgResourceTable;
		// Re-Init resets the UI type and the touch callback. Subclasses set OnTouchAction after
		// calling base.Init.
		infoUiType = InfoUiType.NONE;
		OnTouchAction = null;
	}
	
	/// <summary>
	/// 정보를 배치 하기가 적당할때 불리우는 함수
	/// </summary>
	public virtual void Arrange()
	{
		if(_bgObject != null)
		{
			CalculatePositions();
		}
	}
	
	/// <summary>
	/// 4면 8꼭지점 + 중앙의 좌표 정보를 배열로 넘겨준다.
	/// </summary>
	public Vector3[] points
	{
		get
		{
			// Null until CalculatePositions has run. centerPoint then falls back to zero, while
			// the GetInnerPosition and GetRandomInnerPosition overloads would throw.
			if(_isDonePointsCalc == false)
			{
				return null;
			}
			
			return _points;
		}
	}
	
	/// <summary>
	/// 중앙 좌표를 넘겨준다.
	/// </summary>
	public Vector3 centerPoint
	{
		get
		{
			if(points == null)
			{
				return Vector3.zero;
			}
			
			return points[(int)PointType.CENTER];
		}
	}
	
	/// <summary>
	/// 특정 타입에 맞는 4면 8꼭지점 좌표 정보를 리턴한다.
	/// </summary>
	/// <returns>
	/// 특정 타입에 맞는 좌표 정보<see cref="Vector3"/>
	/// </returns>
  	public Vector3 GetInnerPosition(PointType pointType)
    {
        return points[(int)pointType];
    }
  	
	/// <summary>
	/// 특정 좌표가 내부에 있으면 그대로 반환, 외부에 있으면 그 방향에 가깝게 리턴한다.
	/// </summary>
	/// <param name="pos">계산할 좌표<see cref="Vector3"/></param>
	/// <returns>
	/// 계산된 좌표<see cref="Vector3"/>
	/// </returns>
    public Vector3 GetInnerPosition(Vector3 pos)
    {
        // Clamps x to the W..E range and z to the S..N range, and always returns y 0.
        return new Vector3(Mathf.Clamp(pos.x, points[(int)PointType.W].x, points[(int)PointType.E].x),
            0, Mathf.Clamp(pos.z, points[(int)PointType.S].z, points[(int)PointType.N].z));
    }
    
	/// <summary>
	/// 특정 좌표가 내부에 있으면 그대로 반환, 외부에 있으면 그 방향에 가깝게 리턴하는데 0.0 지점에 붙지 않게 한다.
	/// </summary>
	/// <param name="pos">계산할 좌표<see cref="Vector3"/></param>
	/// <returns>
	/// 계산된 좌표<see cref="Vector3"/>
	/// </returns>
    public Vector3 GetRandomInnerPosition(Vector3 pos)
    {
        Vector3 returnPos = GetInnerPosition(pos);
        
        // A point clamped onto the N or S edge slides along x; otherwise it slides along z. The
        // result stays on the inner rectangle's border.
        if (returnPos.z == points[(int)PointType.N].z || returnPos.z == points[(int)PointType.S].z)
        {
            returnPos.x = Random.Range(points[(int)PointType.W].x, points[(int)PointType.E].x);	
        }
        else
        {
            returnPos.z = Random.Range(points[(int)PointType.S].z, points[(int)PointType.N].z);
        }
        
        return returnPos;
    }
	
	/// <summary>
	/// 무작위 한 좌표 값을 넘겨준다.
	/// </summary>
	/// <returns>
	/// 무작위로 생성된 좌표
	/// </returns>
    public Vector3 GetRandomInnerPosition()
    {
        Vector3 position = new Vector3(
            Random.Range(points[(int)PointType.W].x, points[(int)PointType.E].x),
            0,
            Random.Range(points[(int)PointType.N].z, points[(int)PointType.S].z)
        );

        // Chooses one of four edges, so the point lies on the inner rectangle's border.
        int rand = Random.Range(0, 4);

        switch (rand)
        {
            case 0:
                position.z = points[(int)PointType.N].z;
                break;
            case 1:
                position.z = points[(int)PointType.S].z;
                break;
            case 2:
                position.x = points[(int)PointType.W].x;
                break;
            case 3:
                position.x = points[(int)PointType.E].x;
                break;
        }
        
        return position;
    }
	
	/// <summary>
	/// 넘겨받은 값에 알맞은 랜덤위치를 리턴하는 함수(0:세로, 1:가로)
	/// </summary>
	/// <param name="random">0은 세로, 1은 가로</param>
	/// <returns>
	/// 계산된 포지션
	/// </returns>
    public Vector3 GetRandomInnerPosition(int random)
    {
        Vector3 position = new Vector3(
                                Random.Range(points[(int)PointType.W].x,points[(int)PointType.SE].x),
                                0,
                                Random.Range(points[(int)PointType.S].z,points[(int)PointType.W].z)
                            );

        switch (random)
        {
            case 0:
                position.z = points[(int)PointType.S].z;
                break;
            case 1:
                position.x = points[(int)PointType.W].x;
                break;
        }
        
        return position;
    }

	/// <summary>
	/// 포지션을 계산한다.
	/// </summary>
	public virtual void CalculatePositions()
    {
        // Example: tileSize 4, innerTileSize 3 gives edgeDistance 0.5. CENTER is
        // position+(2,0,-2), N is +(2,0,-0.5), S is +(2,0,-3.5), E is +(3.5,0,-2), W is
        // +(0.5,0,-2). The tile extends in +x and -z from position.
        float tileSize = _bgObject.bgResourceTable.tileSize;
        float innerTileSize = _bgObject.bgResourceTable.innerTileSize;
        float edgeDistance = (tileSize - innerTileSize) / 2.0f;

        _points[(int)PointType.CENTER] = _bgObject.position + new Vector3(tileSize / 2.0f, 0, -(tileSize / 2.0f));
        _points[(int)PointType.N] = _bgObject.position + new Vector3(tileSize / 2.0f, 0, -edgeDistance);
        _points[(int)PointType.S] = _bgObject.position + new Vector3(tileSize / 2.0f, 0, -(tileSize - edgeDistance));
        _points[(int)PointType.E] = _bgObject.position + new Vector3(tileSize - edgeDistance, 0, -(tileSize / 2.0f));
        _points[(int)PointType.W] = _bgObject.position + new Vector3(edgeDistance, 0, -(tileSize / 2.0f));

        // 이하 단순히 향하는 방향을 찾는 포인트
        _points[(int)PointType.NE] = _bgObject.position + new Vector3(tileSize - edgeDistance, 0, -edgeDistance);
        _points[(int)PointType.NW] = _bgObject.position + new Vector3(edgeDistance, 0, -edgeDistance);
        _points[(int)PointType.SE] = _bgObject.position + new Vector3(tileSize - edgeDistance, 0, -(tileSize - edgeDistance));
        _points[(int)PointType.SW] = _bgObject.position + new Vector3(edgeDistance, 0, -(tileSize - edgeDistance));

        _isDonePointsCalc = true;
    }
	
	/// <summary>
	/// Only build mode computes the UI type. In other modes it is reset to NONE.
	/// </summary>
	protected virtual void Update()
	{
		if(Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			UpdateInformationUi();
		}
		else
		{
			infoUiType = InfoUiType.NONE;
		}
	}
	
	protected virtual void LateUpdate()
	{
		// 정보 UI를 표시한다.
		if(infoUiType != InfoUiType.NONE)
		{
			ActivateInformationUi();
		}
		// 정보 UI를 표시하는 순간에만 숨긴다.
		else if(_oldInfoUiType != InfoUiType.NONE)
		{
			DeactivateInformationUi();
		}

		_oldInfoUiType = infoUiType;


		if(RenriVoUtility.tempValue == true)
		{
			RenriVoUtility.SaveHp(false);
		}
	}

	protected virtual void OnDisable()
	{
		if(NguiController.instance != null)
		{
			// Removes the UI with false, unlike OnDestroy, which passes true. The instance check
			// covers shutdown.
			NguiController.instance.DestroyInformationUi(_bgObject.id, false);
		}
	}

	/// <summary>
	/// 객체가 파괴될때 불리는 함수
	/// </summary>
    protected virtual void OnDestroy()
    {
		// Must run before _bgObject is cleared, because its id is needed.
		if(NguiController.instance != null)
		{
			NguiController.instance.DestroyInformationUi(_bgObject.id, true);
		}

		centerGo = null;
		resourceGo = null;
		_bgObject = null;
		_bgProductTable = null;
		_bgResourceTable = null;
		_playerData = null;
		_transHpPos = null;
		_transOneClickPos = null;
		OnTouchAction = null;
		_touchActionButton = null;
		_informationIcon = null;
    }

	/// <summary>
	/// 건물위에 배치되는 객체와 만나면 이벤트 받는 함수
	/// </summary>
	/// <param name='obj'>
	/// 받는 이벤트<see cref="System.Object"/>
	/// </param>
	public virtual void OnObjectMovingOnBgObject(object obj)
	{
	}

	/// <summary>
	/// 빌드모드에 올려진후 보여줘야 할때 불러지는 함수
	/// </summary>
	protected virtual void AnimationStart()
	{
	}

	/// <summary>
	/// 빌드모드에서 숨겨야할때 불러지는 함수
	/// </summary>
	protected virtual void AnimationStop()
	{
	}
}
