/*
 * Holds client commands in a static first-in, first-out queue. Execute first processes the network
 * connection, then hands queued commands to CommandProcessor in order, and finally calls Cleanup.
 */
using System.Collections.Generic;

using UnityEngine;

public static class ClientQueue {

  private static Queue<BaseClientCmd> commands = new Queue<BaseClientCmd>(1);

  private static bool paused = false;

  public static void Initialize() {
    commands.Clear();
  }

  public static void PushToClient(BaseClientCmd command) {
    commands.Enqueue(command);
  }

  public static void Execute() {
    NetworkConnection.Process();
    // paused is checked before each dequeue, so a Pause during a command leaves the remaining
    // commands queued for a later Execute after Resume.
    while(!paused && commands.Count > 0) {
      CommandProcessor.Process(commands.Dequeue());
    }
    CommandProcessor.Cleanup();
  }

  public static void Pause() {
    paused = true;
  }

  public static void Resume() {
    paused = false;
  }

}
