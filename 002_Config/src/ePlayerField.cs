/// <summary>
/// Player fields start at 9, after the entity fields and the unit fields that end at 9.
/// </summary>
public enum ePlayerField
{
    _BEGIN = 9,

    PLAYER_GUID = _BEGIN,

    ACTIVE_SLOT,

    MAX_BELT_SLOT,
    MAX_BAG_SLOT,

    /// <summary>
    /// SLOT_BELT_START is 14 and SLOT_BELT_END 23; the body range is 24 to 32 and the bag range 33
    /// to 53.
    /// </summary>
    SLOT_FIRST,
    SLOT_BELT_START,
    SLOT_BELT_END    = SLOT_BELT_START + 9,

    SLOT_BODY_START = SLOT_BELT_END + 1,
    SLOT_BODY_END   = SLOT_BODY_START + 8,

    SLOT_BAG_START  = SLOT_BODY_END + 1,
    SLOT_BAG_END    = SLOT_BAG_START + 20,

    SLOT_END        = SLOT_BAG_END,

    /// <summary>
    /// COIN_AMOUNT lands at 54, one past the last bag slot; resizing any slot range shifts it.
    /// </summary>
    COIN_AMOUNT = (SLOT_END + 1),

    _END
}
