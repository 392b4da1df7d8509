/*
 * Drives the whole Laboratory scene by element name to test its dialogs. Applying initial
 * conditions must rebuild the run, while refused input must keep the dialog open and the old
 * controller in place. Analysis settings must refuse an empty method choice and hide what is
 * unticked. The About dialog and the student guide must open, move between chapters and close.
 */
using HarmonicOscillator.Core.Simulation;
using HarmonicOscillator.Unity.UI;
using UnityEngine.UIElements;
using Xunit;

namespace HarmonicOscillator.Tests
{
    public class DialogTests
    {
        [Fact]
        public void InitialConditions_ApplyRebuildsTheRun()
        {
            var laboratory = new Laboratory();
            // The run is played for half a second first, so applying must visibly reset it.
            laboratory.Click("play-button");
            laboratory.RunFrames(5, 0.1f);

            laboratory.Click("initial-conditions-button");
            // The dialog opens pre-filled with the current time step.
            Assert.Equal("0.1", laboratory.Q<TextField>("initial-time-step-field").value);
            laboratory.Set("initial-time-step-field", "0.05");
            laboratory.Set("initial-position-field", "2");
            laboratory.Click("initial-conditions-apply-button");

            Assert.False(laboratory.Q<InitialConditionsDialogView>().IsOpen);
            Assert.Equal(0.05, laboratory.Simulation.Controller.Settings.TimeStep);
            // The old run had 600 steps at 0.1 s, which is 60 s; at 0.05 s that becomes 1200
            // steps, and the run is back at step 0.
            Assert.Equal("Ready | t = 0.00 s | step 0 / 1200", laboratory.Status);
            // The track's visible half range follows the new initial position of 2.
            Assert.Equal(2.0, laboratory.Q<SpringMassTrackView>().DisplayHalfRange);
        }

        [Fact]
        public void InitialConditions_ARefusedValueKeepsTheDialogAndTheOldRun()
        {
            var laboratory = new Laboratory();
            SimulationController before = laboratory.Simulation.Controller;
            laboratory.Click("initial-conditions-button");

            laboratory.Set("initial-mass-field", "abc");
            laboratory.Click("initial-conditions-apply-button");
            // Non-numeric text is named by field and points to the dot decimal separator.
            Assert.Equal("Mass must be a number. Use a dot as the decimal separator.", laboratory.Q<Label>("initial-conditions-validation-message").text);

            laboratory.Set("initial-mass-field", "1");
            // Infinity gets a different message from the mass case, one prefixed with the field's
            // label.
            laboratory.Set("initial-time-step-field", "Infinity");
            laboratory.Click("initial-conditions-apply-button");
            Assert.StartsWith("Time step: ", laboratory.Q<Label>("initial-conditions-validation-message").text);

            // After either refusal the dialog stays open and no new controller is built.
            Assert.True(laboratory.Q<InitialConditionsDialogView>().IsOpen);
            Assert.Same(before, laboratory.Simulation.Controller);

            // Cancel closes the dialog without rebuilding.
            laboratory.Click("initial-conditions-cancel-button");
            Assert.False(laboratory.Q<InitialConditionsDialogView>().IsOpen);
            Assert.Same(before, laboratory.Simulation.Controller);
        }

        [Fact]
        public void AnalysisSettings_RefuseAnEmptyChoiceAndHideWhatIsUnticked()
        {
            var laboratory = new Laboratory();
            laboratory.Click("analysis-settings-button");
            // The toggle names are built from each method's key; every analysis toggle is unticked
            // here.
            foreach (string key in new[] { "exact", "explicit-euler", "symplectic-euler", "velocity-verlet", "runge-kutta4" })
            {
                laboratory.Set("analysis-settings-" + key + "-analysis-toggle", false);
            }

            laboratory.Click("analysis-settings-apply-button");
            // The text is the exception message with its parameter suffix, shown unchanged in the
            // dialog.
            Assert.Equal(
                "Select at least one method for the analysis display. (Parameter 'analysisMethods')",
                laboratory.Q<Label>("analysis-settings-validation-message").text);
            Assert.True(laboratory.Q<AnalysisSettingsDialogView>().IsOpen);

            // Each method has separate analysis and oscillation toggles; only RK4 is re-enabled
            // for analysis, and Euler's oscillation toggle is turned off.
            laboratory.Set("analysis-settings-runge-kutta4-analysis-toggle", true);
            laboratory.Set("analysis-settings-explicit-euler-oscillation-toggle", false);
            laboratory.Click("analysis-settings-apply-button");

            Assert.False(laboratory.Q<AnalysisSettingsDialogView>().IsOpen);
            // The Euler oscillation card is hidden while Exact's stays shown. The summary table
            // lists only the one analysis method, and the error plot drops Exact.
            Assert.False(Laboratory.IsShown(laboratory.Q<VisualElement>("oscillation-card-ExplicitEuler")));
            Assert.True(Laboratory.IsShown(laboratory.Q<VisualElement>("oscillation-card-Exact")));
            Assert.Equal(1, laboratory.Q<SimulationSummaryTableView>().VisibleRowCount);
            Assert.False(laboratory.Q<SimulationComparisonPlotView>("position-error-plot").IsMethodVisible(SimulationMethod.Exact));
        }

        [Fact]
        public void About_OpensAndCloses()
        {
            var laboratory = new Laboratory();
            var about = laboratory.Q<AboutDialogView>();

            laboratory.Click("about-button");
            Assert.True(about.IsOpen);
            // IsShown walks every ancestor, so the version label counts as visible only if the
            // whole dialog is displayed.
            Assert.True(Laboratory.IsShown(laboratory.Q<Label>("about-version")));

            laboratory.Click("about-done-button");
            Assert.False(about.IsOpen);
        }

        [Fact]
        public void StudentGuide_OpensTurnsChaptersAndCloses()
        {
            var laboratory = new Laboratory();
            var guide = laboratory.Q<StudentGuideDialogView>();

            laboratory.Click("student-guide-button");
            Assert.True(guide.IsOpen);
            Assert.True(guide.ChapterCount >= 2);
            // On the first chapter the previous button is disabled.
            Assert.False(laboratory.Q<Button>("student-guide-previous-button").enabledSelf);

            laboratory.Click("student-guide-next-button");
            Assert.Equal(1, guide.SelectedChapterIndex);
            // The chapter dropdown follows the next button's selection.
            Assert.Equal(1, laboratory.Q<DropdownField>("student-guide-chapter-choice").index);

            laboratory.Click("student-guide-previous-button");
            Assert.Equal(0, guide.SelectedChapterIndex);

            var choice = laboratory.Q<DropdownField>("student-guide-chapter-choice");
            // Picking a chapter in the dropdown selects it; on the last chapter the next button is
            // disabled.
            choice.value = choice.choices[guide.ChapterCount - 1];
            Assert.Equal(guide.ChapterCount - 1, guide.SelectedChapterIndex);
            Assert.False(laboratory.Q<Button>("student-guide-next-button").enabledSelf);

            laboratory.Click("student-guide-close-button");
            Assert.False(guide.IsOpen);
        }
    }
}
