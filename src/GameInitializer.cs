using UnityEngine;

/// <summary>
/// Game initializer for set up of the client. Resets caches and sets up the network handlers
/// when the game is launched. Destroys the game object once issued.
/// </summary>
public sealed class GameInitializer : MonoBehaviour {
	private void Awake() {
        Application.targetFrameRate = 60;
		Time.timeScale = 1f;
        CrystalSlotCard.ClearCache();       
		StatPrefab.ClearCache();            
		BuildingMarker.ClearCache();
		AvoidanceAI.Clear();
		
		// Tweens are reset to normal speed together with Time.timeScale above.
		Holoville.HOTween.HOTween.defTimeScale = 1f;
		Camera.main.useOcclusionCulling = false;

        // A closed connection restarts the client instead of registering network handlers on a
        // dead connection.
        if (NetworkConnection.IsClosed())
        {
            Loader.RestartClient(0);
        }
        else
        {
            ClientQueue.Resume();
            ArenaManager.NetworkSetup();
            BasesManager.NetworkSetup();
            BattleManager.NetworkSetup();
            BattleReplay.NetworkSetup();
            PaymentServerSetup.NetworkSetup();
        }
        
		// The initializer's whole object is destroyed, so this setup runs once per placed
		// instance.
		Object.Destroy(base.gameObject);
	}
}
