using GTFO.API;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using LevelGeneration;
using LockoutThree;
using Player;
using UnityEngine;
using Xunit;

// Each test plays a fresh level of the example's host, with the plugin loaded once, as BepInEx does.
// The stand-ins and the plugin keep static state, so the tests of this one class run one after another.
public class PluginTests
{
    static PluginTests() => Level.LoadPlugin();

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts on a fresh level. Enter
    /// raises the level-entered event and runs one frame, which is when the players are put onto
    /// the karts.
    /// </summary>
    public PluginTests()
    {
        Level.Build();
        Level.Enter();
    }

    /// <summary>
    /// Karts are built in slot order, so slot i's kart is Karts[i].
    /// </summary>
    static Rigidbody Body(int slot) => Level.Karts[slot].GetComponent<Rigidbody>();
    /// <summary>
    /// Build does not add KartDamage to the karts, so this reads the component the plugin adds
    /// after the level is entered.
    /// </summary>
    static KartDamage Damage(int slot) => Level.Karts[slot].GetComponent<KartDamage>();

    /// <summary>
    /// Each frame adds Time.deltaTime, so this overshoots the target by less than one frame; a time
    /// already passed runs no frame.
    /// </summary>
    static void RunUntil(float time)
    {
        while (Time.time < time)
        {
            Level.Frame();
        }
    }

    /// <summary>
    /// Karts start behind checkpoint 0, so passing 1, 2, 3 and then 0 closes one lap.
    /// </summary>
    static void DriveLap()
    {
        foreach (var i in new[] { 1, 2, 3, 0 })
        {
            Level.DriveThrough(Level.Checkpoints[i]);
        }
    }

    /// <summary>
    /// Owner is set before the frame runs, so the throwable's Start already sees the local player.
    /// </summary>
    static GameObject Throw<T>(Vector3 position) where T : ConsumableInstance
    {
        var throwable = new GameObject(typeof(T).Name);
        throwable.transform.position = position;
        throwable.AddComponent<Rigidbody>();
        throwable.AddComponent<T>().Owner = Level.Local;
        Level.Frame();
        return throwable;
    }

    /// <summary>
    /// The stub SpawnGear builds a sentry and calls its setup methods, so any patches the plugin
    /// placed on them run here.
    /// </summary>
    static SentryGunInstance SpawnSentry(Vector3 position)
    {
        ItemReplicationManager.SpawnGear(ThrowableSentry.s_SentrygunGear, null, ItemMode.Dropped, position, Quaternion.Euler(0, 0, 0), Level.Local.CourseNode, Level.Local, 0, 0);
        return UnityEngine.Object.FindObjectOfType<SentryGunInstance>();
    }

    [Fact]
    public void Start_RegistersComponentsPatchesHandlersAndLevelEntry()
    {
        // DoExplosionDamage reaches only types registered with IDamageable, which is how
        // explosions push karts.
        Assert.Equal(new[] { typeof(IDamageable) }, ClassInjector.Registered[typeof(KartDamage)]);
        Assert.All(new[] { typeof(KartKontroller), typeof(CheckPoint), typeof(SentryGunTimer), typeof(CustomWinScreen), typeof(ItemPickupTrigger), typeof(ThrowableSentry), typeof(ThrowableTripmine) },
            type => Assert.Contains(type, ClassInjector.Registered.Keys));
        Assert.Equal(8, Harmony.GetAllPatchedMethods().Count());
        // Order sorts the names, so the test does not depend on the order of registration.
        Assert.Equal(new[] { "SyncEndRace", "SyncKartImpulse", "SyncKartPos", "SyncRequestItemRNG" }, NetworkAPI.Events.Keys.Order());
        // A parent means the local player was put onto a kart when the level was entered.
        Assert.NotNull(Level.Local.transform.parent);
    }

