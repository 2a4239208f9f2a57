using System;

namespace velriRel {
    /// <summary>
    /// Neighbours of a tile holding the same tile, one bit each, clockwise from the top.
    /// </summary>
    [Flags]
    public enum SpriteFlags {
        UP = 1,
        UP_RIGHT = 2,
        RIGHT = 4,
        DOWN_RIGHT = 8,
        DOWN = 16,
        DOWN_LEFT = 32,
        LEFT = 64,
        UP_LEFT = 128,
    }
}
