/*
 * Wraps a LayoutWindow in a top-left-anchored container under ScreenSizeManager's transform.
 * Create instantiates the prefab, copies the window's size and calls Attach. Attach reparents the
 * window into the container and sets the two links (window.currentFloating and titleBar.floating)
 * that DestroyWindow later clears. MoveTo clamps positions by the title bar's size, and
 * MoveToCenter centres the container in its parent.
 */
using UnityEngine;

public class FloatingWindow : MonoBehaviour
{
	public LayoutWindow window;

	public static FloatingWindow Create(LayoutWindow layoutWindow)
	{
		GameObject floatingObject = Instantiate(WindowFactory.instance.floatingWindowPrefab);
		RectTransform rect = floatingObject.GetComponent<RectTransform>();
		rect.SetParent(ScreenSizeManager.instance.transform, worldPositionStays: false);
		// The size is copied before Attach because Attach sizes the window from this container's
		// sizeDelta.
		rect.sizeDelta = layoutWindow.GetComponent<RectTransform>().sizeDelta;
		rect.anchorMin = new Vector2(0f, 1f);
		rect.anchorMax = new Vector2(0f, 1f);
		rect.pivot = new Vector2(0f, 1f);
		FloatingWindow floatingWindow = floatingObject.GetComponent<FloatingWindow>();
		floatingWindow.Attach(layoutWindow);
		return floatingWindow;
	}

	public void Attach(LayoutWindow w)
	{
		window = w;
		RectTransform rect = GetComponent<RectTransform>();
		RectTransform windowRect = w.GetComponent<RectTransform>();
		windowRect.SetParent(transform, worldPositionStays: false);
		windowRect.anchorMin = new Vector2(0f, 1f);
		windowRect.anchorMax = new Vector2(0f, 1f);
		windowRect.pivot = new Vector2(0f, 1f);
		windowRect.anchoredPosition = Vector2.zero;
		windowRect.sizeDelta = rect.sizeDelta;
		w.currentFloating = this;
		w.titleBar.floating = this;
	}

	public void DestroyWindow()
	{
		if (window != null)
		{
			window.currentFloating = null;
			if (window.titleBar != null)
			{
				window.titleBar.floating = null;
			}
		}
		Destroy(gameObject);
	}

	public void MoveTo(Vector2 anchoredPos)
	{
		RectTransform rect = GetComponent<RectTransform>();
		Rect parentRect = (rect.parent as RectTransform).rect;
		RectTransform titleRect = window.titleBar.GetComponent<RectTransform>();
		float width = titleRect.rect.width;
		float height = titleRect.rect.height;
		float halfWidth = width * 0.5f;
		float halfHeight = height * 0.5f;
		// The container may slide until half the title bar leaves the parent on any side. For
		// example, a parent 800 wide and a title bar 200 wide give x in [-100, 700].
		float minX = -halfWidth;
		float maxX = parentRect.width - width + halfWidth;
		float minY = -parentRect.height + height - halfHeight;
		float maxY = halfHeight;
		anchoredPos.x = Mathf.Clamp(anchoredPos.x, minX, maxX);
		anchoredPos.y = Mathf.Clamp(anchoredPos.y, minY, maxY);
		rect.anchoredPosition = anchoredPos;
	}

	public void MoveToCenter()
	{
		RectTransform rect = GetComponent<RectTransform>();
		RectTransform parent = rect.parent as RectTransform;
		float x = parent.rect.width * 0.5f - rect.rect.width * 0.5f;
		float y = parent.rect.height * 0.5f - rect.rect.height * 0.5f;
		// y is negated because the top-left anchor and pivot put the parent's top edge at y = 0,
		// with positive y pointing up.
		rect.anchoredPosition = new Vector2(x, -y);
	}
}
