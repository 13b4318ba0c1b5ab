using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Message logger stub for debugging; all operations are without effect.
/// </summary>
public sealed class DebugLogger {

    /// <summary>
    /// Nothing is allocated or stored, whatever startCapacity is passed.
    /// </summary>
    public DebugLogger(int startCapacity = 128) {

    }

    public void Clear() {

    }

    public void AddMessage(string message) {

    }

    public void Write(string filePath, bool forceCounter = false) {

    }


}
