/*
 * Unity component that runs the client command queue every LateUpdate and schedules an automatic
 * login and client restart when the connection is lost or a resume finds the keep-alive timed out.
 * It disconnects on quit or when the server sends a logout command.
 */
using System;

using UnityEngine;

public class NetworkUpdater : MonoBehaviour {

  /// <summary>
  /// Set on the first loss so the restart is scheduled only once; nothing here resets it.
  /// </summary>
  bool restarting = false;

  void Awake() {
    CommandProcessor.RegisterCallback(typeof(ClientCmdLogout), LogoutCallback, null);
  }

  void LateUpdate() {
    if(restarting) {
      return;
    }
    ClientQueue.Execute();
    if(NetworkConnection.IsLost()) {
      restarting = true;
      float reconnectSeconds = GameConfiguration.RestartDelayDuration;
      string line = StringDB.Get(264);
      string msg = line.Replace("[TIME]", reconnectSeconds.ToString());
      Debug.LogWarning(msg);
      OnscreenMessages.ActiveInstance.Enqueue(msg, OnscreenMessages.ActiveInstance.alertColor);
      Loader.DoAutomaticLogin();
      Loader.RestartClient(reconnectSeconds);
    }
  }

  void OnApplicationQuit() {
    NetworkConnection.Disconnect();
  }

  void OnApplicationPause(Boolean pauseStatus) {
    // this will catch some cases of network loss but it is broken anyway with android!
    if(! pauseStatus && NetworkConnection.IsOpen()) {
      if(NetworkConnection.HasTimedOutNow()) {
        // bye-bye
        Loader.DoAutomaticLogin();
        Loader.RestartClient(0.0f);
      }
    }
  }

  private static void LogoutCallback(BaseClientCmd command, UnityEngine.Object parameter) {
    NetworkConnection.Disconnect();
    GuiMain.ActiveInstance.ShowLogoutWarning();
  }

}