    [Fact]
    public void RaceSetup_PutsEachPlayerOnTheKartOfItsSlotAndMeasuresTheTrack()
    {
        foreach (var player in new[] { Level.Local, Level.Other })
        {
            Assert.Same(Level.Karts[player.PlayerSlotIndex].transform, player.transform.parent);
            Assert.Equal(PlayerLocomotion.PLOC_State.Crouch, player.Locomotion.State);
            // The stub starts players at 25 health, so 500 shows the plugin raised it.
            Assert.Equal(500f, player.Damage.Health);
        }
        Assert.Equal(Level.Checkpoints.Select(x => x.GetComponent<CheckPoint>()), KartKontroller.s_Checkpoints);
        // Checkpoint 0 is at (0, 0, 0) and checkpoint 1 at (0, 0, 40), so entry 1 is 40. The later
        // checks fix only the order of the later entries and of the full lap.
        Assert.Equal(40, KartKontroller.LAP_DIST_LOOKUP[1], 3);
        Assert.True(KartKontroller.LAP_DIST_LOOKUP[3] > KartKontroller.LAP_DIST_LOOKUP[2]);
        Assert.True(KartKontroller.GLOBAL_LAP_DIST > KartKontroller.LAP_DIST_LOOKUP[3]);
    }

    [Fact]
    public void Driving_ThrottlesShowsTheTimerAndSendsThePosition()
    {
        // Throttle comes from the held W; DriveThrough itself only sets positions, never velocity.
        Input.Held.Add(KeyCode.W);
        Level.DriveThrough(Level.ItemBox);

        Assert.True(Body(0).velocity.z > 0);
        Assert.True(GuiManager.PlayerLayer.m_objectiveTimer.Time > 0);
        // The last position packet matches the kart's final position, so the packet is sent after
        // the frame's movement.
        var sent = (pKartPos)NetworkAPI.Sent.Last(x => x.Name == "SyncKartPos").Packet;
        Assert.Equal(0, sent.kartIdx);
        Assert.Equal(Level.Karts[0].transform.position, sent.position);

        // in the air after a jump the timer still runs and the position is still sent, but Space does not jump again
        Level.Karts[0].transform.position += Vector3.up * 5;
        var time = GuiManager.PlayerLayer.m_objectiveTimer.Time;
        var velocity = Body(0).velocity;
        Input.Pressed.Add(KeyCode.Space);
        Level.Frame();
        Assert.True(GuiManager.PlayerLayer.m_objectiveTimer.Time > time);
        Assert.Equal(Level.Karts[0].transform.position, ((pKartPos)NetworkAPI.Sent.Last(x => x.Name == "SyncKartPos").Packet).position);
        // W is still held, so an unchanged velocity shows that neither throttle nor a jump acts in
        // the air.
        Assert.Equal(velocity, Body(0).velocity);
    }

    [Fact]
    public void Driving_SteersJumpsAndIsBoostedByMelee()
    {
        // Holding D with W steers, which gives a positive yaw rate.
        Input.Held.UnionWith(new[] { KeyCode.W, KeyCode.D });
        Level.DriveThrough(Level.ItemBox);
        Assert.True(Body(0).angularVelocity.y > 0);

        // Velocity is zeroed before each single frame, so z measures one frame of throttle, first
        // without and then with the melee buff.
        Body(0).velocity = Vector3.zero;
        Level.Frame();
        var plain = Body(0).velocity.z;
        Body(0).velocity = Vector3.zero;
        // A buff timer that ends in the future makes the buff active; throttle must then more than
        // double.
        Level.Local.MeleeBuffTimer = Time.time + 10;
        Level.Frame();
        Assert.True(Body(0).velocity.z > 2 * plain);

        Input.Pressed.Add(KeyCode.Space);
        Level.Frame();
        Assert.True(Body(0).velocity.y > 1000);
    }

