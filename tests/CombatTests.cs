/*
 * Fires and swings the mod's weapons at spawned creatures through typed commands. Each test but
 * the last starts with one owned, active weapon and a boss key, then checks health, stamina,
 * printed sounds and messages and the damage types of the last hit. The last test asks the
 * friendly-fire check about each kind of target.
 */
using System.Linq;
using UnityEngine;
using ValheimSpaceMarineMod;
using Xunit;

namespace ValheimSpaceMarineMod.Tests
{
    public class CombatTests : GameTest
    {
        /// <summary>
        /// The extra text goes into the JSON just before its closing brace, so it must begin with a
        /// comma.
        /// </summary>
        private void StartArmed(string weapon, string openTier = "defeated_eikthyr", string extra = "")
        {
            WriteProgress("Tester", $"{{\"unlockedWeapons\": [\"{weapon}\"], \"activeWeaponId\": \"{weapon}\"{extra}}}");
            Start();
            Run("setkey " + openTier, "key B");
        }

        /// <summary>
        /// Reads Character's m_lastHit field by name through reflection, to see the damage types of
        /// the latest hit.
        /// </summary>
        private static HitData LastHit(Character target)
            => (HitData)HarmonyLib.AccessTools.Field(typeof(Character), "m_lastHit").GetValue(target);

        [Fact]
        public void A_ranged_shot_flies_hits_and_blasts_with_its_damage_split_once_per_cooldown()
        {
            StartArmed("boltpistol");
            var elite = Spawn("Greydwarf_Elite", 10f);
            float stamina = Me.GetStamina();

            // Both clicks come before the bolt lands, but only one costs stamina and does damage;
            // the other falls inside the cooldown.
            string shown = Run("mouse 0", "mouse 1", "wait 0.2");

            Assert.Contains("[sound] BolterReport", shown);
            Assert.Contains("[sound] BoltDetonation", shown);
            Assert.Equal(stamina - 9f, Me.GetStamina(), 3);
            Assert.Equal(300f - 20f, elite.GetHealth(), 3);
            var hit = LastHit(elite);
            // The 20 damage is split 12 pierce and 8 blunt.
            Assert.Equal((12f, 8f), (hit.m_damage.m_pierce, hit.m_damage.m_blunt));

            Run("wait 1");
            stamina = Me.GetStamina();
            Run("mouse 1", "wait 0.2");
            // Button 1 costs 1.3 times the stamina, 9 × 1.3 = 11.7, for the same 20 damage,
            // leaving 260.
            Assert.Equal(stamina - 9f * 1.3f, Me.GetStamina(), 3);
            Assert.Equal(300f - 40f, elite.GetHealth(), 3);

            Me.UseStamina(100f);
            Run("wait 1", "mouse 0", "wait 0.2");
            Assert.Equal(300f - 40f, elite.GetHealth(), 3);

            var samples = new float[4000];
            SpaceMarineSound.BolterShotClip.GetData(samples, 0);
            Assert.Contains(samples, s => s != 0f);
        }

        [Fact]
        public void Nothing_fires_with_the_window_open_or_another_item_in_hand()
        {
            StartArmed("boltpistol");
            var elite = Spawn("Greydwarf_Elite", 10f);

            Run("key V", "mouse 0", "key V", "wait 1");
            Me.EquipItem(Item("Club"));
            Run("mouse 1", "wait 1");

            Assert.Equal(300f, elite.GetHealth());
        }

        [Fact]
        public void Heavy_flamer_burns_every_character_in_its_reach_and_bosses_take_the_boss_scale()
        {
            StartArmed("heavyflamer", "defeated_gdking");
            var greydwarf = Spawn("Greydwarf", 5f);
            var boss = Spawn("Eikthyr", 10f);

            // One click reaches both targets without a detonation: the greydwarf takes 14 (40 →
            // 26) and the boss 14 × 0.6 = 8.4 (500 → 491.6).
            string shown = Run("mouse 0");

            Assert.DoesNotContain("BoltDetonation", shown);
            Assert.Equal(40f - 14f, greydwarf.GetHealth(), 3);
            Assert.Equal(500f - 14f * 0.6f, boss.GetHealth(), 3);
        }

