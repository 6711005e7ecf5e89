/*
 * Game config record types share an integer index and a string id from EntryBase, and each
 * subclass adds plain public fields for spells, prefabs, chests, techs, localized text, bolts,
 * player levels and units. The base Parse takes a RowParser but does nothing. No class here
 * overrides it, so these records get their values another way. SpellProto holds an array of
 * SpellEffectData, each pairing an effect kind with two float values.
 */
using System;

namespace Config
{
    public class EntryBase
    {
        public Int32 IDX;
        public string ID;

        /// <summary>
        /// Default does nothing with the row; no class in this file overrides it.
        /// </summary>
        public virtual void Parse(RowParser s)
        {
        }
    }

    public enum eSpellEffect : Int32
    {
        /// <summary>
        /// Zero is also the value of an unset SpellEffect field, so new effect data reads as
        /// NO_EFFECT.
        /// </summary>
        NO_EFFECT = 0,
        HEAL,
        DAMAGE,
    }

    [System.Serializable]
    public class SpellEffectData
    {
        public eSpellEffect SpellEffect;
        public float     BasePoint;
        public float     BaseAmp;
    }

    [System.Serializable]
    public class SpellProto : EntryBase
    {
        public Int32  ManaCost;
        public Int32  CastTime;
        /// <summary>
        /// Stays null until assigned, so callers must handle a missing array.
        /// </summary>
        public SpellEffectData[] Effects;
        //icon
        public string SpellIcon;
    }

    [System.Serializable]
    public class PrefabProto : EntryBase
    {
        public string prefab;
    }

    [System.Serializable]
    public class ChestProto : EntryBase
    {
        public string prefab;
    }

    [System.Serializable]
    public class TechProto : EntryBase
    {
        public Int32 Level;
        public Int32 PTech;
        public Int32 PGold;
        public string Desc;
    }

    [System.Serializable]
    public class LocalizeChank : EntryBase
    {
        public string en;
        public string ru;
    }

    [System.Serializable]
    public class BoltProto : EntryBase
    {
        public string prefab;
        public string boltType;
        public Int32[] damage;
        public Int32 speed;
        public Int32 dist;

        public Int32 area_rad;
        public Int32 area_dmg_mul;

        public Int32 db_index;

        public bool IsAreaDamager()
        {
            // The Int32 is compared against a float, so any area_rad of 1 or more counts as area
            // damage, while 0 or any negative value does not.
            return area_rad > 0.01f;
        }
    }

    [System.Serializable]
    public class PlayerLevelGrade : EntryBase
    {
        public Int32 xp_req;
    }

    [System.Serializable]
    public class UnitProto : EntryBase
    {
        public string track_id;
        public string hull_id;
        public string weapon_id;
        public string ammo_id;

        public Int32 hp;
		
		public float zoffset_gun;
    }
}
