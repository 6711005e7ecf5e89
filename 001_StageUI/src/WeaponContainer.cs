using UnityEngine;

/// <summary>
/// Weapon lifecycle events; the CHARGE values follow a begin, next-one, complete sequence.
/// </summary>
public enum eItemLifeEvent
{
    DEFAULT = 0,
    /// <summary>
    /// for pistols, rifles,snimper,shooter
    /// </summary>
    FIRE = 1,

    /// <summary>
    /// for railgun star begin charge
    /// </summary>
    CHARGE_BEGIN = 2,

    /// <summary>
    /// for railgun charge is next one
    /// </summary>
    CHARGE_NEXTONE = 3,

    /// <summary>
    /// for railgun charge is complete charge, ready to fire
    /// </summary>
    CHARGE_COMPLETE = 4,
}

/// <summary>
/// Интерфейс для зоны
/// </summary>
public interface IItemInteractZone
{
    /// <summary>
    /// Receives an item that enters the zone.
    /// </summary>
    void AppendItem(Items.UItem item);
}
