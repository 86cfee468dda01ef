/*
 * Tests the power-armor toggle. Key B adds and equips each suit piece, marking every added item
 * with the plugin's marker. It raises health, stamina, armor and carry weight by the progression
 * bonuses, fills health, puts a combat knife in the right hand, and regenerates health over time.
 * Pressing B again removes the granted items and restores the base values. A piece the player
 * already owns is equipped without the marker and kept, and pieces that do not fit are skipped.
 * Switching the local player loads that character's progress and strips leftover granted items.
 */
using System.Linq;
using ValheimSpaceMarineMod;
using Xunit;

namespace ValheimSpaceMarineMod.Tests
{
    public class PowerArmorTests : GameTest
    {
        private static readonly string[] Suit = SpaceMarinePlugin.MarineArmorPrefabs;

        [Fact]
        public void Armor_key_puts_on_the_suit_with_its_bonuses_and_takes_off_only_what_it_granted()
        {
            Start();
            var mgr = SpaceMarinePlugin.Progression;

            string shown = Run("key B");

            Assert.Contains("СИЛОВАЯ БРОНЯ АСТАРТЕС ЭКИПИРОВАНА", shown);
            Assert.All(Suit, p => Assert.True(Item(p).m_equipped && Item(p).m_customData.ContainsKey(SpaceMarinePlugin.GrantedMarker)));
            // Counting by prefab shows each piece was added exactly once, not duplicated.
            Assert.Equal(Suit.Length, Me.GetInventory().GetAllItems().Count(i => Suit.Contains(i.m_dropPrefab.name)));
            Assert.Equal(25f + mgr.GetCurrentHealthBonus(), Me.GetMaxHealth());
            // Putting the suit on fills health to the new maximum.
            Assert.Equal(Me.GetMaxHealth(), Me.GetHealth());
            Assert.Equal(50f + mgr.GetCurrentStaminaBonus(), Me.GetMaxStamina());
            Assert.Equal(mgr.GetCurrentArmorBonus(), Me.GetBodyArmor());
            Assert.Equal(300f + mgr.GetCurrentCarryBonus(), Me.m_maxCarryWeight);
            Assert.Equal("⚔ Боевой нож Астартес", Me.RightItem.m_shared.m_name);
            Assert.Equal(16f, Me.RightItem.m_shared.m_damages.GetTotalDamage(), 3);

            Me.SetHealth(20f);
            Run("wait 2");
            // Two seconds of waiting heal by twice the per-second regen rate.
            Assert.Equal(20f + 2f * mgr.GetCurrentRegenRate(), Me.GetHealth(), 2);

            shown = Run("key B");

            Assert.Contains("Силовая броня снята.", shown);
            // Only the starting Club and Wood remain, so all granted items, the knife included,
            // were removed.
            Assert.Equal(new[] { "Club", "Wood" }, Me.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name));
            Assert.Equal((25f, 0f, 300f), (Me.GetMaxHealth(), Me.GetBodyArmor(), Me.m_maxCarryWeight));
        }

        [Fact]
        public void An_owned_piece_is_kept_and_a_full_inventory_skips_the_missing_pieces()
        {
            Start();
            var helm = Me.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("femautohelm"), 1);
            // Fills every free slot with Wood, so no missing suit piece can be added.
            while (Me.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 1) != null) { }

            Assert.Contains("СИЛОВАЯ БРОНЯ", Run("key B"));

            Assert.True(helm.m_equipped);
            // The owned helmet gets no marker, which is why the second press leaves it in the
            // inventory.
            Assert.Empty(helm.m_customData);
            Assert.Null(Item("femautochest"));
            Run("key B");
            Assert.Same(helm, Item("femautohelm"));
        }

        [Fact]
        public void A_new_local_player_gets_its_own_progress_and_loses_leftover_granted_items()
        {
            WriteProgress("Ragnar", "{\"requisitionPoints\": 500}");
            Start("Ragnar");
            Run("key B");

            // Switching character turns the armor off and loads fresh progress with the default 40
            // points.
            Run("login Bjorn");
            Assert.False(SpaceMarinePlugin.IsArmorActive);
            Assert.Equal(("Bjorn", 40), (Progress.characterName, Progress.requisitionPoints));

            Run("login Ragnar");
            Assert.Equal(500, Progress.requisitionPoints);
            // Back on Ragnar, the saved 500 points return and the granted items left from before
            // are gone.
            Assert.Equal(new[] { "Club", "Wood" }, Me.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name));
        }
    }
}
