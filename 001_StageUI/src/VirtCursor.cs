/*
 * Places this UI element on the canvas from vcpos, a normalized position clamped to 0..1 each
 * frame.
 */
using UnityEngine;

public class VirtCursor : MonoBehaviour
{
	public Canvas canvas;
	public static VirtCursor Inst;
	public Vector2 vcpos;

	RectTransform rtr;

	void Awake()
	{
		Inst = this;
		rtr = GetComponent<RectTransform>();
	}

	void Update()
	{
		vcpos.x = Mathf.Clamp01(vcpos.x);
		vcpos.y = Mathf.Clamp01(vcpos.y);

		RectTransform crt = canvas.GetComponent<RectTransform>();

		// e.g. on a 1000-wide canvas x 0 gives -500 and 0.5 gives 0.
		rtr.anchoredPosition = new Vector2(
			vcpos.x * crt.sizeDelta.x - crt.sizeDelta.x * 0.5f,
			vcpos.y * crt.sizeDelta.y - crt.sizeDelta.y * 0.5f
		);
	}
}
