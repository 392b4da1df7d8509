/*
 * Runs a modal dialog that edits per-method visibility as a table. It shows one row per method in
 * `SimulationMethodPresentation.MethodsInDisplayOrder`, each with an Oscillation toggle and an
 * Analysis toggle. The constructor fills three dictionaries keyed by method, and every later
 * method indexes them. `Show` copies a `SimulationDisplaySettings` into the toggles without firing
 * change events. Apply reads the toggles back and builds a new settings object whose constructor
 * validates it; on failure the exception message appears inline, otherwise `ApplyRequested` fires.
 * Cancel and X only raise `CancelRequested`, so the owner decides when to call `Hide`.
 * `ApplyTheme` recolours the method labels.
 */
using System;
using System.Collections.Generic;
using HarmonicOscillator.Core.Simulation;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class AnalysisSettingsDialogView : VisualElement
    {
        /// <summary>
        /// Filled once by `CreateMethodRow` during construction. `Show`, `OnRestoreDefaults` and
        /// `OnApplyRequested` index it directly, so every method in `MethodsInDisplayOrder` must
        /// have an entry or those calls throw `KeyNotFoundException`.
        /// </summary>
        private readonly Dictionary<SimulationMethod, Toggle> oscillationToggles;
        private readonly Dictionary<SimulationMethod, Toggle> analysisToggles;
        /// <summary>
        /// Holds the method-name labels so `ApplyTheme` can recolour them in place without
        /// rebuilding rows.
        /// </summary>
        private readonly Dictionary<SimulationMethod, Label> methodLabels;
        /// <summary>
        /// Hidden unless `OnApplyRequested` catches an `ArgumentException`. It is cleared again by
        /// `Show`, by Restore Defaults and by a successful Apply.
        /// </summary>
        private readonly Label validationMessage;
        private bool isOpen;

        /// <summary>
        /// Receives a newly built settings object made from the current toggle states. It is raised
        /// only after that object's constructor has accepted the combination.
        /// </summary>
        public event Action<SimulationDisplaySettings> ApplyRequested;
        public event Action CancelRequested;

        public bool IsOpen => isOpen;

        /// <summary>
        /// Starts as Dark. Only `ApplyTheme` changes it, after calling `ValidateTheme`.
        /// </summary>
        public SimulationUiTheme Theme { get; private set; }

        public AnalysisSettingsDialogView()
        {
            Theme = SimulationUiTheme.Dark;
            name = "analysis-settings-dialog";
            AddToClassList("analysis-settings-overlay");
            oscillationToggles = new Dictionary<SimulationMethod, Toggle>();
            analysisToggles = new Dictionary<SimulationMethod, Toggle>();
            methodLabels = new Dictionary<SimulationMethod, Label>();

            var panel = new VisualElement
            {
                name = "analysis-settings-panel",
            };
            panel.AddToClassList("analysis-settings-panel");

            var header = new VisualElement();
            header.AddToClassList("analysis-settings-header");
            var heading = new VisualElement();
            heading.AddToClassList("analysis-settings-heading");
            var eyebrow = new Label("DISPLAY FILTERS");
            eyebrow.AddToClassList("analysis-settings-eyebrow");
            var title = new Label("Analysis Settings")
            {
                name = "analysis-settings-title",
            };
            title.AddToClassList("analysis-settings-title");
            heading.Add(eyebrow);
            heading.Add(title);

            var closeButton = new Button(OnCancelRequested)
            {
                name = "analysis-settings-close-button",
                text = "X",
                tooltip = "Close without applying changes",
            };
            closeButton.AddToClassList("dialog-close-button");
            header.Add(heading);
            header.Add(closeButton);
            panel.Add(header);

            var introduction = new Label(
                "Choose which methods are visible in the oscillator comparison and which curves " +
                "and rows are visible in Analysis View. All five results remain calculated and " +
                "available for export.")
            {
                name = "analysis-settings-introduction",
            };
            introduction.AddToClassList("analysis-settings-introduction");
            panel.Add(introduction);

            var table = new VisualElement
            {
                name = "analysis-settings-method-table",
            };
            table.AddToClassList("analysis-settings-method-table");
            table.Add(CreateHeaderRow());

            // Each iteration adds a row and registers that method's label and toggles in the
            // dictionaries. This loop must finish before any method that reads those dictionaries
            // can run.
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                table.Add(CreateMethodRow(method));
            }

            panel.Add(table);
            var note = new Label(
                "Oscillation controls the method cards and spring-mass tracks. " +
                "Analysis controls both error plots, phase space and the summary table.");
            note.AddToClassList("analysis-settings-note");
            panel.Add(note);

            validationMessage = new Label
            {
                name = "analysis-settings-validation-message",
            };
            validationMessage.AddToClassList("dialog-validation-message");
            // Hidden from the start, so no empty error line takes up space before the first failed
            // Apply.
            validationMessage.style.display = DisplayStyle.None;
            panel.Add(validationMessage);

            var footer = new VisualElement();
            footer.AddToClassList("analysis-settings-footer");
            var restoreButton = new Button(OnRestoreDefaults)
            {
                name = "analysis-settings-restore-button",
                text = "Restore Defaults",
            };
            restoreButton.AddToClassList("dialog-button");
            restoreButton.AddToClassList("analysis-settings-restore-button");
            var footerSpacer = new VisualElement();
            footerSpacer.AddToClassList("analysis-settings-footer-spacer");
            var cancelButton = new Button(OnCancelRequested)
            {
                name = "analysis-settings-cancel-button",
                text = "Cancel",
            };
            cancelButton.AddToClassList("dialog-button");
            var applyButton = new Button(OnApplyRequested)
            {
                name = "analysis-settings-apply-button",
                text = "Apply",
            };
            applyButton.AddToClassList("dialog-button");
            applyButton.AddToClassList("analysis-settings-apply-button");
            footer.Add(restoreButton);
            footer.Add(footerSpacer);
            footer.Add(cancelButton);
            footer.Add(applyButton);
            panel.Add(footer);

            Add(panel);
            // Runs last so the dialog starts invisible and `IsOpen` is false until `Show` is
            // called with the settings to edit.
            Hide();
        }

        public void ApplyTheme(SimulationUiTheme theme)
        {
            // Validation runs before anything is assigned. If `ValidateTheme` throws, both `Theme`
            // and the label colours keep their previous values.
            SimulationUiThemePalette.ValidateTheme(theme);
            Theme = theme;
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                methodLabels[method].style.color = SimulationMethodPresentation.GetAccentColor(method, theme);
            }
        }

        /// <summary>
        /// A null argument throws before any toggle or display state changes.
        /// `SetValueWithoutNotify` loads the toggles without raising change events. The dialog
        /// edits only its toggles; the passed object is read and never modified.
        /// </summary>
        public void Show(SimulationDisplaySettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                oscillationToggles[method].SetValueWithoutNotify(settings.IsVisibleInOscillation(method));
                analysisToggles[method].SetValueWithoutNotify(settings.IsVisibleInAnalysis(method));
            }

            // Removes an error left over from an earlier failed Apply, so the dialog reopens
            // clean.
            ClearValidationError();
            style.display = DisplayStyle.Flex;
            isOpen = true;
        }

        public void Hide()
        {
            style.display = DisplayStyle.None;
            isOpen = false;
        }

        private VisualElement CreateHeaderRow()
        {
            var row = new VisualElement();
            row.AddToClassList("analysis-settings-row");
            row.AddToClassList("analysis-settings-header-row");
            row.Add(CreateCellLabel("Method", "analysis-settings-method-cell"));
            row.Add(CreateCellLabel("Oscillation", "analysis-settings-toggle-cell"));
            row.Add(CreateCellLabel("Analysis", "analysis-settings-toggle-cell"));
            return row;
        }

        /// <summary>
        /// `GetMethodKey` builds the element names; for `VelocityVerlet` they are
        /// `analysis-settings-velocity-verlet-row` and
        /// `analysis-settings-velocity-verlet-oscillation-toggle`. `Dictionary.Add` throws on a
        /// duplicate key, so a method listed twice in the display order makes the constructor
        /// throw.
        /// </summary>
        private VisualElement CreateMethodRow(SimulationMethod method)
        {
            var methodKey = GetMethodKey(method);
            var row = new VisualElement
            {
                name = "analysis-settings-" + methodKey + "-row",
            };
            row.AddToClassList("analysis-settings-row");

            var methodLabel = CreateCellLabel(SimulationMethodPresentation.GetDisplayName(method), "analysis-settings-method-cell");
            // Uses the accent-colour overload without a theme argument. `ApplyTheme` recolours
            // these labels later with an explicit theme.
            methodLabel.style.color = SimulationMethodPresentation.GetAccentColor(method);
            methodLabels.Add(method, methodLabel);
            var oscillationToggle = CreateToggle("analysis-settings-" + methodKey + "-oscillation-toggle");
            var analysisToggle = CreateToggle("analysis-settings-" + methodKey + "-analysis-toggle");
            oscillationToggles.Add(method, oscillationToggle);
            analysisToggles.Add(method, analysisToggle);

            row.Add(methodLabel);
            row.Add(WrapToggle(oscillationToggle));
            row.Add(WrapToggle(analysisToggle));
            return row;
        }

        private static Label CreateCellLabel(string text, string additionalClass)
        {
            var label = new Label(text);
            label.AddToClassList("analysis-settings-cell");
            label.AddToClassList(additionalClass);
            return label;
        }

        private static Toggle CreateToggle(string name)
        {
            var toggle = new Toggle
            {
                name = name,
            };
            toggle.AddToClassList("analysis-settings-toggle");
            return toggle;
        }

        private static VisualElement WrapToggle(Toggle toggle)
        {
            var cell = new VisualElement();
            cell.AddToClassList("analysis-settings-cell");
            cell.AddToClassList("analysis-settings-toggle-cell");
            cell.Add(toggle);
            return cell;
        }

        /// <summary>
        /// Unlike `Show`, this assigns `value`, so change events fire. It only resets the toggles:
        /// nothing is applied until the user presses Apply, and Cancel still leaves the owner's
        /// settings untouched.
        /// </summary>
        private void OnRestoreDefaults()
        {
            var defaults = SimulationDisplaySettings.CreateDefault();
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                oscillationToggles[method].value = defaults.IsVisibleInOscillation(method);
                analysisToggles[method].value = defaults.IsVisibleInAnalysis(method);
            }

            ClearValidationError();
        }

        /// <summary>
        /// Reads the toggles back into two lists and builds the settings object. Whatever
        /// combination that constructor rejects with an `ArgumentException`, including the derived
        /// `ArgumentNullException` and `ArgumentOutOfRangeException`, is shown inline and the
        /// dialog stays open. Any other exception type propagates to the caller.
        /// </summary>
        private void OnApplyRequested()
        {
            // Filled inside the display-order loop, so each list keeps methods in the same order
            // as the table rows.
            var visibleInOscillation = new List<SimulationMethod>();
            var visibleInAnalysis = new List<SimulationMethod>();
            foreach (SimulationMethod method in SimulationMethodPresentation.MethodsInDisplayOrder)
            {
                if (oscillationToggles[method].value)
                {
                    visibleInOscillation.Add(method);
                }

                if (analysisToggles[method].value)
                {
                    visibleInAnalysis.Add(method);
                }
            }

            SimulationDisplaySettings settings;
            try
            {
                settings = new SimulationDisplaySettings(visibleInOscillation, visibleInAnalysis);
            }
            catch (ArgumentException exception)
            {
                ShowValidationError(exception.Message);
                return;
            }

            // The error is cleared before the event is raised. The dialog stays open afterwards
            // until the subscriber calls `Hide`.
            ClearValidationError();
            ApplyRequested?.Invoke(settings);
        }

        /// <summary>
        /// Does not reset the toggles. Unapplied edits are overwritten on the next `Show`, which
        /// reloads the toggles from the settings passed to it.
        /// </summary>
        private void OnCancelRequested()
        {
            CancelRequested?.Invoke();
        }

        private void ShowValidationError(string message)
        {
            validationMessage.text = message;
            validationMessage.style.display = DisplayStyle.Flex;
        }

        private void ClearValidationError()
        {
            validationMessage.text = string.Empty;
            validationMessage.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Turns each enum value into a fixed kebab-case fragment used in element names. Any value
        /// without a case throws `ArgumentOutOfRangeException`, so a new method added to the
        /// display order also needs a case here or the constructor fails.
        /// </summary>
        private static string GetMethodKey(SimulationMethod method)
        {
            switch (method)
            {
                case SimulationMethod.Exact:
                    return "exact";
                case SimulationMethod.ExplicitEuler:
                    return "explicit-euler";
                case SimulationMethod.SymplecticEuler:
                    return "symplectic-euler";
                case SimulationMethod.VelocityVerlet:
                    return "velocity-verlet";
                case SimulationMethod.RungeKutta4:
                    return "runge-kutta4";
                default:
                    throw new ArgumentOutOfRangeException(nameof(method));
            }
        }
    }
}
