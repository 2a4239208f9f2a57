/*
 * Picks a wall pattern from only the LEFT and RIGHT flags: an end piece when one side is set, SOLO
 * when neither, otherwise CENTER. GetPattern replaces a null or invalid choice with CENTER.
 */
using System;
using UnityEngine;

namespace velriRel {
    [System.Serializable]
    public class AutoWallData {
        [Header("Required:")]
        public AutoTilePattern CENTER;

        [Header("Corners:")]
        public AutoTilePattern LEFT;
        public AutoTilePattern RIGHT;

        [Header("Single")]
        public AutoTilePattern SOLO;

        private AutoTilePattern FindPattern(SpriteFlags mask) {
            if (LEFT != null && !mask.HasFlag(SpriteFlags.LEFT) && mask.HasFlag(SpriteFlags.RIGHT))
                return LEFT;
            if (RIGHT != null && mask.HasFlag(SpriteFlags.LEFT) && !mask.HasFlag(SpriteFlags.RIGHT))
                return RIGHT;
            if (SOLO != null && !mask.HasFlag(SpriteFlags.LEFT) && !mask.HasFlag(SpriteFlags.RIGHT))
                return SOLO;

            // Masks that no assigned end or SOLO pattern matched land here, including both sides
            // set, so a missing CENTER throws.
            if (CENTER == null)
                throw new Exception("CENTER TILE MISSING");
            return CENTER;
        }

        public AutoTilePattern GetPattern(SpriteFlags mask) {
            AutoTilePattern found_pattern = FindPattern(mask);
            if (found_pattern == null || !found_pattern.IsValid())
                return CENTER;

            return found_pattern;
        }
    }
}
