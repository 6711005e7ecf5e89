/*
 * Tracks scene objects keyed by a byte id from network messages. A delete message's first byte
 * selects the object to destroy and forget, and ClearAll destroys and forgets every entry. inst
 * points to the instance that woke most recently.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaticPrefabManager : GModel {
	public static StaticPrefabManager inst;
    public Dictionary<byte, Transform> list = new Dictionary<byte, Transform>();

	private void Awake() {
		inst = this;
	}

    public void OnCreateEntity(netbuf_s nbuf) {
    }

	public void OnDeleteEntity(netbuf_s nbuf) {
		byte indx = nbuf.getByte();
		if (list.ContainsKey(indx)) {
			Destroy(list[indx].gameObject);
			list.Remove(indx);
		}
	}

	public void ClearAll() {
        foreach (Transform t in list.Values) {
            Destroy(t.gameObject);
        }
        list.Clear();
    }
}
