/*
 * Checks the drop-pod summon from start to finish. Key N lands an allied marine at a fixed spot
 * ahead of the player, with its health and damage scaled by 0.3, and the ally then hurts a nearby
 * Greydwarf. A second press reports the cooldown, the ally is gone after its lifetime runs out,
 * and raising the required tier locks the summon.
 */
using System.Linq;
using UnityEngine;
using ValheimSpaceMarineMod;
using Xunit;

namespace ValheimSpaceMarineMod.Tests
{
    public class DropPodTests : GameTest
    {
        [Fact]
        public void Drop_pod_lands_a_scaled_ally_that_fights_refuses_on_cooldown_and_leaves_after_its_lifetime()
        {
            Start();

            Assert.Contains("ДРОП-ПОД КОСМОДЕСАНТА ПРИЗВАН С ОРБИТЫ", Run("key N"));
            var ally = Physics.OverlapSphere(new Vector3(0f, 1f, 4.5f), 0.1f).Select(c => c.GetComponent<Character>()).Single(c => c != null);
            Assert.Equal((0f, "Брат Астартес (Союзник)", Character.Faction.Players), (ally.transform.position.y, ally.m_name, ally.GetFaction()));
            Assert.Equal(500f * 0.3f, ally.GetMaxHealth(), 3);
            Assert.Equal(0.3f, ally.GetComponent<AllyMarker>().damageScale, 3);

            var greydwarf = Spawn("Greydwarf", 7f);
            Run("wait 1");
            // A Greydwarf starts at 40 health, and the ally's damage scale is 0.3, so the expected
            // health is 40 - 40 × 0.3 = 28 after one second.
            Assert.Equal(40f - 40f * 0.3f, greydwarf.GetHealth(), 3);

            // One second has passed out of the 600-second cooldown, so 599 remain.
            Assert.Contains("Дроп-под перезаряжается: 599 с", Run("key N"));
            Run("wait 70");
            // Unity's overloaded == makes a destroyed object compare equal to null. These two
            // checks show the ally still present after 71 seconds in total and gone by 73.
            Assert.True(ally != null);
            Run("wait 2");
            Assert.True(ally == null);

            BalanceConfig.AllyRequiredTier.Value = 3;
            Assert.Contains("Дроп-под недоступен. 🔒 Победите Костемаса (Горы)", Run("key N"));
        }
    }
}
