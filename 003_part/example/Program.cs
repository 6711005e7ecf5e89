/*
 * Runs one player and one map through load, change, save and reload, printing a line of state
 * after each step. Main copies the config and the two record folders into a temp folder named by
 * process id, then makes its work subfolder the current directory, so the game code's relative
 * paths resolve into that copy. GuidGen is initialised before any item gets a guid. After each
 * save, fresh Player and Map objects are loaded, so the printed state is what was written.
 */
using System;
using System.IO;

// Example of the server model: player 70013 and area_1 from the saved records, worked on in a scratch
// copy of run/ so the shipped records stay as they are. Run from 003_part: FilesTool reads ../config and ../run.
static class Program
{
    /// <summary>
    /// Copies a folder tree recursively, overwriting any file already in the target.
    /// </summary>
    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
        foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    static string Slot(Player p, int index)
    {
        // Resolves a slot index to the item through the player's data; when no item comes back,
        // the slot prints as a dash.
        var item = p.GetItem(p.ds.GetItemByIndex(index));
        return item == null ? "-" : $"{item.itemEntry.ID} x{item.ds.StackAmount}";
    }

    /// <summary>
    /// Belt indexes 1 to 4 are printed, and the bag part shows ChargeAmount against MaxBagSlot plus
    /// the item at ItemIndexOnBagTop.
    /// </summary>
    static void Show(string what, Player p) =>
        Console.WriteLine($"{what}: active slot {p.ds.ActiveSlot}, hand {(p.MainHand == null ? "-" : p.MainHand.itemEntry.ID)}"
            + $" (consume {p.MainHand?.ds.ConsumeAmount ?? 0}), belt [{Slot(p, 1)}, {Slot(p, 2)}, {Slot(p, 3)}, {Slot(p, 4)}],"
            + $" bag {p.Bag.ds.ChargeAmount}/{p.ds.MaxBagSlot} top {Slot(p, p.ds.ItemIndexOnBagTop)}");

    static void Main()
    {
        var scratch = Path.Combine(Path.GetTempPath(), "part-example-" + Environment.ProcessId);
        Copy(Path.GetFullPath("../config"), Path.Combine(scratch, "config"));
        Copy(Path.GetFullPath("../run/70013"), Path.Combine(scratch, "run", "70013"));
        Copy(Path.GetFullPath("../run/area_1"), Path.Combine(scratch, "run", "area_1"));
        Directory.CreateDirectory(Path.Combine(scratch, "work"));
        Directory.SetCurrentDirectory(Path.Combine(scratch, "work"));
        GuidGen.Init(1000);

        var player = new Player();
        player.LoadFromDB(70013);
        Show("loaded player " + player.ds.PlayerId, player);

        player.ChangeBeltActiveSlot(2);
        Show("selected belt slot 2", player);

        player.BAG_SwapFromHand();
        Show("swapped the hand item into the bag", player);

        var map = new Map();
        map.Load("area_1");
        var apple = new Item();
        apple.Create(GuidGen.Next, dbc.GetItem("Apple"));
        map.RegisterItem(apple, 1.5f, 0f, 3f, 90f);
        Console.WriteLine($"registered {apple.itemEntry.ID} {apple.Guid.Index} on {map.AreaName}: {map.ContainerDict.Count} items lie there");
        map.SaveIt();

        // A new Map is loaded, so the listing shows what SaveIt wrote rather than the objects
        // still in memory.
        var loaded = new Map();
        loaded.Load("area_1");
        foreach (var item in loaded.ContainerDict.Values)
        {
            var place = item.PlaceContainer.ds;
            Console.WriteLine($"loaded {item.itemEntry.ID} {item.Guid.Index} x{item.ds.StackAmount} at ({place.PositionX}, {place.PositionY}, {place.PositionZ}) orient {place.Orient}");
        }

        var picked = loaded.PickItem(apple.Guid);
        Console.WriteLine($"picked {picked.itemEntry.ID} {picked.Guid.Index}: {loaded.ContainerDict.Count} items left on {loaded.AreaName}");
        player.AppendItem(player.ds.FreeBeltSlotIndex(), picked);
        Show("appended the picked item", player);

        player.SaveToDB();
        var reloaded = new Player();
        reloaded.LoadFromDB(70013);
        Show("saved the player and loaded it back", reloaded);
        // The scratch folder stops being the current directory before its whole tree is deleted.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(scratch, true);
    }
}
