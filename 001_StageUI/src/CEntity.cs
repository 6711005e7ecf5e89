using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>client-server info processing</summary>
/// 
public abstract class CEntity : GModel
{
    public eType TypeId => dto.TypeId;
    public ObjectGuid Guid => dto.Guid;
    public int EntryId => dto.EntryId;
    public virtual EntityData dto { get; }  

    public bool IsReplica => _isReplica;

    /// <summary>
    /// The field id is boxed and cast to int, so T must be an enum with an int underlying type or
    /// the cast throws.
    /// </summary>
    public void AddFieldListener<T>(T propId, UnityEngine.Object carry, Action handler) 
    {
      int propIdConvertToInt = (int)(object)propId;
      if (!_changesHandlerList.ContainsKey(propIdConvertToInt))
            _changesHandlerList[propIdConvertToInt] = new MEvent();

      _changesHandlerList[propIdConvertToInt].AddListener(carry, handler);
    }
    /// <summary>
    /// Firing a field with no listeners does nothing.
    /// </summary>
    public void FieldChangedFire<T>(T fieldId) 
    { 
      if (_changesHandlerList.ContainsKey((int)(object)fieldId))
        _changesHandlerList[(int)(object)fieldId].FireEvent(); 
    }
    Dictionary<int, MEvent> _changesHandlerList = new Dictionary<int, MEvent>();

    public virtual void RpcHandler(NetPacket data) {}
    public virtual string EntityDisplayedName() { return gameObject.name; }
    //синхр. нач. объекта
    public virtual void EntityStream(netbuf_s nbuf) {}
    //все необходимое для объекта (любого)
    public virtual void EntityAwake() { _isReplica = false; }
    //после всех кто может ссылаться, по идее нужно чтоб это стартовало ну ваще последним
    public virtual void EntityStart() {}
    //каждый фрейм для интерполяции
    public virtual void EntityOnUpdate() {}
    //обезображиваем объект
    public virtual void EntityDestroy() { Destroy(gameObject); }

    /// <summary>
    /// Every entity counts as a replica until EntityAwake clears it.
    /// </summary>
    bool _isReplica = true;

    public int predictedMode { get; protected set; }
    //to gun controller 
    public virtual void PredictIt(int mode) {}
}
