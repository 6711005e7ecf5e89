/*
 * Base for networked units: it holds the weapon container, movement reactive values, the inventory
 * slot collection and the main-hand item, plus fixed spell and aura arrays. MainHandPredict
 * returns the held item's predictor, or a controller with empty methods when the hand is empty, so
 * callers never need a null check.
 */
using System;
using Config;
using Items;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class ItemDummyController : IItemController {
    public void SignalFire(bool isActive) {
        
    }
    public void SignalReload() {
        
    }

    public void Activate() {
        
    }

    public void Disactivate() {
        
    }
}

public abstract class UUnit : CEntity {
    [SerializeField] protected Transform _gun3DContainer;
    
    public FloatReactiveProperty _yspeed;
    public FloatReactiveProperty _flyTime;
    public BoolReactiveProperty  _onGround;
    
    public Transform Gun3DContainer => _gun3DContainer;
    
    public   UnitData    uds => dto as UnitData;
    /// <summary>
    /// Starts empty; subclasses size it and assign by slot index.
    /// </summary>
    public ReactiveCollection<ItemProtoInfo> SlotsRx = new ReactiveCollection<ItemProtoInfo>();

    public ReactiveProperty<UItem>  MainHandRx =  new ReactiveProperty<UItem>();

    public bool  HasItemMainHand => MainHandRx.Value != null;
    public IItemController MainHandPredict {
        get {
            if (!HasItemMainHand) {
                return _mainHandDummyController;
            }
            return MainHandRx.Value.Predictor;
        }
    }
    private ItemDummyController _mainHandDummyController = new ItemDummyController();
    public virtual bool  TryUseMainHand() => false;
    
    
    /// <summary>
    /// Filled in the constructor so every entry exists before any use: 4 spell slots and 8 aura
    /// slots.
    /// </summary>
    public UUnit() {
        InitSpellSlots();
    }

    public  SpellSlot[] spellSlot { get; private set;}
    public  AuraSlot[] auraSlot { get; private set;}

    private void InitSpellSlots() {
        spellSlot = new SpellSlot[4];
        for (int i = 0; i < 4; i++) {
            spellSlot[i] = new SpellSlot();
        }

        auraSlot = new AuraSlot[8];
        for (int i = 0; i < 8; i++) {
            auraSlot[i] = new AuraSlot();
        }
    }
}

public class SpellSlot {
    public SpellProto spellEntry;
    public float       time;
    public int         manaCost;
}

public class AuraSlot {
    public SpellProto spellEntry;
    public float       time;
    public Spell       spellVisual;
}
