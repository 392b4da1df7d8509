/*
 * Builds a hidden modal overlay with labelled text fields for mass, spring constant, initial
 * position and velocity, time step, total time and error threshold, plus a stop-on-error toggle,
 * and turns them into a SimulationSettings. Show fills the fields from existing settings as
 * invariant-culture G15 text, and Hide collapses the overlay; both clear the validation label.
 * Apply parses each field in order and builds the settings. It raises ApplyRequested only on
 * success; a parse failure or a range error from the SimulationSettings constructor is written to
 * the validation label instead. Cancel and the close button only raise CancelRequested, so hiding
 * the dialog is left to whoever listens.
 */
using System;
using System.Globalization;

using HarmonicOscillator.Core.Simulation;

using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    /// <summary>
    /// Presenter-agnostic modal view with parameters of an undamped harmonic oscillator,
    /// initial conditions and the simulation settings.
    /// </summary>
    public sealed class InitialConditionsDialogView : VisualElement
    {
        /// <summary>
        /// General format with up to 15 significant digits. With the invariant culture it always
        /// writes a dot, which is what TryParseField requires. Very large or tiny values come out
        /// in exponent form such as 1E-20, and NumberStyles.Float parses that form back.
        /// </summary>
        private const string NumberFormat = "G15";

        /// <summary>
        /// Each field is created once by AddNumericField in the constructor, written by Populate
        /// and read back by TryCreateSettings. The raw text stays in the field until Populate
        /// overwrites it, so invalid input remains visible after a failed Apply.
        /// </summary>
        private readonly TextField massField;
        private readonly TextField springConstantField;
        private readonly TextField initialPositionField;
        private readonly TextField initialVelocityField;
        private readonly TextField timeStepField;
        private readonly TextField totalTimeField;
        private readonly TextField errorThresholdField;
        private readonly Toggle stopOnErrorToggle;
        /// <summary>
        /// Collapsed whenever its text is empty; ShowValidationError sets both the text and the
        /// visibility.
        /// </summary>
        private readonly Label validationMessage;

        /// <summary>
        /// Set only by Show and Hide, so it tracks those calls rather than any style change made
        /// from outside.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Raised after a validated configuration has been applied.
        /// </summary>
        public event Action<SimulationSettings> ApplyRequested;

        /// <summary>
        /// Raised when the user closes the dialog without applying changes.
        /// </summary>
        public event Action CancelRequested;

        /// <summary>
        /// Indicates whether the dialog is currently visible.
        /// </summary>
        public bool IsOpen => isOpen;

        /// <summary>
        /// Builds the dialog hierarchy and starts hidden.
        /// </summary>
        public InitialConditionsDialogView()
        {
            // The root carries the overlay class and the dialog panel is nested inside it as a
            // child.
            name = "initial-conditions-dialog";
            AddToClassList("initial-conditions-overlay");

            VisualElement dialog = new VisualElement();
            dialog.AddToClassList("initial-conditions-dialog");

            VisualElement header = new VisualElement();
            header.AddToClassList("initial-conditions-header");

            Label title = new Label("INITIAL CONDITIONS");
            title.AddToClassList("initial-conditions-title");

            // The X button and the Cancel button both use OnCancelRequested, so either one only
            // raises CancelRequested.
            Button closeButton = new Button(OnCancelRequested)
            {
                name = "initial-conditions-close-button",
                text = "X",
            };

            closeButton.AddToClassList("dialog-close-button");

            header.Add(title);
            header.Add(closeButton);

            dialog.Add(header);

            Label subtitle = new Label(
                "Define the undamped oscillator, its initial state and the numerical simulation settings.");

            subtitle.AddToClassList("initial-conditions-subtitle");
            dialog.Add(subtitle);

            VisualElement groups = new VisualElement();
            groups.AddToClassList("initial-conditions-groups");

            // Fields are appended in creation order, which sets their on-screen order within each
            // group; the order of the groups.Add calls below sets the group order.
            VisualElement systemGroup = CreateGroup("SYSTEM PARAMETERS");
            massField = AddNumericField(systemGroup, "Mass, m (kg)", "initial-mass-field");
            springConstantField = AddNumericField(
                systemGroup,
                "Spring constant, k (N/m)",
                "initial-spring-constant-field");

            VisualElement initialStateGroup = CreateGroup("INITIAL STATE");
            initialPositionField = AddNumericField(
                initialStateGroup,
                "Initial position, x0 (m)",
                "initial-position-field");

            initialVelocityField = AddNumericField(
                initialStateGroup,
                "Initial velocity, v0 (m/s)",
                "initial-velocity-field");

            VisualElement simulationGroup = CreateGroup("SIMULATION SETTINGS");
            timeStepField = AddNumericField(simulationGroup, "Time step, dt (s)", "initial-time-step-field");
            totalTimeField = AddNumericField(
                simulationGroup,
                "Total simulation time, T (s)",
                "initial-total-time-field");

            errorThresholdField = AddNumericField(
                simulationGroup,
                "Position-error threshold (m)",
                "initial-error-threshold-field");

            // The toggle's boolean value is read directly in TryCreateSettings and needs no
            // parsing or message.
            stopOnErrorToggle = new Toggle("Stop a numerical method when its error exceeds the threshold")
            {
                name = "initial-stop-on-error-toggle",
            };

            stopOnErrorToggle.AddToClassList("initial-conditions-toggle");
            simulationGroup.Add(stopOnErrorToggle);

            groups.Add(systemGroup);
            groups.Add(initialStateGroup);
            groups.Add(simulationGroup);

            dialog.Add(groups);

            validationMessage = new Label
            {
                name = "initial-conditions-validation-message",
            };

            validationMessage.AddToClassList("initial-conditions-validation");
            dialog.Add(validationMessage);

            VisualElement footer = new VisualElement();
            footer.AddToClassList("initial-conditions-footer");

            Button restoreDefaultsButton = new Button(OnRestoreDefaultsClicked)
            {
                name = "initial-conditions-restore-defaults-button",
                text = "Restore Defaults",
            };

            Button cancelButton = new Button(OnCancelRequested)
            {
                name = "initial-conditions-cancel-button",
                text = "Cancel",
            };

            Button applyButton = new Button(OnApplyClicked)
            {
                name = "initial-conditions-apply-button",
                text = "Apply",
            };

            restoreDefaultsButton.AddToClassList("dialog-button");
            restoreDefaultsButton.AddToClassList("restore-defaults-button");

            cancelButton.AddToClassList("dialog-button");
            applyButton.AddToClassList("dialog-button");
            applyButton.AddToClassList("dialog-apply-button");

            footer.Add(restoreDefaultsButton);
            footer.Add(cancelButton);
            footer.Add(applyButton);

            dialog.Add(footer);
            Add(dialog);

            // Starting hidden leaves IsOpen false and the validation label collapsed until Show is
            // called.
            Hide();
        }

        /// <summary>
        /// Shows the dialog and fills every editable field with the supplied settings.
        /// </summary>
        public void Show(SimulationSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Fields are filled first, and any message left from an earlier failed Apply is
            // cleared before the overlay becomes visible.
            Populate(settings);
            ClearValidationMessage();

            style.display = DisplayStyle.Flex;
            isOpen = true;
        }

        /// <summary>
        /// Hides the dialog.
        /// </summary>
        public void Hide()
        {
            style.display = DisplayStyle.None;
            isOpen = false;
            ClearValidationMessage();
        }

        /// <summary>
        /// Parses and validates the current fields.
        /// </summary>
        public bool TryCreateSettings(out SimulationSettings settings)
        {
            // settings stays null on every failure path. The previous message is cleared so that
            // only this attempt's error is shown.
            settings = null;
            ClearValidationMessage();

            // The || chain stops at the first field that fails to parse, so only its message is
            // shown and later fields are not read. For example, mass "abc" gives "Mass must be a
            // number..." even if the time step is also bad.
            if (!TryParseField(massField, "Mass", out double mass)
                || !TryParseField(springConstantField, "Spring constant", out double springConstant)
                || !TryParseField(initialPositionField, "Initial position", out double initialPosition)
                || !TryParseField(initialVelocityField, "Initial velocity", out double initialVelocity)
                || !TryParseField(timeStepField, "Time step", out double timeStep)
                || !TryParseField(totalTimeField, "Total simulation time", out double totalTime)
                || !TryParseField(errorThresholdField, "Error threshold", out double errorThreshold))
            {
                return false;
            }

            try
            {
                // Only ArgumentOutOfRangeException from the constructor is caught here; any other
                // exception propagates to the caller of TryCreateSettings or OnApplyClicked.
                settings = new SimulationSettings(
                    mass,
                    springConstant,
                    initialPosition,
                    initialVelocity,
                    timeStep,
                    totalTime,
                    errorThreshold,
                    stopOnErrorToggle.value);

                return true;
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // The exception's ParamName is mapped to the form's wording, so a ParamName of
                // "timeStep" yields "Time step: " followed by the exception message.
                ShowValidationError($"{GetFriendlyParameterName(exception.ParamName)}: {exception.Message}");
                return false;
            }
        }

        /// <summary>
        /// Displays a domain validation error below the form.
        /// </summary>
        public void ShowValidationError(string message)
        {
            // A null message is treated as empty, and empty text collapses the label so that it
            // takes no space.
            validationMessage.text = message ?? string.Empty;
            validationMessage.style.display = string.IsNullOrEmpty(validationMessage.text)
                ? DisplayStyle.None
                : DisplayStyle.Flex;
        }

        private void OnRestoreDefaultsClicked()
        {
            // Defaults replace only the field text and no event is raised, so the settings change
            // only if the user then clicks Apply.
            Populate(SimulationSettingsDefaults.Create());
            ClearValidationMessage();
        }

        private void OnApplyClicked()
        {
            // On failure, TryCreateSettings has already shown the message and the dialog stays
            // open. On success the dialog also stays open, because hiding is left to
            // ApplyRequested subscribers.
            if (!TryCreateSettings(out SimulationSettings settings))
            {
                return;
            }

            ApplyRequested?.Invoke(settings);
        }

        private void OnCancelRequested()
        {
            // Neither hides the dialog nor resets the fields; the listener decides what happens
            // next.
            CancelRequested?.Invoke();
        }

        private void Populate(SimulationSettings settings)
        {
            // Every editable field is overwritten, including the toggle, so any unapplied edits
            // are lost.
            massField.value = Format(settings.Mass);
            springConstantField.value = Format(settings.SpringConstant);
            initialPositionField.value = Format(settings.InitialPosition);
            initialVelocityField.value = Format(settings.InitialVelocity);
            timeStepField.value = Format(settings.TimeStep);
            totalTimeField.value = Format(settings.TotalTime);
            errorThresholdField.value = Format(settings.ErrorThreshold);
            stopOnErrorToggle.value = settings.StopWhenErrorExceedsThreshold;
        }

        private bool TryParseField(TextField field, string displayName, out double value)
        {
            // NumberStyles.Float accepts surrounding whitespace, a leading sign, a decimal point
            // and an exponent such as 2.5e-3, but not thousands separators. With the invariant
            // culture, "1.5" gives 1.5 while "1,5" fails.
            if (double.TryParse(
                field.value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out value))
            {
                return true;
            }

            // Because the caller stops at the first failure, this message is the only parse error
            // shown.
            ShowValidationError($"{displayName} must be a number. Use a dot as the decimal separator.");
            return false;
        }

        private void ClearValidationMessage()
        {
            ShowValidationError(string.Empty);
        }

        private static string Format(double value)
        {
            // For example, 0.01 becomes "0.01" and 1/3 becomes "0.333333333333333", cut to 15
            // significant digits.
            return value.ToString(NumberFormat, CultureInfo.InvariantCulture);
        }

        private static VisualElement CreateGroup(string titleText)
        {
            VisualElement group = new VisualElement();
            group.AddToClassList("initial-conditions-group");

            // The title is the group's first child, so fields added later appear below it.
            Label title = new Label(titleText);
            title.AddToClassList("initial-conditions-group-title");

            group.Add(title);
            return group;
        }

        private static TextField AddNumericField(
            VisualElement parent,
            string labelText,
            string fieldName)
        {
            // Each field sits in its own row beside its label; the returned TextField is the only
            // handle the caller keeps.
            VisualElement row = new VisualElement();
            row.AddToClassList("initial-conditions-field-row");

            Label label = new Label(labelText);
            label.AddToClassList("initial-conditions-field-label");

            TextField field = new TextField
            {
                name = fieldName,
            };

            field.AddToClassList("initial-conditions-number-field");

            row.Add(label);
            row.Add(field);
            parent.Add(row);

            return field;
        }

        private static string GetFriendlyParameterName(string parameterName)
        {
            // Keys are matched against the exception's ParamName exactly and case-sensitively. A
            // null or any other name gives "Invalid value".
            switch (parameterName)
            {
                case "mass":
                    return "Mass";

                case "springConstant":
                    return "Spring constant";

                case "initialPosition":
                    return "Initial position";

                case "initialVelocity":
                    return "Initial velocity";

                case "timeStep":
                    return "Time step";

                case "totalTime":
                    return "Total simulation time";

                case "errorThreshold":
                    return "Error threshold";

                default:
                    return "Invalid value";
            }
        }
    }
}
