/*
 * Each conversation is driven the way a player would drive it, with E presses and frames, and each
 * check reads the text a bubble currently shows. Shown models the typed reveal: it cuts the text
 * to maxVisibleCharacters and gives null once the bubble's Canvas is disabled, so a closed bubble
 * and an empty line can be told apart.
 */
using System.Collections.Generic;
using Desynched.DialogueSystem;
using Desynched.Player;
using Desynched.Units;
using TMPro;
using UnityEngine;
using Xunit;

public class DialogueTests
{
    /// <summary>
    /// E is released after one frame, so each use of PressE counts as a separate press.
    /// </summary>
    static readonly string[] PressE = { "key E down", "frames 1", "key E up" };

    static TMP_Animated Text(Dialogue bubble) => bubble.GetComponentInChildren<TMP_Animated>();

    /// <summary>
    /// Math.Min keeps Substring in range when maxVisibleCharacters is larger than the text, such as
    /// 99999 against a 13-character line.
    /// </summary>
    static string Shown(Dialogue bubble) => bubble.GetComponent<Canvas>().enabled ? Text(bubble).text.Substring(0, System.Math.Min(Text(bubble).maxVisibleCharacters, Text(bubble).text.Length)) : null;

    [Fact]
    public void TalkingToTheWardenTypesFastForwardsAdvancesAndCloses()
    {
        Play.HostNewGame();
        var bubble = Play.Find("NPC_Warden").GetComponentInChildren<Dialogue>();
        var player = ((PlayerPawn)PlayerController.LocalPlayerContr.Pawn).playerDialogue;
        var emotions = new List<Emotion>();
        bubble.OnEmotionChange += emotions.Add;
        Play.Run("key A down", "key W down", "frames 30", "key A up", "key W up");

        Play.Run(PressE);
        Play.Frames(12);
        Assert.Equal("Hel", Shown(bubble)); // typed: 10 characters a second, one press advances once
        Play.Run(PressE);
        Play.Frames(20);
        Assert.Equal("Hello cowboy.", Shown(bubble)); // fast-forwarded, still the first block
        Assert.Equal(new[] { Emotion.happy }, emotions);

        Play.Run(PressE);
        Play.Frames(12);
        Assert.Equal("Pul", Shown(bubble));
        Play.Run(PressE);
        Play.Frames(60);
        Assert.Equal("Pull the lever in the east room.", Shown(bubble));
        Assert.StartsWith("A lever", Shown(player)); // <action=event0>: the NPC's events[0] called Player 1's line

        Play.Run(PressE);
        Play.Frames(60);
        Assert.Null(Shown(bubble));
        // Once closed, the bubble's block index goes back to -1.
        Assert.Equal(-1, bubble.currentTextBlockIndex);
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void PlayerLineShowsInThePlayersBubbleAndAdvancesByItself()
    {
        Play.HostNewGame();
        var bubble = ((PlayerPawn)PlayerController.LocalPlayerContr.Pawn).playerDialogue;
        int fired = 0;
        Game.PlayerLines.dialogueEvents[0].AddListener(() => fired++);

        Game.PlayerLines.CallDialogueOnPlayer1(0);
        Play.Frames(70);
        Assert.Equal("Where am I?", Shown(bubble));
        Play.Frames(90);
        // Only the first 12 characters are compared, so the rest of that line may differ.
        Assert.Equal("I need a gun", Shown(bubble)[..12]);
        Play.Frames(60);
        Assert.Equal(1, fired);
        Play.Frames(150);
        Assert.Null(Shown(bubble));
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void APlayerLineCalledWhileAnotherRunsStartsAtItsFirstBlock()
    {
        Play.HostNewGame();
        var bubble = ((PlayerPawn)PlayerController.LocalPlayerContr.Pawn).playerDialogue;

        Game.PlayerLines.CallDialogueOnPlayer1(0);
        Play.Frames(70);
        Game.PlayerLines.CallDialogueOnPlayer1(1);
        Play.Frames(60);
        Assert.Equal("Too slow!", Shown(bubble));
        Play.Frames(40); // past its last block, fading out
        Game.PlayerLines.CallDialogueOnPlayer1(2);
        Play.Frames(60);
        Assert.StartsWith("A lever", Shown(bubble));
        // The alpha is back at 1 even though the previous line was fading out.
        Assert.Equal(1f, bubble.GetComponent<CanvasGroup>().alpha);
        Play.Frames(150);
        Assert.Null(Shown(bubble)); // the earlier lines do not come back
        Assert.Empty(StandIn.Errors);
    }
}
