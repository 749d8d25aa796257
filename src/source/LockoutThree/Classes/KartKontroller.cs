/*
 * Runs a player-driven kart in a lap race. SetupRace sorts the scene's checkpoints by index and
 * builds a distance table and a full-lap distance from them. It then gives each player in the
 * level the kart at their slot index, and that kart's Setup stores a respawn pose and parents the
 * player under it. Only the kart whose Driver is the local player reads keys, applies forces in
 * FixedUpdate, drives the HUD timer and sends its state each frame. EnterCheckpoint moves
 * checkpoint and lap progress forward, Score turns that progress into a distance, and after the
 * third lap the scores of karts 0 to 3 are sent out.
 */
using System.Linq;
using Player;
using UnityEngine;
using GTFO.API;
using Il2CppInterop.Runtime.Attributes;
using LockoutThree.Utils;
using System.Runtime.CompilerServices;
using static LockoutThree.Utils.MathUtils;

namespace LockoutThree;

public class KartKontroller : MonoBehaviour
{
    /// <summary>
    /// Indexed by PlayerSlotIndex in SetupRace and by 0 to 3 in the end-of-race data, so it needs a
    /// kart for every slot index in use and at least four karts.
    /// </summary>
    public static KartKontroller[] s_Karts = null!;
    public static CheckPoint[] s_Checkpoints = null!;
    public static double GLOBAL_LAP_DIST = double.MaxValue;
    /// <summary>
    /// Keyed by checkpoint index; entry i is DistanceBetweenCheckpoints(0, i + 1), so entry 0 is
    /// always 0.
    /// </summary>
    public static Dictionary<int, double> LAP_DIST_LOOKUP = null!;

    public PlayerAgent? Driver;
    public int LapCount;
    private PlayerCharacterController? m_Ctrl;
    private float m_Torque;
    private float m_Brake;
    private float m_SteerAngle;
    private float m_MaxSpeed;
    private float m_SteerDrag;
    private float m_RespawnTriggerHeight;
    private Vector3 m_RespawnPos;
    private Vector3 m_RespawnEuler;
    private int m_PreviousCheckpointIdx;
    internal int m_CurrentCheckpointIdx;
    /// <summary>
    /// Last checkpoint touched, including ones rejected as backwards; touching it again is ignored,
    /// while m_CurrentCheckpointIdx moves only on accepted checkpoints.
    /// </summary>
    private int m_CurrentFakeCheckpointIdx;
    public Rigidbody RigidBody = null!;
    private BoxCollider m_Collider = null!;
    private KartDamage m_Damage = null!;
    /// <summary>
    /// Time.time until which the HUD timer shows RainbowColor after a new lap.
    /// </summary>
    private float m_LapTimestamp;
    private float m_RaceTime;

    public KartKontroller(nint hdl) : base(hdl)
    {
    }

    /// <summary>
    /// Sums FastVector3Dist over every pair of checkpoints from index a (inclusive) to b
    /// (exclusive), not only neighbours: for P0, P1, P2 it returns |P0P1| + |P0P2| + |P1P2|, and a
    /// range of one checkpoint gives 0.
    /// </summary>
    static double DistanceBetweenCheckpoints(int a, int b)
    {
        var abCheckpoints = s_Checkpoints[a..b];

        return abCheckpoints
            .Select(x => x.transform.position)
            .SelectMany((x, idx) => abCheckpoints
                .Skip(idx + 1)
                .Select(z => z.transform.position)
                .Select(y => FastVector3Dist(x, y)))
            .Sum();
    }

    // Karts are the level's four, slot 0's first in name order; the track runs through the checkpoints by index.
    [HideFromIl2Cpp]
    public static void SetupRace()
    {
        s_Checkpoints = FindObjectsOfType<CheckPoint>().OrderBy(x => x.CheckPointIdx).ToArray();
        LAP_DIST_LOOKUP = new();
        for (var i = 0; i < s_Checkpoints.Length; i++)
        {
            LAP_DIST_LOOKUP[i] = DistanceBetweenCheckpoints(0, i + 1);
        }
        // A full lap adds the closing distance from the last checkpoint back to checkpoint 0; the
        // value stays double.MaxValue until this runs.
        GLOBAL_LAP_DIST = LAP_DIST_LOOKUP[s_Checkpoints.Length - 1] + FastVector3Dist(s_Checkpoints[^1].transform.position, s_Checkpoints[0].transform.position);

        s_Karts = FindObjectsOfType<KartKontroller>().OrderBy(x => x.name).ToArray();
        foreach (var player in PlayerManager.PlayerAgentsInLevel)
        {
            // Throws if a player's slot index is outside s_Karts.
            s_Karts[player.PlayerSlotIndex].Setup(player);
        }
    }

