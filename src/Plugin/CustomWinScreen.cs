/*
 * Builds a victory scene around this object. SpawnPlayerModel copies a player's lobby model onto a
 * given anchor, optionally gives it a per-slot animation, and records the anchor; calling it with
 * winner true also remembers which in-level agent has that slot. TriggerWinSequence is meant to
 * run after the spawns. It finds the spot lights under this object, switches them off and starts a
 * coroutine. The coroutine posts sounds and logs the winner, relights the scene and sets off an
 * explosion at each recorded anchor. It then cycles the light colours for about five seconds and
 * moves the game to the AfterLevel state.
 */
using System.Collections;
using BepInEx.Unity.IL2CPP.Utils;
using BepInEx.Unity.IL2CPP.Utils.Collections;
using CellMenu;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using LevelGeneration;
using UnityEngine;
using Player;
using Il2CppInterop.Runtime.Injection;
using FX_EffectSystem;

namespace LockoutThree
{
    [RegisterTypeInIl2Cpp]
    public class CustomWinScreen : MonoBehaviour
    {

        public CustomWinScreen(IntPtr hdl) : base(hdl) { }

        public static RuntimeAnimatorController s_Animator;

        private LG_SpotLight[] m_Lights;

        public static string[] s_AnimsByPlayer = { "1", "2", "3", "4" };

        private PlayerAgent m_Winner;

        private List<Transform> m_PlayerTransforms = new();

        public void SpawnPlayerModel(int playerIdx, Transform align, bool winner = false)
        {

            if (winner)
            {
                // LINQ First throws if no agent in the level has this slot index.
                m_Winner = PlayerManager.PlayerAgentsInLevel.First(x => x.PlayerSlotIndex == playerIdx);
            }

            // If the lobby bar or its model is missing, nothing is spawned and the anchor is not
            // recorded, so it gets no explosion later.
            CM_PlayerLobbyBar playerLobbyBar = MainMenuGuiLayer.Current.PageLoadout.m_playerLobbyBars[playerIdx];

            if (playerLobbyBar == null || playerLobbyBar.m_modelData == null)
            {
                return;
            }

            GameObject model = Instantiate(playerLobbyBar.m_modelData.gameObject, align);

            // Puts the whole copied hierarchy on the Default layer, not whatever layer the lobby
            // model used.
            model.ChangeLayerRecursive(LayerMask.NameToLayer("Default"));

            // Resetting the local transform makes the copy sit exactly on the anchor, whatever
            // offset the lobby model had.
            model.transform.localPosition = Vector3.zero;
            model.transform.localEulerAngles = Vector3.zero;
            model.transform.localScale = Vector3.one;

            // The animation runs only when a shared controller has been assigned and the slot has
            // an entry; for example, playerIdx 2 plays state "3".
            if (s_Animator != null && s_AnimsByPlayer.Length > playerIdx)
            {
                var animator = model.GetComponent<Animator>();

                if (animator != null)
                {
                    animator.runtimeAnimatorController = s_Animator;

                    animator.Play(s_AnimsByPlayer[playerIdx]);
                }
            }

            // Recorded anchors become the explosion points in WinSequence.
            m_PlayerTransforms.Add(align);

        }

        public void TriggerWinSequence()
        {
            // The lights are cached so the coroutine can relight and recolour the same set.
            m_Lights = gameObject.GetComponentsInChildren<LG_SpotLight>();

            foreach (LG_SpotLight light in m_Lights) 
            {
                light.gameObject.SetActive(false);
            }


            // WrapToIl2Cpp converts the managed iterator so the IL2CPP StartCoroutine can run it.
            StartCoroutine(WinSequence().WrapToIl2Cpp());
        }

        private IEnumerator WinSequence()
        {
            CellSound.Post(3213784005);
            CellSound.Post(3236674733);

            yield return new WaitForSeconds(0.5f);

            Debug.Log("The winner is...");

            yield return new WaitForSeconds(3f);

            // Requires an earlier SpawnPlayerModel call with winner true, otherwise m_Winner is
            // null here.
            Debug.Log(m_Winner.Owner.NickName);

            CellSound.Post(847557921);

            foreach(LG_SpotLight light in m_Lights)
            {
                light.gameObject.SetActive(true);
            }

            foreach (Transform trans in m_PlayerTransforms) 
            {
                // The effect's forward axis is pointed along the anchor's up direction.
                ItemPickupTrigger.ExplosionVFX.AquireEffect().Play(null, trans.position, Quaternion.LookRotation(trans.up));
                CellSound.Post(AK.EVENTS.STICKYMINEEXPLODE, trans.position);
            }

            yield return new WaitForSeconds(0.1f);

            CellSound.Post(2975357637);


            float timer = 0;
            float timeLimit = 5;

            // Runs once per frame until the summed frame times reach five seconds.
            while (timer < timeLimit)
            {
                // Each channel stays in 0.5–1.0, with phases 2 radians apart; at Time.time 0 this
                // gives red 0.75, green about 0.98 and blue about 0.56.
                float red   = (Mathf.Sin(Time.time) * 0.25f) + 0.75f;
                float green = (Mathf.Sin(Time.time + 2) * 0.25f) + 0.75f;
                float blue  = (Mathf.Sin(Time.time + 4) * 0.25f) + 0.75f;

                foreach(LG_SpotLight light in m_Lights)
                {
                    light.ChangeColor(new Color(red, green, blue));
                }

                timer += Time.deltaTime;
                
                yield return null;
            }

            GameStateManager.ChangeState(eGameStateName.AfterLevel);
        }
    }
}
