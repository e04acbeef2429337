namespace Gvr.Internal {
  using UnityEngine;

  /// <summary>
  /// Internal controller input interface.
  /// </summary>
  interface IControllerProvider {
    /// <summary>
    /// Moves the controller provider into its paused state.
    /// </summary>
    void OnPause();

    /// <summary>
    /// Moves the controller provider into its resume state.
    /// </summary>
    void OnResume();

    /// <summary>
    /// Retrieves the last known controller state.
    /// </summary>
    /// <param name="outState">Where to write the state.</param>
    void ReadState(ControllerState outState);
  }
}  // namespace Gvr.Internal
