// The host's part: what BepInEx and the game do around Lockout Three, on the stand-ins in stubs/.
// It builds a small level, loads the plugin as BepInEx does, enters the level and drives the local kart three laps.
using BepInEx;
using BepInEx.Unity.IL2CPP;
using CellMenu;
using GTFO.API;
using LevelGeneration;
using LockoutThree;
using Player;
using SNetwork;
using UnityEngine;

Level.Build();
Level.LoadPlugin();
Level.Enter();
Input.Held.Add(KeyCode.W);
Level.DriveThrough(Level.ItemBox);
for (var lap = 1; lap <= 3; lap++)
{
    foreach (var i in new[] { 1, 2, 3, 0 })
    {
        Level.DriveThrough(Level.Checkpoints[i]);
    }
    Console.WriteLine($"HUD: {GuiManager.PlayerLayer.m_objectiveTimer.Title}, race time {GuiManager.PlayerLayer.m_objectiveTimer.Time:0.00} s");
}
foreach (var item in ItemReplicationManager.SpawnedItems)
{
    Console.WriteLine($"Item {item.Data.itemID_gearCRC} with ammo {item.Data.custom.ammo} given to {item.Player.Owner.NickName}");
}
Console.WriteLine($"Game state: {GameStateManager.CurrentStateName}");

public static class Level
{
    static readonly HashSet<GameObject> Started = new();
    public static GameObject[] Karts = null!, Checkpoints = null!;
    public static GameObject ItemBox = null!, WinScreen = null!;
    public static PlayerAgent Local = null!, Other = null!;

    // A square loop of four checkpoints, the four karts behind the first, an item box on the first stretch,
    // and the win screen with its four spots (its first children) and two spot lights.
    public static void Build()
    {
        GameObject.All.Clear();
        Started.Clear();
        NetworkAPI.Sent.Clear();
        CellSound.Posted.Clear();
        ItemReplicationManager.SpawnedItems.Clear();
        PlayerManager.PlayerAgentsInLevel.Clear();
        GuiManager.PlayerLayer = new();
        MainMenuGuiLayer.Current = new();
        GameStateManager.ChangeState(eGameStateName.InLevel);
        Input.Held.Clear();
        Time.time = 0;

        Karts = Enumerable.Range(0, 4).Select(i => Make("Kart" + i, new(i * 3, 0.2f, -5), typeof(Rigidbody), typeof(BoxCollider), typeof(KartKontroller))).ToArray();
        var corners = new Vector3[] { new(0, 0, 0), new(0, 0, 40), new(40, 0, 40), new(40, 0, 0) };
        Checkpoints = corners.Select((pos, i) => Make("Checkpoint" + i, pos, typeof(BoxCollider), typeof(CheckPoint))).ToArray();
        for (var i = 0; i < 4; i++)
        {
            Checkpoints[i].GetComponent<CheckPoint>().CheckPointIdx = i;
        }
        ItemBox = Make("ItemBox", new(0, 0, 20), typeof(BoxCollider), typeof(Renderer), typeof(ItemPickupTrigger));
        WinScreen = Make("WinScreen", new(0, 0, -100), typeof(CustomWinScreen));
        for (var i = 0; i < 6; i++)
        {
            var child = i < 4 ? Make("Spot" + i, new(i * 2, 0, -100)) : Make("Light" + i, new(i, 5, -100), typeof(LG_SpotLight));
            child.transform.parent = WinScreen.transform;
        }

        Local = AddPlayer("Alice", 0, true);
        Other = AddPlayer("Bob", 1, false);
        PlayerManager.LocalPlayerAgent = Local;
    }

    static GameObject Make(string name, Vector3 position, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        foreach (var type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    static PlayerAgent AddPlayer(string nickName, int slot, bool master)
    {
        var player = Make(nickName, Vector3.zero, typeof(PlayerAgent)).GetComponent<PlayerAgent>();
        player.Owner = new SNet_Player { NickName = nickName, IsMaster = master };
        player.PlayerSlotIndex = slot;
        PlayerManager.PlayerAgentsInLevel.Add(player);
        var model = Make(nickName + "'s lobby model", new(0, -50, 0));
        Make("Helmet", Vector3.zero).transform.parent = model.transform;
        MainMenuGuiLayer.Current.PageLoadout.m_playerLobbyBars[slot].m_modelData = model.transform;
        return player;
    }

    // BepInEx loads the plugin that the assembly declares, then the game sets its layers up.
    public static void LoadPlugin()
    {
        var plugin = typeof(KartKontroller).Assembly.GetTypes().Single(x => x.IsDefined(typeof(BepInPlugin), false));
        ((BasePlugin)Activator.CreateInstance(plugin)!).Load();
        new LayerManager().Setup();
    }

    public static void Enter()
    {
        LevelAPI.EnterLevel();
        Frame();
    }

    // One frame of the engine: Start for the objects new since the last frame, then FixedUpdate and Update.
    public static void Frame()
    {
        Time.time += Time.deltaTime;
        foreach (var message in new[] { "Start", "FixedUpdate", "Update" })
        {
            foreach (var go in GameObject.All.ToArray().Where(x => x.activeSelf))
            {
                if (message != "Start" || Started.Add(go))
                {
                    go.SendMessage(message);
                }
            }
        }
        Input.Pressed.Clear();
    }

    // Drives the local player's kart on the ground to the target over ten frames, then into its trigger.
    public static void DriveThrough(GameObject target)
    {
        var kart = KartKontroller.s_Karts[PlayerManager.GetLocalPlayerAgent().PlayerSlotIndex];
        var from = kart.transform.position;
        for (var i = 1; i <= 10; i++)
        {
            kart.transform.position = Vector3.Lerp(from, target.transform.position, i / 10f) with { y = 0.2f };
            Frame();
        }
        target.SendMessage("OnTriggerEnter", kart.GetComponent<BoxCollider>());
    }
}
