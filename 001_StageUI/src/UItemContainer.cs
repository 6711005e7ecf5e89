/*
 * Network-driven item container that stays inactive until EntityStart. EntityStart positions it,
 * looks up the item prototype by EntryId, instantiates that prefab as a child and then activates
 * it. Changes to the position fields re-run _Transform.
 */
using UnityEngine;

public class UItemContainer : CEntity { // ItemContainer
    [SerializeField] private Transform _devMarker;
    public ItemContainerData ds = new ItemContainerData();

    public override EntityData dto { get { return ds; } }

    public ItemProto ItemEntry { get; private set; }

    private void Awake() {
        AddFieldListener(eItemContainerFields.POSITION, this, () => { _Transform(); });
        AddFieldListener(eItemContainerFields.POSITION_Y, this, () => { _Transform(); });
        AddFieldListener(eItemContainerFields.POSITION_Z, this, () => { _Transform(); });
        AddFieldListener(eItemContainerFields.ORIENT, this, () => { _Transform(); });
        
        gameObject.SetActive(false);
    }

	public override void EntityStart() {
        base.EntityStart();

        _Transform();

        ItemEntry = dbc.GetItem(EntryId);

        Transform item = Instantiate(Resources.Load<Transform>(ItemEntry.Prefab), transform);
        // A false worldPositionStays keeps the prefab's local offsets relative to the container.
        item.SetParent(transform, false);

        gameObject.SetActive(true);
    }

    private void _Transform() {
        transform.position = new Vector3(ds.PositionX, ds.PositionY, ds.PositionZ);
        // Sets only the position from ds; the dev marker always gets the same rotation, turning
        // forward onto up.
        _devMarker.rotation = Quaternion.FromToRotation(Vector3.forward, Vector3.up);
    }
}