    /// <summary>
    /// Race progress as a floored distance: whole laps times GLOBAL_LAP_DIST, plus the table entry
    /// of the current checkpoint, plus how much closer the kart is to the next checkpoint than the
    /// current checkpoint is.
    /// </summary>
    private long Score
    {
        get
        {
            var rawLapDist = GLOBAL_LAP_DIST * LapCount;
            var cpLapDist = LAP_DIST_LOOKUP[m_CurrentCheckpointIdx];
            var totalDist = rawLapDist + cpLapDist;

            if (m_CurrentCheckpointIdx + 1 < s_Checkpoints.Length)
            {
                var currentCp = s_Checkpoints[m_CurrentCheckpointIdx].transform.position;
                var nextCp = s_Checkpoints[m_CurrentCheckpointIdx + 1].transform.position;

                var totalBetweenCps = FastVector3Dist(currentCp, nextCp);
                var selfTotalBetweenCps = FastVector3Dist(transform.position, nextCp);

                // Example: checkpoints 10 apart and the kart 4 from the next one adds 6; a kart
                // farther from the next checkpoint than the current one lowers the score. Skipped
                // at the last checkpoint, so the closing stretch adds nothing.
                totalDist += totalBetweenCps - selfTotalBetweenCps;
            }

            return (long)Math.Floor(totalDist);
        }
    }

    private void Start()
    {
        RigidBody = GetComponent<Rigidbody>();
        m_Collider = GetComponent<BoxCollider>();
        // KartDamage is added at runtime and given a back reference to this kart.
        m_Damage = gameObject.AddComponent<KartDamage>();
        m_Damage.Kart = this;

        // variables based on real vehicle physics, too lazy to maths things
        m_Torque = 200.0f;
        m_Brake = 4.8f / 2;
        m_SteerAngle = 15.0f;
        m_MaxSpeed = 120.0f;
        m_SteerDrag = 25.0f;

        // Lowers the centre of mass by 0.1 units.
        RigidBody.centerOfMass -= Vector3.up / 10;
        RigidBody.AddForce(transform.forward * 25);
    }

    [HideFromIl2Cpp]
    public void Setup(PlayerAgent driver)
    {
        Debug.LogWarning("kart setup - " + driver.Owner.NickName);
        // Falling 128 units below the start height triggers Respawn in FixedUpdate.
        m_RespawnTriggerHeight = transform.position.y - 64 * 2;
        m_RespawnPos = transform.position;
        // Only yaw is kept, so a respawn at the start sits level.
        m_RespawnEuler = new Vector3(0.0f, transform.eulerAngles.y, 0.0f);

        // Nudges the kart up and back by one unit after the respawn pose is stored, so Respawn
        // returns to the unshifted spot.
        transform.position += Vector3.up;
        transform.position -= transform.forward;

        m_RaceTime = 0;
        AttachPlayer(driver);
    }

    [HideFromIl2Cpp]
    public void EnterCheckpoint(CheckPoint checkpoint)
    {
        var cpIdx = checkpoint.CheckPointIdx;

        // A repeated entry into the last touched checkpoint changes nothing.
        if (cpIdx == m_CurrentFakeCheckpointIdx)
        {
            return;
        }

        // Progress is counted only on the local driver's machine; PushKartPacket then sends
        // lapCount and checkpointIdx.
        if (Driver == null || Driver != PlayerManager.GetLocalPlayerAgent())
        {
            return;
        }

        var passedAllCheckpoints = cpIdx == s_Checkpoints.Length - 1;

        // A lap counts only when going from the last checkpoint straight to checkpoint 0.
        if (m_CurrentCheckpointIdx == s_Checkpoints.Length - 1 && cpIdx == 0)
        {
            LapCount++;

            Debug.Log($"New lap! {LapCount}");
            m_LapTimestamp = Time.time + 3.0f;
            Driver.Sound.Post(2975357637u, true);

            // The title shows the lap now being driven, LapCount + 1.
            GuiManager.PlayerLayer.m_objectiveTimer.UpdateTimerTitle($"Lap {LapCount + 1}");
            // True when the third lap finishes. The scores go out to other clients and are also
            // passed to NetworkManager.SyncEndRace locally, and the code then falls through and
            // records checkpoint 0.
            if (LapCount > 2)
            {
                var data = new pScoreData
                {
                    kart0score = s_Karts[0].Score,
                    kart1score = s_Karts[1].Score,
                    kart2score = s_Karts[2].Score,
                    kart3score = s_Karts[3].Score
                };
                NetworkAPI.InvokeEvent("SyncEndRace", data, SNetwork.SNet_ChannelType.GameNonCritical);
                NetworkManager.SyncEndRace(0ul, data);
            }
        }
        else if ((m_CurrentFakeCheckpointIdx > cpIdx && cpIdx != 0) ||
            (m_CurrentCheckpointIdx == 0 && passedAllCheckpoints))
        {
            // make sure they dont go backwards lmao
            m_CurrentFakeCheckpointIdx = cpIdx;
            return;
        }

        Debug.Log($"Checkpoint! {cpIdx}");
        // Accepted checkpoints, including forward jumps past skipped ones, become the respawn pose
        // and the Score base.
        m_RespawnPos = checkpoint.transform.position;
        m_RespawnEuler = checkpoint.transform.eulerAngles;
        m_PreviousCheckpointIdx = m_CurrentCheckpointIdx;
        m_CurrentCheckpointIdx = cpIdx;
        m_CurrentFakeCheckpointIdx = cpIdx;
    }

