/*
 * Top-level scenario states, with None as the default value 0.
 */
namespace App.Data
{
    public enum ScenarioState
    {
        None,
        Loading,
        MainMenu,
        DestinySelectionMenu,
        MetaStrategy,
        Racing,
        TutorialCutScene
    }
}