    [Fact]
    public void Driving_RespawnsAtTheLastCheckpointOnlyFarBelowTheStart()
    {
        Level.DriveThrough(Level.Checkpoints[1]);
        var kart = Level.Karts[0].transform;

        // At y = -100 the kart is not yet far enough below to respawn; at -200 it returns to
        // checkpoint 1, the last one passed.
        kart.position = new(0, -100, 0);
        Level.Frame();
        Assert.Equal(-100, kart.position.y);

        kart.position = new(0, -200, 0);
        Level.Frame();
        Assert.Equal(Level.Checkpoints[1].transform.position, kart.position);
    }

    [Fact]
    public void SyncKartPos_MovesTheOtherPlayersCopyOfTheKart()
    {
        // Kart 1 is Bob's kart, so this is the other machine's packet moving its own kart here.
        var packet = new pKartPos { kartIdx = 1, position = new(7, 0, 7), euler = new(0, 90, 0), velocity = new(0, 0, 3) };
        NetworkAPI.Receive(2, "SyncKartPos", packet);

        Assert.Equal(packet.position, Level.Karts[1].transform.position);
        Assert.Equal(packet.euler, Level.Karts[1].transform.eulerAngles);
        Assert.Equal(packet.velocity, Body(1).velocity);
    }

    [Fact]
    public void Laps_ANewLapShowsOnTheHud()
    {
        DriveLap();
        Assert.Equal("Lap 2", GuiManager.PlayerLayer.m_objectiveTimer.Title);
    }

    [Fact]
    public void Laps_GoingBackwardsCountsNothing()
    {
        // Going 3, 2, 3, 0 never passes the checkpoints in order, so the title keeps the null of
        // the freshly built HUD.
        foreach (var i in new[] { 3, 2, 3, 0 })
        {
            Level.DriveThrough(Level.Checkpoints[i]);
        }
        Assert.Null(GuiManager.PlayerLayer.m_objectiveTimer.Title);
    }

    [Fact]
    public void Laps_TheThirdLapEndsTheRaceAndSendsTheScores()
    {
        // After two laps the race is still on and no end packet has been sent.
        DriveLap();
        DriveLap();
        Assert.DoesNotContain(NetworkAPI.Sent, x => x.Name == "SyncEndRace");
        Assert.Equal(eGameStateName.InLevel, GameStateManager.CurrentStateName);

        // Bob's machine sends his kart a lap behind, as Alice's just sent hers
        var bob = (pKartPos)NetworkAPI.Sent.Last(x => x.Name == "SyncKartPos").Packet;
        // Bob's kart gets Alice's state after two laps. After her third lap he is one lap behind
        // her but still beyond a full lap's distance.
        NetworkAPI.Receive(2, "SyncKartPos", bob with { kartIdx = 1 });

        DriveLap();
        // Single also checks that the end of the race is sent exactly once.
        var scores = (pScoreData)NetworkAPI.Sent.Single(x => x.Name == "SyncEndRace").Packet;
        Assert.True(scores.kart0score > scores.kart1score);
        Assert.True(scores.kart1score > KartKontroller.GLOBAL_LAP_DIST);
        Assert.Equal(eGameStateName.AfterLevel, GameStateManager.CurrentStateName);
    }

    [Fact]
    public void SyncEndRace_DetachesTheKartsAndShowsTheWinner()
    {
        // The win screen prints the winner to the console, so output is captured here.
        var log = new StringWriter();
        Console.SetOut(log);
        // Kart 2 has no player and is left out of the ranking, so Bob (slot 1, score 20) comes
        // first and Alice (slot 0, score 10) second.
        NetworkAPI.Receive(2, "SyncEndRace", new pScoreData { kart0score = 10, kart1score = 20, kart2score = 30 });

        Assert.All(Level.Karts, kart => Assert.False(kart.activeSelf));
        Assert.Null(Level.Local.transform.parent);
        // Spot 0 is first place, and the winner's lobby model is moved under it.
        Assert.Equal("Bob's lobby model", Level.WinScreen.transform.GetChild(0).GetChild(0).name);
        Assert.Equal("Alice's lobby model", Level.WinScreen.transform.GetChild(1).GetChild(0).name);
        Assert.All(Level.WinScreen.GetComponentsInChildren<LG_SpotLight>(), light => Assert.True(light.gameObject.activeSelf));
        Assert.Contains(847557921u, CellSound.Posted);
        Assert.Contains("The winner is..." + Environment.NewLine + "Bob", log.ToString());
        Assert.Equal(eGameStateName.AfterLevel, GameStateManager.CurrentStateName);
    }

