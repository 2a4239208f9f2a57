/*
 * Asset with an NPC's display name, its name and bubble colors, and a dialogue.
 */
using UnityEngine;

namespace Desynched.DialogueSystem
{
    [CreateAssetMenu(fileName = "New NPC", menuName = "NPC")]
    public class NPCData : ScriptableObject
    {
        public string npcName;
        
        public Color npcColor;

        public Color npcNameColor;

        public DialogueData dialogue;
    }
}