    void FixedUpdate()
    {
        // Runs for every kart with an attached driver and keeps the character controller on the
        // kart each physics step.
        if (Driver != null && m_Ctrl != null)
        {
            Driver.PlayerCharacterController.Position = transform.position;
            Driver.PlayerCharacterController.m_smoothPosition = transform.position;
        }

        if (transform.position.y < m_RespawnTriggerHeight)
        {
            Respawn();
        }

        // Short probe along the kart's own down axis; an airborne kart gets no drive, steering or
        // self-righting.
        bool onGround = Physics.Raycast(m_Collider.transform.position, transform.up * -1.0f, 0.35f, LayerMask.GetMask("Default"));

        if (!onGround || Driver == null || Driver != PlayerManager.GetLocalPlayerAgent())
        {
            return;
        }

        // Uprighting torque from the tilt between the kart's up and world up, plus damping against
        // its current spin.
        Vector3 horzTorque = 50.0f * Vector3.Cross(RigidBody.transform.up, Vector3.up);
        Vector3 dirTorque = 50.0f * -RigidBody.angularVelocity;

        RigidBody.AddTorque(horzTorque + dirTorque, ForceMode.Acceleration);

        // W and S together cancel to 0, and so do A and D.
        float throttle = (Input.GetKey(KeyCode.W) ? 1 : 0) + (Input.GetKey(KeyCode.S) ? -1 : 0);
        float steer = (Input.GetKey(KeyCode.D) ? 1 : 0) + (Input.GetKey(KeyCode.A) ? -1 : 0);

        float torque = m_Torque * throttle * Speedboost;
        float rotation = m_SteerAngle * steer;
        // Braking happens only with no throttle input.
        float brake = torque == 0.0f ? m_Brake : 0.0f;

        Vector3 force = transform.forward * torque * Time.fixedDeltaTime;

        // Near standstill, drive input also pushes upward, and holding W pitches the kart back:
        // torque 200 with fixedDeltaTime 0.02 gives -2 degrees per step.
        if (RigidBody.velocity.magnitude < 1.0f)
        {
            // jump if player hops at 0 speed
            force += Vector3.up * 100.0f * Time.fixedDeltaTime;

            // and rotate visually so they dont look soulless while holding it
            if (torque > 0.0f)
            {
                transform.localEulerAngles += Vector3.right * -torque * 0.5f * Time.fixedDeltaTime;
            }
        }

        // Drive force is dropped above m_MaxSpeed times Speedboost, so this caps acceleration
        // rather than clamping velocity.
        if (RigidBody.velocity.magnitude < m_MaxSpeed * Speedboost)
        {
            RigidBody.AddForce(force, ForceMode.Acceleration);
        }

        // Lerps velocity towards zero by brake * fixedDeltaTime per step; with m_Brake 2.4 and
        // 0.02 that removes 4.8% per step while coasting.
        RigidBody.velocity = Vector3.Lerp(RigidBody.velocity, Vector3.zero, (brake * Time.fixedDeltaTime));

        float dot = Vector3.Dot(RigidBody.velocity, transform.forward);
        // Steering is four times stronger at standstill and tapers to normal at speed 20 and
        // above, since Lerp clamps its factor.
        rotation *= Mathf.Lerp(4.0f, 1.0f, RigidBody.velocity.magnitude * 0.05f);

        if (rotation != 0.0f)
        {
            // The yaw change scales with the square root of forward speed and flips sign in
            // reverse, so a kart with no forward motion does not turn.
            RigidBody.angularVelocity = new(
                RigidBody.angularVelocity.x,
                RigidBody.angularVelocity.y + Mathf.Sqrt(Mathf.Abs(dot)) * Mathf.Sign(dot) * rotation * Time.fixedDeltaTime,
                RigidBody.angularVelocity.z
            );
        }

        // Strong angular drag applies only while not steering, so the kart stops turning once the
        // keys are released.
        RigidBody.angularDrag = rotation == 0.0f ? m_SteerDrag : 0.0f;
    }

