using System;
using System.Text;
using System.Collections;
using System.Collections.ObjectModel;
using System.Security.Cryptography;

using UnityEngine;

using Kernys.Bson;

/// <summary>
/// Loads the localization file, then the parameters file, each from the cache or by download.
/// Progress is kept as bits in dataComplete.
/// </summary>
public static class StaticDataInitializer {

  private delegate void DownloadCallback(byte[] bytes);

  private const string LocalizationFilePrefix = "localization_";

  private const string ParametersFilePrefix = "statics_";

  private const string FileSuffix = ".defs";

  /// <summary>
  /// Each file owns one nibble, so everything is complete only when dataComplete equals 0xFF.
  /// </summary>
  private const int LocalizationCompleteBits = 0x0F;

  private const int ParametersCompleteBits = 0xF0;

  private const int AllCompleteBits = LocalizationCompleteBits | ParametersCompleteBits;

  private static bool verifyingCache;

  private static int dataComplete = 0;

  private static bool dataFailed;

  public static void LoadDataAsync(string dataLocation) {
    // at the moment we have no need to reload and it would require all static data be deregistered and registered again.
    dataComplete = 0;
    dataFailed = false;
    verifyingCache = false;
    // A throwaway GameObject hosts the coroutines, since a static class cannot run them.
    GameObject go = new GameObject("!StaticDataHelper", typeof(CoroutineHelper));
    MonoBehaviour mb = go.GetComponent<MonoBehaviour>();
    mb.StartCoroutine(VerifyThenInitialize(mb, dataLocation));
  }

  public static bool IsDataComplete() {
    return dataComplete == AllCompleteBits;
  }

  public static bool HasDataFailed() {
    return dataFailed;
  }

  private static String ComputeHashStringForBytes(Byte[] bytes) {
    // calculate the md5 hash of the downloaded bson file
    StringBuilder sb;
    // MD5 digest as 32 lowercase hex characters, compared against the hash stored beside the cache
    // entry.
    MD5 hashAlg = new MD5CryptoServiceProvider();
    byte[] hash = hashAlg.ComputeHash(bytes);
    sb = new StringBuilder(hash.Length * 2);
    foreach(byte b in hash) {
      sb.Append(b.ToString("x2"));
    }
    return sb.ToString();
  }

  private static void LocalizationDataCallback(Byte[] bytes) {
    // before further parsing, calculate the hash for this data
    String hash = ComputeHashStringForBytes(bytes);
    // the byte[] is zip compressed, decompress it to a new byte[] ...
    byte[] decompressed = ByteTools.Decompress(bytes, 0, ByteTools.CompressionMethod.Zip);
    // ... and parse into a BSONObject
    BSONObject obj = SimpleBSON.Load(decompressed);
    // create the in-memory static data structure
    StaticClientLocalizationFileDAO staticLocalizationFile = new StaticClientLocalizationFileDAO();
    staticLocalizationFile.Decode(obj);
    StringDB.Read(staticLocalizationFile);
    // Must follow StringDB.Read, since the time strings are initialized after the string library
    // is loaded.
    TimeStrings.Initialize();
    // having to parse this file is costly, cache it for later usages
    StaticDataCache.UpdateEntry(LocalizationFilePrefix, hash, bytes);
    // mark this type of data as complete
    dataComplete = BitMaskOp.Set(dataComplete, LocalizationCompleteBits);
  }

  private static void ParametersDataCallback(Byte[] bytes) {
    // before further parsing, calculate the hash for this data
    String hash = ComputeHashStringForBytes(bytes);
    // the byte[] is zip compressed, decompress it to a new byte[] ...
    byte[] decompressed = ByteTools.Decompress(bytes, 0, ByteTools.CompressionMethod.Zip);
    // ... and parse into a BSONObject
    BSONObject obj = SimpleBSON.Load(decompressed);
    // create the in-memory static data structure
    StaticFileDAO staticFile = new StaticFileDAO();
    staticFile.Decode(obj);
    GameConfiguration.Read(staticFile);
    TemplateDB.Read(staticFile);
    // Configuration is read before the template and campaign data.
    Campaign.Read(staticFile);
    // having to parse this file is costly, cache it for later usages
    StaticDataCache.UpdateEntry(ParametersFilePrefix, hash, bytes);
    // mark this type of data as complete
    dataComplete = BitMaskOp.Set(dataComplete, ParametersCompleteBits);
  }

  private static IEnumerator FetchFile(string url, DownloadCallback callback) {
    WWW download = new WWW(url);
    yield return download;
    // On error the callback never runs and the file's bits stay unset. Callers must poll
    // HasDataFailed to notice.
    if(download.error != null) {
      Debug.LogError(download.error);
      dataFailed = true;
      yield break;
    }
    callback(download.bytes);
  }

