/*
 * Picks the tile pattern for a tile from its SpriteFlags mask of set sides and diagonals.
 * FindPattern tests the mask against a fixed order of cases: horizontal and vertical strips, then
 * outer corners and sides, then inner corners, then the isolated case, ending at CENTER.
 * GetPattern wraps it and replaces a null or invalid result with CENTER, so unassigned slots fall
 * back to the centre tile.
 */
using System;
using UnityEngine;

namespace velriRel {
    [System.Serializable]
    public class AutoTileData {
        [Header("Required:")]
        public AutoTilePattern CENTER;

        [Header("Corners:")]
        public AutoTilePattern BOTTOMLEFT;
        public AutoTilePattern BOTTOMRIGHT;
        public AutoTilePattern TOPLEFT;
        public AutoTilePattern TOPRIGHT;

        [Header("Side:")]
        public AutoTilePattern BOTTOM;
        public AutoTilePattern LEFT;
        public AutoTilePattern RIGHT;
        public AutoTilePattern TOP;

        [Header("Inverse Corners:")]
        public AutoTilePattern BOTTOMLEFT_INVERSE;
        public AutoTilePattern BOTTOMRIGHT_INVERSE;
        public AutoTilePattern TOPLEFT_INVERSE;
        public AutoTilePattern TOPRIGHT_INVERSE;

        [Header("Singles")]
        public AutoTilePattern SOLO;

        /// <summary>
        /// The strip patterns below are tested first but only when assigned; a null one lets the
        /// mask fall through to the later cases.
        /// </summary>
        public AutoTilePattern HORIZONTAL_LEFT;
        public AutoTilePattern HORIZONTAL_MIDDLE;
        public AutoTilePattern HORIZONTAL_RIGHT;

        public AutoTilePattern VERTICAL_BOTTOM;
        public AutoTilePattern VERTICAL_MIDDLE;
        public AutoTilePattern VERTICAL_TOP;

        private AutoTilePattern FindPattern(SpriteFlags mask) {
            // Counts the orthogonal flags set, from 0 to 4; the strip cases and the SOLO case key
            // on this count rather than on the exact flag set.
            int solo_count = Convert.ToInt32(mask.HasFlag(SpriteFlags.UP)) + Convert.ToInt32(mask.HasFlag(SpriteFlags.DOWN)) +
                Convert.ToInt32(mask.HasFlag(SpriteFlags.LEFT)) + Convert.ToInt32(mask.HasFlag(SpriteFlags.RIGHT));
            // Counts the diagonal flags set; only the inverse-corner cases read it.
            int diag_count = Convert.ToInt32(mask.HasFlag(SpriteFlags.UP_LEFT)) + Convert.ToInt32(mask.HasFlag(SpriteFlags.UP_RIGHT))
                + Convert.ToInt32(mask.HasFlag(SpriteFlags.DOWN_LEFT)) + Convert.ToInt32(mask.HasFlag(SpriteFlags.DOWN_RIGHT));

            // Strip cases ignore diagonals: with only RIGHT set among the four sides the tile is
            // the left end of a horizontal run, e.g. mask RIGHT gives solo_count 1 and
            // HORIZONTAL_LEFT.
            if (HORIZONTAL_LEFT != null && mask.HasFlag(SpriteFlags.RIGHT)
                && solo_count == 1)
                return HORIZONTAL_LEFT;
            if (HORIZONTAL_MIDDLE != null && mask.HasFlag(SpriteFlags.LEFT) && mask.HasFlag(SpriteFlags.RIGHT)
                && solo_count == 2)
                return HORIZONTAL_MIDDLE;
            if (HORIZONTAL_RIGHT != null && mask.HasFlag(SpriteFlags.LEFT) && solo_count == 1)
                return HORIZONTAL_RIGHT;

            if (VERTICAL_TOP != null && mask.HasFlag(SpriteFlags.DOWN) && solo_count == 1)
                return VERTICAL_TOP;
            if (VERTICAL_MIDDLE != null && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.DOWN)
                && solo_count == 2)
                return VERTICAL_MIDDLE;
            if (VERTICAL_BOTTOM != null && mask.HasFlag(SpriteFlags.UP) && solo_count == 1)
                return VERTICAL_BOTTOM;

            // Outer corners and sides are chosen by which of the four sides are set, ignoring
            // diagonals, and are returned even when the slot is null because GetPattern falls back
            // to CENTER; e.g. RIGHT|DOWN gives TOPLEFT.
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.DOWN) && !mask.HasFlag(SpriteFlags.UP) && !mask.HasFlag(SpriteFlags.LEFT))
                return TOPLEFT;
            if (!mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.DOWN) && !mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT))
                return TOPRIGHT;
            if (!mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.DOWN) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT))
                return RIGHT;
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.DOWN) && mask.HasFlag(SpriteFlags.UP) && !mask.HasFlag(SpriteFlags.LEFT))
                return LEFT;
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.DOWN) && !mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT))
                return TOP;
            if (mask.HasFlag(SpriteFlags.RIGHT) && !mask.HasFlag(SpriteFlags.DOWN) && mask.HasFlag(SpriteFlags.UP) && !mask.HasFlag(SpriteFlags.LEFT))
                return BOTTOMLEFT;
            if (!mask.HasFlag(SpriteFlags.RIGHT) && !mask.HasFlag(SpriteFlags.DOWN) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT))
                return BOTTOMRIGHT;
            if (mask.HasFlag(SpriteFlags.RIGHT) && !mask.HasFlag(SpriteFlags.DOWN) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT))
                return BOTTOM;
            // A mask reaching here with RIGHT, UP and LEFT also has DOWN, since the BOTTOM case
            // caught the rest; exactly one missing diagonal (diag_count 3) picks an inverse
            // corner, e.g. missing UP_RIGHT gives BOTTOMLEFT_INVERSE, while two or more missing
            // fall through to CENTER.
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT) && !mask.HasFlag(SpriteFlags.UP_RIGHT) && diag_count >= 3)
                return BOTTOMLEFT_INVERSE;
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT) && !mask.HasFlag(SpriteFlags.UP_LEFT) && diag_count >= 3)
                return BOTTOMRIGHT_INVERSE;
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT) && !mask.HasFlag(SpriteFlags.DOWN_RIGHT) && diag_count >= 3)
                return TOPLEFT_INVERSE;
            if (mask.HasFlag(SpriteFlags.RIGHT) && mask.HasFlag(SpriteFlags.UP) && mask.HasFlag(SpriteFlags.LEFT) && !mask.HasFlag(SpriteFlags.DOWN_LEFT) && diag_count >= 3)
                return TOPRIGHT_INVERSE;

            // No sides set returns SOLO even when it is null, leaving GetPattern to substitute
            // CENTER.
            if ((SOLO != null && mask == 0) || solo_count == 0)
                return SOLO;

            // Also reached by masks no case matched, such as a lone side or UP|DOWN whose strip
            // slot is unassigned.
            return CENTER;
        }

        /// <summary>
        /// A null pattern, or one whose first variant has no first sprite, is replaced by CENTER,
        /// which is itself returned without that check.
        /// </summary>
        public AutoTilePattern GetPattern(SpriteFlags mask) {
            AutoTilePattern found_pattern = FindPattern(mask);
            if (found_pattern == null || !found_pattern.IsValid())
                return CENTER;

            return found_pattern;
        }
    }
}
