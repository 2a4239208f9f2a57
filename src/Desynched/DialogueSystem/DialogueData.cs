/*
 * Asset holding a dialogue's text blocks, which are shown in list order one at a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Desynched.DialogueSystem
{
    [CreateAssetMenu(fileName = "New Dialogue Data", menuName = "Dialogue Data")]
    public class DialogueData : ScriptableObject
    {
        [TextArea(4, 4)]
        public List<string> conversationBlock;
    }
}
