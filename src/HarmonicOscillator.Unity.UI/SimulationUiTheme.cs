/*
 * Lists the two UI themes, dark and light; the spring-mass track view starts in Dark.
 */
namespace HarmonicOscillator.Unity.UI
{
    public enum SimulationUiTheme
    {
        Dark,
        Light,
    }
}
