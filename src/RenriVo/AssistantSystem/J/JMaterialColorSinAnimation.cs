using UnityEngine;

namespace RenriVo.AssistantSystem.J
{
	/// <summary>
	/// Pulses the material colour of renderers: every frame each channel that applyMask keeps (1)
	/// is the colour scaled by a factor swinging between from and to with the absolute sine of
	/// time * speed, like JTransform_PositionSinAnimation does for position. Channels masked out
	/// (0) keep the colour as it is. Without SetRenderers it pulses the renderers below itself.
	/// </summary>
	public class JMaterialColorSinAnimation : MonoBehaviour
	{
		public float from = 0f;

		public float to = 1f;

		public float speed = 1f;

		public Color color = Color.white;

		public Color applyMask = new Color(1, 1, 1, 1);

		private Renderer[] _renderers;

		public void SetRenderers(Renderer[] renderers)
		{
			_renderers = renderers;
		}

		public void ChangeColor(Color color)
		{
			this.color = color;
		}

		private void Update()
		{
			if (_renderers == null)
			{
				_renderers = GetComponentsInChildren<Renderer>(true);
			}

			float rate = Mathf.Lerp(from, to, Mathf.Abs(Mathf.Sin(Time.time * speed)));
			Color pulse = new Color(
				Mathf.Lerp(color.r, color.r * rate, applyMask.r),
				Mathf.Lerp(color.g, color.g * rate, applyMask.g),
				Mathf.Lerp(color.b, color.b * rate, applyMask.b),
				Mathf.Lerp(color.a, color.a * rate, applyMask.a));

			foreach (Renderer renderer in _renderers)
			{
				if (renderer != null)
				{
					renderer.material.color = pulse;
				}
			}
		}
	}
}
