using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace velriRel {
    [System.Serializable]
    public class AutoTilePattern {
        public SpriteVariant[] Variants;

        public AutoTilePattern() {
            Variants = new SpriteVariant[] { new SpriteVariant { spriteFrames = new Sprite[0] } };
        }

        /// <summary>
        /// Only the first variant's first frame is checked.
        /// </summary>
        public bool IsValid() {
            return Variants[0].spriteFrames.Length != 0 && Variants[0].spriteFrames[0] != null;
        }

        /// <summary>
        /// Returns false if any variant already starts with a sprite of the same name. The match is
        /// by name, not by reference.
        /// </summary>
        public bool AssignSpriteToPattern(Sprite sprite) {
            foreach (SpriteVariant sv in Variants) {
                if (sv.spriteFrames == null || sv.spriteFrames.Length == 0) //skip invalid ones
                    continue;
                if (sv.spriteFrames[0].name == sprite.name) { //check if sprite name is identical
                    Debug.Log("Sprite " + sprite.name + " already contained in AutoWallData.");
                    return false;
                }
            }

            // A fresh pattern's lone empty variant is filled in place, rather than left as an
            // empty first entry that IsValid would reject.
            if (Variants.Length == 1 && Variants[0].spriteFrames.Length == 0) { //if default sprite array with nothing, adds sprite to it
                Variants[0].spriteFrames = new Sprite[] { sprite };
                return true;
            }

            SpriteVariant[] oldPattern = Variants; //copy old, create new array with +1 length for new sprite
            Variants = new SpriteVariant[oldPattern.Length + 1];
            for (int i = 0; i < oldPattern.Length; i++) { //copy old variants into new array
                Variants[i] = oldPattern[i];
            }
            Variants[oldPattern.Length] = new SpriteVariant { //fill extra slot with new sprite
                spriteFrames = new Sprite[] { sprite }
            };
            return true;
        }

        /// <summary>
        /// The same position always yields the same variant, so a tile keeps its look across calls.
        /// </summary>
        public SpriteVariant GetRandomSpriteVariant(int posX, int posY) {
            if (Variants.Length == 1) //skip random generation if only one variant
                return Variants[0];


            // Overflow wraps in C#'s default unchecked context. The result is only used as a seed.
            int seed = ((posY + (posX * 721)) * (posX + posY * 8763)) ^ (posX * 97742 ^ posY * 9921); //messy hash code
            List<SpriteVariant> probabilityList = new List<SpriteVariant>();
            System.Random rand = new System.Random(seed);

            // Each variant appears once per unit of probability. Weights 3 and 1 give a 4-entry
            // list and a 3 in 4 chance for the first. A total of zero leaves the list empty, and
            // the index below then throws.
            foreach (SpriteVariant spriteVariant in Variants) {
                for (int i = 0; i < spriteVariant.probability; i++) {
                    probabilityList.Add(spriteVariant);
                }
            }

            int chosenIndex = rand.Next(0, probabilityList.Count);
            foreach (SpriteVariant sv in Variants) {
                if (sv == probabilityList[chosenIndex]) {
                    return sv;
                }
            }

            throw new Exception("unable to get random spriteSlotPattern");
        }
    }
}
