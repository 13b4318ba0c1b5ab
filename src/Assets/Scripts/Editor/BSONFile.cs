/*
 * Component that, on Start, downloads the statics file for its language from the game server. It
 * decompresses and decodes the file into staticDataFile, then sets isDone.
 */
using System.IO;

using UnityEngine;

using Kernys.Bson;

public class BSONFile : MonoBehaviour {

  /// <summary>
  /// Built once from the GAME_SERVER_HOST environment variable, falling back to a built-in host
  /// when it is unset.
  /// </summary>
  private static readonly string SERVER_ADDR = "http://" + (System.Environment.GetEnvironmentVariable("GAME_SERVER_HOST") ?? "203.0.113.11") + "/battlestar/meta/";
  private const string FILE_PREFIX = "statics_";
  private const string FILE_SUFFIX = ".defs";
  private const string SLASH = "/";

  private WWW www;

  public StaticFileDAO staticDataFile;

  public bool isDone;

  public string language;

  // Use this for initialization
  private System.Collections.IEnumerator Start() {
    string url = SERVER_ADDR + FILE_PREFIX + language + FILE_SUFFIX;
    www = new WWW(url);

    // Start resumes here only after the download finishes.
    yield return www;

    MemoryStream wwwStream = new MemoryStream(ByteTools.Decompress(www.bytes, 0, ByteTools.CompressionMethod.Zip));
    BSONObject obj = SimpleBSON.Load(ByteTools.ParseStream(wwwStream));

    staticDataFile = new StaticFileDAO();
    staticDataFile.Decode(obj);
    isDone = true;
  }

}
