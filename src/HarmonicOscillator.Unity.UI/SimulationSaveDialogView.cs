/*
 * Builds a modal UI Toolkit form that collects the folder, file naming, decimal separator,
 * precision and open-folder choice for saving a run, then turns them into a SimulationSaveRequest.
 * The constructor builds the element tree once and keeps the input controls in readonly fields.
 * Show and Hide only switch the display style and isOpen, so entered values survive between
 * openings. On Save the precision text is parsed first, then the options and request constructors
 * check the rest, and any ArgumentException message appears in the validation label. A valid
 * request raises SaveRequested without hiding the dialog, so the handler must call Hide.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using HarmonicOscillator.Core.Export;

using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Presenter-agnostic modal view that collects where and how the run's data is saved and
    /// builds the SimulationSaveRequest.
    /// </summary>
    public sealed class SimulationSaveDialogView : VisualElement
    {
        /// <summary>
        /// Supplies the default folder, whether Browse is enabled, and the folder picker used by
        /// OnBrowseClicked.
        /// </summary>
        private readonly ISimulationExportPlatform exportPlatform;
        /// <summary>
        /// Hides the folder row and the open-folder toggle, and is passed unchanged into each
        /// request.
        /// </summary>
        private readonly bool isBrowserDownload;
        private readonly TextField directoryField;
        private readonly TextField baseNameField;
        private readonly Toggle timestampToggle;
        private readonly TextField suffixField;
        /// <summary>
        /// Its choices are the enum's member names, and the chosen text is turned back into the
        /// enum with Enum.Parse at save time, so the list and the enum must match.
        /// </summary>
        private readonly DropdownField decimalSeparatorChoice;
        /// <summary>
        /// Held as text and only parsed to an int when Save is clicked.
        /// </summary>
        private readonly TextField precisionField;
        private readonly Toggle openFolderToggle;
        private readonly Label validationMessage;

        /// <summary>
        /// Changed only by Show and Hide, so it follows the display style those two set.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Raised with a validated request; the dialog stays open until a handler hides it.
        /// </summary>
        public event Action<SimulationSaveRequest> SaveRequested;

        /// <summary>
        /// Raised when the user closes the dialog without saving.
        /// </summary>
        public event Action CancelRequested;

        /// <summary>
        /// Indicates whether the dialog is currently visible.
        /// </summary>
        public bool IsOpen => isOpen;

        /// <summary>
        /// Builds the dialog hierarchy and starts hidden. A browser download needs no folder, so
        /// the folder rows are left out.
        /// </summary>
        public SimulationSaveDialogView(ISimulationExportPlatform exportPlatform, bool isBrowserDownload)
        {
            // The constructor reads DefaultDirectory and CanBrowseForDirectory below, so a null
            // platform is rejected before any element is built.
            this.exportPlatform = exportPlatform ?? throw new ArgumentNullException(nameof(exportPlatform));
            this.isBrowserDownload = isBrowserDownload;
            name = "save-dialog";
            AddToClassList("save-dialog-overlay");

            VisualElement dialog = new VisualElement();
            dialog.AddToClassList("save-dialog");

            VisualElement header = new VisualElement();
            header.AddToClassList("save-dialog-header");

            Label title = new Label("SAVE DATA");
            title.AddToClassList("save-dialog-title");

            // Routes to the same handler as Cancel, which only raises CancelRequested and leaves
            // hiding to the handler.
            Button closeButton = new Button(OnCancelRequested)
            {
                name = "save-close-button",
                text = "X",
            };

            closeButton.AddToClassList("dialog-close-button");
            header.Add(title);
            header.Add(closeButton);
            dialog.Add(header);

            Label subtitle = new Label(
                "Save the time series, the summary and the configuration of the current run.");

            subtitle.AddToClassList("save-dialog-subtitle");
            dialog.Add(subtitle);

            VisualElement fields = new VisualElement();
            fields.AddToClassList("save-dialog-fields");

            // AddTextField wraps the field in a row and makes that row its parent. The Browse
            // button is added to that row, and hiding the row hides the label, field and button
            // together.
            directoryField = AddTextField(fields, "Folder", "save-directory-field", exportPlatform.DefaultDirectory);

            Button browseButton = new Button(OnBrowseClicked)
            {
                name = "save-browse-button",
                text = "Browse...",
            };

            browseButton.AddToClassList("dialog-button");
            // With browsing unavailable the button is disabled, but the folder can still be typed.
            browseButton.SetEnabled(exportPlatform.CanBrowseForDirectory);
            directoryField.parent.Add(browseButton);

            baseNameField = AddTextField(fields, "File base name", "save-base-name-field", "harmonic-oscillator");
            timestampToggle = AddToggle(fields, "Add a timestamp to the file names", "save-timestamp-toggle", true);
            suffixField = AddTextField(fields, "Custom suffix (optional)", "save-suffix-field", string.Empty);

            // Index 0 preselects the first enum name.
            decimalSeparatorChoice = new DropdownField(
                "Decimal separator",
                new List<string>(Enum.GetNames(typeof(SimulationDecimalSeparator))),
                0)
            {
                name = "save-decimal-separator-choice",
            };

            decimalSeparatorChoice.AddToClassList("save-dialog-choice");
            fields.Add(decimalSeparatorChoice);

            precisionField = AddTextField(
                fields,
                "Decimal places",
                "save-precision-field",
                SimulationExportOptions.DefaultNumericPrecision.ToString(CultureInfo.InvariantCulture));
            openFolderToggle = AddToggle(fields, "Open the folder after saving", "save-open-folder-toggle", false);

            // These controls are only hidden: their values, including the default folder, are
            // still read into the request.
            if (isBrowserDownload)
            {
                directoryField.parent.style.display = DisplayStyle.None;
                openFolderToggle.style.display = DisplayStyle.None;
            }

            dialog.Add(fields);

            validationMessage = new Label
            {
                name = "save-validation-message",
            };

            validationMessage.AddToClassList("save-dialog-validation");
            dialog.Add(validationMessage);

            VisualElement footer = new VisualElement();
            footer.AddToClassList("save-dialog-footer");

            Button cancelButton = new Button(OnCancelRequested)
            {
                name = "save-cancel-button",
                text = "Cancel",
            };

            Button saveButton = new Button(OnSaveClicked)
            {
                name = "save-confirm-button",
                text = "Save",
            };

            cancelButton.AddToClassList("dialog-button");
            saveButton.AddToClassList("dialog-button");
            saveButton.AddToClassList("dialog-apply-button");
            footer.Add(cancelButton);
            footer.Add(saveButton);
            dialog.Add(footer);
            Add(dialog);

            // Starts hidden, with isOpen false, until the owner calls Show.
            Hide();
        }

        /// <summary>
        /// Shows the dialog with the values last entered.
        /// </summary>
        public void Show()
        {
            // Clears a message left over from an earlier refused save.
            ShowValidationError(string.Empty);
            style.display = DisplayStyle.Flex;
            isOpen = true;
        }

        public void Hide()
        {
            style.display = DisplayStyle.None;
            isOpen = false;
        }

        /// <summary>
        /// Displays why a save was refused below the form; an empty message hides the label.
        /// </summary>
        public void ShowValidationError(string message)
        {
            // Null becomes empty text, so the label is hidden rather than shown blank.
            validationMessage.text = message ?? string.Empty;
            validationMessage.style.display = string.IsNullOrEmpty(validationMessage.text)
                ? DisplayStyle.None
                : DisplayStyle.Flex;
        }

        private void OnBrowseClicked()
        {
            // The current field value is passed as the starting folder. The field changes only
            // when a folder is picked, so closing the picker keeps the typed path.
            if (exportPlatform.TrySelectDirectory(directoryField.value, out string selectedDirectory))
            {
                directoryField.value = selectedDirectory;
            }
        }

        private void OnSaveClicked()
        {
            // Parses with the invariant culture: "4" passes, while "4.0", "four" or an empty field
            // show the message below. The range check is left to SimulationExportOptions.
            if (!int.TryParse(
                precisionField.value,
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out int precision))
            {
                ShowValidationError("Decimal places must be a whole number.");
                return;
            }

            SimulationSaveRequest request;
            // Enum.Parse also throws an ArgumentException for an unknown name, so it is caught
            // with the constructor errors.
            try
            {
                // The options and the request hold the rules; their messages are shown as they
                // are, and the dialog stays open.
                request = new SimulationSaveRequest(
                    directoryField.value,
                    baseNameField.value,
                    timestampToggle.value,
                    suffixField.value,
                    new SimulationExportOptions(
                        (SimulationDecimalSeparator)Enum.Parse(
                            typeof(SimulationDecimalSeparator),
                            decimalSeparatorChoice.value),
                        precision),
                    openFolderToggle.value,
                    isBrowserDownload);
            }
            catch (ArgumentException exception)
            {
                // No event is raised here, and the user can correct the form and try again.
                ShowValidationError(exception.Message);
                return;
            }

            // Clears the last error, but the dialog stays open while the handler saves.
            ShowValidationError(string.Empty);
            SaveRequested?.Invoke(request);
        }

        private void OnCancelRequested()
        {
            // Hiding the dialog is left to the handler.
            CancelRequested?.Invoke();
        }

        /// <summary>
        /// Builds a row with a label and a text field, adds it to the parent and returns the field.
        /// The row is the field's parent, which the folder row's Browse button and hiding rely on.
        /// </summary>
        private static TextField AddTextField(
            VisualElement parent,
            string labelText,
            string fieldName,
            string initialValue)
        {
            VisualElement row = new VisualElement();
            row.AddToClassList("save-dialog-field-row");

            Label label = new Label(labelText);
            label.AddToClassList("save-dialog-field-label");

            TextField field = new TextField
            {
                name = fieldName,
                value = initialValue,
            };

            field.AddToClassList("save-dialog-text-field");

            row.Add(label);
            row.Add(field);
            parent.Add(row);

            return field;
        }

        /// <summary>
        /// Toggles are added straight to the parent without a row, so hiding one hides only that
        /// toggle.
        /// </summary>
        private static Toggle AddToggle(VisualElement parent, string labelText, string toggleName, bool initialValue)
        {
            Toggle toggle = new Toggle(labelText)
            {
                name = toggleName,
                value = initialValue,
            };

            toggle.AddToClassList("save-dialog-toggle");
            parent.Add(toggle);
            return toggle;
        }
    }
}
