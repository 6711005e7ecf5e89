/*
 * Holds the local player unit in a static reactive property, records its server guid when it is
 * set, and resets the property when this component is destroyed.
 */
using TMPro;
using UniRx;
using UnityEngine;

public class Player : GModel {
    public static ReactiveProperty<UPlayer> InstRx = new ReactiveProperty<UPlayer>();
    public static ObjectGuid ServerGuid {get; private set;} 

    public static void SetPlayer(UPlayer pl) {
        InstRx.Value = pl;
        ServerGuid    = pl.ds.Guid;
    }

    public static bool IsIt(Transform that) {
        return InstRx.Value && InstRx.Value.transform.Equals(that);
    }

    private void OnDestroy() {
        InstRx = new ReactiveProperty<UPlayer>();
    }
}
