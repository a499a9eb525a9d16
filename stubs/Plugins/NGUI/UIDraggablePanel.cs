// Replacement of NGUI: UIDraggablePanel.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
	// Axes the contents move along.
	public Vector3 scale = Vector3.one;
	public Vector2 relativePositionOnReset = Vector2.zero;

	[SerializeField] UIScrollBar mHorizontal;
	[SerializeField] UIScrollBar mVertical;
	bool mIgnoreCallbacks = false;

	public UIScrollBar horizontalScrollBar
	{
		get { return mHorizontal; }
		set
		{
			if (mHorizontal != null) mHorizontal.onChange -= OnScrollBar;
			mHorizontal = value;
			Listen();
		}
	}

	public UIScrollBar verticalScrollBar
	{
		get { return mVertical; }
		set
		{
			if (mVertical != null) mVertical.onChange -= OnScrollBar;
			mVertical = value;
			Listen();
		}
	}

	void Start()
	{
		Listen();
	}

	// Follows the bars when they move, and sets them from the current position.
	void Listen()
	{
		if (mHorizontal != null)
		{
			mHorizontal.onChange -= OnScrollBar;
			mHorizontal.onChange += OnScrollBar;
		}
		if (mVertical != null)
		{
			mVertical.onChange -= OnScrollBar;
			mVertical.onChange += OnScrollBar;
		}
		UpdateScrollbars();
	}

	// Bounds of the widgets below, in the panel's local space.
	public Bounds bounds
	{
		get
		{
			Transform root = transform;
			UIWidget[] ws = GetComponentsInChildren<UIWidget>();
			if (ws.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (UIWidget w in ws)
			{
				Transform t = w.cachedTransform;
				for (int i = 0; i < 4; ++i)
				{
					// Each widget is taken as a unit square centred on its transform, so a widget
					// with an off-centre pivot gives other bounds here than in NGUI, which
					// measures a widget from its own size and pivot.
					Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, 0f);
					Vector3 p = root.InverseTransformPoint(t.TransformPoint(corner));
					min = Vector3.Min(min, p);
					max = Vector3.Max(max, p);
				}
			}
			Bounds b = new Bounds(min, Vector3.zero);
			b.Encapsulate(max);
			return b;
		}
	}

	// Moves the contents so the clip area sits at (x, y) of their extent: 0 = left/top, 1 = right/bottom.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel panel = GetComponent<UIPanel>();
		Bounds b = bounds;
		if (panel == null || b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = panel.clipRange;
		if (cr.z <= 0f || cr.w <= 0f) return;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
		float oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);
		// With updateScrollbars true nothing moves here and only the bars are set; NGUI's
		// UIDraggablePanel moves the contents in both cases and then also sets the bars.
		if (!updateScrollbars)
		{
			Vector3 pos = transform.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			transform.localPosition = pos;
			if (scale.x != 0f) cr.x = ox;
			if (scale.y != 0f) cr.y = oy;
			panel.clipRange = cr;
		}
		else
		{
			UpdateScrollbars();
		}
	}

	public void ResetPosition()
	{
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	// Sets the bars from where the clip area is within the contents.
	public void UpdateScrollbars()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null) return;
		Vector4 cr = panel.clipRange;
		if (cr.z <= 0f || cr.w <= 0f) return;
		Bounds b = bounds;
		mIgnoreCallbacks = true;
		if (mHorizontal != null) SetBar(mHorizontal, b.min.x, b.max.x, cr.x - cr.z * 0.5f, cr.x + cr.z * 0.5f, false);
		if (mVertical != null) SetBar(mVertical, b.min.y, b.max.y, cr.y - cr.w * 0.5f, cr.y + cr.w * 0.5f, true);
		mIgnoreCallbacks = false;
	}

	static void SetBar(UIScrollBar sb, float contentMin, float contentMax, float viewMin, float viewMax, bool inverted)
	{
		float size = contentMax - contentMin;
		float view = viewMax - viewMin;
		if (size <= view)
		{
			sb.barSize = 1f;
			sb.scrollValue = 0f;
			return;
		}
		sb.barSize = view / size;
		float before = viewMin - contentMin;
		float after = contentMax - viewMax;
		float val = before / (before + after);
		sb.scrollValue = inverted ? 1f - val : val;
	}

	void OnScrollBar(UIScrollBar sb)
	{
		if (mIgnoreCallbacks) return;
		float x = (mHorizontal != null) ? mHorizontal.scrollValue : 0f;
		float y = (mVertical != null) ? mVertical.scrollValue : 0f;
		SetDragAmount(x, y, false);
	}
}
