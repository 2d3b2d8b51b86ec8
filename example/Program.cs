// Does the part of the game and of BepInEx: the stand-in chainloader loads TallaTro.dll, a small
// world is entered, and the player builds a sorting chest, fills it, sorts it, and opens the
// Allfather's window from the Escape menu. Every line printed is read back from the mod's work.
using System;
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

string root = Path.Combine(Path.GetTempPath(), "TallaTro-example-" + Guid.NewGuid().ToString("N"));
World.Boot(root, Path.Combine(AppContext.BaseDirectory, "TallaTro.dll"));

PieceTable table = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
foreach (GameObject offered in table.m_pieces)
{
    Piece piece = offered.GetComponent<Piece>();
    Container size = offered.GetComponent<Container>();
    Console.WriteLine("The hammer offers: " + piece.m_name + " (" + size.m_width + "x" + size.m_height + ", "
        + piece.m_resources[0].m_amount + " " + Localization.instance.Localize(piece.m_resources[0].m_resItem.m_itemData.m_shared.m_name) + ")");
}

Container hub = World.Place(table.m_pieces[0].name, new Vector3(0f, 0f, 0f)).GetComponent<Container>();
Container woodChest = World.Place("piece_chest", new Vector3(3f, 0f, 0f)).GetComponent<Container>();
Container stoneChest = World.Place("piece_chest", new Vector3(0f, 0f, 4f)).GetComponent<Container>();
World.Give(woodChest, "Wood", 10);
World.Give(stoneChest, "Stone", 5);
World.Give(hub, "Wood", 30);
World.Give(hub, "Stone", 20);
World.Give(hub, "Resin", 7);
Console.WriteLine("Before: sorting chest " + World.Contents(hub) + "; wood chest " + World.Contents(woodChest) + "; stone chest " + World.Contents(stoneChest));

InventoryGui.instance.Show(hub);
Engine.Frame();
Button sort = World.Button("Sort");
Console.WriteLine("Sort button shown: " + (sort != null));
Engine.Click(sort);
Engine.Frame();
Console.WriteLine("Message: " + Player.m_localPlayer.m_messages[Player.m_localPlayer.m_messages.Count - 1]);
InventoryGui.instance.Hide();
Console.WriteLine("Hover: " + hub.GetHoverText().Replace("\n", " | "));
Console.WriteLine("After: sorting chest " + World.Contents(hub) + "; wood chest " + World.Contents(woodChest) + "; stone chest " + World.Contents(stoneChest));

Engine.Press(KeyCode.Escape);
Engine.Frame();
World.Click("Allfather's");
Engine.Frame();
Console.WriteLine("The Allfather's window shows:");
foreach (string line in Gui.Shown) Console.WriteLine("  " + line);

World.Quit();
Directory.Delete(root, true);