        [Fact]
        public void Melee_heavy_attack_carries_the_weapon_damage_types_times_the_suit_multiplier()
        {
            StartArmed("powersword", "defeated_gdking", ", \"bonusDamageLevel\": 5");
            var troll = Spawn("Troll", 2f);
            float stamina = Me.GetStamina();

            Run("mouse 1");

            var hit = LastHit(troll);
            // With damage level 5 the multiplier is 1.1: 66 × 1.1 = 72.6, split 70% slash and 30%
            // lightning, leaves the troll 527.4, and the heavy swing costs 15 × 1.3 = 19.5
            // stamina.
            Assert.Equal((66f * 0.7f * 1.1f, 66f * 0.3f * 1.1f), (hit.m_damage.m_slash, hit.m_damage.m_lightning));
            Assert.Equal(600f - 66f * 1.1f, troll.GetHealth(), 2);
            Assert.Equal(stamina - 15f * 1.3f, Me.GetStamina(), 2);

            // With 15 stamina left, under the 19.5 a heavy swing needs, the swing half a second
            // later does nothing.
            Me.UseStamina(Me.GetStamina() - 15f);
            Run("wait 0.5", "mouse 1");
            Assert.Equal(600f - 66f * 1.1f, troll.GetHealth(), 2);
        }

        [Fact]
        public void Virus_bomb_needs_stamina_blasts_poisons_for_its_lifetime_and_recharges()
        {
            StartArmed("virusbomb", "defeated_queen", ", \"bonusStaminaLevel\": 4");
            var troll = Spawn("Troll", 10f);
            // After spending 20 the player has less than the 60 stamina the bomb needs; five
            // seconds of waiting restore enough.
            Me.UseStamina(20f);

            Assert.Contains("Недостаточно выносливости для Вирусной Бомбы! (60 ед.)", Run("mouse 1"));
            Run("wait 5");
            Assert.Contains("ВИРУС «ПОЖИРАТЕЛЬ ЖИЗНИ» АКТИВИРОВАН", Run("mouse 1", "wait 0"));
            Assert.Equal(600f - 140f, troll.GetHealth(), 2);

            Assert.Contains("Вирусная бомба перезаряжается: 90 с", Run("mouse 1"));
            Run("wait 20");
            float afterCloud = troll.GetHealth();
            // Over 20 seconds the cloud deals 14 × 12 = 168 more, leaving 292; five seconds later
            // it no longer harms the troll.
            Assert.Equal(600f - 140f - 14 * 12f, afterCloud, 2);
            Run("wait 5");
            Assert.Equal(afterCloud, troll.GetHealth());
        }

        [Fact]
        public void Friendly_fire_guard_spares_self_pieces_tamed_allies_and_players_without_mutual_pvp()
        {
            Start();
            Run("build");
            var piece = Physics.OverlapSphere(Me.transform.position + Me.transform.forward * 2f + Vector3.up, 0.1f).First(c => c.GetComponent<Piece>() != null);
            var boar = Spawn("Boar", 5f);
            var greydwarf = Spawn("Greydwarf", 8f);
            var ally = Spawn("Shaw_Ultra_Marine", 12f);
            ally.m_faction = Character.Faction.Players;
            var other = Object.Instantiate(Me.gameObject, new Vector3(20f, 0f, 0f), Quaternion.identity).GetComponent<Player>();

            Assert.False(Targeting.CanDamage(Me, Me));
            Assert.False(Targeting.CanDamage(piece, Me));
            Assert.False(Targeting.CanDamage(boar, Me));
            Assert.False(Targeting.CanDamage(ally, Me));
            Assert.True(Targeting.CanDamage(greydwarf, Me));
            // Another player can be hit only when both have PvP on; either one alone is not
            // enough.
            Assert.False(Targeting.CanDamage(other, Me));
            other.m_pvp = true;
            Assert.False(Targeting.CanDamage(other, Me));
            Me.m_pvp = true;
            Assert.True(Targeting.CanDamage(other, Me));

            // With FriendlyFire on, the piece, the boar and the ally can be hit, but the player
            // still cannot hit itself.
            BalanceConfig.FriendlyFire.Value = true;
            Assert.True(Targeting.CanDamage(piece, Me) && Targeting.CanDamage(boar, Me) && Targeting.CanDamage(ally, Me));
            Assert.False(Targeting.CanDamage(Me, Me));
        }
    }
}
