// Stand-in for TextMeshPro (TMPro): text components hold their text and settings (nothing is
// drawn); TMP_InputField fires onValueChanged when its text is set, SetTextWithoutNotify is silent.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left, MidlineLeft, Center, Right }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }
    public enum FontStyles { Normal, Bold, Italic }

    public class TMP_FontAsset : Object
    {
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; }
        public float fontSizeMin { get; set; }
        public bool enableAutoSizing { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public FontStyles fontStyle { get; set; }
        public bool richText { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }
        public LineType lineType { get; set; }
        public float pointSize { get; set; }
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }

        public string text
        {
            get => _text;
            set
            {
                string old = _text;
                SetTextWithoutNotify(value);
                if (_text != old)
                    onValueChanged.Invoke(_text);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            _text = input ?? "";
            if (characterLimit > 0 && _text.Length > characterLimit)
                _text = _text.Substring(0, characterLimit);
            if (textComponent != null)
                textComponent.text = _text;
        }

        /// <summary>
        /// Both do nothing in this stub. In TextMeshPro and Unity, they give the field focus so it
        /// can take typed input.
        /// </summary>
        public void ActivateInputField() { }
        public void Select() { }
    }
}
