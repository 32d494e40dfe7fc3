/*
 * Drives the survivor body's targeting, hook, chained-skill and temporary elite states, building
 * on HuntressTracker. Every 0.1 s FixedUpdate searches for the nearest visible enemy within range
 * and angle and points the indicator at it. It also counts down the chained and elite timers,
 * lights the hook indicator by raycast, and shows one Lunar orb per fireballCount buff stack.
 * Elite state is entered through AddEliteStatus, mainly from CharacterBody_onInventoryChanged, and
 * left through RemoveEliteStatus or its timer. HUDTracker assigns the HUD references after spawn,
 * and HookBehaviour writes hookProjectile, hookPos, hooked and the enemyHook flags.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;
using Object = UnityEngine.Object;
using RoR2.UI;
using UnityEngine.UI;
using R2API.Utils;
using Random = UnityEngine.Random;
using RoR2.Skills;
using System.Linq;

namespace Sylas
{
    class Behaviour : HuntressTracker
    {

        //STUPID HOOK
        public GameObject chainedRoot;
        public HGTextMeshProUGUI chainedText;
        public RawImage chainedImage;
        /// <summary>
        /// While elite equipment is held, the elite timer starts at float.MaxValue, so it
        /// effectively never runs out. Otherwise it uses the configured chained duration.
        /// </summary>
        float chainedDuration => hasEliteEquip ? float.MaxValue : MainPlugin.chainedDuration.Value;
        bool chained;
        float chainedStopwatch;
        float stopwatch;
        public float dashDuration = 0.45f;
        public float dashSpeed = 55f;
        public float dashInputWaitDuration = 1.2f;
        /// <summary>
        /// During the dash input wait, the search range drops to dashAttackDistance (15) instead of
        /// maxTrackingDistance.
        /// </summary>
        float searchDistance => inDashInputWait ? dashAttackDistance : maxTrackingDistance;
        public float maxDist = 50f;
        public float maxDistAdd = 11f;
        public float minDist = 8f;
        public float hookDashSpeed = 105f;
        public float dashAttackDistance = 15f;
        public float dashEndVelocity = 40f;
        public float sunSpawnUpPos = 50f;
        public float hookPush = 45f;

        public BuffIndex lastEliteUsed;
        public GameObject crown;
        float eliteStatusStopwatch;
        bool elite = false;
        /// <summary>
        /// Values 0 to 10 match the index passed to AddEliteStatus, the child name "Crown" + index,
        /// and the mapping in CharacterBody_onInventoryChanged. None (-1) means no elite state.
        /// </summary>
        public enum Elite
        {
            None = -1, Red, Blue, White, Earth, Poison, Haunted, Lunar, Void, Gilded, Bead, Collective
        }
        public Elite currentElite = Elite.None;

        public Vector3 hookPos;

        public bool hooked;
        public GameObject hookProjectile;
        public bool inDashInputWait;

        public bool enemyHook;
        public bool enemyHookAirborne;

        public GameObject hookIndicator;
        public GameObject hookOn;
        public void EnableHook()
        {
            // Until HUDTracker assigns both hookIndicator and hookOn, EnableHook and DisableHook
            // do nothing.
            if (!hookIndicator || !hookOn) return;
            hookIndicator.SetActive(true);
        }
        public void DisableHook()
        {
            if (!hookIndicator || !hookOn) return;
            hookIndicator.SetActive(false);
        }
        /// <summary>
        /// Restarts the countdown from the configured duration and shows the HUD element with the
        /// given icon. FixedUpdate counts the timer down and calls EndChain when it reaches zero.
        /// </summary>
        public void Chain(Texture2D icon)
        {
            chained = true;
            chainedStopwatch = MainPlugin.chainedDuration.Value;
            if (chainedImage)
            {
                chainedImage.texture = icon;
            }
            if (chainedRoot)
            {
                chainedRoot.SetActive(true);
            }
        }
        //STUPID HOOK END

        //STUPID NEW ELITES ON SKIN
        public Color chainColor;

        Material[] chainMaterials;
        ModelSkinController skinController;
        public ChildLocator childLocator;
        bool baseSkin;

        float timerCheckStopwatch;
        GameObject[] orbEffects;
        /// <summary>
        /// While an elite state is active, further calls are ignored, so callers must call
        /// RemoveEliteStatus first to switch elites.
        /// </summary>
        public void AddEliteStatus(int eliteIndex)
        {
            if (elite) return;
            elite = true;
            eliteStatusStopwatch = chainedDuration;
            currentElite = (Elite)eliteIndex;
            //crown
            crown?.SetActive(false);
            // For example, index 6 looks up "Crown6". If no such child exists, the old crown stays
            // hidden and the crown field keeps pointing at it.
            Transform crownTransform = childLocator?.FindChild("Crown" + eliteIndex);
            if (crownTransform)
            {
                crown = crownTransform.gameObject;
                crown.SetActive(true);
            }

            // Picks the chain tint for the elite. UpdateFXColor then writes it into the
            // per-instance chain materials.
            switch (currentElite)
            {
                case Elite.None:
                    chainColor = Color.white;
                    break;
                case Elite.Red:
                    chainColor = new Color32(255, 55, 55, 255);
                    break;
                case Elite.Blue:
                    chainColor = new Color32(55, 73, 255, 255);
                    break;
                case Elite.White:
                    chainColor = new Color32(55, 120, 255, 255);
                    break;
                case Elite.Earth:
                    chainColor = new Color32(122, 189, 0, 255);
                    break;
                case Elite.Poison:
                    chainColor = new Color32(32, 99, 49, 255);
                    break;
                case Elite.Haunted:
                    chainColor = new Color32(55, 127, 255, 255);
                    break;
                case Elite.Lunar:
                    chainColor = new Color32(57, 57, 211, 255);
                    break;
                case Elite.Void:
                    chainColor = new Color32(100, 57, 211, 255);
                    break;
                case Elite.Gilded:
                    chainColor = new Color32(250, 153, 49, 255);
                    break;
                case Elite.Bead:
                    chainColor = new Color32(30, 83, 183, 255);
                    break;
                case Elite.Collective:
                    chainColor = new Color32(55, 163, 255, 255);
                    break;
                  
            }
            UpdateFXColor();
        }
        public Vector3 GetOrbPosition(int index)
        {
            // The index is clamped to 0..2, so an out-of-range request returns the position of the
            // nearest end orb.
            return orbEffects[Mathf.Clamp(index, 0, 2)].transform.position;
        }
        public void OrbsSetActive(bool active)
        {
            for(int i = 0; i < orbEffects.Length; i++)
            {
                orbEffects[i].gameObject.SetActive(active);
            }
        }
        /// <summary>
        /// Unlike GetOrbPosition, this overload does not clamp, so the index must be 0, 1 or 2.
        /// </summary>
        public void OrbsSetActive(bool active, int index)
        {
            orbEffects[index].gameObject.SetActive(active);
        }
        public void RemoveEliteStatus()
        {
            // Leaving the Lunar state hides all orbs. On the server it also strips every
            // fireballCount stack, one RemoveBuff call per stack.
            if(currentElite == Elite.Lunar)
            {
                OrbsSetActive(false);
                if (NetworkServer.active)
                {
                    int count = characterBody.GetBuffCount(Prefabs.fireballCount);
                    for (int i = 0; i < count; i++)
                    {
                        characterBody.RemoveBuff(Prefabs.fireballCount);
                    }
                }

            }
            elite = false;
            currentElite = Elite.None;
            chainColor = Color.white;
            if (crown)
            {
                crown.SetActive(false);
            }
            // On the server, any running timed buff that matches the elite buff last applied is
            // cut to 0.5 s, so it expires soon after the status ends.
            if (NetworkServer.active && lastEliteUsed != BuffIndex.None)
            {
                for (int i = 0; i < characterBody.timedBuffs.Count; i++)
                {
                    CharacterBody.TimedBuff buff = characterBody.timedBuffs[i];
                    if (buff.buffIndex == lastEliteUsed)
                    {
                        buff.timer = 0.5f;
                        buff.totalDuration = 0.5f;
                    }
                }
            }
            // Cleared so that a later removal without a new elite equipment does not shorten an
            // unrelated buff.
            lastEliteUsed = BuffIndex.None;
            UpdateFXColor();
        }

        //Extra
        public void EndChain()
        {
            chained = false;
            if (chainedRoot)
            {
                chainedRoot.SetActive(false);
            }
        }
        void Awake()
        {
            // Awake needs a ModelLocator whose model has a ChildLocator and a ModelSkinController,
            // plus children "baseFX" and "skinFX" that carry Renderers.
            indicator = new Indicator(gameObject, Prefabs.indicator);
            var modelTransform = gameObject.GetComponent<ModelLocator>().modelTransform;
            childLocator = modelTransform.GetComponent<ChildLocator>();
            skinController = modelTransform.GetComponent<ModelSkinController>();
            // Slot 0 is the base-skin renderer and slot 1 the renderer for other skins.
            // Behaviour_onSkinApplied chooses which one receives the tintable materials.
            chainMeshFX = new Renderer[2]{
                childLocator.FindChild("baseFX").GetComponent<Renderer>(),
                childLocator.FindChild("skinFX").GetComponent<Renderer>()
            };
        }

        void Start()
        {
            base.Start();
            skinController.onSkinApplied += Behaviour_onSkinApplied;
            childLocator.FindChild("Crown3").GetComponentsInChildren<Renderer>().ForEachTry(x => x.gameObject.SetActive(true));
            // The orbs are stored in order 1, 2, 3, matching indices 0..2 used by GetOrbPosition,
            // OrbsSetActive and the buff-count check in FixedUpdate.
            orbEffects = new GameObject[3]
            {
                childLocator.FindChild("orbMuzzle1").gameObject,
                childLocator.FindChild("orbMuzzle2").gameObject,
                childLocator.FindChild("orbMuzzle3").gameObject
            };
            // This subscription is removed in OnDisable.
            characterBody.onInventoryChanged += CharacterBody_onInventoryChanged;
        }
        public bool hasEliteEquip;
        /// <summary>
        /// Maps the passive buff of the held equipment to an Elite index; for example, AffixLunar
        /// maps to 6. If the passive buff is not in the list, the current state is left unchanged.
        /// Equipment without a passive buff ends the status only if elite equipment was held
        /// before.
        /// </summary>
        void CharacterBody_onInventoryChanged()
        {
            var equipIndex = characterBody.inventory.currentEquipmentIndex;
            EquipmentDef def = (equipIndex == EquipmentIndex.None) ? null : EquipmentCatalog.GetEquipmentDef(equipIndex);
            if (def && def.passiveBuffDef)
            {
                int index = -1;
                switch (def.passiveBuffDef.buffIndex)
                {
                    case BuffIndex i when i == RoR2Content.Buffs.AffixRed.buffIndex:
                        index = 0;
                        break;
                    case BuffIndex i when i == RoR2Content.Buffs.AffixBlue.buffIndex:
                        index = 1;
                        break;
                    case BuffIndex i when i == RoR2Content.Buffs.AffixWhite.buffIndex:
                        index = 2;
                        break;
                    case BuffIndex i when i == DLC1Content.Buffs.EliteEarth.buffIndex:
                        index = 3;
                        break;
                    case BuffIndex i when i == RoR2Content.Buffs.AffixPoison.buffIndex:
                        index = 4;
                        break;
                    case BuffIndex i when i == RoR2Content.Buffs.AffixHaunted.buffIndex:
                        index = 5;
                        break;
                    case BuffIndex i when i == RoR2Content.Buffs.AffixLunar.buffIndex:
                        index = 6;
                        break;
                    case BuffIndex i when i == DLC1Content.Buffs.EliteVoid.buffIndex:
                        index = 7;
                        break;
                    case BuffIndex i when i == DLC2Content.Buffs.EliteAurelionite.buffIndex:
                        index = 8;
                        break;
                    case BuffIndex i when i == DLC2Content.Buffs.EliteBead.buffIndex:
                        index = 9;
                        break;
                    case BuffIndex i when i == DLC3Content.Buffs.EliteCollective.buffIndex:
                        index = 10;
                        break;
                }
                if (index != -1)
                {
                    hasEliteEquip = true;
                    // The old state must be removed first, because AddEliteStatus returns early
                    // while elite is set. lastEliteUsed is assigned after the removal, because
                    // RemoveEliteStatus resets it to None.
                    RemoveEliteStatus();
                    lastEliteUsed = def.passiveBuffDef.buffIndex;
                    AddEliteStatus(index);
                }
            }
            else if (hasEliteEquip)
            {
                hasEliteEquip = false;
                RemoveEliteStatus();
            }
        }

        /// <summary>
        /// Skin index 0 counts as the base skin. Fresh copies of the prefab materials are made so
        /// that tinting does not change the shared assets. OnDisable destroys these copies.
        /// </summary>
        private void Behaviour_onSkinApplied(int index)
        {
            baseSkin = index == 0;
            chainMaterials = new Material[2] {
                new Material(baseSkin ? Prefabs.chainFXMat1 : Prefabs.chainFXMat1Mastery),
                new Material(baseSkin ? Prefabs.chainFXMat2 : Prefabs.chainFXMat2Mastery)
            };
            chainMeshFX[baseSkin ? 0 : 1].materials = new Material[2]
            {
                chainMaterials[0],
                chainMaterials[1]
            };
        }
        public Renderer[] chainMeshFX;

        /// <summary>
        /// With no elite, the colour is read back from the current skin's prefab material;
        /// otherwise chainColor is used. chainMaterials must already exist, which happens once a
        /// skin has been applied.
        /// </summary>
        public void UpdateFXColor()
        {
            var mat = baseSkin ? Prefabs.chainFXMat1 : Prefabs.chainFXMat1Mastery;
            var prefabColor = mat.GetColor("_Color");
            bool noElite = (currentElite == Elite.None);
            foreach (var m in chainMaterials)
                m?.SetColor("_Color", (noElite ? prefabColor : chainColor));
        }

        private void OnDisable()
        {
            base.OnDisable();
            EndChain();
            DisableHook();
            characterBody.onInventoryChanged -= CharacterBody_onInventoryChanged;
            if (skinController)
            {
                skinController.onSkinApplied -= Behaviour_onSkinApplied;
            }
            for (int i = 0; i < chainMaterials.Length; i++)
            {
                var mat = chainMaterials[i];
                if (mat)
                {
                    Destroy(mat);
                }
            }
        }
        void FixedUpdate()
        {
            // Every 0.1 s the server shows orb i only when the fireballCount stack is above i. For
            // example, a count of 2 shows orbs 0 and 1 and hides orb 2.
            timerCheckStopwatch += Time.fixedDeltaTime;
            if (timerCheckStopwatch >= 0.1f)
            {
                timerCheckStopwatch = 0f;
                if (NetworkServer.active && currentElite == Elite.Lunar)
                {
                    var count = characterBody.GetBuffCount(Prefabs.fireballCount);
                    for (int i = 0; i < 3; i++)
                    {
                        OrbsSetActive(count >= i + 1, i);
                    }
                }
            }

            // The target indicator shows only while the special skill can execute and no chained
            // countdown is running.
            indicator.active = characterBody.skillLocator.special.CanExecute() && !chained;

            if (hookIndicator)
            {
                if (hookIndicator.activeInHierarchy)
                {
                    RaycastHit hit;
                    // hookOn is lit when the aim ray hits world or entity geometry within maxDist
                    // + maxDistAdd, which is 61 units by default.
                    hookOn.SetActive(Util.CharacterRaycast(gameObject, characterBody.inputBank.GetAimRay(), out hit,
                        maxDist + maxDistAdd,
                        LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal));
                }
                else if (hookOn.activeInHierarchy)
                {
                    hookOn.SetActive(false);
                }
            }
            if (elite)
            {
                // With elite equipment held, this timer starts at float.MaxValue, so in practice
                // only an inventory change ends the status.
                eliteStatusStopwatch -= Time.fixedDeltaTime;
                if (eliteStatusStopwatch <= 0f)
                {
                    RemoveEliteStatus();
                }
            }
            if (chained)
            {
                if (chainedText)
                {
                    // Shows the remaining seconds rounded up; for example, 2.3 s remaining
                    // displays "3".
                    chainedText.text = Mathf.CeilToInt(chainedStopwatch).ToString();
                }

                chainedStopwatch -= Time.fixedDeltaTime;
                if (chainedStopwatch <= 0f)
                {
                    EndChain();
                }
            }
            trackerUpdateStopwatch = 0f;

            stopwatch += Time.fixedDeltaTime;
            // Every 0.1 s the search looks for enemies of this body's team that are in line of
            // sight, within searchDistance and maxTrackingAngle, sorted nearest first. The first
            // result becomes trackingTarget, or null if there are none.
            if (stopwatch >= 0.1f)
            {
                stopwatch = 0f;
                Ray aimRay = new Ray(inputBank.aimOrigin, inputBank.aimDirection);
                search.filterByLoS = true;
                search.searchOrigin = aimRay.origin;
                search.searchDirection = aimRay.direction;
                search.sortMode = BullseyeSearch.SortMode.Distance;
                search.maxDistanceFilter = searchDistance;
                search.maxAngleFilter = maxTrackingAngle;
                search.teamMaskFilter = TeamMask.GetEnemyTeams(characterBody.teamComponent.teamIndex);
                search.RefreshCandidates();
                search.GetBossesAndElites();
                trackingTarget = search.GetResults().FirstOrDefault();
                indicator.targetTransform = trackingTarget ? trackingTarget.transform : null;
            }
        }
    }
}
