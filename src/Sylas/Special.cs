/*
 * Runs the steal cast against the tracked target, then either grants the target's elite buff or
 * holds a boss power until the special is pressed again. OnEnter reads the target from the shared
 * Behaviour component and works out which elite buff or boss it is, as buffIndex, crownIndex and
 * bossIndex. It then sends an orb effect from the target to the caster. FixedUpdate calls
 * Behaviour.Chain once the cast has run for minDuration and, on the authority, hands off to one of
 * the boss states chosen by bossIndex. OnExit stores the elite result on Behaviour and the
 * character body, or ends the boss chain.
 */
using EntityStates;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace Sylas
{
    internal class Special : BaseSkillState
    {
        /// <summary>
        /// Total length of the state: minDuration for ordinary or elite targets, or the configured
        /// chained duration for bosses, during which the boss power can be fired.
        /// </summary>
        private float duration;
        /// <summary>
        /// Length of the steal animation and orb flight, and the earliest time at which Chain is
        /// called and the boss power can be fired.
        /// </summary>
        private float minDuration = 1.5f;

        private Behaviour behaviour;

        private bool isBoss;

        /// <summary>
        /// Elite buff taken from the target in OnEnter; OnExit reads it again to pick the timed
        /// buff and the equipment, so it must keep the value found there.
        /// </summary>
        private BuffIndex buffIndex;
        private CharacterBody targetBody;

        /// <summary>
        /// Crown slot passed to AddEliteStatus and read by SpawnOrbEffect; an elite buff not
        /// matched in the switch below keeps 0, the same slot as AffixRed.
        /// </summary>
        private int crownIndex = 0;
        /// <summary>
        /// Boss slot taken from the target's name token; -1 means a boss not in the list, which
        /// gets no icon and no follow-up state.
        /// </summary>
        private int bossIndex = -1;

        /// <summary>
        /// Makes Chain and the buff sound fire once, on the first fixed step at or after
        /// minDuration.
        /// </summary>
        private bool animationFinished;
        private Texture2D targetIcon;

        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = GetComponent<Behaviour>();

            // Only the authority cancels when nothing is tracked; the state then returns to main
            // before reading the target.
            if (isAuthority && !behaviour.trackingTarget)
            {
                outer.SetNextStateToMain();
                return;
            }

            targetBody = behaviour.trackingTarget.healthComponent.body;

            // Champions count as bosses, so they take the chain path and the longer duration.
            isBoss = targetBody.isBoss || targetBody.isChampion;
            duration = isBoss ? MainPlugin.chainedDuration.Value : minDuration;
            PlayAnimation("Gesture, Override", "UltSteal", "Special", minDuration, 0f);
            AkSoundEngine.PostEvent("Play_Sylas_Special_Cast", base.gameObject);

            if (targetBody.isElite)
            {
                // Takes the first elite buff, in catalog order, that the target has and stops
                // there; a target with several elite buffs yields only that one.
                for (var i = 0; i < BuffCatalog.eliteBuffIndices.Length; i++)
                {
                    buffIndex = BuffCatalog.eliteBuffIndices[i];
                    if (targetBody.HasBuff(buffIndex))
                    {
                        switch (buffIndex)
                        {
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixRed.buffIndex:
                                crownIndex = 0;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixBlue.buffIndex:
                                crownIndex = 1;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixWhite.buffIndex:
                                crownIndex = 2;
                                break;
                            case BuffIndex _ when buffIndex == DLC1Content.Buffs.EliteEarth.buffIndex:
                                crownIndex = 3;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixPoison.buffIndex:
                                crownIndex = 4;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixHaunted.buffIndex:
                                crownIndex = 5;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixLunar.buffIndex:
                                crownIndex = 6;
                                break;
                            case BuffIndex _ when buffIndex == DLC1Content.Buffs.EliteVoid.buffIndex:
                                crownIndex = 7;
                                break;
                            case BuffIndex _ when buffIndex == DLC2Content.Buffs.EliteAurelionite.buffIndex:
                                crownIndex = 8;
                                break;
                            case BuffIndex _ when buffIndex == DLC2Content.Buffs.EliteBead.buffIndex:
                                crownIndex = 9;
                                break;
                            case BuffIndex _ when buffIndex == DLC3Content.Buffs.EliteCollective.buffIndex:
                                crownIndex = 10;
                                break;
                        }

                        break;
                    }
                }

                if (buffIndex != BuffIndex.None)
                {
                    // Stealing a different elite from the one stored on Behaviour first removes
                    // the current elite status; stealing the same one again keeps it.
                    if (behaviour.lastEliteUsed != buffIndex)
                    {
                        behaviour.RemoveEliteStatus();
                    }

                    // The orb shows the buff's own icon sprite.
                    var icon = RoR2.BuffCatalog.GetBuffDef(buffIndex).iconSprite;
                    SpawnOrbEffect(icon);
                }
            }

            if (isBoss)
            {
                // Portrait is kept so Chain can use it once the cast finishes; the cast needs
                // portraitIcon to be a Texture2D or null.
                targetIcon = (Texture2D)targetBody.portraitIcon;
                // Any earlier chain is ended before the new boss is taken.
                behaviour.EndChain();

                // Maps the base name token to a slot; the order must match both Prefabs.bossIcons
                // and the state switch in FixedUpdate, e.g. TITAN_BODY_NAME gives 1, icon 1 and
                // SpecialTitan.
                switch (targetBody.baseNameToken)
                {
                    case "BEETLEQUEEN_BODY_NAME":
                        bossIndex = 0;
                        break;
                    case "TITAN_BODY_NAME":
                        bossIndex = 1;
                        break;
                    case "VAGRANT_BODY_NAME":
                        bossIndex = 2;
                        break;
                    case "CLAYBOSS_BODY_NAME":
                        bossIndex = 3;
                        break;
                    case "MAGMAWORM_BODY_NAME":
                        bossIndex = 4;
                        break;
                    case "ELECTRICWORM_BODY_NAME":
                        bossIndex = 5;
                        break;
                    case "IMPBOSS_BODY_NAME":
                        bossIndex = 6;
                        break;
                    case "GRAVEKEEPER_BODY_NAME":
                        bossIndex = 7;
                        break;
                    case "MEGACONSTRUCT_BODY_NAME":
                        bossIndex = 8;
                        break;
                    case "ROBOBALLBOSS_BODY_NAME":
                        bossIndex = 9;
                        break;
                    case "GRANDPARENT_BODY_NAME":
                        bossIndex = 10;
                        break;
                    case "SCAV_BODY_NAME":
                        bossIndex = 11;
                        break;
                    case "BROTHER_BODY_NAME":
                        bossIndex = 12;
                        break;
                    case "VOIDMEGACRAB_BODY_NAME":
                        bossIndex = 13;
                        break;
                    case "VOIDRAIDCRAB_BODY_NAME":
                        bossIndex = 14;
                        break;
                }

                // The range check keeps -1 or a short icon list from indexing out of bounds; a
                // null icon makes SpawnOrbEffect return without spawning.
                var icon = bossIndex >= 0 && Prefabs.bossIcons.Count > bossIndex ? Prefabs.bossIcons[bossIndex] : null;
                SpawnOrbEffect(icon);
            }
        }

        /// <summary>
        /// Sets up the shared orb prefab with the icon, size and tint, then spawns it from the
        /// target's core toward the caster's orbMuzzle child. The prefab's components are edited in
        /// place, so every call must set sprite, scale and color again instead of relying on
        /// earlier values.
        /// </summary>
        private void SpawnOrbEffect(Sprite icon)
        {
            if (!icon) return;

            var effects = Prefabs.chainedOrbEffect;

            var spriteRenderer = effects.GetComponent<ItemTakenOrbEffect>().iconSpriteRenderer;
            spriteRenderer.sprite = icon;
            // Aurelionite crown (8) gives scale 5, otherwise a boss gives 7.5 and anything else
            // 0.8; an elite boss's elite orb also uses 7.5, since isBoss is set before it spawns.
            spriteRenderer.transform.localScale = Vector3.one * (crownIndex == 8 ? 5f : isBoss ? 7.5f : 0.8f);
            // Void crown (7) gets the void item tint; all others stay white.
            spriteRenderer.color = crownIndex == 7 ? ColorCatalog.GetColor(ColorCatalog.ColorIndex.VoidItem) : Color.white;
            effects.GetComponent<OrbEffectTracker>().owner = base.gameObject;

            // genericFloat carries the orb's flight time, here the same 1.5 s as the cast
            // animation.
            var effectData = new EffectData
            {
                origin = targetBody.corePosition,
                genericFloat = minDuration
            };

            // Ties the orb's end point to the orbMuzzle child on the caster's model.
            effectData.SetChildLocatorTransformReference(gameObject, GetModelChildLocator().FindChildIndex("orbMuzzle"));
            // False keeps the effect off the network; each peer that runs OnEnter spawns its own.
            EffectManager.SpawnEffect(effects, effectData, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // When the boss cast finishes, the stored portrait is handed to Chain.
            if (!animationFinished && isBoss && fixedAge >= minDuration)
            {
                animationFinished = true;
                behaviour.Chain(targetIcon);
                AkSoundEngine.PostEvent("Play_Sylas_Special_Buff", base.gameObject);
            }

            if (isAuthority)
            {
                // The boss power fires only after minDuration and only on a fresh press of the
                // fourth skill, e.g. with minDuration 1.5 a press at 1.0 s is ignored and a press
                // at 2.0 s fires.
                if (isBoss && fixedAge >= minDuration && inputBank.skill4.justPressed)
                {
                    // Slots match the name tokens mapped in OnEnter.
                    EntityState nextState = bossIndex switch
                    {
                        0 => new SpecialBeetleQueen(),
                        1 => new SpecialTitan(),
                        2 => new SpecialVagrant(),
                        3 => new SpecialDunestrider(),
                        4 => new SpecialMagmaWorm(),
                        5 => new SpecialOverloadingWorm(),
                        6 => new SpecialImpOverlord(),
                        7 => new SpecialGrovetender(),
                        8 => new SpecialAlphaConstruct(),
                        9 => new SpecialSolusControlUnit(),
                        10 => new SpecialGrandparent(),
                        11 => new SpecialScavenger(),
                        12 => new SpecialMithrix(),
                        13 => new SpecialVoidDevastator(),
                        14 => new SpecialVoidling(),
                        _ => null
                    };
                    outer.SetNextState(nextState);
                }
                else if (fixedAge >= duration)
                {
                    // For non-bosses this ends the state after 1.5 s; for bosses the configured
                    // duration bounds how long the power can wait.
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            AkSoundEngine.PostEvent("Play_Sylas_Special_Activation_Cast", base.gameObject);

            if (!isBoss)
            {
                // With an elite equipment held, the steal swaps equipment instead of adding the
                // crown and timed buff; this path returns early, so lastEliteUsed stays unchanged.
                if (behaviour.hasEliteEquip)
                {
                    // Only the server edits the inventory, and only when the stolen elite differs
                    // from the last one used.
                    if (NetworkServer.active && behaviour.lastEliteUsed != buffIndex)
                    {
                        EquipmentDef equipmentDef = null;
                        // Same buff order as OnEnter, mapping each elite buff to its equipment;
                        // the EliteEarth equipment is loaded from its asset path.
                        switch (buffIndex)
                        {
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixRed.buffIndex:
                                equipmentDef = RoR2Content.Equipment.AffixRed;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixBlue.buffIndex:
                                equipmentDef = RoR2Content.Equipment.AffixBlue;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixWhite.buffIndex:
                                equipmentDef = RoR2Content.Equipment.AffixWhite;
                                break;
                            case BuffIndex _ when buffIndex == DLC1Content.Buffs.EliteEarth.buffIndex:
                                equipmentDef = Prefabs.Load<EquipmentDef>("RoR2/DLC1/EliteEarth/EliteEarthEquipment.asset");
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixPoison.buffIndex:
                                equipmentDef = RoR2Content.Equipment.AffixPoison;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixHaunted.buffIndex:
                                equipmentDef = RoR2Content.Equipment.AffixHaunted;
                                break;
                            case BuffIndex _ when buffIndex == RoR2Content.Buffs.AffixLunar.buffIndex:
                                equipmentDef = RoR2Content.Equipment.AffixLunar;
                                break;
                            case BuffIndex _ when buffIndex == DLC1Content.Buffs.EliteVoid.buffIndex:
                                equipmentDef = DLC1Content.Equipment.EliteVoidEquipment;
                                break;
                            case BuffIndex _ when buffIndex == DLC2Content.Buffs.EliteAurelionite.buffIndex:
                                equipmentDef = DLC2Content.Equipment.EliteAurelioniteEquipment;
                                break;
                            case BuffIndex _ when buffIndex == DLC2Content.Buffs.EliteBead.buffIndex:
                                equipmentDef = DLC2Content.Equipment.EliteBeadEquipment;
                                break;
                            case BuffIndex _ when buffIndex == DLC3Content.Buffs.EliteCollective.buffIndex:
                                equipmentDef = DLC3Content.Equipment.EliteCollectiveEquipment;
                                break;
                        }

                        // An unmatched buff leaves equipmentDef null and the equipment untouched.
                        if (equipmentDef != null)
                        {
                            base.characterBody.inventory.SetEquipmentIndex(equipmentDef.equipmentIndex, false);
                        }
                    }

                    base.OnExit();
                    return;
                }

                // Records the elite so a later steal of the same one skips RemoveEliteStatus and
                // the equipment swap.
                behaviour.lastEliteUsed = buffIndex;
                behaviour.AddEliteStatus(crownIndex);
                if (NetworkServer.active)
                {
                    // Server-only timed buff lasting the configured chained duration, the same
                    // value bosses use.
                    base.characterBody.AddTimedBuff(buffIndex, MainPlugin.chainedDuration.Value);
                }
            }
            else
            {
                // The boss path ends the chain whether the power was fired or the state timed out.
                behaviour.EndChain();
            }

            base.OnExit();
        }

        /// <summary>
        /// Only interrupts of Vehicle priority or higher can end this state, so ordinary skill
        /// interrupts do not cut the steal short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }
    }
}