    [Fact]
    public void SyncEndRace_NamesAWinnerInAnySlotEvenWithoutALobbyModel()
    {
        var log = new StringWriter();
        Console.SetOut(log);
        // Bob's lobby model sits on the bar for slot 1, so his new slot 2 has no model. The winner
        // must still be named, and the state must still change.
        Level.Other.PlayerSlotIndex = 2;
        NetworkAPI.Receive(2, "SyncEndRace", new pScoreData { kart0score = 10, kart2score = 30 });

        Assert.Contains("The winner is..." + Environment.NewLine + "Bob", log.ToString());
        Assert.Equal(eGameStateName.AfterLevel, GameStateManager.CurrentStateName);
    }

    [Fact]
    public void ItemBox_HidesForThreeSecondsWithASoundAndAnEffect()
    {
        Level.DriveThrough(Level.ItemBox);
        var renderer = Level.ItemBox.GetComponent<Renderer>();
        var pickedUp = Time.time;

        Assert.False(renderer.enabled);
        Assert.Contains(AK.EVENTS.GUI_BOOSTER_RECEIVED, Level.Local.Sound.Posted);
        Assert.Contains(Level.ItemBox.transform.position, ItemPickupTrigger.ExplosionVFX.Played);
        // At 2.9 s the box is still hidden and at 3.1 s it is back.
        RunUntil(pickedUp + 2.9f);
        Assert.False(renderer.enabled);
        RunUntil(pickedUp + 3.1f);
        Assert.True(renderer.enabled);
    }

    [Fact]
    public void ItemRoll_TheMasterGivesARandomItemAndAClientAsks()
    {
        // The local agent is Alice, the master, so each request from slot 1 rolls an item for Bob.
        // The range shows that some rolls gave an item and some gave none.
        for (var i = 0; i < 60; i++)
        {
            NetworkAPI.Receive(2, "SyncRequestItemRNG", 1);
        }
        var given = ItemReplicationManager.SpawnedItems;
        Assert.InRange(given.Count, 1, 59);
        Assert.All(given, x => Assert.Same(Level.Other, x.Player));
        Assert.All(given, x => Assert.Contains(ItemPickupTrigger.s_ValidItems, item => item.ID == x.Data.itemID_gearCRC && item.ID != 0 && item.ammo == x.Data.custom.ammo));

        given.Clear();
        // The stub reads master status from the local agent's owner, so Bob's machine is now a
        // client. His pickup sends a request with his slot, and a request he receives spawns
        // nothing.
        PlayerManager.LocalPlayerAgent = Level.Other;
        Level.DriveThrough(Level.ItemBox);
        NetworkAPI.Receive(2, "SyncRequestItemRNG", 1);
        Assert.Empty(given);
        Assert.Equal(1, NetworkAPI.Sent.Single(x => x.Name == "SyncRequestItemRNG").Packet);
    }

    [Fact]
    public void ThrowableSentry_TheMasterSpawnsASentryWhereItHits()
    {
        var throwable = Throw<ThrowableSentry>(new(5, 1, 5));
        // The sentry appears at the contact point, and the throwable is switched off.
        throwable.SendMessage("OnCollisionEnter", new Collision { contacts = new[] { new ContactPoint { point = new(5, 0, 5), normal = Vector3.up } } });

        Assert.Equal(new Vector3(5, 0, 5), UnityEngine.Object.FindObjectOfType<SentryGunInstance>().transform.position);
        Assert.False(throwable.activeSelf);
    }

