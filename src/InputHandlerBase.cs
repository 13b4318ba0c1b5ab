using UnityEngine;

/// <summary>
/// Base script for implementing an input handler pipe, used by
/// the InputManager to provide players input transparently.
/// </summary>
public abstract class InputHandlerBase : MonoBehaviour
{
    /// <summary>
    /// Implement by child classes to check whether the player
    /// has made certain actions and act on them.
    /// </summary>
    /// <returns>Whether the input has been consumed by this handler or not.</returns>
    public abstract bool Handle(InputState inputState);
}
