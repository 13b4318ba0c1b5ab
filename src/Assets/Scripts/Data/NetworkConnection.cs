/*
 * Keeps one static TCP connection to the server and exchanges BSON-encoded commands over it.
 * ConnectAsync starts a non-blocking connect whose callback runs on another thread and sets the
 * state to Connected. Process, when called, reads incoming commands, sends everything queued in
 * ServerQueue and checks the keep-alive timeout. Keep-alives are answered here and server
 * exception messages are logged; every other command goes to ClientQueue. The state queries first
 * run CheckState, so a socket that dropped while Connected reports as ConnectionLost.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;
using System.Runtime.CompilerServices;

using UnityEngine;

using Kernys.Bson;

public static class NetworkConnection {

  private enum State {
    // order is important, do not alter!
    Disconnected,
    Connecting,
    Connected,
    ConnectionLost,
  }

  private static TcpClient tcpClient = null;

  private static NetworkStream stream;

  private static BinaryWriter writer;

  /// <summary>
  /// Set once a connect has been started on tcpClient. ConnectAsync uses it to decide whether an
  /// earlier, unconnected client must be closed.
  /// </summary>
  private static IAsyncResult asyncResult;

  /// <summary>
  /// Real time of the last accepted keep-alive or connect attempt, which HasTimedOutNow measures
  /// against.
  /// </summary>
  private static float lastServerKeepAliveTime;

  private static State state;

  /// <summary>
  /// Disconnect may still return early with a warning if the socket is not actually connected; the
  /// state is forced to Disconnected afterwards either way.
  /// </summary>
  public static void Initialize() {
    if(state != State.Disconnected) {
      Disconnect();
    }
    lastServerKeepAliveTime = Time.realtimeSinceStartup;
    state = State.Disconnected;
  }

  // synchronized with the connect callback, which runs on another thread
  [MethodImpl(MethodImplOptions.Synchronized)]
  public static void ConnectAsync(string address, int port) {
    // Closing an earlier, unconnected client makes its pending callback see a different
    // AsyncState, so ConnectCallback ignores it.
    if(tcpClient != null) {
      if(tcpClient.Connected) {
        Debug.LogWarning("Trying to open an already open socket! Ignoring.");
        return;
      }
      if(asyncResult != null) {
        try {
          tcpClient.Close();
        } catch(Exception e) {
          string msg = "Socket error while connecting: " + e;
          Debug.LogWarning(msg);
        }
      }
    }
    lastServerKeepAliveTime = Time.realtimeSinceStartup;
    state = State.Connecting;
    try {
      tcpClient = new TcpClient();
      asyncResult = tcpClient.BeginConnect(address, port, new AsyncCallback(ConnectCallback), tcpClient);
    } catch(Exception e) {
      string msg = "Socket error while connecting: " + e;
      Debug.LogWarning(msg);
      state = State.Disconnected;
    }
  }

  /// <summary>
  /// When open, it first runs pending client commands, then queues a logout and writes it before
  /// closing. In ConnectionLost with a still-connected socket, it skips the logout and only closes.
  /// </summary>
  public static void Disconnect() {
    if(state == State.Disconnected || tcpClient == null || ! tcpClient.Connected) {
      Debug.LogWarning("Trying to close an already closed socket! Ignoring.");
      return;
    }
    if(IsOpen()) {
      ClientQueue.Execute();
      ServerQueue.PushToServer(new ServerCmdLogout());
      WriteSocket();
    }
    writer.Close();
    tcpClient.Close();
    writer = null;
    stream = null;
    tcpClient = null;
    state = State.Disconnected;
    Debug.Log("Disconnected");
  }

  public static bool IsClosed() {
    CheckState();
    return (state == State.Disconnected || state == State.ConnectionLost);
  }

  public static bool IsOpen() {
    CheckState();
    return (state == State.Connected);
  }

  public static bool IsConnecting() {
    CheckState();
    return (state == State.Connecting);
  }

  public static bool IsLost() {
    CheckState();
    return (state == State.ConnectionLost);
  }

  /// <summary>
  /// For example, a timeout duration of 5 and 3 periods give 15 seconds since the last keep-alive.
  /// Reaching that sets ConnectionLost whatever the current state.
  /// </summary>
  public static bool HasTimedOutNow() {
    float elapsed = Time.realtimeSinceStartup - lastServerKeepAliveTime;
    float period = GameConfiguration.KeepAliveTimeoutDuration * GameConfiguration.KeepAliveTimeoutPeriods;
    bool timedOut = (elapsed >= period);
    if(timedOut) {
      state = State.ConnectionLost;
    }
    return timedOut;
  }

  public static void Process() {
    if(IsOpen()) {
      ReadSocket();
      WriteSocket();
      HasTimedOutNow();
    } else {
      DepleteSocketBuffer();
    }
  }

  [MethodImpl(MethodImplOptions.Synchronized)]
  private static void ConnectCallback(IAsyncResult result) {
    if(result.AsyncState != tcpClient) {
      // an earlier connect, closed when a newer one started
      return;
    }
    // EndConnect throws if the connect failed, which returns the state to Disconnected rather than
    // ConnectionLost, so IsLost stays false.
    try {
      tcpClient.EndConnect(result);
      stream = tcpClient.GetStream();
      writer = new BinaryWriter(stream);
      state = State.Connected;
      Debug.Log("Connected");
    } catch(Exception e) {
      string msg = "Socket error while connecting: " + e;
      Debug.LogWarning(msg);
      state = State.Disconnected;
    }
  }

  /// <summary>
  /// Only moves Connected to ConnectionLost; the other states are never changed here.
  /// </summary>
  private static void CheckState() {
    // check if something went wrong
    if(state == State.Connected) {
      if(tcpClient == null || ! tcpClient.Connected) {
        state = State.ConnectionLost;
      }
    }
  }

  private static void DepleteSocketBuffer() {
  }

  /// <summary>
  /// Reads messages until no data is available. A decode exception marks the connection lost and
  /// stops reading, while a null decode only logs and continues with the next message.
  /// </summary>
  private static void ReadSocket() {
    if(stream == null) {
      return;
    }
    try {
      Type keepAliveType = typeof(ClientCmdKeepAlive);
      Type messageExceptionType = typeof(ClientCmdMessageException);
      while(stream.DataAvailable && stream.CanRead) {
        byte[] data = ByteTools.ParseStream(stream);
        BSONObject obj = SimpleBSON.Load(data);
        BaseClientCmd command = null;
        try {
          command = Decode(obj);
        } catch(Exception e) {
          state = State.ConnectionLost;
          string msg = "Command parsing error while reading: " + e;
          Debug.LogWarning(msg);
          return;
        }
        if(command != null) {
          if(command.GetType() == keepAliveType) {
            // the client can not choose to ignore keep alives so each one resets the timer
            if(! HasTimedOutNow()) {
              lastServerKeepAliveTime = Time.realtimeSinceStartup;
              ClientCmdKeepAlive keepAlive = (ClientCmdKeepAlive)command;
              ServerQueue.PushToServer(new ServerCmdKeepAliveResp(keepAlive.cmdId));
            }
          } else if(command.GetType() == messageExceptionType) {
            ClientCmdMessageException messageException = (ClientCmdMessageException)command;
            Debug.LogWarning("Server exception: " + messageException.message);
          } else {
            ClientQueue.PushToClient(command);
          }
        } else {
          Debug.LogError("ClientCmd not parsed!");
        }
      }
    } catch(Exception e) {
      state = State.ConnectionLost;
      string msg = "Socket error while reading: " + e;
      Debug.LogWarning(msg);
    }
  }

  /// <summary>
  /// Sends only the commands queued when the loop starts. On a write error the loop stops: the
  /// failing command is already dequeued and the rest stay queued.
  /// </summary>
  private static void WriteSocket() {
    if(! IsOpen()) {
      Debug.LogWarning("The server has disconnected.");
      return;
    }
    Queue<BaseServerCmd> commands = ServerQueue.GetQueue();
    if(commands.Count <= 0) {
      return;
    }
    int count = commands.Count;
    for(int n = 0; n < count; n++) {
      BaseServerCmd command = commands.Dequeue();
      BSONObject obj = command.Encode();
      byte[] data = SimpleBSON.Dump(obj);
      try {
        writer.Write(data, 0, data.Length);
      } catch(Exception e) {
        string msg = "Socket error while writing: " + e;
        Debug.LogWarning(msg);
        state = State.ConnectionLost;
        break;
      }
    }
    if(tcpClient.Connected) {
      writer.Flush();
    }
  }

  /// <summary>
  /// The "meta" string is resolved with Type.GetType. An unknown name returns null silently, and an
  /// abstract or non-command type logs first. The type needs a public parameterless constructor for
  /// Activator.CreateInstance.
  /// </summary>
  private static BaseClientCmd Decode(BSONObject obj) {
    if(obj.ContainsKey("meta")) {
      string meta = (string)obj["meta"];
      Type t = Type.GetType(meta);
      if(t == null) {
        return null;
      }
      if(t.IsAbstract || ! typeof(BaseClientCmd).IsAssignableFrom(t)) {
        Debug.LogWarning("A client command could not be decoded due to an unexpected type description: " + meta);
        return null;
      }
      BaseClientCmd command = (BaseClientCmd)Activator.CreateInstance(t);
      command.Decode(obj);
      return command;
    }
    Debug.LogWarning("A client command could not be decoded due to a missing type description.");
    return null;
  }

}
