// Stand-in of Unity's Standard Assets used here: Utility FPSCounter (with the project's ResetAvg) and ImageEffects ImageEffectBase.
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Utility
{
	public class FPSCounter : MonoBehaviour
	{
		const float fpsMeasurePeriod = 0.5f;
		const string display = "{0} FPS (avg {1})";

		int periodFrames;
		float periodTime;
		int avgFrames;
		float avgTime;
		Text m_Text;

		public int CurrentFps { get; private set; }

		public int AverageFps
		{
			get { return avgTime > 0f ? Mathf.RoundToInt(avgFrames / avgTime) : 0; }
		}

		void Start()
		{
			m_Text = GetComponent<Text>();
		}

		void Update()
		{
			float dt = Time.unscaledDeltaTime;
			periodFrames++;
			periodTime += dt;
			avgFrames++;
			avgTime += dt;
			if (periodTime >= fpsMeasurePeriod)
			{
				CurrentFps = Mathf.RoundToInt(periodFrames / periodTime);
				periodFrames = 0;
				periodTime = 0f;
				if (m_Text != null) m_Text.text = string.Format(display, CurrentFps, AverageFps);
			}
		}

		// starts the running average again
		public void ResetAvg()
		{
			avgFrames = 0;
			avgTime = 0f;
		}
	}
}

namespace UnityStandardAssets.ImageEffects
{
	[RequireComponent(typeof(Camera))]
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;
		Material m_Material;

		protected virtual void Start()
		{
			// Standard Assets first disables the effect when SystemInfo.supportsImageEffects is
			// false; this stub checks only that the shader is set and supported.
			if (!shader || !shader.isSupported) enabled = false;
		}

		protected Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new Material(shader);
					m_Material.hideFlags = HideFlags.HideAndDontSave;
				}
				return m_Material;
			}
		}

		protected virtual void OnDisable()
		{
			if (m_Material) DestroyImmediate(m_Material);
		}
	}
}
