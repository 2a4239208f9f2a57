using System;

namespace velriRel {
    /// <summary>
    /// Neighbours of a tile holding the same tile, one bit each, clockwise from the top. Both
    /// spellings of a side are the same bit.
    /// </summary>
    [Flags]
    public enum SpriteFlags {
        UP = 1, TOP = UP,
        UP_RIGHT = 2, TOPRIGHT = UP_RIGHT,
        RIGHT = 4,
        DOWN_RIGHT = 8, BOT_RIGHT = DOWN_RIGHT,
        DOWN = 16, BOT = DOWN,
        DOWN_LEFT = 32, BOT_LEFT = DOWN_LEFT,
        LEFT = 64,
        UP_LEFT = 128, TOPLEFT = UP_LEFT,
    }
}