    private float Speedboost
    {
        get
        {
            if (Driver == null)
            {
                return 1.0f;
            }
            
            // Gives a boost above 1 only while more than 2.5 s of melee buff remain; 5 s left
            // gives 2.0.
            return Mathf.Max((Driver.MeleeBuffTimer - Clock.Time) * 0.4f, 1f);
        }
    }

    /// <summary>
    /// Each channel is a sine offset by 2 radians, cycling every 2π/3 (about 2.1) seconds.
    /// </summary>
    private Color RainbowColor => new Color(
            Mathf.Sin(Time.time * 3) * 0.5f + 0.5f,
            Mathf.Sin(Time.time * 3 + 2) * 0.5f + 0.5f,
            Mathf.Sin(Time.time * 3 + 4) * 0.5f + 0.5f,
            1
        );

    private void Update()
    {
        // Probes one unit straight down in world space, longer than the ground check in
        // FixedUpdate; it is computed before the local-driver check.
        bool onGround = Physics.Raycast(m_Collider.transform.position, Vector3.up * -1.0f, 1f, LayerMask.GetMask("Default"));

        if (Driver == null || Driver != PlayerManager.GetLocalPlayerAgent())
        {
            return;
        }

        m_RaceTime += Time.deltaTime;
        var color = Color.white;
        // Rainbow for three seconds after a lap, as set in EnterCheckpoint.
        if (m_LapTimestamp > Time.time)
        {
            color = RainbowColor;
        }
        GuiManager.PlayerLayer.m_objectiveTimer.UpdateTimerText(m_RaceTime, 9999999f, color);

        // so they cant die
        Driver.Damage.Health = 500f;

        // Jumps only on the frame Space is pressed and while grounded.
        if (onGround && Input.GetKeyDown(KeyCode.Space))
        {
            RigidBody.AddForce(Vector3.up * 8000.0f, ForceMode.Impulse);
        }

        // Sent every frame, not every physics step.
        PushKartPacket();
    }

    [HideFromIl2Cpp]
    public void AttachPlayer(PlayerAgent driver)
    {
        Debug.LogWarning("attach player - " + driver.Owner.NickName);
        // The player is crouched, moved onto the kart and parented so it rides along; its own
        // locomotion and controller are switched off and FixedUpdate places it instead.
        driver.Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Crouch, false);
        driver.transform.position = transform.position;
        driver.transform.parent = transform;
        driver.Locomotion.enabled = false;
        m_Ctrl = driver.PlayerCharacterController;
        if (m_Ctrl != null)
        {
            m_Ctrl.enabled = false;
        }
        driver.PlayerSyncModel.m_tentacleTarget = transform;
        driver.Damage.Health = 500f;
        driver.Damage.HealthMax = 500f;
        Driver = driver;

        // Appends the nickname to the kart's name; SetupRace has already sorted karts by name
        // before this runs.
        name += "_(" + driver.Owner.NickName + ")";
    }

    [HideFromIl2Cpp]
    public void DetatchPlayer()
    {
        if (Driver != null)
        {
            Debug.LogWarning("detatch player");
            if (Driver.PlayerCharacterController != null)
            {
                Driver.PlayerCharacterController.enabled = true;
            }
            Driver.transform.parent = null;
        }

        // The kart is disabled and hidden even when it has no driver.
        enabled = false;
        gameObject.SetActive(false);
    }

    [HideFromIl2Cpp]
    private void PushKartPacket()
    {
        var data = new pKartPos
        {
            kartIdx = Driver!.PlayerSlotIndex,
            position = transform.position,
            euler = transform.eulerAngles,
            velocity = RigidBody.velocity,
            angVelocity = RigidBody.angularVelocity,
            lapCount = LapCount,
            checkpointIdx = m_CurrentCheckpointIdx,
        };

        NetworkAPI.InvokeEvent("SyncKartPos", data, SNetwork.SNet_ChannelType.GameNonCritical);
    }

    [HideFromIl2Cpp]
    public void Respawn()
    {
        RigidBody.velocity = Vector3.zero;
        RigidBody.angularVelocity = Vector3.zero;

        // Restores the last accepted checkpoint's pose, or the start pose from Setup; velocities
        // are zeroed first so the kart arrives at rest.
        transform.eulerAngles = m_RespawnEuler;
        transform.position = m_RespawnPos;
    }
}
