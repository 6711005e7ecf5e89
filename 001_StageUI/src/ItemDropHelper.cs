/*
 * Throws an item as a physics body and waits for it to settle. Once it rests, the body is removed,
 * the owner's client reports the resting position, and a listener waits for the matching item
 * container entity to start. When it does, the container takes the item's rotation, fires its
 * position listeners, and this object is destroyed. The helper stays disabled until ThrowIt, so
 * Update runs only for a thrown item.
 */
using System;
using UnityEngine;

public class ItemDropHelper : GModel
{
    [SerializeField]
    Collider _solidCollider;

    Items.UItem _item;
    Rigidbody _rb;

    void Awake() 
    {
        _solidCollider.enabled = false;
        enabled = false;
    }

    void Update()
    {
      if (_rb == null || !_rb.IsSleeping()) return;

      Destroy(_rb);
      _solidCollider.enabled = false;

      // Only the owner's client reports the floor position; other clients still wait for the
      // container.
      if (Player.ServerGuid == _item.ds.PlayerOwner)
      { 
        var pkt = new NetPacket(eOpcode.CMSG_ITEM_ON_FLOOR);
        pkt.addGUID(_item.Guid);
        pkt.WriteVector(transform.position); 
        WorldClient.Inst.Send(pkt);
      }

      EntityManager.Inst.OnEntityStart.AddListener(this, x =>
      {
        // The container is matched by type ITEM_CONTAINER together with the item's GUID index.
        var containerGuid = new ObjectGuid(eType.ITEM_CONTAINER, _item.Guid.Index);
        if (x.Guid == containerGuid)
        {
          x.transform.rotation = transform.rotation;
          x.FieldChangedFire(eItemContainerFields.POSITION);
          Destroy(gameObject);
        }
      });    
    }
 
    public void ThrowIt(Items.UItem item, Vector3 force, Vector3 torqueForce, ForceMode forceMod)
    {

      _item = item;

      if (transform.parent != null)
        throw new CCExeption("ActivateFly> it must has no parent");

      enabled = true;

      _solidCollider.enabled = true;
      _solidCollider.isTrigger = false;
      _rb = gameObject.AddComponent<Rigidbody>();
      _rb.sleepThreshold = 0.01f;
      _rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
      _rb.AddForce(force, forceMod);
      _rb.AddTorque(torqueForce, forceMod);
      _rb.WakeUp();
    }
    void OnDestroy()
    {
      if (_rb != null)
        throw new CCExeption("ItemPickupHelper.OnDestroy> Item still has RB, it means DROP_COMPLETE not complete");
    }
}
