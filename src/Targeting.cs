using UnityEngine;

namespace ValheimSpaceMarineMod
{
    /// <summary>
    /// Friendly-fire guard for the lethal attack hooks: spares the attacker, build pieces,
    /// tamed creatures, player-faction characters and players without mutual PvP.
    /// </summary>
    public static class Targeting
    {
        public static bool CanDamage(Component target, Player attacker)
        {
            if (target == null) return false;

            // Configurable override
            if (BalanceConfig.FriendlyFire.Value)
                return !IsSelf(target, attacker);

            if (IsSelf(target, attacker)) return false;
            // Anything under a build piece is spared.
            if (target.GetComponentInParent<Piece>() != null) return false;

            var character = target.GetComponentInParent<Character>();
            if (character != null)
            {
                // Tamed creatures are spared before faction or PvP is considered.
                if (character.IsTamed()) return false;
                var player = character as Player;
                // Players are hit only with an attacker and mutual PvP; a null attacker never
                // harms players.
                if (player != null)
                    return attacker != null && attacker.IsPVPEnabled() && player.IsPVPEnabled();
                if (character.GetFaction() == Character.Faction.Players) return false;
            }
            return true;
        }

        private static bool IsSelf(Component target, Player attacker)
        {
            // Without an attacker, nothing counts as self.
            if (attacker == null) return false;
            // Children of the attacker also count as self, so its own colliders are never hit.
            return target.gameObject == attacker.gameObject ||
                   target.transform.IsChildOf(attacker.transform);
        }

        /// <summary>Boss targets take the configured boss damage scale; everything else 100%.</summary>
        public static float DamageFactor(Component target)
        {
            var character = target != null ? target.GetComponentInParent<Character>() : null;
            if (character != null && character.IsBoss())
                return BalanceConfig.BossDamageScale.Value;
            return 1f;
        }
    }
}