    [Fact]
    public void ThrowableSentry_AClientSpawnsNothing()
    {
        PlayerManager.LocalPlayerAgent = Level.Other;
        Throw<ThrowableSentry>(new(5, 0, 5));
        // Running past the throwables' 1.1 s mark shows that a client spawns no sentry, even with
        // time to come to rest.
        RunUntil(Time.time + 1.1f);

        Assert.Null(UnityEngine.Object.FindObjectOfType<SentryGunInstance>());
    }

    [Fact]
    public void ThrowableTripmine_SpawnsAMineWhereItComesToRest()
    {
        var throwable = Throw<ThrowableTripmine>(new(5, 0, 5));
        // After 1.1 s at rest, the master spawns one item at the throwable's position and switches
        // the throwable off.
        RunUntil(Time.time + 1.1f);

        var mine = ItemReplicationManager.SpawnedItems.Single();
        Assert.Equal(125u, mine.Data.itemID_gearCRC);
        Assert.Equal(new Vector3(5, 0, 5), mine.Position);
        Assert.False(throwable.activeSelf);

        // the throwable comes to rest on every machine, but only the master spawns the mine
        PlayerManager.LocalPlayerAgent = Level.Other;
        Throw<ThrowableTripmine>(new(5, 0, 5));
        RunUntil(Time.time + 1.1f);
        Assert.Single(ItemReplicationManager.SpawnedItems);
    }

    [Fact]
    public void KartDamage_BulletsExplosionsAndMeleePushTheKart()
    {
        var kart = Level.Karts[0].transform.position;
        // A bullet from Bob travelling along +z pushes Alice's kart forward.
        Damage(0).BulletDamage(1, Level.Other, kart - Vector3.forward, Vector3.forward, Vector3.up);
        Assert.True(Body(0).velocity.z > 1);

        Body(0).velocity = Vector3.zero;
        // An explosion one unit to the left, inside radius 20, pushes the kart towards +x.
        DamageUtil.DoExplosionDamage(kart - Vector3.right, 20, 0, LayerManager.MASK_PROJECTILE_BLOCKERS, 0);
        Assert.True(Body(0).velocity.x > 0);

        Body(0).velocity = Vector3.zero;
        Damage(0).MeleeDamage(1, Level.Other, kart + Vector3.forward, -Vector3.forward);
        Assert.True(Body(0).velocity.z < 0);
        // Kart 0 is the local kart, so these pushes are applied directly and no impulse packet is
        // sent for it.
        Assert.DoesNotContain(NetworkAPI.Sent, x => x.Packet is pImpulse { kartIdx: 0 });
    }

    [Fact]
    public void KartDamage_TheDriversOwnMeleeDoesNotPush()
    {
        Body(0).velocity = Vector3.zero;
        // Alice drives kart 0, so her own melee leaves it still.
        Damage(0).MeleeDamage(1, Level.Local, Level.Karts[0].transform.position + Vector3.forward, -Vector3.forward);
        Assert.Equal(Vector3.zero, Body(0).velocity);
    }

    [Fact]
    public void KartDamage_AHitOnARemoteKartIsAppliedByItsMachine()
    {
        // Kart 1 is driven on Bob's machine, so Alice's hit is sent as an impulse packet rather
        // than applied here.
        Damage(1).MeleeDamage(1, Level.Local, Level.Karts[1].transform.position + Vector3.forward, -Vector3.forward);
        var packet = NetworkAPI.Sent.Single(x => x.Name == "SyncKartImpulse").Packet;
        Assert.Equal(1, ((pImpulse)packet).kartIdx);

        Body(1).velocity = Vector3.zero;
        // Receiving that packet on the other machine applies the push away from the hit.
        NetworkAPI.Receive(1, "SyncKartImpulse", packet);
        Assert.True(Body(1).velocity.z < 0);
    }

