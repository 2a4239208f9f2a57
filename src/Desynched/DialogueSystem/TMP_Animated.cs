using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TMPro
{
    public enum Emotion { happy, sad, surprised, angry }

    /// <summary>
    /// Text that types itself out, `speed` characters a second, by raising maxVisibleCharacters.
    /// Two tags are taken out of the text: &lt;emotion=happy&gt; raises OnEmotionChange and
    /// &lt;action=event1&gt; raises OnDialogueAction ("event1") when the reveal reaches them. Other
    /// tags stay in as rich text.
    /// </summary>
    public class TMP_Animated : TextMeshProUGUI
    {
        public float speed = 10f;

        public event Action OnTextBlockEnd;
        public event Action<string> OnDialogueAction;
        public event Action<char> OnTextReveal;
        public event Action<Emotion> OnEmotionChange;

        private Coroutine _reveal;
        private float _speedFactor = 1f;

        public void ReadText(string newText)
        {
            if (_reveal != null) StopCoroutine(_reveal);

            // Visible characters, the text with the two tags taken out, and each tag with the
            // number of visible characters before it.
            var visible = new StringBuilder();
            var shown = new StringBuilder();
            var tags = new List<(int at, string tag)>();
            for (int i = 0; i < newText.Length; i++)
            {
                int end = newText[i] == '<' ? newText.IndexOf('>', i) : -1;
                if (end < 0)
                {
                    visible.Append(newText[i]);
                    shown.Append(newText[i]);
                    continue;
                }

                string tag = newText.Substring(i + 1, end - i - 1);
                if (tag.StartsWith("emotion=") || tag.StartsWith("action=")) tags.Add((visible.Length, tag));
                else shown.Append(newText, i, end - i + 1);
                i = end;
            }

            text = shown.ToString();
            maxVisibleCharacters = 0;
            _speedFactor = 1f;
            _reveal = StartCoroutine(Reveal(visible.ToString(), tags));
        }

        /// <summary>
        /// Reveals the rest of the current block `factor` times faster.
        /// </summary>
        public void FastForward(float factor) => _speedFactor = factor;

        private IEnumerator Reveal(string visible, List<(int at, string tag)> tags)
        {
            int next = 0;
            for (int i = 0; ; i++)
            {
                for (; next < tags.Count && tags[next].at == i; next++)
                {
                    string tag = tags[next].tag;
                    if (tag.StartsWith("emotion="))
                        OnEmotionChange?.Invoke((Emotion)Enum.Parse(typeof(Emotion), tag.Substring("emotion=".Length)));
                    else
                        OnDialogueAction?.Invoke(tag.Substring("action=".Length));
                }

                if (i == visible.Length) break;

                maxVisibleCharacters = i + 1;
                OnTextReveal?.Invoke(visible[i]);
                yield return new WaitForSeconds(1f / (speed * _speedFactor));
            }

            _reveal = null;
            OnTextBlockEnd?.Invoke();
        }
    }
}
