/*
 * Keeps the game's static configuration tables as dictionaries keyed by entry ID. They are loaded
 * once by the static constructor on first use of the class and can be reloaded through
 * LoadAllConfigs. Tables come from JSON lists via ElementArray, and TsvParser reads tab-separated
 * files into the same shape. The lookup helpers differ on a miss: GetLocale returns an empty
 * string, GetItem throws, and GetBolt and GetPrefab fall back to the table's first entry.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.CompilerServices;

public static class dbc {
    // ---------- Первичные карты
    public static Dictionary<string, Config.LocalizeChank> lz;
    public static Dictionary<string, ItemProto> item;
    public static Dictionary<string, Config.SpellProto> spell;
    public static Dictionary<string, Config.BoltProto> bolt;
    public static Dictionary<string, Config.UnitProto> unit;
    public static Dictionary<string, Config.PrefabProto> prefab;

    static dbc() {
        LoadAllConfigs();
    }
    public static void LoadAllConfigs() {
        lz = ElementArray<Config.LocalizeChank>.Load("dbc_lz.json");
        item = ElementArray<ItemProto>.Load("_V/dbc_items.json");
        spell = ElementArray<Config.SpellProto>.Load("_V/dbc_spells.json");
        prefab = ElementArray<Config.PrefabProto>.Load("dbc_prefab.json");
        bolt = ElementArray<Config.BoltProto>.Load("dbc_bolt.json");
        unit = ElementArray<Config.UnitProto>.Load("dbc_unit.json");
    }
    // inner tables
    public class TsvParser<T> where T : Config.EntryBase, new()
    {
        public static Dictionary<string, T> Load(string path2File)
        {
            Dictionary<string, T> storage = new Dictionary<string, T>();

            // ReadLines streams the file, so lines are read as the loop goes rather than all at
            // once.
            var lines = File.ReadLines(path2File, Encoding.UTF8);
            int count = 0;
            foreach (string line in lines)
            {
                T el = new T();
                // The first line is the header; it is not stored.
                if (count > 0)
                {
                    RowParser row = new RowParser(line.Split('\t'));
                    el.Parse(row);
                }
                else
                {
                    el.ID = "__header__line";
                }
                // A later row with the same ID replaces the earlier one.
                if (count > 0) storage[el.ID] = el;
                count++;
            }
            return storage;
        }
    }
    [Serializable]
    public class ElementArray<T> where T : Config.EntryBase {
        public static Dictionary<string, T> Load(string fname) {
            // StringEnumConverter lets enum fields be given by name in the JSON.
            List<T> fields = JsonConvert.DeserializeObject<List<T>>(FilesTool.LoadFileCFG(fname),
                new StringEnumConverter());
            Dictionary<string, T> storage = new Dictionary<string, T>();
            for (int i = 0; i < fields.Count; i++) {
                // As in the TSV parser, a repeated ID keeps the last entry.
                storage[fields[i].ID] = fields[i];
            }
            return storage;
        }
    }
    public static string GetLocale(string id) {
        if (lz.ContainsKey(id)) return lz[id].ru;
        return string.Empty;
    }
    public static string GetLocale(int index) {
        // The index counts positions in the dictionary's enumeration order. A negative index
        // passes the check, and ElementAt then throws.
        if (index < lz.Count) return lz.ElementAt(index).Value.ru;
        return string.Empty;
    }

    public static ItemProto GetItem(string id) {
        if (item.ContainsKey(id)) {
            return item[id];
        }
        throw new Exception("ItemProto not found " + id);
    }
    public static ItemProto GetItem(int index) {
        foreach (var proto in item.Values) {
            // A linear scan over all items compares IDX, and the first match is returned.
            if (proto.IDX == index) return proto;
        }
        throw new Exception($"ItemProto not found {index}");
    }

    public static Config.BoltProto GetBolt(string id) {
        if (bolt.ContainsKey(id)) {
            return bolt[id];
        }
        // An empty table has no first entry, so ElementAt(0) throws here.
        return bolt.ElementAt(0).Value;
    }
    public static Config.BoltProto GetBolt(int index) {
        if (index < bolt.Count) {
            return bolt.ElementAt(index).Value;
        }
        // An index at or past the count also gets the first entry.
        return bolt.ElementAt(0).Value;
    }

    public static Config.PrefabProto GetPrefab(string id) {
        if (prefab.ContainsKey(id)) {
            return prefab[id];
        }
        return prefab.ElementAt(0).Value;
    }
    public static Config.PrefabProto GetPrefab(int index) {
        if (index < prefab.Count) {
            return prefab.ElementAt(index).Value;
        }
        return prefab.ElementAt(0).Value;
    }
}
