/*
 * Floating title: SetTarget writes the item ID and shows or hides it, and Update pins it to the
 * target's projected position.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LinkedHudItem : GModel
{
	[SerializeField] RectTransform _canvasRect;
	[SerializeField] Text _txtItemTitle;
	Transform _target;
	RectTransform _rtr;
	public Vector3 worldOffset;

	void Awake()
	{
		_rtr = GetComponent<RectTransform>();
	}

	public void SetTarget(UItemContainer target)
	{
		if (target != null)
		{
			_txtItemTitle.text = target.ItemEntry.ID;
			_target = target.transform;
			Update();
		}
		gameObject.SetActive(target != null);
	}

	void Update()
	{
		if (_target == null) return;

		Vector2 viewportPoint = Camera.main.WorldToViewportPoint(_target.transform.position + worldOffset);

		// Viewport 0..1 is recentred on the canvas middle, e.g. x 0.75 on an 800-wide canvas gives
		// 200.
		Vector2 final = new Vector2(
			_canvasRect.sizeDelta.x * (viewportPoint.x - 0.5f),
			_canvasRect.sizeDelta.y * (viewportPoint.y - 0.5f)
		);

		_rtr.anchoredPosition = final;
	}
}