    [Fact]
    public void SentryGun_TargetsPlayersScansOrangeAimsLowerAndHasNoOwner()
    {
        // The stub's setups leave players untargeted, red scanning, the owner set and an aim of
        // one unit forward. Each assertion below shows the plugin changed one of these. The
        // indicator likewise gets no raycast corners where the stub would give four.
        var sentry = SpawnSentry(new(1, 0, 1));
        Assert.True(sentry.GetComponent<SentryGunInstance_Detection>().m_targetPlayers);
        Assert.Equal(new Color(0.78f, 0.4f, 0.0f), sentry.GetComponent<SentryGunInstance_ScannerVisuals_Plane>().m_scanningColor);
        Assert.Null(sentry.Owner);
        sentry.TryGetTargetAimPos(out var aim);
        Assert.Equal(sentry.transform.position + sentry.transform.forward - Vector3.up, aim);

        var indicator = new GameObject("Indicator").AddComponent<SentryGunPlacementIndicator>();
        indicator.SetVisible(true);
        Assert.Equal(0, indicator.m_raycastCorners.Length);
    }

    [Fact]
    public void SentryGun_BeepsFasterInItsLastSecondsThenExplodes()
    {
        // The sentry sits one unit to the right of kart 0, and the frame runs its Start.
        var sentry = SpawnSentry(Level.Karts[0].transform.position + Vector3.right);
        Level.Frame();
        var beeps = sentry.Sound.Posted;
        var start = Time.time;

        RunUntil(start + 10.5f);
        var slow = beeps.Count;
        RunUntil(start + 12.5f);
        // Two beeps in two seconds, 10.5 to 12.5 s after the start, is one per second.
        Assert.Equal(2, beeps.Count - slow);
        RunUntil(start + 17.6f);
        var fast = beeps.Count;
        RunUntil(start + 19.6f);
        // Eight beeps from 17.6 to 19.6 s is one every quarter second. The sentry still exists
        // just before 20 s.
        Assert.Equal(8, beeps.Count - fast);
        Assert.True(sentry.gameObject.activeSelf);

        var before = Body(0).velocity;
        RunUntil(start + 20.1f);
        Assert.False(sentry.gameObject.activeSelf);
        Assert.Contains(AK.EVENTS.STICKYMINEEXPLODE, CellSound.Posted);
        // The sentry is on the kart's +x side, so the explosion lowers its x velocity.
        Assert.True(Body(0).velocity.x < before.x);
    }

    [Fact]
    public void Tripmine_ADetonationPushesKartsAndTheHitboxIsOff()
    {
        // The damage object with its collider is a child of the mine, and Setup turns that
        // collider off.
        var mine = new GameObject("Mine");
        mine.transform.position = Level.Karts[0].transform.position + Vector3.right;
        var damage = new GameObject("Damage");
        damage.AddComponent<GenericDamageComponent>();
        var hitbox = damage.AddComponent<BoxCollider>();
        damage.transform.parent = mine.transform;
        var detonate = mine.AddComponent<MineDeployerInstance_Detonate_Explosive>();
        detonate.Setup();
        Assert.False(hitbox.enabled);

        var before = Body(0).velocity;
        // Firing the detonation callback pushes the kart away from the mine on its right.
        detonate.OnDetonationDone.Invoke();
        Assert.True(Body(0).velocity.x < before.x);
    }

    [Fact]
    public void LayerMasks_IncludeThePlayerAndStaticLayers()
    {
        // These masks are read after the plugin has loaded, so the extra player and static layers
        // show its changes to LayerManager.Setup.
        Assert.NotEqual(0, LayerManager.MASK_MELEE_ATTACK_TARGETS_WITH_STATIC & LayerMask.GetMask("Default"));
        Assert.Equal(LayerMask.GetMask("PlayerMover", "PlayerSynced"), LayerManager.MASK_ENEMY_DAMAGABLE & LayerMask.GetMask("PlayerMover", "PlayerSynced"));
        Assert.Equal(LayerMask.GetMask("PlayerMover", "PlayerSynced", "Default"), LayerManager.MASK_STICKY_MINE_TARGETS & LayerMask.GetMask("PlayerMover", "PlayerSynced", "Default"));
    }
}
