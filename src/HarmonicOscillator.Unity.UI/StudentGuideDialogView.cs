/*
 * Builds a hidden modal overlay that shows a guide loaded from a JSON resource, with a chapter
 * dropdown, scrollable chapter content, previous and next buttons, and two close buttons. The
 * constructor loads the document and a required font, throwing if either is missing, and adds the
 * stylesheet only if it exists. It then renders chapter 0 and hides the view. SelectChapter is the
 * one path for chapter changes from the dropdown, the buttons or outside callers: it checks the
 * index, syncs the dropdown silently, enables or disables navigation, and rebuilds the content
 * through RenderBlock. Show and Hide only toggle display and IsOpen, and the close buttons raise
 * CloseRequested without hiding the view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>Student Guide modal, independent of simulation state.</summary>
    public sealed class StudentGuideDialogView : VisualElement
    {
        /// <summary>
        /// Both close buttons raise this event; the view stays open until a handler calls Hide.
        /// </summary>
        public event Action CloseRequested;

        /// <summary>
        /// The document is loaded once, and Load guarantees at least one section, so index 0 is
        /// always a valid chapter.
        /// </summary>
        private readonly StudentGuideDocument document;
        private readonly ScrollView scroll;
        private readonly DropdownField chapterChoice;
        private readonly Button previousButton;
        private readonly Button nextButton;

        public bool IsOpen { get; private set; }
        public int SelectedChapterIndex { get; private set; }
        public int ChapterCount => document.sections.Length;

        public StudentGuideDialogView()
        {
            // Load throws before any element is built, so a missing or invalid resource leaves no
            // partial dialog.
            document = StudentGuideDocument.Load();

            Font font = Resources.Load<Font>("Documentation/Fonts/DejaVuSans");
            if (font == null)
            {
                throw new InvalidOperationException("Student Guide font is missing.");
            }

            // The font is set on the root so descendant text can inherit it.
            style.unityFontDefinition = FontDefinition.FromFont(font);

            StyleSheet styleSheet =
                Resources.Load<StyleSheet>("Documentation/StudentGuide");
            if (styleSheet != null)
            {
                styleSheets.Add(styleSheet);
            }

            name = "student-guide-dialog";
            AddToClassList("student-guide-overlay");

            var panel = new VisualElement { name = "student-guide-panel" };
            panel.AddToClassList("student-guide-panel");

            var header = new VisualElement();
            header.AddToClassList("student-guide-header");
            var heading = new VisualElement();
            heading.AddToClassList("student-guide-heading");
            heading.Add(Text("ΨΗΦΙΑΚΟ ΕΡΓΑΣΤΗΡΙΟ • ΠΡΩΤΟΚΟΛΛΟ ΤΟΥ PAPER", "student-guide-eyebrow"));
            Label title = Text(document.title, "student-guide-title");
            title.name = "student-guide-title";
            heading.Add(title);
            header.Add(heading);
            var closeButton = new Button(OnCloseRequested) { name = "student-guide-close-button", text = "X", tooltip = "Κλείσιμο του Student Guide" };
            closeButton.AddToClassList("dialog-close-button");
            header.Add(closeButton);
            panel.Add(header);

            Label intro = Text(document.introduction, "student-guide-introduction");
            intro.name = "student-guide-introduction";
            panel.Add(intro);

            // The dropdown callback captures this list to map a chosen title back to an index.
            // With duplicate titles, IndexOf returns the first match, so picking a later duplicate
            // opens the earlier chapter.
            var choices = new List<string>();
            foreach (StudentGuideSection section in document.sections)
            {
                choices.Add(section.title);
            }

            chapterChoice = new DropdownField("Κεφάλαιο", choices, 0)
            {
                name = "student-guide-chapter-choice"
            };
            chapterChoice.AddToClassList("student-guide-chapter-choice");
            panel.Add(chapterChoice);

            scroll = new ScrollView(ScrollViewMode.Vertical) { name = "student-guide-scroll" };
            scroll.AddToClassList("student-guide-scroll");
            panel.Add(scroll);

            var navigation = new VisualElement();
            navigation.AddToClassList("student-guide-navigation");
            // The buttons rely on SelectChapter to refuse out-of-range indices; SelectChapter also
            // disables them at the ends, so clicks never reach that throw.
            previousButton = new Button(() => SelectChapter(SelectedChapterIndex - 1)) { name = "student-guide-previous-button", text = "Προηγούμενο" };
            nextButton = new Button(() => SelectChapter(SelectedChapterIndex + 1)) { name = "student-guide-next-button", text = "Επόμενο" };
            previousButton.AddToClassList("dialog-button");
            nextButton.AddToClassList("dialog-button");
            navigation.Add(previousButton);
            navigation.Add(nextButton);
            navigation.Add(Text("Τύποι Excel: επίλεξε το κείμενο, Ctrl+A / Ctrl+C.", "student-guide-footer-note"));
            panel.Add(navigation);

            var footer = new VisualElement();
            footer.AddToClassList("student-guide-footer");
            // A null revision is concatenated as an empty string.
            footer.Add(Text("Έκδοση " + document.revision + " • Ο οδηγός δεν αλλάζει τις μετρήσεις.", "student-guide-footer-note"));
            var close = new Button(OnCloseRequested) { name = "student-guide-done-button", text = "Κλείσιμο οδηγού" };
            close.AddToClassList("dialog-button");
            close.AddToClassList("student-guide-done-button");
            footer.Add(close);
            panel.Add(footer);
            Add(panel);

            // The callback is registered after every element exists. SelectChapter uses
            // SetValueWithoutNotify, so it does not trigger this callback again.
            chapterChoice.RegisterValueChangedCallback(evt =>
            {
                int selectedIndex = choices.IndexOf(evt.newValue);
                if (selectedIndex >= 0)
                {
                    SelectChapter(selectedIndex);
                }
            });

            // Chapter 0 is rendered first and then the dialog is hidden, so the first Show already
            // has content.
            SelectChapter(0);
            Hide();
        }

        public void Show()
        {
            style.display = DisplayStyle.Flex;
            IsOpen = true;
        }

        public void Hide()
        {
            style.display = DisplayStyle.None;
            IsOpen = false;
        }

        /// <summary>
        /// Any index outside [0, ChapterCount) throws before state changes. Clearing the scroll
        /// view discards the previous chapter's elements, and resetting the offset opens each
        /// chapter at its top.
        /// </summary>
        public void SelectChapter(int index)
        {
            if (index < 0 || index >= ChapterCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            SelectedChapterIndex = index;
            StudentGuideSection section = document.sections[index];
            chapterChoice.SetValueWithoutNotify(section.title);
            previousButton.SetEnabled(index > 0);
            nextButton.SetEnabled(index < ChapterCount - 1);
            scroll.Clear();
            var content = new VisualElement { name = section.id };
            content.AddToClassList("student-guide-section");
            content.Add(Text(section.title, "student-guide-section-title"));
            content.Add(Text(section.summary, "student-guide-section-subtitle"));
            foreach (StudentGuideBlock block in section.blocks)
            {
                content.Add(RenderBlock(block));
            }

            scroll.Add(content);
            scroll.scrollOffset = Vector2.zero;
        }

        /// <summary>
        /// The kind is appended to a class name so each block type can be styled. A null kind
        /// matches no case and is rendered by the default branch.
        /// </summary>
        private static VisualElement RenderBlock(StudentGuideBlock block)
        {
            var element = new VisualElement();
            element.AddToClassList("guide-block");
            element.AddToClassList("guide-block-" + block.kind);
            if (!string.IsNullOrEmpty(block.title))
            {
                element.Add(Text(block.title, "guide-block-title"));
            }

            switch (block.kind)
            {
                // Items are numbered from 1, so ["a", "b"] renders as "1. a" and "2. b".
                case "steps":
                    for (int item = 0; item < block.items.Length; item++)
                    {
                        element.Add(Text((item + 1) + ". " + block.items[item], "guide-body"));
                    }
                    break;
                // Cells are paired with column headers by position, so columns needs at least as
                // many entries as each row has cells. A cell starting with "=" becomes a header
                // label plus a copyable formula field. Other cells read "header: value", with the
                // first cell styled as the row key.
                case "table":
                    foreach (StudentGuideTableRow row in block.rows)
                    {
                        var record = new VisualElement();
                        record.AddToClassList("guide-record");
                        for (int cell = 0; cell < row.cells.Length; cell++)
                        {
                            if (row.cells[cell].StartsWith("="))
                            {
                                record.Add(Text(block.columns[cell], "guide-body"));
                                record.Add(Formula(row.cells[cell]));
                            }
                            else
                            {
                                record.Add(Text(block.columns[cell] + ": " + row.cells[cell], cell == 0 ? "guide-record-key" : "guide-body"));
                            }
                        }

                        element.Add(record);
                    }

                    break;
                case "formula":
                    element.Add(Formula(block.text));
                    break;
                // The URL is taken from block.text, shown as text, and opened with
                // Application.OpenURL only when the button is clicked.
                case "link":
                    element.Add(Text(block.text, "guide-body"));
                    var button = new Button(() => Application.OpenURL(block.text)) { text = "Άνοιγμα πηγής Microsoft" };
                    button.AddToClassList("dialog-button");
                    element.Add(button);
                    break;
                // Any other kind is rendered as plain body text.
                default:
                    element.Add(Text(block.text, "guide-body"));
                    break;
            }

            return element;
        }

        /// <summary>
        /// Rich text is turned off so tag-like characters in the guide show literally.
        /// </summary>
        private static Label Text(string value, string className)
        {
            var label = new Label(value);
            label.enableRichText = false;
            label.AddToClassList(className);
            return label;
        }

        /// <summary>
        /// A read-only multiline TextField lets the user select and copy the formula text but not
        /// edit it.
        /// </summary>
        private static TextField Formula(string value)
        {
            var field = new TextField
            {
                value = value,
                isReadOnly = true,
                multiline = true,
                tooltip = "Επίλεξε τον τύπο και αντέγραψέ τον στο Excel."
            };
            field.AddToClassList("guide-formula-input");
            return field;
        }

        private void OnCloseRequested() => CloseRequested?.Invoke();
    }

    /// <summary>
    /// Public fields on [Serializable] classes are what JsonUtility fills from matching JSON keys.
    /// Load checks only the top level: the schema version must be 1 and the sections array must be
    /// non-empty. The resource path matches the stylesheet's path, but Resources.Load selects by
    /// requested type.
    /// </summary>
    [Serializable]
    public sealed class StudentGuideDocument
    {
        public int schemaVersion;
        public string revision;
        public string title;
        public string introduction;
        public StudentGuideSection[] sections;

        public static StudentGuideDocument Load()
        {
            TextAsset resource = Resources.Load<TextAsset>("Documentation/StudentGuide");
            if (resource == null)
            {
                throw new InvalidOperationException("The Student Guide documentation resource is missing.");
            }

            StudentGuideDocument document = JsonUtility.FromJson<StudentGuideDocument>(resource.text);
            if (document == null || document.schemaVersion != 1 || document.sections == null || document.sections.Length == 0)
            {
                throw new InvalidOperationException("The Student Guide documentation resource is invalid.");
            }

            return document;
        }
    }

    /// <summary>
    /// The id names the rendered content element, the title feeds both the dropdown and the
    /// heading, and the summary becomes the subtitle.
    /// </summary>
    [Serializable]
    public sealed class StudentGuideSection
    {
        public string id;
        public string title;
        public string summary;
        public StudentGuideBlock[] blocks;
    }

    /// <summary>
    /// The kind decides which fields are read: items for steps, columns and rows for table, and
    /// text for formula, link and every other kind; the title is optional for all of them.
    /// </summary>
    [Serializable]
    public sealed class StudentGuideBlock
    {
        public string kind;
        public string title;
        public string text;
        public string[] items;
        public string[] columns;
        public StudentGuideTableRow[] rows;
    }

    /// <summary>
    /// The cells are read by position against the owning block's columns.
    /// </summary>
    [Serializable]
    public sealed class StudentGuideTableRow
    {
        public string[] cells;
    }
}
