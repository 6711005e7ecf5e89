/*
 * Checks the configuration tables reached through dbc. It covers lookups by name and by number in
 * the loaded tables, and what each kind of lookup does with an unknown key. It also covers the
 * item rules derived from a row, and how TsvParser turns tab-separated lines into entries keyed by
 * their ID cell.
 */
using System;
using System.IO;
using Xunit;

public class ConfigTests : Sandbox
{
    [Fact]
    public void Tables_load_and_answer_lookups()
    {
        dbc.LoadAllConfigs();
        Assert.Equal(6, dbc.GetItem("Sack_6S").ChargeMax);
        Assert.Equal("Shotgun", dbc.GetItem(2).ID);
        Assert.Equal("Враги", dbc.GetLocale("waves_info"));
        Assert.Equal("HealSmall", dbc.GetItem("Apple").Spells[0].spell.ID);
        Assert.Equal("wcontainer", dbc.GetPrefab("wcontainer").prefab);
        Assert.Equal(100, dbc.unit["Dwarf"].hp);
    }

    [Fact]
    public void Lookups_fall_back_or_throw_on_unknown_keys()
    {
        // Three different policies for a missing key: items throw, locales answer an empty string,
        // and bolts fall back to ShotgunPellet.
        Assert.Throws<Exception>(() => dbc.GetItem("NoSuchItem"));
        Assert.Throws<Exception>(() => dbc.GetItem(999));
        Assert.Equal(string.Empty, dbc.GetLocale("no_such_key"));
        Assert.Equal(string.Empty, dbc.GetLocale(999));
        Assert.Equal("ShotgunPellet", dbc.GetBolt("no_such_bolt").ID);
        Assert.Equal("ShotgunPellet", dbc.GetBolt(999).ID);
    }

    [Fact]
    public void Item_rules_follow_the_proto()
    {
        var gun = dbc.GetItem("Shotgun");
        var shell = dbc.GetItem("ShotgunShell");
        var apple = dbc.GetItem("Apple");
        Assert.True(gun.UseConsume);
        Assert.False(shell.UseConsume);
        Assert.True(shell.IsStackable);
        Assert.False(gun.IsStackable);
        Assert.True(apple.CanBeIntake);
        Assert.False(gun.CanBeIntake);
        Assert.Equal(800, gun.GetCastTime());     // no spells: the cooldown in ms
        Assert.Equal(1500, apple.GetCastTime());  // the longest spell cast
    }

    /// <summary>
    /// Row gives each RowParser reader but Bool a default: IDX falls back to 7, Speed to 5 and
    /// Class to WEAPON.
    /// </summary>
    class Row : Config.EntryBase
    {
        public float Speed;
        public bool Flag;
        public eItemClass Class;

        public override void Parse(RowParser s)
        {
            // The readers take the cells one per call, so the order of these calls must match the
            // order of the header's columns.
            ID = s.String();
            IDX = s.Int(7);
            Speed = s.Float(5f);
            Flag = s.Bool();
            Class = s.Enum(eItemClass.WEAPON);
        }
    }

    [Fact]
    public void Tsv_rows_parse_in_column_order()
    {
        var path = Path.Combine(Root, "rows.tsv");
        File.WriteAllLines(path, new[] {
            "ID\tIDX\tSpeed\tFlag\tClass",
            "a\t3\t1.239\tx\tcontainer",
            "b\tbad\tbad\t\tnot_a_class",
            "a\t4\t-1.239\tfalse\tWEAPON",
            "c\t1\t9.9\t\tWEAPON",
        });
        var rows = dbc.TsvParser<Row>.Load(path);

        // There are four data rows but only three entries, because both a rows share one key; the
        // header line yields no entry.
        Assert.Equal(3, rows.Count);
        Assert.False(rows.ContainsKey("__header__line"));
        var a = rows["a"];  // the later duplicate wins
        // IDX 4 and Class WEAPON come from the second a row, not 3 and container from the first.
        Assert.Equal(4, a.IDX);
        Assert.Equal(-1.23f, a.Speed, 4);
        Assert.True(a.Flag);  // any non-empty cell is true
        Assert.Equal(eItemClass.WEAPON, a.Class);
        var b = rows["b"];    // failed parses give the default
        Assert.Equal(7, b.IDX);
        Assert.Equal(5f, b.Speed);
        Assert.False(b.Flag);
        // The cell not_a_class fails the enum parse, so Class keeps the WEAPON default given in
        // Parse.
        Assert.Equal(eItemClass.WEAPON, b.Class);
        Assert.Equal(9.9f, rows["c"].Speed, 4);
    }
}
