using UnityEngine;

namespace RenriVo.GUI.WhiteInOut
{
	/// <summary>
	/// Full-screen white cover faded over the screen while a game mode loads. Title creates it once from the
	/// Managers prefab. WhiteOut shows the cover and fades it up to opaque white; WhiteIn fades it
	/// back to clear and then hides it, so an inactive GameObject means no cover on screen.
	/// </summary>
	public class WhiteInOut : MonoBehaviour
	{
		public static WhiteInOut instance { get; private set; }

		public UIWidget whiteWidget;			///< The white sprite or texture covering the screen.

		private float _fromAlpha;
		private float _toAlpha;
		private float _duration;
		private float _elapsedTime;

		void Awake()
		{
			instance = this;
			whiteWidget.alpha = 0f;
			gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			instance = null;
		}

		/// <summary>
		/// Shows the cover and fades it from its current alpha to opaque over duration seconds.
		/// </summary>
		public void WhiteOut(float duration)
		{
			gameObject.SetActive(true);
			StartFade(1f, duration);
		}

		/// <summary>
		/// Fades the cover from its current alpha to clear over duration seconds, then hides it.
		/// </summary>
		public void WhiteIn(float duration = 1f)
		{
			StartFade(0f, duration);
		}

		private void StartFade(float toAlpha, float duration)
		{
			_fromAlpha = whiteWidget.alpha;
			_toAlpha = toAlpha;
			_duration = duration;
			_elapsedTime = 0f;
		}

		void Update()
		{
			_elapsedTime += Time.deltaTime;
			float rate = _duration > 0f ? Mathf.Clamp01(_elapsedTime / _duration) : 1f;
			whiteWidget.alpha = Mathf.Lerp(_fromAlpha, _toAlpha, rate);

			if (rate >= 1f && _toAlpha <= 0f)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
