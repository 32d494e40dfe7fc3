using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityStates;
using Example;
using RoR2;
using RoR2.Projectile;
using Sylas;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sylas.Tests
{
    // The plug-in loaded as the example loads it, and a fresh run with Insurgent as the player.
    internal static class World
    {
        internal static readonly string configPath = Path.Combine(Path.GetTempPath(), "insurgent-tests-" + System.Environment.ProcessId);
        internal static readonly List<DamageReport> hits = new List<DamageReport>();

        static World() => GlobalEventManager.onServerDamageDealt += hits.Add;

        internal static Game Start()
        {
            Game.LoadPlugin(configPath);
            UnityEngine.Random.InitState(0);
            Game game = new Game();
            game.player.baseCrit = 0f;
            game.player.RecalculateStats();
            hits.Clear();
            return game;
        }

        internal static Behaviour Behaviour(this Game game) => game.player.GetComponent<Behaviour>();
        internal static EntityState State(this Game game, string machine) => EntityStateMachine.FindByCustomName(game.player.gameObject, machine).state;
        internal static float DamageTo(CharacterBody victim) => hits.Where(h => h.victimBody == victim).Sum(h => h.damageDealt);
        internal static int Count<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Count(x => x.name.StartsWith(name));

        internal static CharacterBody Enemy(this Game game, float x, float z, string aspect = null, string token = "LEMURIAN_BODY_NAME", bool boss = false)
        {
            CharacterBody body = game.Spawn(token, boss, aspect == null ? null : Game.Aspects[aspect], x, z);
            game.Aim(body.transform.position);
            game.Step(0.2f);
            return body;
        }

        // Steals the target's element or boss ability.
        internal static void Hijack(this Game game)
        {
            game.Press(4);
            game.Step(1.6f);
        }
    }

    public class LoadTests
    {
        [Fact]
        public void PluginRegistersInsurgentWithItsFourSkills()
        {
            Game game = World.Start();
            SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.cachedName == "SYLAS_INSURGENT_NAME");
            SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            Assert.Equal("InsurgentBody", survivor.bodyPrefab.name);
            Assert.Equal("Insurgent", Language.GetString(survivor.displayNameToken));
            Assert.Equal(new[] { typeof(Primary), typeof(Secondary), typeof(Utility), typeof(Special) },
                new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => s.skillDef.activationState.stateType));
            Assert.Equal("Hijack", Language.GetString(skills.special.skillDef.skillNameToken));
            Assert.Equal("Insurgent", Language.GetString(game.player.baseNameToken));
            Assert.IsType<CharacterMain>(game.State("Body"));
        }

        [Fact]
        public void ConfigFileHoldsTheDefaultsThatTheTextsShow()
        {
            Game game = World.Start();
            string config = File.ReadAllText(Path.Combine(World.configPath, "com.Sylas.Insurgent.cfg"));
            Assert.Contains("Chained Duration = 20", config);
            Assert.Contains("League Skins = True", config);
            Assert.Contains("for <style=cIsUtility>20s</style>", Language.GetString("SYLAS__SPEC_DESCRIPTION"));
            Assert.Equal(12, game.player.modelLocator.modelTransform.GetComponent<ModelSkinController>().skins.Length);
        }

        [Fact]
        public void ExamplePrintsAnErrorForABadNumberAndGoesOn()
        {
            World.Start();
            StringWriter output = new StringWriter();
            TextWriter console = System.Console.Out;
            System.Console.SetIn(new StringReader("skin 99999999999\nskin 99\n"));
            System.Console.SetOut(output);
            typeof(Game).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            System.Console.SetOut(console);
            Assert.Contains("error: ", output.ToString());
            Assert.Contains("no skin 99", output.ToString());
        }
    }

    public class TrackerTests
    {
        [Fact]
        public void TrackerFollowsOnlyBossesAndElitesInFrontAndReadiesHijack()
        {
            Game game = World.Start();
            game.Enemy(0, 10);
            game.Enemy(0, 80, token: "TITAN_BODY_NAME", boss: true);
            Assert.Null(game.Behaviour().trackingTarget);
            Assert.False(game.player.skillLocator.special.CanExecute());

            CharacterBody elite = game.Enemy(2, 12, "Red");
            Assert.Equal(elite, game.Behaviour().trackingTarget.healthComponent.body);
            Assert.True(game.player.skillLocator.special.CanExecute());
            Assert.True(game.Behaviour().indicator.active);

            game.Aim(new Vector3(0, 1, -10));
            game.Step(0.2f);
            Assert.Null(game.Behaviour().trackingTarget);

            CharacterBody boss = game.Enemy(0, -40, token: "TITAN_BODY_NAME", boss: true);
            Assert.Equal(boss, game.Behaviour().trackingTarget.healthComponent.body);
        }
    }

    public class PrimaryTests
    {
        [Fact]
        public void PrimaryChainsThreeHitsWhileHeldAndTheFinisherSlams()
        {
            Game game = World.Start();
            game.Press(2);
            game.Step(1f);
            CharacterBody enemy = game.Enemy(0, 4);
            World.hits.Clear();
            List<int> combo = new List<int>();
            game.Hold(1, true);
            for (int i = 0; i < 150; i++)
            {
                game.Step(Time.fixedDeltaTime);
                if (game.State("Weapon") is Primary p && (combo.Count == 0 || combo[combo.Count - 1] != p.attackIndex)) combo.Add(p.attackIndex);
            }
            game.Hold(1, false);
            Assert.Equal(new[] { 1, 2, 3, 1 }, combo.Take(4));
            float damage = game.player.damage;
            Assert.Equal(new[] { 2.2f, 2.2f, 3.4f, 3.4f }.Select(c => c * damage), World.hits.Where(h => h.victimBody == enemy).Take(4).Select(h => h.damageDealt));
            Assert.Equal(1, game.player.skillLocator.secondary.stock);
        }

        [Theory]
        [InlineData("Red")]
        [InlineData("Blue")]
        [InlineData("White")]
        [InlineData("Earth")]
        [InlineData("Poison")]
        [InlineData("Haunted")]
        [InlineData("Lunar")]
        [InlineData("Void")]
        [InlineData("Gilded")]
        [InlineData("Bead")]
        public void FinisherSlamTakesTheChainedElement(string element)
        {
            Game game = World.Start();
            game.playerMaster.inventory.SetEquipmentIndex(Game.Aspects[element].equipmentIndex);
            CharacterBody enemy = game.Enemy(0, 4);
            CharacterBody shooter = game.Enemy(6, 4);
            ProjectileManager.instance.FireProjectile(Prefabs.magmaOrbProjectile, new Vector3(2, 5, 4), Quaternion.identity, shooter.gameObject, 1f, 0f, false, speedOverride: 0f);
            game.Aim(enemy.transform.position);
            game.player.healthComponent.health = 50f;
            World.hits.Clear();
            game.Hold(1, true);
            game.Step(1.9f);
            game.Hold(1, false);
            float damage = game.player.damage;
            List<DamageReport> slam = World.hits.Where(h => h.victimBody == enemy && h.damageInfo.inflictor == game.player.gameObject).Skip(3).ToList();
            switch (element)
            {
                case "Red":
                    Assert.Equal(4f * damage, slam[0].damageDealt, 3);
                    Assert.True(slam[0].damageInfo.damageType.Has(DamageType.IgniteOnHit));
                    break;
                case "Blue":
                    Assert.NotNull(enemy.GetComponent<ShockBehaviour>());
                    game.Step(5.1f);
                    Assert.Equal(5, World.hits.Count(h => h.victimBody == enemy && h.damageInfo.damageColorIndex == (DamageColorIndex)16));
                    Assert.Null(enemy.GetComponent<ShockBehaviour>());
                    break;
                case "White":
                    Assert.Equal(3.5f * damage, slam[0].damageDealt, 3);
                    Assert.True(slam[0].damageInfo.damageType.Has(DamageType.Freeze2s));
                    break;
                case "Earth":
                    Assert.True(enemy.HasBuff(RoR2Content.Buffs.Entangle));
                    Assert.Equal(50f + 0.1f * slam[0].damageDealt, game.player.healthComponent.health, 3);
                    break;
                case "Poison":
                    Assert.Equal(4, World.Count<ProjectileController>("PoisonOrbProjectile"));
                    break;
                case "Haunted":
                    Assert.Equal(TeamIndex.Player, Object.FindObjectsOfType<TeamFilter>().Single(t => t.name.StartsWith("AffixHauntedWard")).teamIndex);
                    break;
                case "Lunar":
                    Assert.Equal(1, World.Count<ProjectileController>("SylasLunarDotZone"));
                    break;
                case "Void":
                    Assert.True(enemy.HasBuff(RoR2Content.Buffs.Entangle));
                    Assert.Contains(slam, h => h.damageInfo.damageType.Has(DamageType.BypassArmor) && h.damageDealt == 0.1f * enemy.healthComponent.fullCombinedHealth);
                    break;
                case "Gilded":
                    Assert.Equal(10f + 30f, game.player.armor);
                    game.Step(5f);
                    Assert.Equal(10f, game.player.armor);
                    break;
                case "Bead":
                    Assert.True(game.player.HasBuff(Prefabs.reflectBuff));
                    Assert.Equal(game.player.gameObject, Object.FindObjectsOfType<ProjectileController>().Single().owner);
                    break;
            }
        }
    }

    public class SecondaryTests
    {
        [Fact]
        public void SecondaryWhirlsAroundAndArmorsWithNoElement()
        {
            Game game = World.Start();
            CharacterBody front = game.Enemy(0, 4);
            CharacterBody back = game.Enemy(-3, -3);
            game.Press(2);
            game.Step(0.3f);
            Assert.Equal(2.4f * game.player.damage, World.DamageTo(front), 3);
            Assert.Equal(2.4f * game.player.damage, World.DamageTo(back), 3);
            Assert.Equal(10f + 20f, game.player.armor);
            game.Step(2f);
            Assert.Equal(10f, game.player.armor);
        }

        [Theory]
        [InlineData("Red")]
        [InlineData("Blue")]
        [InlineData("White")]
        [InlineData("Poison")]
        [InlineData("Lunar")]
        [InlineData("Void")]
        [InlineData("Gilded")]
        public void SecondaryTakesTheChainedElement(string element)
        {
            Game game = World.Start();
            game.playerMaster.inventory.SetEquipmentIndex(Game.Aspects[element].equipmentIndex);
            game.playerMaster.money = 100;
            CharacterBody near = game.Enemy(0, 4);
            CharacterBody strongest = game.Enemy(0, 20, token: "TITAN_BODY_NAME", boss: true);
            game.Press(2);
            game.Step(0.3f);
            float damage = game.player.damage;
            Assert.Equal(game.player.baseArmor, game.player.armor);
            switch (element)
            {
                case "Red":
                    Assert.Contains(World.hits, h => h.victimBody == near && h.damageInfo.inflictor.name.StartsWith("FireTornado"));
                    break;
                case "Blue":
                    Assert.Equal(6f * damage, World.DamageTo(strongest), 3);
                    break;
                case "White":
                    Assert.Contains(World.hits, h => h.victimBody == near && h.damageInfo.damageType.Has(DamageType.Freeze2s));
                    break;
                case "Poison":
                    Assert.Equal(1, World.Count<ProjectileController>("SylasMalachiteDotZone"));
                    break;
                case "Lunar":
                    Assert.Equal(3, game.player.GetBuffCount(Prefabs.fireballCount) + Object.FindObjectsOfType<DelayedLunarFire>().Length);
                    Assert.Single(Object.FindObjectsOfType<DelayedLunarFire>());
                    game.Step(1.5f);
                    Assert.Contains(World.hits, h => h.victimBody == near && h.damageInfo.inflictor.name.StartsWith("LunarShardProjectile") && h.damageDealt == 2f * damage);
                    break;
                case "Void":
                    Assert.True(game.player.HasBuff(DLC1Content.Buffs.BearVoidReady));
                    break;
                case "Gilded":
                    Assert.Equal(2.4f * damage + 15f, World.DamageTo(near), 3);
                    break;
            }
        }
    }

    public class UtilityTests
    {
        [Theory]
        [InlineData("enemy")]
        [InlineData("airborne")]
        [InlineData("wall")]
        public void RecastHookPullsToTheHitAndActsOnWhatItHit(string target)
        {
            Game game = World.Start();
            game.Press(3);
            Assert.IsType<Utility>(game.State("Dash"));
            game.Step(0.5f);
            Vector3 start = game.player.transform.position;
            Assert.True(start.z > 5f);
            Assert.True(game.hud.GetComponent<HUDTracker>().hookIndicator.activeSelf);
            CharacterBody enemy = target == "wall" ? null : game.Spawn(target == "enemy" ? "LEMURIAN_BODY_NAME" : "VAGRANT_BODY_NAME", false, null, 0, start.z + 20f);
            game.Aim(enemy ? enemy.transform.position : start + new Vector3(0, -1, 20));
            game.Step(0.1f);
            game.Press(3);
            List<System.Type> states = new List<System.Type>();
            for (int i = 0; i < 90; i++)
            {
                game.Step(Time.fixedDeltaTime);
                if (states.LastOrDefault() != game.State("Weapon").GetType()) states.Add(game.State("Weapon").GetType());
            }
            System.Type[] expected = target == "enemy" ? new[] { typeof(UtilityHook), typeof(UtilityAttack), typeof(Idle) }
                : target == "airborne" ? new[] { typeof(UtilityHook), typeof(UtilitySlam), typeof(Idle) } : new[] { typeof(UtilityHook), typeof(Idle) };
            Assert.Equal(expected, states);
            Assert.True(game.player.transform.position.z > start.z + 8f);
            if (enemy) Assert.True(World.DamageTo(enemy) > 2f * game.player.damage);
        }
    }

    public class SpecialTests
    {
        [Theory]
        [InlineData("Red", 0)]
        [InlineData("Blue", 1)]
        [InlineData("White", 2)]
        [InlineData("Earth", 3)]
        [InlineData("Poison", 4)]
        [InlineData("Haunted", 5)]
        [InlineData("Lunar", 6)]
        [InlineData("Void", 7)]
        [InlineData("Gilded", 8)]
        [InlineData("Bead", 9)]
        [InlineData("Collective", 10)]
        public void HijackOnAnEliteStealsItsElementForTheChainedDuration(string aspect, int element)
        {
            Game game = World.Start();
            game.Enemy(0, 8, aspect);
            game.Hijack();
            BuffDef buff = Game.Aspects[aspect].passiveBuffDef;
            Assert.Equal((Behaviour.Elite)element, game.Behaviour().currentElite);
            Assert.True(game.player.HasBuff(buff));
            Assert.True(game.Behaviour().childLocator.FindChild("Crown" + element).gameObject.activeSelf);
            game.Step(MainPlugin.chainedDuration.Value + 1f);
            Assert.Equal(Behaviour.Elite.None, game.Behaviour().currentElite);
            Assert.False(game.player.HasBuff(buff));
        }

        [Fact]
        public void EliteEquipmentKeepsTheElementAndHijackSwapsIt()
        {
            Game game = World.Start();
            game.playerMaster.inventory.SetEquipmentIndex(RoR2Content.Equipment.AffixRed.equipmentIndex);
            game.Step(MainPlugin.chainedDuration.Value + 1f);
            Assert.Equal(Behaviour.Elite.Red, game.Behaviour().currentElite);
            game.Enemy(0, 8, "White");
            game.Hijack();
            Assert.Equal(RoR2Content.Equipment.AffixWhite.equipmentIndex, game.playerMaster.inventory.currentEquipmentIndex);
            Assert.Equal(Behaviour.Elite.White, game.Behaviour().currentElite);
            game.playerMaster.inventory.SetEquipmentIndex(EquipmentIndex.None);
            Assert.Equal(Behaviour.Elite.None, game.Behaviour().currentElite);
        }

        [Fact]
        public void HijackOnABossChainsItsAbilityWithTheHudCountdown()
        {
            Game game = World.Start();
            CharacterBody boss = game.Enemy(0, 10, token: "TITAN_BODY_NAME", boss: true);
            game.Hijack();
            HUDTracker hud = game.hud.GetComponent<HUDTracker>();
            Assert.IsType<Special>(game.State("Ult"));
            Assert.True(hud.skillRoot.activeSelf);
            Assert.Equal(boss.portraitIcon, hud.iconImage.texture);
            Assert.Equal(Mathf.CeilToInt(MainPlugin.chainedDuration.Value - 0.1f).ToString(), hud.text.text);
            game.Step(5f);
            Assert.Equal(Mathf.CeilToInt(MainPlugin.chainedDuration.Value - 5.1f).ToString(), hud.text.text);
            game.Step(MainPlugin.chainedDuration.Value);
            Assert.False(hud.skillRoot.activeSelf);
            Assert.IsType<Idle>(game.State("Ult"));
        }

        [Theory]
        [InlineData("BEETLEQUEEN_BODY_NAME", "SpecialBeetleQueen")]
        [InlineData("TITAN_BODY_NAME", "SpecialTitan")]
        [InlineData("VAGRANT_BODY_NAME", "SpecialVagrant")]
        [InlineData("CLAYBOSS_BODY_NAME", "SpecialDunestrider")]
        [InlineData("MAGMAWORM_BODY_NAME", "SpecialMagmaWorm")]
        [InlineData("ELECTRICWORM_BODY_NAME", "SpecialOverloadingWorm")]
        [InlineData("IMPBOSS_BODY_NAME", "SpecialImpOverlord")]
        [InlineData("GRAVEKEEPER_BODY_NAME", "SpecialGrovetender")]
        [InlineData("MEGACONSTRUCT_BODY_NAME", "SpecialAlphaConstruct")]
        [InlineData("ROBOBALLBOSS_BODY_NAME", "SpecialSolusControlUnit")]
        [InlineData("GRANDPARENT_BODY_NAME", "SpecialGrandparent")]
        [InlineData("SCAV_BODY_NAME", "SpecialScavenger")]
        [InlineData("BROTHER_BODY_NAME", "SpecialMithrix")]
        [InlineData("VOIDMEGACRAB_BODY_NAME", "SpecialVoidDevastator")]
        [InlineData("VOIDRAIDCRAB_BODY_NAME", "SpecialVoidling")]
        [InlineData("BELL_BODY_NAME", "Special")]
        public void EachStolenBossAbilityActs(string boss, string ability)
        {
            Game game = World.Start();
            CharacterBody near = game.Enemy(0, 5);
            CharacterBody target = game.Enemy(0, 10, token: boss, boss: true);
            game.Hijack();
            game.Press(4);
            game.Step(Time.fixedDeltaTime);
            Assert.Equal(ability, game.State("Ult").GetType().Name);
            game.Step(1f);
            switch (boss)
            {
                case "BEETLEQUEEN_BODY_NAME":
                    Assert.Equal(2, game.Bodies.Count(b => b.baseNameToken == "BEETLEGUARDALLY_BODY_NAME" && b.teamComponent.teamIndex == TeamIndex.Player));
                    break;
                case "MAGMAWORM_BODY_NAME":
                    Assert.Equal(10, World.Count<ProjectileController>("MagmaOrbProjectile"));
                    break;
                case "ELECTRICWORM_BODY_NAME":
                    Assert.Equal(8, World.Count<ProjectileController>("ElectricOrbProjectile"));
                    break;
                case "MEGACONSTRUCT_BODY_NAME":
                    near.healthComponent.health = 1f;
                    game.Press(1);
                    game.Step(0.5f);
                    CharacterBody construct = game.Bodies.Single(b => b.baseNameToken == "MINORCONSTRUCTONKILL_BODY_NAME");
                    Assert.Equal(TeamIndex.Player, construct.teamComponent.teamIndex);
                    Assert.Equal(4f * construct.baseMaxHealth, construct.maxHealth, 3);
                    break;
                case "ROBOBALLBOSS_BODY_NAME":
                    CharacterBody probe = game.Bodies.Single(b => b.baseNameToken == "ROBOBALLMINI_BODY_NAME");
                    Assert.True(probe.HasBuff(Prefabs.allyBoostDamage100));
                    Assert.Equal(probe.baseDamage * (1f + 3f + 1f), probe.damage, 3);
                    break;
                case "GRANDPARENT_BODY_NAME":
                    Assert.Equal(game.player.gameObject, Object.FindObjectsOfType<GenericOwnership>().Single().ownerObject);
                    Assert.Equal(50f, Object.FindObjectOfType<SunRepos>().transform.localPosition.y);
                    break;
                case "SCAV_BODY_NAME":
                    Assert.StartsWith("opened", game.Interact());
                    game.Step(1.5f);
                    Assert.Equal("nothing to interact with", game.Interact());
                    game.Step(1.5f);
                    Assert.Equal(3, Object.FindObjectsOfType<PickupDropletController>().Length);
                    break;
                case "BELL_BODY_NAME":
                    Assert.Empty(World.hits);
                    break;
                case "BROTHER_BODY_NAME":
                    Assert.Equal(8, World.Count<ProjectileController>("BrotherUltLineProjectile") + World.hits.Count(h => h.damageInfo.inflictor.name.StartsWith("BrotherUlt")));
                    break;
                default:
                    game.Step(10f);
                    Assert.True(World.DamageTo(near) + World.DamageTo(target) > 0f);
                    break;
            }
        }
    }

    public class SkinTests
    {
        [Fact]
        public void SkinShowsItsMeshAndTheChainEffectFollowsIt()
        {
            Game game = World.Start();
            Transform model = game.player.modelLocator.modelTransform;
            Assert.True(model.Find("base").gameObject.activeSelf);
            Assert.Equal("skin Original", game.Skin(2));
            Assert.True(model.Find("original").gameObject.activeSelf);
            Assert.False(model.Find("base").gameObject.activeSelf);
            Assert.Equal(2u, game.player.skinIndex);
            Assert.Equal("matChainFX1Mastery", model.Find("skinFX").GetComponent<Renderer>().materials[0].name);
            Assert.Equal("no skin 12", game.Skin(12));
        }

        [Fact]
        public void MasteryUnlocksOnlyOnAMonsoonWinAsInsurgent()
        {
            Game game = World.Start();
            Assert.Equal("skin 1 is locked", game.Skin(1));
            game.run.BeginGameOver(RoR2Content.GameEndings.MainEnding);
            Assert.Equal("skin 1 is locked", game.Skin(1));
            Assert.Equal("won on Monsoon", game.Execute("win monsoon"));
            Assert.Equal("skin Mastery", game.Skin(1));
            Assert.True(game.player.modelLocator.modelTransform.Find("mastery").gameObject.activeSelf);
        }
    }
}
