using System.IO;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using Kernys.Bson;

public class BSONZipFile : MonoBehaviour {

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

    yield return www;

    // convert the compressed bytes to a stream
    MemoryStream wwwStream = new MemoryStream(www.bytes);
    // create a zip stream, which we can open and recognized by a normal zip program
    ZipInputStream zipInputStream = new ZipInputStream(wwwStream);
    // also, we upload NOT the gameconfig.defs, but the gameconfig.zip, which contains the associated gameconfig.defs as an entry
    // for this reason, we need to extract the next entry from the zipstream to get to the real data we need
    zipInputStream.GetNextEntry();
    // create a buffer to store the "extracted" file data
    byte[] zipDataBuffer = new byte[4096];
    // and create an expanded zip stream
    MemoryStream zipStream = new MemoryStream();
    // copy the inner .defs into "external" memory
    StreamUtils.Copy(zipInputStream, zipStream, zipDataBuffer);
    // reset the stream read/write position
    zipStream.Position = 0;
    // convert to byte[]
    byte[] streamData = ByteTools.ParseStream(zipStream);
    // and decode the data
    BSONObject obj = SimpleBSON.Load(streamData);

    staticDataFile = new StaticFileDAO();
    staticDataFile.Decode(obj);

    // log the md5 of the downloaded bytes so it can be compared to the one computed by designer/server

    MD5 md5 = new MD5CryptoServiceProvider();
    byte[] result = md5.ComputeHash(wwwStream.ToArray());

    StringBuilder sb = new StringBuilder(result.Length * 2);
    foreach(byte md5Byte in result) {
      sb.Append(md5Byte.ToString("X2"));
    }

    Debug.Log("MD5 of " + url + ":" + sb.ToString());

    isDone = true;
  }

}
