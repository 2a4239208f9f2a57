using UnityEngine;
using UnityEngine.UI;

public class CustomCanvasScaler : CanvasScaler
{
	private Canvas m_RootCanvas;

	const float kLogBase = 2; // This controls the speed of which the resolution is scaled at. I recommend only to set this bigger then or equal to 2

	#region Protected Functions

    protected override void OnEnable()
	{
		m_RootCanvas = GetComponent<Canvas>();
		base.OnEnable();
	}

	protected override void HandleScaleWithScreenSize()
	{
		// this just gets the resolution of the camera/screen
		Vector2 screenSize;
		if (m_RootCanvas.worldCamera != null)      // this is for camera UI (e.g. camera follows player as overlay)
		{
			var camera = m_RootCanvas.worldCamera;
			screenSize = new Vector2(camera.pixelWidth, camera.pixelHeight);
		}
		else      // this is what you use for screen UI, like life, etc. 
		{
			screenSize = new Vector2(Screen.width, Screen.height);
		}

		var display = m_RootCanvas.targetDisplay;
		// Display 0 keeps the camera or screen size; other displays replace it only when that
		// index exists.
		if (display > 0 && display < Display.displays.Length)
		{
			var disp = Display.displays[display];
			screenSize = new Vector2(disp.renderingWidth, disp.renderingHeight);
		}

		// now screen size is determined lets calculate a new scale
		float scaleFactor = 0;
		switch (m_ScreenMatchMode)
		{
			case ScreenMatchMode.MatchWidthOrHeight:
			{
				// Blending in log space keeps the match symmetric: reference 1920x1080 on
				// 3840x1080 at match 0.5 gives log ratios 1 and 0, average 0.5, scale 2^0.5, about
				// 1.41.
				float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
				float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
				float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
				scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
				break;
			}

			// Expand takes the smaller ratio so the whole reference area fits; Shrink takes the
			// larger so it fills the screen.
			case ScreenMatchMode.Expand:
			    scaleFactor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
				break;

			case ScreenMatchMode.Shrink:
				scaleFactor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
				break;
		}
		
		SetScaleFactor(scaleFactor);
		SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
	}

	#endregion
}
