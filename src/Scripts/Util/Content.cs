using UnityEngine;

/// <summary>
/// For supporting downloadable content
/// </summary>
/// 
public class Content : MonoBehaviour
{
	/// <summary>
	/// Basic setup
	/// </summary>
	public static void Initialize()
	{
	}

	public static void StartDownload()
	{
	}
	
    /// <summary>
	/// Checks if the content has been downloaded
	/// </summary>
	/// 
	public static bool HasDownloadFinished()
	{
		return true;
	}
}
