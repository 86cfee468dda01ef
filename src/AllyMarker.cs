using UnityEngine;

namespace ValheimSpaceMarineMod
{
    /// <summary>Marker for summoned drop-pod allies, holding their damage scale.</summary>
    public class AllyMarker : MonoBehaviour
    {
        /// <summary>
        /// Stays 1.0, a neutral multiplier, unless something assigns it.
        /// </summary>
        public float damageScale = 1.0f;
    }
}
