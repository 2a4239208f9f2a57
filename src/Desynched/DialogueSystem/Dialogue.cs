/*
 * Drives a speech bubble canvas that reveals a DialogueData's text blocks one at a time through
 * TMP_Animated, and relays its emotion, action and reveal events to subscribers. Create builds an
 * NPC bubble from the DialoguePrefab resource and CreateForPlayer a hidden one for a player.
 * Blocks advance either by Interact, where a press during a reveal fast-forwards it, or by
 * AutoDisplayDialogue, whose coroutine steps through them on a timer. Both paths share
 * currentTextBlockIndex and textDisplayInProgress, which decide whether the bubble shows, advances
 * or fades out.
 */
using System;
using System.Collections;
using Desynched.Units;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Desynched.DialogueSystem
{
    public class Dialogue : MonoBehaviour
    {
        // +1 for next text block, -1 for previous text block, note: do not change to 0 and start with 0
        public int currentTextBlockIndex = -1;
        
        // Internal used for checking
        private Canvas _mainCanvas;

        // External assigned
        [SerializeField] CanvasGroup canvasGroup;
        /// <summary>
        /// Source of the typewriter reveal; its events are forwarded only while this component is
        /// enabled.
        /// </summary>
        [SerializeField] TMP_Animated animatedText;

        // Action callbacks 
        public Action<Emotion> OnEmotionChange;

        /// <summary>
        /// Receives action tags from the text; owners such as TalkableNPC and CallPlayerDialogue
        /// attach handlers here.
        /// </summary>
        public Action<string> OnDialogueAction;

        public Action<char> OnTextReveal;

        // NPC data
        [SerializeField]  private Image nameBubble;
        [SerializeField] private TextMeshProUGUI nameTMP;
        
        // Variables
        public DialogueData _dialogueData;
        public PlayerPawn player;
        
        
        // Visibility Checker
        private bool textDisplayInProgress;
        private bool isVisible;
        /// <summary>
        /// Set when the auto path runs past the last block; the next coroutine pass then only hides
        /// the bubble and clears it.
        /// </summary>
        public bool dialogueDone;
        
        public static Dialogue Create(Transform transform, DialogueData dialogueData, NPCData npcData = null)
        {
            GameObject prefab = Resources.Load<GameObject>("DialoguePrefab");
            if (!prefab)
            {
                throw new Exception("Prefab not assigned! PrefabName wrong, or Prefab in wrong folder?");
            }

            // The bubble is shifted left by half the prefab's rect width: a width of 4 with the
            // character at x 10 places it at x 8.
            RectTransform prefabTransform = prefab.GetComponent<RectTransform>();

            Vector3 characterPosition = transform.position;
            // Parented to the character so the bubble follows it.
            GameObject instantiateObject = Instantiate(prefab, transform, false);
            // spawn above character, center over their head
            instantiateObject.transform.position = new Vector3(
                characterPosition.x - prefabTransform.rect.width / 2f,
                characterPosition.y, characterPosition.z);

            Dialogue dialogue = instantiateObject.GetComponent<Dialogue>();
            dialogue._dialogueData = dialogueData;

            if (npcData)
                dialogue.SetNpcData(npcData.npcName, npcData.npcNameColor, npcData.npcColor);

            // The index is still -1 here, so this hides the bubble until the first Interact.
            dialogue.HandleTextBlock();

            return dialogue;
        }
        
        public static Dialogue CreateForPlayer(Transform transform, DialogueData dialogueData, PlayerPawn player)
        {
            GameObject prefab = Resources.Load<GameObject>("DialoguePrefab");
            if (!prefab)
            {
                throw new Exception("Prefab not assigned! PrefabName wrong, or Prefab in wrong folder?");
            }

            RectTransform prefabTransform = prefab.GetComponent<RectTransform>();

            Vector3 characterPosition = transform.position;
            GameObject instantiateObject = Instantiate(prefab, transform, false);
            // spawn above character, center over their head
            instantiateObject.transform.position = new Vector3(
                characterPosition.x - prefabTransform.rect.width / 2f,
                characterPosition.y, characterPosition.z);

            Dialogue dialogue = instantiateObject.GetComponent<Dialogue>();
            dialogue._dialogueData = dialogueData;
            dialogue.player = player;
            // Player bubbles start hidden until AutoDisplayDialogue shows them.
            dialogue.SetVisible(false);

            return dialogue;
        }

        private void Awake()
        {
            // SetVisible toggles this canvas; fading works separately through canvasGroup.
            _mainCanvas = GetComponent<Canvas>();
        }

        private void OnEnable()
        {
            // Paired with OnDisable, so a disabled bubble stops relaying and re-enabling adds no
            // duplicate handlers.
            animatedText.OnTextBlockEnd += OnTextBlockEndInvoke;
            animatedText.OnDialogueAction += OnDialogueActionInvoke;
            animatedText.OnTextReveal += OnTextRevealInvoke;
            animatedText.OnEmotionChange += OnEmotionChangeInvoke;
        }

        private void OnDisable()
        {
            animatedText.OnTextBlockEnd -= OnTextBlockEndInvoke;
            animatedText.OnDialogueAction -= OnDialogueActionInvoke;
            animatedText.OnTextReveal -= OnTextRevealInvoke;
            animatedText.OnEmotionChange -= OnEmotionChangeInvoke;
        }

        /// <summary>
        ///  Invoke callbacks to any objects in which this Dialogue is subscribed to.
        /// </summary>
        #region Callback Invokes

        private void OnTextBlockEndInvoke()
        {
            // Cleared when a reveal finishes, which lets the next Interact advance instead of
            // fast-forwarding and lets the auto coroutine go on.
            textDisplayInProgress = false;
        }

        private void OnEmotionChangeInvoke(Emotion emotion)
        {
            OnEmotionChange?.Invoke(emotion);
        }

        private void OnDialogueActionInvoke(string str)
        {
            OnDialogueAction?.Invoke(str);
        }

        private void OnTextRevealInvoke(char c)
        {
            OnTextReveal?.Invoke(c);
        }
        #endregion

        private void HandleTextBlock()
        {
            if (currentTextBlockIndex < 0)
            {
                SetVisible(false);
                return;
            }

            // Past the last block with nothing revealing: reset to -1, fade out over 0.2 s, and
            // disable the canvas 0.8 s later. With 3 blocks, the fourth Interact makes the index 3
            // and lands here.
            if (currentTextBlockIndex > _dialogueData.conversationBlock.Count - 1 && !textDisplayInProgress)
            {
                currentTextBlockIndex = -1;
                FadeUI(false, 0.2f, 0f);
                var sequence = DOTween.Sequence();
                sequence.AppendInterval(0.8f);
                sequence.AppendCallback(() => { SetVisible(false); });
                return;
            }

            // Fades in only when shown from hidden, so later blocks don't pop again.
            if (!isVisible)
            {
                SetVisible(true);
                FadeUI(true, 0.2f, 0f);
            }

            if (textDisplayInProgress)
            {
                // A press during a reveal fast-forwards it and undoes Interact's increment, so the
                // same block stays current and the next press moves on.
                animatedText.FastForward(10f);
                currentTextBlockIndex -= 1;
                return;
            }

            textDisplayInProgress = true;
            animatedText.ReadText(_dialogueData.conversationBlock[currentTextBlockIndex]);
        }

        /// <summary>
        /// Same end and show handling as HandleTextBlock, but a block still revealing is left to
        /// finish, and reaching the end sets dialogueDone.
        /// </summary>
        public void AutoHandleTextBlock()
        {
            if (currentTextBlockIndex < 0)
            {
                SetVisible(false);
                return;
            }

            if (currentTextBlockIndex > _dialogueData.conversationBlock.Count - 1 && !textDisplayInProgress)
            {
                currentTextBlockIndex = -1;
                FadeUI(false, 0.2f, 0f);
                var sequence = DOTween.Sequence();
                sequence.AppendInterval(0.8f);
                // A dialogue started in the meantime keeps the bubble.
                sequence.AppendCallback(() => { if (currentTextBlockIndex < 0) SetVisible(false); });
                dialogueDone = true;
                return;
            }

            if (!isVisible)
            {
                SetVisible(true);
                FadeUI(true, 0.2f, 0f);
            }

            if (textDisplayInProgress)
            {
                // The coroutine itself waits on textDisplayInProgress, so nothing is done here.
                return;
            }

            textDisplayInProgress = true;
            animatedText.ReadText(_dialogueData.conversationBlock[currentTextBlockIndex]);
        }

        public void AutoDisplayDialogue(float timeDisplaying, DialogueData dialogueData)
        {
            // A new dialogue ends a chain that is still running, or fading out, and starts at its
            // own first block with the bubble faded in again.
            StopAllCoroutines();
            currentTextBlockIndex = -1;
            textDisplayInProgress = false;
            dialogueDone = false;
            SetVisible(false);
            _dialogueData = dialogueData;
            // The index starts at -1, so the coroutine's first increment shows block 0.
            StartCoroutine(AutoHandleTextBlock(timeDisplaying));
        }

        /// <summary>
        /// Each pass shows the next block, waits timeDisplaying seconds and then for any unfinished
        /// reveal, and then chains a new pass. With 2 blocks and 3 s: block 0, block 1, end and
        /// fade-out, then the bubble is hidden about 3 s later.
        /// </summary>
        private IEnumerator AutoHandleTextBlock(float timeDisplaying)
        {
            if (dialogueDone)
            {
                AutoHandleTextBlock();
                dialogueDone = false;
                yield break;
            }
            currentTextBlockIndex += 1;
            AutoHandleTextBlock();

            yield return new WaitForSeconds(timeDisplaying);
            
            while (textDisplayInProgress)
            {
                yield return null;
            }
            
            // Chains the next pass as a new coroutine; StopAllCoroutines in AutoDisplayDialogue
            // ends whichever pass is running.
            StartCoroutine(AutoHandleTextBlock(timeDisplaying));
        }

        private void SetVisible(bool visible)
        {
            // isVisible mirrors the canvas state for the fade-in check.
            _mainCanvas.enabled = visible;
            isVisible = visible;
        }

        public void Interact()
        {
            currentTextBlockIndex += 1;
            HandleTextBlock();
        }

        private void FadeUI(bool show, float time, float delay)
        {
            var sequence = DOTween.Sequence();
            sequence.AppendInterval(delay);
            // Fades alpha to 1 or 0 after the delay; when showing, the scale also pops in from 0
            // with an overshoot over twice the time, e.g. a 0.2 s fade with a 0.4 s scale.
            sequence.Append(canvasGroup.DOFade(show ? 1 : 0, time));
            if (show)
                sequence.Join(canvasGroup.transform.DOScale(0, time * 2).From().SetEase(Ease.OutBack));
        }

        private void SetNpcData(string name, Color nameColor, Color nameBubbleColor)
        {
            // Fills the name label and colors the name bubble for NPC bubbles.
            nameTMP.text = name;
            nameTMP.color = nameColor;
            nameBubble.color = nameBubbleColor;
        }
    }
}
