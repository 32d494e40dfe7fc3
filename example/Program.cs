// The start: does the part of BepInEx (load the plug-in with its config file) and of the game (a run with Insurgent as the
// player, driven by typed commands), and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Example
{
    /// <summary>
    /// Drives one run of the game. The constructor rebuilds the scene around the player. Execute
    /// turns typed words into calls to Spawn, Aim, Hold, Press, Step and the other commands. Damage
    /// and death events fill log, which Flush hands out with the next step or press result.
    /// </summary>
    internal class Game
    {
        /// <summary>
        /// Base name tokens of enemies that Spawn places at height 6 with their CharacterMotor
        /// removed; every other enemy starts at height 1.
        /// </summary>
        static readonly string[] flyingBodies = { "VAGRANT_BODY_NAME", "ROBOBALLBOSS_BODY_NAME", "ROBOBALLMINI_BODY_NAME", "WISP_BODY_NAME", "GREATERWISP_BODY_NAME", "JELLYFISH_BODY_NAME", "BELL_BODY_NAME" };
        /// <summary>
        /// Static, so the plug-in is added at most once per process, however often LoadPlugin is
        /// called.
        /// </summary>
        static bool pluginLoaded;

        internal readonly CharacterMaster playerMaster;
        internal readonly CharacterBody player;
        internal readonly HUD hud;
        internal readonly Run run;
        /// <summary>
        /// Filled by OnDamage and OnDeath and emptied only by Flush, so commands other than press
        /// and step leave their lines waiting.
        /// </summary>
        internal readonly List<string> log = new List<string>();
        /// <summary>
        /// Held state of skills 1 to 4, stored at index skill minus 1. Step pushes all four into
        /// the player's input bank on every tick, so a held skill stays down across steps until
        /// release.
        /// </summary>
        readonly bool[] held = new bool[4];

        // BepInEx's part: the class with the BepInPlugin attribute in Sylas.dll goes on a new GameObject.
        internal static void LoadPlugin(string configPath)
        {
            if (pluginLoaded) return;
            pluginLoaded = true;
            // Set before the component is added, because Unity runs the new component's Awake
            // inside AddComponent.
            Paths.ConfigPath = configPath;
            // First throws if no type in the assembly carries BepInPlugin; the new GameObject is
            // named after that attribute's Name.
            Type plugin = Assembly.Load("Sylas").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            new GameObject(plugin.GetCustomAttribute<BepInPlugin>().Name).AddComponent(plugin);
        }

        /// <summary>
        /// A new case-insensitive map on every read, so "red" and "RED" both give AffixRed.
        /// Execute's Aspect helper reads it for spawn's elite word and for equip.
        /// </summary>
        internal static Dictionary<string, EquipmentDef> Aspects => new Dictionary<string, EquipmentDef>(StringComparer.OrdinalIgnoreCase)
        {
            ["Red"] = RoR2Content.Equipment.AffixRed, ["Blue"] = RoR2Content.Equipment.AffixBlue, ["White"] = RoR2Content.Equipment.AffixWhite,
            ["Earth"] = DLC1Content.Equipment.EliteEarthEquipment, ["Poison"] = RoR2Content.Equipment.AffixPoison, ["Haunted"] = RoR2Content.Equipment.AffixHaunted,
            ["Lunar"] = RoR2Content.Equipment.AffixLunar, ["Void"] = DLC1Content.Equipment.EliteVoidEquipment, ["Gilded"] = DLC2Content.Equipment.EliteAurelioniteEquipment,
            ["Bead"] = DLC2Content.Equipment.EliteBeadEquipment, ["Collective"] = DLC3Content.Equipment.EliteCollectiveEquipment
        };

        // The game's part: a run with the Insurgent survivor as the player, seen by the HUD.
        internal Game()
        {
            // Destroys the root object of every component in the scene, except roots holding a
            // BaseUnityPlugin and the one named Ground, so a new Game starts without an earlier
            // run, bodies or HUD. Distinct keeps a root with many components from being destroyed
            // twice.
            foreach (GameObject old in UnityEngine.Object.FindObjectsOfType<Component>().Select(t => t.transform.root.gameObject).Distinct())
                if (!old.GetComponent<BaseUnityPlugin>() && old.name != "Ground") UnityEngine.Object.DestroyImmediate(old);
            run = new GameObject("Run").AddComponent<Run>();
            // First throws when no survivor is cached under this name.
            SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.First(s => s.cachedName == "SYLAS_INSURGENT_NAME");
            playerMaster = new GameObject("PlayerMaster", typeof(Inventory)).AddComponent<CharacterMaster>();
            playerMaster.bodyPrefab = survivor.bodyPrefab;
            playerMaster.teamIndex = TeamIndex.Player;
            // The body spawns one unit above the origin.
            player = playerMaster.SpawnBody(Vector3.up, Quaternion.identity);
            // The Monsoon achievement check compares the local user's cached body, so it must be
            // the Insurgent.
            LocalUserManager.GetFirstLocalUser().cachedBody = player;
            hud = new GameObject("HUD", typeof(MPEventSystemProvider)).AddComponent<HUD>();
            hud.targetMaster = playerMaster;
            // These are static events, so End must remove the handlers or they keep writing into
            // this Game's log after a new Game exists.
            GlobalEventManager.onServerDamageDealt += OnDamage;
            GlobalEventManager.onCharacterDeathGlobal += OnDeath;
            // Runs one tick before any command is read.
            Step(Time.fixedDeltaTime);
        }

        internal void End()
        {
            GlobalEventManager.onServerDamageDealt -= OnDamage;
            GlobalEventManager.onCharacterDeathGlobal -= OnDeath;
        }

        /// <summary>
        /// Damage is formatted with "0.#", so 12.345 shows as 12.3 and 40 shows as 40; a missing
        /// attacker prints as "something".
        /// </summary>
        void OnDamage(DamageReport r) => log.Add($"{Name(r.attackerBody)} hits {Name(r.victimBody)} for {r.damageDealt:0.#}");
        void OnDeath(DamageReport r) => log.Add($"{Name(r.victimBody)} dies");

        /// <summary>
        /// Unity's bool test is false both for null and for a destroyed body, and both read as
        /// "something".
        /// </summary>
        static string Name(CharacterBody body) => body ? Language.GetString(body.baseNameToken) : "something";
        static string Name(GameObject owner) => Name(owner ? owner.GetComponent<CharacterBody>() : null);

        /// <summary>
        /// Searched again on every read, so the result reflects spawns and deaths since the last
        /// call.
        /// </summary>
        internal IEnumerable<CharacterBody> Bodies => UnityEngine.Object.FindObjectsOfType<CharacterBody>();

        internal CharacterBody Spawn(string token, bool boss, EquipmentDef aspect, float x, float z)
        {
            // Every enemy is a clone of the Lemurian master. Only the name token, boss flag,
            // aspect, health and, for flying tokens, the removed motor set enemies apart.
            CharacterMaster master = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Lemurian/LemurianMaster.prefab").WaitForCompletion()).GetComponent<CharacterMaster>();
            master.isBoss = boss;
            // The aspect becomes the master's equipment before the body spawns.
            if (aspect) master.inventory.SetEquipmentIndex(aspect.equipmentIndex);
            bool flying = flyingBodies.Contains(token);
            CharacterBody body = master.SpawnBody(new Vector3(x, flying ? 6f : 1f, z), Quaternion.identity);
            body.baseNameToken = token;
            body.isChampion = boss;
            // Base max health is 2000 for a boss and 300 otherwise. RecalculateStats turns it into
            // maxHealth, and the next line sets current health to that new maximum.
            body.baseMaxHealth = boss ? 2000f : 300f;
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            // DestroyImmediate removes the motor at once, so the body has no CharacterMotor from
            // the next tick on.
            if (flying) UnityEngine.Object.DestroyImmediate(body.GetComponent<CharacterMotor>());
            return body;
        }

        internal void Aim(Vector3 point)
        {
            // The aim points from the aim origin to the given point and is normalized; a point
            // equal to the origin gives the zero vector.
            player.inputBank.aimDirection = (point - player.inputBank.aimOrigin).normalized;
            player.characterDirection.forward = Sylas.Utils.GetForwardDirection(player.inputBank.aimDirection);
        }

        /// <summary>
        /// skill must be 1 to 4; Execute checks this range before calling.
        /// </summary>
        internal void Hold(int skill, bool down) => held[skill - 1] = down;

        /// <summary>
        /// The skill is down for exactly one tick; the released state reaches the input bank only
        /// on the next Step.
        /// </summary>
        internal void Press(int skill)
        {
            held[skill - 1] = true;
            Step(Time.fixedDeltaTime);
            held[skill - 1] = false;
        }

        internal void Step(float seconds)
        {
            // Rounds the time to a whole number of fixed ticks, with at least one. With
            // fixedDeltaTime 0.02, "step 0.5" runs 25 ticks and "step 0" still runs 1.
            for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.fixedDeltaTime)); i > 0; i--)
            {
                // Once the player's body is gone, input is skipped but the world keeps ticking.
                if (player)
                {
                    player.inputBank.skill1.PushState(held[0]);
                    player.inputBank.skill2.PushState(held[1]);
                    player.inputBank.skill3.PushState(held[2]);
                    player.inputBank.skill4.PushState(held[3]);
                }
                Host.FixedStep();
            }
        }

        internal string Skin(int index)
        {
            ModelSkinController skins = player.modelLocator.modelTransform.GetComponent<ModelSkinController>();
            // An index outside the skin list returns a message instead of throwing.
            if (index < 0 || index >= skins.skins.Length) return "no skin " + index;
            // A skin whose unlockable the local profile lacks is refused; a skin with no
            // unlockable counts as owned.
            if (!LocalUserManager.GetFirstLocalUser().userProfile.HasUnlockable(skins.skins[index].unlockableDef)) return "skin " + index + " is locked";
            skins.ApplySkin(index);
            return "skin " + Language.GetString(skins.skins[index].nameToken);
        }

        internal string Interact()
        {
            // Picks the nearest unopened chest within the player's Interactor reach, or null when
            // none is in range.
            ChestBehavior chest = UnityEngine.Object.FindObjectsOfType<ChestBehavior>()
                .Where(c => !c.opened && Vector3.Distance(c.transform.position, player.transform.position) <= player.GetComponent<Interactor>().maxInteractionDistance)
                .OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position)).FirstOrDefault();
            if (!chest) return "nothing to interact with";
            chest.Open();
            return "opened " + chest.name;
        }

        internal string Status()
        {
            List<string> lines = new List<string>();
            foreach (CharacterBody body in Bodies)
            {
                // Checks every buff index on every body. A stacked buff shows its count, as in
                // "SylasFireballCount x3"; a single buff shows its name alone.
                string buffs = string.Join(", ", Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Where(b => body.HasBuff(b)).Select(b => b.name + (body.GetBuffCount(b) > 1 ? " x" + body.GetBuffCount(b) : "")));
                // One entry per entity state machine, giving its custom name and the type of its
                // current state; the type is empty when the machine has no state.
                string states = string.Join(", ", body.GetComponents<EntityStateMachine>().Select(m => m.customName + ": " + m.state?.GetType().Name));
                lines.Add($"{Name(body)} [{body.teamComponent.teamIndex}] at {body.transform.position} health {body.healthComponent.health:0.#}/{body.healthComponent.fullHealth:0.#} armor {body.armor:0.#}; buffs: {buffs}; {states}");
            }
            Sylas.Behaviour behaviour = player ? player.GetComponent<Sylas.Behaviour>() : null;
            Sylas.HUDTracker tracker = hud.GetComponent<Sylas.HUDTracker>();
            // Added only while the player's body exists and has a Sylas.Behaviour.
            if (behaviour) lines.Add($"Insurgent element {behaviour.currentElite}; target {(behaviour.trackingTarget ? Name(behaviour.trackingTarget.healthComponent.body) : "none")}; special ready {player.skillLocator.special.CanExecute()}");
            if (tracker) lines.Add($"HUD chained {tracker.skillRoot.activeSelf} '{tracker.text.text}'; hook indicator {tracker.hookIndicator.activeSelf}, on {tracker.hookOn.activeInHierarchy}");
            // Projectiles are grouped by name, damage and owner name, so three identical shots
            // print as one line starting with 3.
            foreach (var kind in UnityEngine.Object.FindObjectsOfType<ProjectileController>().GroupBy(p => (p.name, p.GetComponent<ProjectileDamage>()?.damage, owner: Name(p.owner))))
                lines.Add($"{kind.Count()} {kind.Key.name} damage {kind.Key.damage:0.#} from {kind.Key.owner}");
            // Team filters on projectiles are already covered by the lines above, so only the
            // others are listed here.
            foreach (TeamFilter ward in UnityEngine.Object.FindObjectsOfType<TeamFilter>().Where(t => !t.GetComponent<ProjectileController>()))
                lines.Add($"{ward.name} [{ward.teamIndex}] at {ward.transform.position}");
            foreach (GenericOwnership owned in UnityEngine.Object.FindObjectsOfType<GenericOwnership>())
                lines.Add($"{owned.name} of {Name(owned.ownerObject)} at {owned.transform.position}");
            foreach (ChestBehavior chest in UnityEngine.Object.FindObjectsOfType<ChestBehavior>())
                lines.Add($"{chest.name} at {chest.transform.position}{(chest.opened ? ", opened" : "")}");
            int drops = UnityEngine.Object.FindObjectsOfType<PickupDropletController>().Length;
            if (drops > 0) lines.Add(drops + " pickup droplets");
            return string.Join(Environment.NewLine, lines);
        }

        // One command a line; returns what happened.
        internal string Execute(string line)
        {
            // Empty entries are dropped, so "  press   1 " gives "press" and "1"; a blank line
            // returns an empty string.
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            CultureInfo c = CultureInfo.InvariantCulture;
            // int.Parse throws FormatException for text that isn't a number and OverflowException
            // for numbers too large for an int. A parsed value outside 1 to 4 also becomes a
            // FormatException, and Main prints all of these.
            int Skill(int i) => int.Parse(w[i]) is int n && n >= 1 && n <= 4 ? n : throw new FormatException("skill is 1 to 4");
            EquipmentDef Aspect(string name) => Aspects.TryGetValue(name, out EquipmentDef def) ? def : throw new FormatException("unknown aspect " + name);
            // Each case guards its word count with a when clause. A known command with the wrong
            // number of words falls through to the throw at the end.
            switch (w[0])
            {
                case "spawn" when w.Length >= 4:
                    // Words between the token and the coordinates act as flags. "spawn
                    // LEMURIAN_BODY_NAME boss elite Red 5 0" spawns a boss with the Red aspect at
                    // x 5, z 0; only the last two words are read as coordinates.
                    bool boss = w.Contains("boss");
                    int e = Array.IndexOf(w, "elite");
                    // e is never 0, because w[0] is "spawn". If "elite" is the last word, w[e + 1]
                    // throws IndexOutOfRangeException, which Main reports.
                    EquipmentDef aspect = e > 0 ? Aspect(w[e + 1]) : null;
                    // The invariant culture makes "1.5" parse the same under any locale.
                    CharacterBody body = Spawn(w[1], boss, aspect, float.Parse(w[w.Length - 2], c), float.Parse(w[w.Length - 1], c));
                    return $"spawned {w[1]} at {body.transform.position}";
                case "aim" when w.Length == 4:
                    Aim(new Vector3(float.Parse(w[1], c), float.Parse(w[2], c), float.Parse(w[3], c)));
                    return "aiming " + player.inputBank.aimDirection;
                case "press" when w.Length == 2:
                    Press(Skill(1));
                    // Returns the "pressed" line followed by the damage and death lines from that
                    // tick.
                    return Flush("pressed " + w[1]);
                case "hold" when w.Length == 2:
                    Hold(Skill(1), true);
                    return "holding " + w[1];
                case "release":
                    // Clears all four held skills, whatever words follow the command.
                    for (int i = 1; i <= 4; i++) Hold(i, false);
                    return "released";
                case "equip" when w.Length == 2:
                    playerMaster.inventory.SetEquipmentIndex(Aspect(w[1]).equipmentIndex);
                    // Aspect is looked up a second time for the message, which uses the
                    // EquipmentDef's name.
                    return "equipped " + Aspect(w[1]).name;
                case "skin" when w.Length == 2:
                    return Skin(int.Parse(w[1]));
                case "interact":
                    return Interact();
                case "step" when w.Length == 2:
                    Step(float.Parse(w[1], c));
                    return Flush("time " + Time.fixedTime.ToString("0.##", c));
                case "win" when w.Length == 2 && w[1] == "monsoon":
                    // The difficulty must be Hard or above before the ending, because the Monsoon
                    // achievement checks it together with the ending's win flag.
                    run.selectedDifficulty = DifficultyIndex.Hard;
                    run.BeginGameOver(RoR2Content.GameEndings.MainEnding);
                    return "won on Monsoon";
                case "status":
                    return Status();
            }
            // Reached for an unknown first word, or for a known one whose when clause fails.
            throw new FormatException("unknown command or arguments: " + line.Trim());
        }

        string Flush(string head)
        {
            // The head line comes first, then every logged line, joined by newlines. Clearing the
            // log afterwards means each event is reported only once.
            string result = string.Join(Environment.NewLine, new[] { head }.Concat(log));
            log.Clear();
            return result;
        }
    }

    internal static class Program
    {
        static void Main(string[] args)
        {
            // "--config PATH" picks the config folder. Without the flag, or with nothing after it,
            // Paths.ConfigPath stays as it is.
            int config = Array.IndexOf(args, "--config");
            Game.LoadPlugin(config >= 0 && config + 1 < args.Length ? args[config + 1] : Paths.ConfigPath);
            Game game = new Game();
            Console.WriteLine("Insurgent is in the run. Commands: spawn, aim, press, hold, release, equip, skin, interact, step, win monsoon, status.");
            // Loops until Console.ReadLine returns null at the end of input.
            for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                try
                {
                    Console.WriteLine(game.Execute(line));
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException || e is NullReferenceException)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }
    }
}
