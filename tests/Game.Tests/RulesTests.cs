using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Kernys.Bson;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class RulesTests
{
    // A socket hands a document over in pieces: at most 3 bytes per read.
    sealed class TrickleStream : MemoryStream
    {
        public TrickleStream(byte[] bytes) : base(bytes) { }
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 3));
    }

    static BSONObject Command(string meta)
    {
        BSONObject obj = new BSONObject();
        obj["meta"] = meta;
        obj["id"] = 7L;
        return obj;
    }

    // The localization download as the server sends it: one BSON document in a zip.
    static void LoadLocalization(params (int id, string value)[] strings)
    {
        BSONArray array = new BSONArray();
        foreach (var s in strings)
        {
            BSONObject entry = new BSONObject();
            entry["id"] = s.id;
            entry["value"] = s.value;
            array.Add(entry);
        }
        BSONObject file = new BSONObject();
        file["clientLocalization"] = array;
        byte[] document = SimpleBSON.Dump(file);
        MemoryStream zip = new MemoryStream();
        using (ZipOutputStream zipStream = new ZipOutputStream(zip))
        {
            zipStream.PutNextEntry(new ZipEntry("localization_en.defs"));
            zipStream.Write(document, 0, document.Length);
        }

        byte[] decompressed = ByteTools.Decompress(zip.ToArray(), 0, ByteTools.CompressionMethod.Zip);
        StaticClientLocalizationFileDAO dao = new StaticClientLocalizationFileDAO();
        dao.Decode(SimpleBSON.Load(decompressed));
        StringDB.Initialize();
        StringDB.Read(dao);
        TimeStrings.Initialize();
    }

    [Fact]
    public void ParseStreamReadsOneWholeDocumentAtATimeFromPieces()
    {
        byte[] first = SimpleBSON.Dump(Command("ClientCmdKeepAlive"));
        byte[] second = SimpleBSON.Dump(Command("ClientCmdLoginResp"));
        byte[] both = new byte[first.Length + second.Length];
        first.CopyTo(both, 0);
        second.CopyTo(both, first.Length);
        Stream stream = new TrickleStream(both);

        Assert.Equal("ClientCmdKeepAlive", (string)SimpleBSON.Load(ByteTools.ParseStream(stream))["meta"]);
        Assert.Equal("ClientCmdLoginResp", (string)SimpleBSON.Load(ByteTools.ParseStream(stream))["meta"]);
        Assert.Throws<EndOfStreamException>(() => ByteTools.ParseStream(new TrickleStream(new byte[] { 30, 0, 0, 0, 1 })));
    }

    [Fact]
    public void ACallbackMayRegisterAnotherForItsCommandType()
    {
        Type type = typeof(ClientCmdLootDrop);
        CommandProcessor.RegisterCallback(type, (c, p) => { }); // takes what earlier runs left buffered
        CommandProcessor.Initialize();
        List<BaseClientCmd> got = new List<BaseClientCmd>();
        CommandProcessor.CommandCallback next = (c, p) => got.Add(c);
        CommandProcessor.RegisterCallback(type, (c, p) => CommandProcessor.RegisterCallback(type, next));
        BaseClientCmd second = new ClientCmdLootDrop();

        CommandProcessor.Process(new ClientCmdLootDrop());
        CommandProcessor.Process(second);
        Assert.Equal(new[] { second }, got);
        CommandProcessor.Initialize();
    }

    [Fact]
    public void LocalizedTextsFillTheirPlaceholdersAndUnknownIdsShowTheId()
    {
        LoadLocalization((300, "You need more [RESOURCE]."), (403, "bananas"), (483, "[TIME] ago"), (481, "h"));

        Assert.Equal("You need more bananas.", StringDB.Get(300).Replace("[RESOURCE]", StringDB.getStringForResource(Currencies.Banana)));
        Assert.Equal("#12345", StringDB.Get(12345));
        long twoHoursAgo = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 2 * 3600 - 60;
        Assert.Equal("2 h ago", TimeStrings.FromJavaTimestamp(twoHoursAgo, true));
    }

    [Fact]
    public void PortalNameCheckGivesTheLocalizedReasonOrNull()
    {
        LoadLocalization((490, "At least [LENGTH] characters."), (492, "Only letters and digits."));

        Assert.Equal("At least 3 characters.", GeneralHelper.GetAnyPortalNameErrorMessage("ab"));
        Assert.Equal("Only letters and digits.", GeneralHelper.GetAnyPortalNameErrorMessage("monkey king"));
        Assert.Null(GeneralHelper.GetAnyPortalNameErrorMessage("Monkey_King7"));
    }
}
