/*
 * Extends unit data with player settings and an inventory whose slots are the ePlayerField values
 * from SLOT_FIRST to SLOT_END, each holding an item guid. Public slot indexes are offsets from
 * SLOT_FIRST. GetItemByIndex, SetItemByIndex, ItemIndex and Slot2Index convert between index and
 * field by adding or subtracting that base. The bag helpers scan forward from the bag's first slot
 * and stop at the first empty slot. Race and Wallet go to JSON as ordinary fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class WalletSaveData {
    public string resourceId;
    public int amount;
    public WalletSaveData(string resourceId, int amount) {
        this.resourceId = resourceId;
        this.amount = amount;
    }
}
[Serializable]
public class PlayerData : UnitData
{
    public override eType TypeId => eType.PLAYER;
    public eRace Race = eRace.DWARF;
    public List<WalletSaveData> Wallet = new List<WalletSaveData>();
    protected override int LastField { get => (int)ePlayerField._END; }

    public int PlayerId
    {
        get => GetInt(ePlayerField.PLAYER_GUID);
        set => SetInt(ePlayerField.PLAYER_GUID, value);
    }
    // ~ Персонажные настройки

    public int ActiveSlot
    {
        get => GetInt(ePlayerField.ACTIVE_SLOT);
        set => SetInt(ePlayerField.ACTIVE_SLOT, value);
    }
    public int MaxBeltSlot
    {
        get => GetInt(ePlayerField.MAX_BELT_SLOT);
        set => SetInt(ePlayerField.MAX_BELT_SLOT, value);
    }
    public int MaxBagSlot
    {
        get => GetInt(ePlayerField.MAX_BAG_SLOT);
        set => SetInt(ePlayerField.MAX_BAG_SLOT, value);
    }
    public int CoinAmount
    {
        get => GetInt(ePlayerField.COIN_AMOUNT);
        set => SetInt(ePlayerField.COIN_AMOUNT, value);
    }
    // ~ Данные о приведённом поле

    public override void SerializeField(bool isWrite, int fieldId, netbuf_s nbuf)
    {
        // Every id in the player range, slots included, travels as four raw bytes, and all other
        // ids go on to UnitData.
        if (fieldId >= (int)ePlayerField._BEGIN && fieldId < (int)ePlayerField._END)
        {
            if (isWrite) nbuf.addInt(GetInt((ePlayerField)fieldId));
            else SetInt((ePlayerField)fieldId, nbuf.getInt());
        }
        else
        {
            base.SerializeField(isWrite, fieldId, nbuf);
        }
    }
    /// <summary>
    /// Получаем предмет по индексу (возможны значения BELT_FIRST-BELT_END и BAG_FIRST-BAG_END)
    /// </summary>
    public ObjectGuid GetItemByIndex(int index) => GetGuid((ePlayerField)((int)ePlayerField.SLOT_FIRST + index));
    public void SetItemByIndex(int index, ObjectGuid guid) => SetGuid((ePlayerField)((int)ePlayerField.SLOT_FIRST + index), guid);

    public bool IndexInBeltRange(int index)
    {
        // Turns the index back into a field before comparing, so index 0 is SLOT_FIRST itself, and
        // both ends of the range count.
        ePlayerField slot = (ePlayerField)(index + (int)ePlayerField.SLOT_FIRST);
        return slot >= ePlayerField.SLOT_BELT_START && slot <= ePlayerField.SLOT_BELT_END;
    }
    public bool IndexInBagRange(int index)
    {
        ePlayerField slot = (ePlayerField)(index + (int)ePlayerField.SLOT_FIRST);
        return slot >= ePlayerField.SLOT_BAG_START && slot <= ePlayerField.SLOT_BAG_END;
    }
    /// <summary>
    /// Переводит ePlayerField в индекс слота (например, ePlayerField.SLOT_BAG_START в 20)
    /// </summary>
    public int Slot2Index(ePlayerField slot) => (int)slot - (int)ePlayerField.SLOT_FIRST;
    /// <summary>
    /// Возвращает индекс слота предмета, или -1, если предмет не найден в инвенторе
    /// </summary>
    public int ItemIndex(ObjectGuid itemGuid)
    {
        if (itemGuid == ObjectGuid.Empty) return -1;
        // Scans the whole slot range, belt and bag alike, and returns the index of the first slot
        // holding the guid.
        for (ePlayerField slot = ePlayerField.SLOT_FIRST; slot <= ePlayerField.SLOT_END; slot++) {
            if (GetGuid(slot) == itemGuid) {
                    return (int)slot - (int)ePlayerField.SLOT_FIRST;
            }
        }
        return -1;
    }

    /// <returns>-1, если свободного слота нет</returns>
    public int FreeBeltSlotIndex()
    {
        // Only the first MaxBeltSlot belt slots are checked, so a MaxBeltSlot of 0 always gives
        // -1.
        for (int i = 0; i < MaxBeltSlot; i++)
            if (GetGuid(ePlayerField.SLOT_BELT_START + i) == ObjectGuid.Empty)
                return Slot2Index(ePlayerField.SLOT_BELT_START) + i;
        return -1;
    }

    /// <returns>-1, если свободного слота нет</returns>
    public int FreeBagSlotIndex()
    {
        // Works like the belt search but is limited to MaxBagSlot, and returns the first empty bag
        // slot in index form.
        for (int i = 0; i < MaxBagSlot; i++)
            if (GetGuid(ePlayerField.SLOT_BAG_START + i) == ObjectGuid.Empty)
                return Slot2Index(ePlayerField.SLOT_BAG_START) + i;
        return -1;
    }
    [JsonIgnore]
    public bool IsBagEmpty => GetGuid(ePlayerField.SLOT_BAG_START) == ObjectGuid.Empty;

    /// <summary>
    /// Предмет, на котором лежит другой предмет в сумке
    /// </summary>
    /// <returns>Предмет, положенный на "дно"</returns>
    [JsonIgnore]
    public ObjectGuid ItemOnBagTop
    {
        get
        {
            ObjectGuid top = ObjectGuid.Empty;
            // Walks up from the bottom slot and stops at the first gap. The last occupied slot
            // before the gap is the top, and an empty bag gives ObjectGuid.Empty.
            for (int i = 0; i < MaxBagSlot; i++)
            {
                ObjectGuid item = GetGuid(ePlayerField.SLOT_BAG_START + i);
                if (item == ObjectGuid.Empty) break;
                top = item;
            }
            return top;
        }
    }

    /// <summary>
    /// Индекс предмета, на котором лежит другой предмет в сумке
    /// </summary>
    /// <returns>Индекс предмета, положенного на "дно"</returns>
    [JsonIgnore]
    public int ItemIndexOnBagTop
    {
        get
        {
            int top = -1;
            for (int i = 0; i < MaxBagSlot; i++)
            {
                ObjectGuid item = GetGuid(ePlayerField.SLOT_BAG_START + i);
                if (item == ObjectGuid.Empty) break;
                top = i;
            }
            // With an empty bag, top stays -1, so the result is the index just below the bag's
            // first slot.
            return Slot2Index (ePlayerField.SLOT_BAG_START) + top;
        }
    }
    public void ForEachSlot(ePlayerField begin, ePlayerField end, Action<ObjectGuid, ePlayerField> action)
    {
        // Both begin and end are visited, empty slots included, and the action receives empty
        // slots as ObjectGuid.Empty.
        for (ePlayerField slot = begin; slot <= end; slot++) {
            ObjectGuid item = GetGuid(slot);
            action(item, slot);
        }
    }

    [JsonIgnore]
    public bool IsBagActive => ActiveSlot == 1;
    [JsonIgnore]
    public bool IsAnySlotSelected => ActiveSlot > 0;
    [JsonIgnore]
    public bool HasItemInHand
    {
        get
        {
            if (!IsAnySlotSelected) return false;
            // ActiveSlot is used directly as an inventory index here, as it is in ActiveItemGuid.
            return GetItemByIndex(ActiveSlot);
        }
    }
    [JsonIgnore]
    public int TotalSlotsAmount => 41;
    [JsonIgnore]
    public int BagSlotsAmount => 21;
    [JsonIgnore]
    public ObjectGuid ActiveItemGuid => GetItemByIndex(ActiveSlot);
}
