/*
 * Queues outgoing server commands in first-in, first-out order and stamps each with an ID from a
 * static counter. GetQueue returns the live queue itself, not a copy.
 */
using System.Collections.Generic;

public static class ServerQueue {

  private static uint counter = 0;

  private static Queue<BaseServerCmd> commands = new Queue<BaseServerCmd>(1);

  public static void Initialize() {
    counter = 0;
    commands.Clear();
  }

  public static void PushToServer(BaseServerCmd command) {
    if(!NetworkConnection.IsOpen()) {
    }
    // The pre-increment makes the first ID after Initialize equal to 1.
    command.SetID(++counter);
    commands.Enqueue(command);
  }

  public static Queue<BaseServerCmd> GetQueue() {
    return commands;
  }

}
