/*
 * Entity that shrinks to zero scale over one second and is destroyed just after the tween ends.
 */
using DG.Tweening;
using UnityEngine;

public class UChest : CEntity {
    public override void EntityDestroy() {
        transform.DOScale(Vector3.zero, 1).SetEase(Ease.Linear);
        Destroy(gameObject, 1.1f);
    }

	public void Picked() {
	}
}
