namespace App.Models
{
    /// <summary>
    /// Values are implicit from 0. None is the default, ResetProgress is 13 and EndTutorial 14.
    /// </summary>
    public enum BottomMenuButton
    {
        None,
        Back,
        Start,
        Load,
        NewGame,
        Continue,
        BuyPack,
        BuyPackNA,
        Restart,
        ReplayTutorial,
        Options,
        SelectOtherDest,
        RestorePurchases,
        ResetProgress,
        EndTutorial
    }
}
