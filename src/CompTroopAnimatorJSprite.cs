/*
 * Plays a troop's sprite animations from its movement and picks one of six facing directions from
 * the troop root's yaw. Init must run before Update, because it stores the movement source and the
 * root transform and builds the shared clip-name tables. Update switches between idle and walk
 * clips only when the move direction changes. PlayIdle, PlayAttack and CheerUp play their clips
 * when called.
 */
using UnityEngine;

public class CompTroopAnimatorJSprite : MonoBehaviour, ICompTroopAnimator
{
	Player.Component.Interface.ICompMovable	_moveHandler;

	Animation 		_anim;
	
	JSpritePlane	_jSpritePlane;
	/// <summary>
	/// Found lazily as the first JSpritePlane among the children, inactive ones included; if none
	/// exists it stays null and the search runs again on the next access.
	/// </summary>
	JSpritePlane jSpritePlane
	{
		get
		{
			if (_jSpritePlane == null)
			{
				JSpritePlane[] jspriteplanes = (JSpritePlane[])GetComponentsInChildren<JSpritePlane>(true);
				if(jspriteplanes != null && jspriteplanes.Length > 0)
				{
					_jSpritePlane = jspriteplanes[0];
				}
			}
			return _jSpritePlane;
		}
		set
		{
			_jSpritePlane = value;
		}
	}

	Transform		_topParentTransform;
	Vector3 		_oldMoveDirection 	= Vector3.zero;
	StateType		_state;



	enum StateType
	{
		IDLE = 0,
		WALK,
		ATTACK
	}
	
	/// <summary>
	/// Static, so the idle_0..idle_9 and walk_0..walk_9 names are built once and shared by every
	/// instance.
	/// </summary>
	static string[] idleAnimationNames = null;
	static string[] walkAnimationNames;

	public void Init(CompTroopObject compTroopObject)
	{
		_moveHandler = compTroopObject;
		_topParentTransform = compTroopObject.gameObject.transform;
		
		if(idleAnimationNames == null)
		{
			idleAnimationNames = new string[10];
			for(int i = 0; i < 10; ++i)
			{
				idleAnimationNames[i] = "idle_" + i;
			}
		}

		if(walkAnimationNames == null)
		{
			walkAnimationNames = new string[10];
			for(int i = 0; i < 10; ++i)
			{
				walkAnimationNames[i] = "walk_" + i;
			}
		}

		// The animation speed changes only for a positive attack speed rate.
		if(compTroopObject.troopObject.attackSpeedIncreaseRate > 0)
		{
			SetAnimationSpeed(compTroopObject.troopObject.attackSpeedIncreaseRate);
		}
	}

	// Use this for initialization
	void Start()
	{
		_state = StateType.IDLE;
	}
	
	// Update is called once per frame
	void Update()
	{
		Vector3 moveDirection = _moveHandler.GetMoveDirection();
		
		// Nothing happens while the move direction is unchanged, so clips restart only on a
		// change.
		if(moveDirection == _oldMoveDirection)
		{
			return;
		}
		
		_oldMoveDirection = moveDirection;
		
		int newDirNumber = GetDirectionNumber();
		
		if(_state == StateType.ATTACK)
		{
			if(_moveHandler.IsMoving() == true)
			{
				_state = StateType.WALK;
				if(jSpritePlane != null)
				{
					jSpritePlane.Play(walkAnimationNames[newDirNumber], false);
				}
			}
		}
		else
		{
			if(_moveHandler.IsMoving() == false)
			{
				if(_state == StateType.IDLE)
				{
					return;
				}
				_state = StateType.IDLE;
				if(jSpritePlane != null)
				{
					jSpritePlane.Play(idleAnimationNames[newDirNumber], false);
				}
			}
			else
			{
				_state = StateType.WALK;
				if(jSpritePlane != null)
				{
					jSpritePlane.Play(walkAnimationNames[newDirNumber], false);
				}
			} 
		}
	}

	public void PlayIdle()
	{
		int newDirNumber = GetDirectionNumber();

		jSpritePlane.Play("idle_" + newDirNumber, false);
	}
	
	public void PlayAttack(NotifyAnimationFinishedDelegate animFinishedCallback)
	{
		// The state goes to IDLE, so a later move plays walk, while a later stop plays no idle
		// clip.
		_state = StateType.IDLE;
		
		jSpritePlane.Play("attackA_" + GetDirectionNumber(), 
		                  animFinishedCallback, 
		                  true);
	}

	public void CheerUp()
	{
		_state = StateType.IDLE;
		
		jSpritePlane.Play("touch_3", false);
	}

	/// <summary>
	/// Scales degrees to a fraction of a turn and shifts it before rounding to a sector 0..5.
	/// Example: yaw 90 gives 0.25, and (0.25 - 0.041667) * 6 = 1.25 rounds to 1; yaw 355 rounds to
	/// 6, which wraps to 0.
	/// </summary>
	int GetDirectionNumber()
	{
		float rotation = _topParentTransform.eulerAngles.y * 0.00277777f;

		if(rotation < 0)
		{
			rotation = Mathf.Ceil(Mathf.Abs(rotation)) + rotation;
		} 
		else if(rotation > 1.0f)
		{
			rotation = Mathf.Abs(Mathf.Floor(rotation) - rotation);
		}

		int dir = Mathf.RoundToInt((rotation - 0.041667f) * 6.0f);

		if(dir == 6)
		{
			dir = 0;
		}
		
		return dir % 10;
	}

	public void SetAnimationSpeed(float speed)
	{
		jSpritePlane.globalSpeed = speed;
	}
}
