/*
 * Scales the object's x position to the current GUI width, treating the authored x as measured on
 * a 1080-wide layout. For example, x 540 becomes 360 at a width of 720, while y and z are
 * unchanged. Awake stores the authored position, so repeated SetPosition calls do not compound.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;

namespace RenriVo
{
	namespace GUI
	{
		public class NguiHudPositionCalculator : MonoBehaviour
		{
			private Vector3 _orgLocalPosition;
			
			void Awake()
			{
				_orgLocalPosition = transform.localPosition;
			}
			
			void Start()
			{
				SetPosition();
			}

			public void SetPosition()
			{
				float screenRate = _orgLocalPosition.x / 1080f;

				this.transform.localPosition = new Vector3(JGUI.instance.width * screenRate, transform.localPosition.y, transform.localPosition.z);
			}
		}
	}
}
