/*
 * Registers the singleton and sets the default cursor. For each new non-null player it follows the
 * predicted model's focused item, showing the eye cursor and passing the item to the floating
 * title while one is focused. A debug button logs a few lines per click.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LinkedHudCanvas : GModel
{
	public static LinkedHudCanvas Inst;
	[SerializeField] LinkedHudItem _linkedItemTitlePrefab;
	[SerializeField] Texture2D _cursorIco;
	[SerializeField] Texture2D _cursorEyeIco;
	[SerializeField] Button bt;
	IDisposable _focusDsp;

	void Start()
	{
		Inst = this;

		// Each click logs on every hundredth frame, five times.
		bt.onClick.AsObservable()
            .SelectMany(x => Observable.EveryUpdate()
                .Where(a => UnityEngine.Time.frameCount % 100 == 0)
                .Take(5)
            )
            .Subscribe(x => Debug.Log($"{x} PUPUPU"));



        var hottestSequence = Observable.EveryFixedUpdate()
			.Where(x => UnityEngine.Random.value > 0.995f)
			.Select(x => $"A1:{Time.frameCount}");

		Observable.EveryFixedUpdate()
			.Where(x => UnityEngine.Random.value > 0.2f)
			.Select(x => $"A2:{Time.frameCount}")
			.SkipUntil(hottestSequence);


		// The hotspot is at (128, 128) in the cursor texture.
		Cursor.SetCursor(_cursorIco, Vector2.one * 128, CursorMode.Auto);

		Player.InstRx
			.Where(x => x != null)
			.Subscribe(x =>
			{
				// The previous player's focus subscription ends when a new player comes.
				_focusDsp?.Dispose();
				_focusDsp = x.PredictModel.FocusedItemRx
					.Subscribe(a =>
					{
						if (a != null) Cursor.SetCursor(_cursorEyeIco, Vector2.one * 128, CursorMode.Auto);
						else Cursor.SetCursor(_cursorIco, Vector2.one * 128, CursorMode.Auto);

						// A null focus hides the title and a non-null one retargets it.
						_linkedItemTitlePrefab.SetTarget(a);

					})
					.AddTo(this);
			})
			.AddTo(this);

	}

	void _BuildPickupMsg(UItemContainer touchedItemContainer)
	{
	}
}
