using System.Collections.Generic;
using Desynched.DialogueSystem;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using static Build;

/// <summary>
/// The level's dialogue: the Warden NPC (a talk per player, its lines call a player line) and
/// PlayerLines, the lines shown in Player 1's or Player 2's own bubble, called from events.
/// </summary>
public static partial class Game
{
    /// <summary>The level's PlayerLines (CallPlayerDialogue): 0 intro, 1 timer, 2 after the Warden's talk.</summary>
    public static CallPlayerDialogue PlayerLines;

    static partial void DialogueResources()
    {
        Assets["NPC_Cowboy"] = Asset<DialogueData>("NPC_Cowboy", "conversationBlock",
            new List<string> { "Hello <emotion=happy>cowboy.", "Pull the lever<action=event0> in the east room." });
        Assets["NPC_Cyborg"] = Asset<DialogueData>("NPC_Cyborg", "conversationBlock",
            new List<string> { "Hello <emotion=sad>cyborg.", "Pull the lever<action=event1> in the east room." });
        Assets["Player_Intro"] = Asset<DialogueData>("Player_Intro", "conversationBlock",
            new List<string> { "Where am I?", "I need a gun.<action=event0>" });
        Assets["Player_Timer"] = Asset<DialogueData>("Player_Timer", "conversationBlock", new List<string> { "Too slow!" });
        Assets["Player_Warden"] = Asset<DialogueData>("Player_Warden", "conversationBlock", new List<string> { "A lever. Got it." });
        Assets["NPC_Warden"] = Asset<NPCData>("Warden", "npcName", "Warden", "npcColor", new Color(0.3f, 0.3f, 0.6f),
            "npcNameColor", Color.white, "dialogue", Get<DialogueData>("NPC_Cowboy"));
    }

    static partial void DialogueArea()
    {
        Go("DialogueLog").Add<DialogueLog>();
        Go("MenuLog").Add<MenuLog>();
        var lines = Go("PlayerLines", null, 0, -8);
        lines.Add<NetworkIdentity>();
        var linesEvent = new UnityEvent();
        linesEvent.AddListener(() => Debug.Log("PlayerLines: event0"));
        PlayerLines = lines.Add<CallPlayerDialogue>(
            "dialogueDatas", new[] { Get<DialogueData>("Player_Intro"), Get<DialogueData>("Player_Timer"), Get<DialogueData>("Player_Warden") },
            "timeDisplaying", 1.5f, "dialogueEvents", new[] { linesEvent });

        var npc = Go("NPC_Warden", null, -4, 3);
        npc.Add<NetworkIdentity>();
        npc.Add<BoxCollider2D>().size = Vector2.one;
        Go("Sprite", npc.transform).Add<SpriteRenderer>().sprite = Sprite("Warden");
        var player1Line = new UnityEvent();
        player1Line.AddListener(() => PlayerLines.CallDialogueOnPlayer1(2));
        var player2Line = new UnityEvent();
        player2Line.AddListener(() => PlayerLines.CallDialogueOnPlayer2(2));
        npc.Add<TalkableNPC>("NPCData", Get<NPCData>("NPC_Warden"),
            "dialogueData", new[] { Get<DialogueData>("NPC_Cowboy"), Get<DialogueData>("NPC_Cyborg") },
            "events", new[] { player1Line, player2Line }, "highlightedMat", Get<Material>("HighlightMat"));
    }
}

/// <summary>
/// The screen's part for dialogue, as nothing is drawn: prints each bubble's visible text when it
/// changes ("[bubble frame 123] NPC_Warden: Hel"), and "(hidden)" when the bubble's canvas goes off.
/// </summary>
public class DialogueLog : MonoBehaviour
{
    readonly Dictionary<Dialogue, string> _shown = new();

    void LateUpdate()
    {
        foreach (var dialogue in FindObjectsOfType<Dialogue>())
        {
            var text = dialogue.GetComponentInChildren<TMPro.TMP_Animated>();
            var now = dialogue.GetComponent<Canvas>().enabled
                ? text.text.Substring(0, Mathf.Clamp(text.maxVisibleCharacters, 0, text.text.Length)) : "(hidden)";
            if (_shown.TryGetValue(dialogue, out var before) ? before == now : now == "(hidden)") continue;
            _shown[dialogue] = now;
            Debug.Log($"[bubble frame {Time.frameCount}] {dialogue.transform.parent.name}: {now}");
        }
    }
}

/// <summary>
/// The screen's part for the HUD menus: prints when the pause or game over menu opens or closes
/// and when the time mode text changes ("[screen frame 900] GameOverMenu: shown"), across scene loads.
/// </summary>
public class MenuLog : MonoBehaviour
{
    static readonly Dictionary<string, string> _shown = new();

    void LateUpdate()
    {
        Show("PauseMenu", Desynched.Menu.PauseMenu.I && Desynched.Menu.PauseMenu.I.gameObject.activeSelf ? "shown" : "hidden");
        Show("GameOverMenu", Desynched.Menu.GameOverMenu.I && Desynched.Menu.GameOverMenu.I.gameObject.activeSelf ? "shown" : "hidden");
        var mode = GameObject.Find("TimeModeText");
        if (mode) Show("TimeModeText", mode.GetComponent<TMPro.TMP_Text>().text);
    }

    void Show(string what, string now)
    {
        if (_shown.TryGetValue(what, out var before) ? before == now : now is "hidden" or "SYNCHED") return;
        _shown[what] = now;
        Debug.Log($"[screen frame {Time.frameCount}] {what}: {now}");
    }
}
