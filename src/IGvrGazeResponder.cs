/// <summary>
/// The callbacks take no arguments and return nothing, so responders get no pointer or hit data.
/// </summary>
public interface IGvrGazeResponder
{
    /// <summary>
    /// For issuing game object OnGazeEnter events.
    /// </summary>
    void OnGazeEnter();


    /// <summary>
    /// For issuing game object OnGazeExit events.
    /// </summary>
    void OnGazeExit();

    /// <summary>
    /// For issuing game object OnGazeTrigger events.
    /// </summary>
    void OnGazeTrigger();
}