  private static void VerifyCache() {
    verifyingCache = true;
    string languageSuffix = GameConfiguration.Language + FileSuffix;
    Collection<string> cachedHashes = new Collection<string>();
    Collection<string> staticDataFilenames = new Collection<string>();
    string [] configTypes = new String[] {
      LocalizationFilePrefix,
      ParametersFilePrefix
    };
    String computedHash, cachedHash;
    Byte[] cachedData;
    // iterate over all static data we need to check
    foreach(String cfg in configTypes) {
      // read the expected hash from cache - this will give an empty string if no hash is found
      cachedHash = StaticDataCache.GetEntryHash(cfg);
      // read the cached data
      cachedData = StaticDataCache.GetEntryData(cfg);
      // A missing hash or missing data makes the pair unusable, so both keys are cleared together.
      if(cachedHash.Length <= 0 || cachedData.Length <= 0) {
        // one of the cache entries is missing -> invalidate both
        StaticDataCache.ClearEntry(cfg);
        cachedHash = string.Empty;
      } else {
        // we found both, now check if they match
        computedHash = ComputeHashStringForBytes(cachedData);
        if(computedHash != cachedHash) {
          // cache entry corrupt or tampered -> invalidate
          StaticDataCache.ClearEntry(cfg);
          cachedHash = string.Empty;
        }
      }
      cachedHashes.Add(cachedHash);
      staticDataFilenames.Add(cfg + languageSuffix);
    }
    // after checking the cache, answer the version check locally with every entry marked as outdated
    CommandProcessor.RegisterCallback(typeof(ClientCmdVersionCheckResp), VerifyCacheResponseCallback, null);
    // The callback runs directly with this response and no server round trip. With valid[0] and
    // valid[1] false, dataComplete becomes 0 and both files are downloaded.
    ClientCmdVersionCheckResp response = new ClientCmdVersionCheckResp() { hashCheck = new Collection<bool>() { false, false, false } };
    VerifyCacheResponseCallback(response, null);
  }

  private static IEnumerator VerifyThenInitialize(MonoBehaviour helper, string dataLocation) {
    // scan all cache entries and check for corruption
    VerifyCache();
    // wait for the version check response
    while(verifyingCache) {
      yield return new WaitForEndOfFrame();
    }
    // now request all files that have a hash mismatch
    string suffix = GameConfiguration.Language + FileSuffix;
    byte[] staticData;
    string configURL;

    // check if the string library is still valid
    if(BitMaskOp.AreAllSet(dataComplete, LocalizationCompleteBits)) {
      // apparently we found a valid cache entry
      staticData = StaticDataCache.GetEntryData(LocalizationFilePrefix);
      // Replays the download callback on the cached bytes. It re-parses them and rewrites the same
      // cache entry.
      LocalizationDataCallback(staticData);
    } else {
      configURL = dataLocation + LocalizationFilePrefix + suffix;
      // The fetch runs as a separate coroutine on the helper, and the loop below polls its bits.
      helper.StartCoroutine(FetchFile(configURL, LocalizationDataCallback));
    }

    // wait until we have ungzipped and parsed this file before proceeding so we have a string lib
    while(! BitMaskOp.AreAllSet(dataComplete, LocalizationCompleteBits)) {
      // A localization failure also stops the parameters file from loading.
      if(dataFailed) {
        yield break;
      }
      yield return new WaitForEndOfFrame();
    }

    // check if the main game file is still valid
    if(BitMaskOp.AreAllSet(dataComplete, ParametersCompleteBits)) {
      // apparently we found a valid cache entry
      staticData = StaticDataCache.GetEntryData(ParametersFilePrefix);
      ParametersDataCallback(staticData);
    } else {
      configURL = dataLocation + ParametersFilePrefix + suffix;
      // This coroutine ends without waiting for the parameters. IsDataComplete reports when both
      // have finished.
      helper.StartCoroutine(FetchFile(configURL, ParametersDataCallback));
    }
  }

  private static void VerifyCacheResponseCallback(BaseClientCmd command, UnityEngine.Object parameter) {
    ClientCmdVersionCheckResp response = (ClientCmdVersionCheckResp)command;
    CommandProcessor.DeregisterCallback(typeof(ClientCmdVersionCheckResp), VerifyCacheResponseCallback);
    Collection<bool> valid = response.hashCheck;
    int validBits = 0;
    // Index 0 is localization and index 1 is parameters, so {true, false} gives 0x0F.
    validBits = valid[0] ? validBits | LocalizationCompleteBits : validBits;
    validBits = valid[1] ? validBits | ParametersCompleteBits : validBits;
    verifyingCache = false;
    // Replaces any earlier progress instead of adding to it.
    dataComplete = validBits;
  }

}
