// Stand-in for TextMesh Pro (TMPro): text components and input fields that keep their state; text is measured roughly, nothing is drawn.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        static TMP_FontAsset defaultFont;
        [SerializeField] protected string m_text = "";
        public TMP_FontAsset font = defaultFont != null ? defaultFont : (defaultFont = new TMP_FontAsset { name = "LiberationSans SDF" });
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing, richText = true, enableWordWrapping = true;
        public Vector4 margin;

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public float alpha
        {
            get { return color.a; }
            set { color = new Color(color.r, color.g, color.b, value); }
        }
        string Visible => richText ? Regex.Replace(m_text, "<[^>]*>", "") : m_text;
        /// <summary>
        /// Width is the longest visible line's length times half the font size; TextMesh Pro
        /// instead measures glyph advances from the font asset.
        /// </summary>
        public float preferredWidth => Visible.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => m_text.Length == 0 ? 0f : Visible.Split('\n').Length * fontSize * 1.2f;
        public float renderedWidth => preferredWidth;
        public float renderedHeight => preferredHeight;
        public void SetText(string text) => this.text = text;
        /// <summary>
        /// Does nothing in this stub; in TextMesh Pro it regenerates the text mesh and text info
        /// right away.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public TMP_Text textComponent;
        public Graphic placeholder;
        public int characterLimit;
        public bool readOnly;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent(), onSubmit = new SubmitEvent();
        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                if (SetTextWithoutNotify(value))
                    onValueChanged.Invoke(m_Text);
            }
        }

        public bool SetTextWithoutNotify(string value)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            if (value == m_Text)
                return false;
            m_Text = value;
            if (textComponent != null)
                textComponent.text = value;
            return true;
        }

        /// <summary>
        /// Sets focus at once; TextMesh Pro defers activation to its next frame update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
        public override void Select()
        {
            base.Select();
            ActivateInputField();
        }
    }
}
