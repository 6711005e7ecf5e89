/// <summary>
/// Unit fields begin at 2 and end at 9, where ePlayerField begins.
/// </summary>
public enum eUnitField
{
    _BEGIN = 2,
    HEALTH_MAX = _BEGIN,
             HEALTH,
          MANA_MAX,
             MANA,
          HUNGER,
          SPEED,

       MAIN_HAND,

    _END
}

public enum ProcessedMod
{
    NONE = 0     
}
