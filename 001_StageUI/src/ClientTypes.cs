/// <summary>
/// Small client-side types the scripts use.
/// </summary>
public enum eStatChange { HURT, HEAL }

public enum eUnitState { Hurt }

/// <summary>
/// Mode 1 is the locally controlled player (UPlayer.PredictIt).
/// </summary>
public enum ePlayerControlledMode { ENTITY_CONTOLLED = 1 }

/// <summary>
/// Index of one of the four spell slots (SpellSlotView).
/// </summary>
public enum eSlot { SLOT_0, SLOT_1, SLOT_2, SLOT_3 }

public interface IItemContainer { }

public interface IWeaponShotSystem { }
