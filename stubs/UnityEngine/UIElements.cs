// A stand-in for the Unity engine's UI Toolkit, not Unity itself: the element tree, styles,
// fields with value-changed callbacks, button clicks and a Painter2D that draws nothing, written
// from this project's calls. Nothing is laid out or rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle
    {
        Flex,
        None
    }

    public enum PickingMode
    {
        Position,
        Ignore
    }

    public enum ScrollViewMode
    {
        Vertical,
        Horizontal,
        VerticalAndHorizontal
    }

    public struct Length
    {
        public float value;
        public bool isPercent;

        public static Length Percent(float value) => new Length { value = value, isPercent = true };
    }

    public struct StyleLength
    {
        public Length value;

        public static implicit operator StyleLength(float value) => new StyleLength { value = new Length { value = value } };

        public static implicit operator StyleLength(Length value) => new StyleLength { value = value };
    }

    public struct StyleColor
    {
        public Color value;

        public static implicit operator StyleColor(Color value) => new StyleColor { value = value };
    }

    public struct StyleEnum<T> where T : struct
    {
        public T value;

        public static implicit operator StyleEnum<T>(T value) => new StyleEnum<T> { value = value };
    }

    public struct FontDefinition
    {
        public Font font { get; private set; }

        public static FontDefinition FromFont(Font font) => new FontDefinition { font = font };
    }

    public struct StyleFontDefinition
    {
        public FontDefinition value;

        public static implicit operator StyleFontDefinition(FontDefinition value) => new StyleFontDefinition { value = value };
    }

    /// <summary>
    /// The inline style properties that this project sets.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleColor color { get; set; }
        StyleLength left { get; set; }
        StyleLength right { get; set; }
        StyleLength top { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleFontDefinition unityFontDefinition { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleColor color { get; set; }
        public StyleLength left { get; set; }
        public StyleLength right { get; set; }
        public StyleLength top { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleFontDefinition unityFontDefinition { get; set; }
    }

    public class StyleSheet : Object
    {
    }

    public sealed class VisualElementStyleSheetSet
    {
        private readonly List<StyleSheet> sheets = new List<StyleSheet>();

        public void Add(StyleSheet styleSheet) => sheets.Add(styleSheet);
    }

    public sealed class Painter2D
    {
        public Color strokeColor { get; set; }
        public Color fillColor { get; set; }
        public float lineWidth { get; set; }

        public void BeginPath()
        {
        }

        public void MoveTo(Vector2 point)
        {
        }

        public void LineTo(Vector2 point)
        {
        }

        public void ClosePath()
        {
        }

        public void Stroke()
        {
        }

        public void Fill()
        {
        }
    }

    public sealed class MeshGenerationContext
    {
        internal MeshGenerationContext()
        {
        }

        public Painter2D painter2D { get; } = new Painter2D();
    }

    public class VisualElement
    {
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly HashSet<string> classes = new HashSet<string>();

        public string name { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style { get; } = new InlineStyle();
        public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();
        public VisualElement parent { get; private set; }
        public bool enabledSelf { get; private set; } = true;
        public int childCount => children.Count;

        /// <summary>
        /// A fixed size, since nothing is laid out; the views draw at it.
        /// </summary>
        public Rect contentRect => new Rect(0f, 0f, 640f, 360f);

        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        public IEnumerable<VisualElement> Children() => children.ToArray();

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Remove(VisualElement child)
        {
            if (children.Remove(child))
            {
                child.parent = null;
            }
        }

        public void Clear()
        {
            foreach (VisualElement child in children)
            {
                child.parent = null;
            }

            children.Clear();
        }

        public void AddToClassList(string className) => classes.Add(className);

        public void RemoveFromClassList(string className) => classes.Remove(className);

        public void SetEnabled(bool value) => enabledSelf = value;

        /// <summary>
        /// Runs generateVisualContent at once with a painter that draws nothing.
        /// </summary>
        public void MarkDirtyRepaint() => generateVisualContent?.Invoke(new MeshGenerationContext());
    }

    public static class UQueryExtensions
    {
        /// <summary>
        /// The first element of type T, this one or below it, with the given name (any name when
        /// null).
        /// </summary>
        public static T Q<T>(this VisualElement element, string name = null) where T : VisualElement
        {
            if (element is T match && (name == null || element.name == name))
            {
                return match;
            }

            foreach (VisualElement child in element.Children())
            {
                T found = child.Q<T>(name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
        public bool enableRichText { get; set; } = true;
    }

    public class Label : TextElement
    {
        public Label()
            : this(string.Empty)
        {
        }

        public Label(string text)
        {
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public Button(Action clickEvent)
        {
            clicked += clickEvent;
        }

        public event Action clicked;

        /// <summary>
        /// What a pointer click does: runs the button's action while it is enabled.
        /// </summary>
        public void Click()
        {
            if (enabledSelf)
            {
                clicked?.Invoke();
            }
        }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
        public ScaleMode scaleMode { get; set; }
    }

    public class ScrollView : VisualElement
    {
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
        }

        public ScrollViewMode mode { get; set; }
        public Vector2 scrollOffset { get; set; }
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class ChangeEvent<T>
    {
        public ChangeEvent(T previousValue, T newValue)
        {
            this.previousValue = previousValue;
            this.newValue = newValue;
        }

        public T previousValue { get; }
        public T newValue { get; }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }

        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is BaseField<T> field))
            {
                return false;
            }

            field.callbacks += callback;
            return true;
        }
    }

    /// <summary>
    /// A field with a label whose value change, when the value differs, notifies its callbacks.
    /// </summary>
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        internal EventCallback<ChangeEvent<TValueType>> callbacks;
        private TValueType currentValue;

        protected BaseField(string label)
        {
            this.label = label;
        }

        public string label { get; set; }

        public virtual TValueType value
        {
            get => currentValue;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(currentValue, value))
                {
                    return;
                }

                TValueType previousValue = currentValue;
                currentValue = value;
                callbacks?.Invoke(new ChangeEvent<TValueType>(previousValue, value));
            }
        }

        public void SetValueWithoutNotify(TValueType newValue) => currentValue = newValue;
    }

    public class TextField : BaseField<string>
    {
        public TextField()
            : base(null)
        {
            SetValueWithoutNotify(string.Empty);
        }

        public bool isReadOnly { get; set; }
        public bool multiline { get; set; }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle()
            : this(null)
        {
        }

        public Toggle(string label)
            : base(label)
        {
        }
    }

    public class DropdownField : BaseField<string>
    {
        public DropdownField(string label, List<string> choices, int defaultIndex)
            : base(label)
        {
            this.choices = choices;
            SetValueWithoutNotify(choices[defaultIndex]);
        }

        public List<string> choices { get; set; }

        public int index => choices.IndexOf(value);
    }

    /// <summary>
    /// The component that owns a UI tree: when it starts, and on each Reload, it hands a fresh
    /// root element to its reload callbacks.
    /// </summary>
    public sealed class PanelRenderer : MonoBehaviour
    {
        private Action<PanelRenderer, VisualElement> reloadCallbacks;

        public VisualElement rootVisualElement { get; private set; }

        public void RegisterUIReloadCallback(Action<PanelRenderer, VisualElement> callback) => reloadCallbacks += callback;

        public void UnregisterUIReloadCallback(Action<PanelRenderer, VisualElement> callback) => reloadCallbacks -= callback;

        public void Reload()
        {
            rootVisualElement = new VisualElement { name = "root" };
            reloadCallbacks?.Invoke(this, rootVisualElement);
        }

        private void Start()
        {
            Reload();
        }
    }
}
