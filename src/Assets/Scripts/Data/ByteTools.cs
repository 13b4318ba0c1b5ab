using System;
using System.Collections.Generic;
using System.IO;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Byte level helpers: reading BSON documents from streams and (de)compression.
/// </summary>
public static class ByteTools {

  public enum CompressionMethod {
    LZF,
    Zip
  }

  // LZF: 2^HashLog hash slots, back references reach MaxOffset bytes back and copy up to MaxReference bytes
  private const int HashLog = 14;

  private const int MaxOffset = 1 << 13;

  private const int MaxReference = (1 << 8) + (1 << 3);

  private const int MaxLiteral = 1 << 5;

  /// <summary>
  /// Reads one BSON document from the stream: its int32 length (which counts itself) and the
  /// rest of it, waiting until all of it has arrived.
  /// </summary>
  public static byte[] ParseStream(Stream stream) {
    byte[] lengthBytes = new byte[4];
    ReadFully(stream, lengthBytes, 0, 4);
    int length = BitConverter.ToInt32(lengthBytes, 0);
    byte[] document = new byte[length];
    Array.Copy(lengthBytes, document, 4);
    ReadFully(stream, document, 4, length - 4);
    return document;
  }

  public static byte[] Compress(byte[] bytes, CompressionMethod method) {
    switch(method) {
    case CompressionMethod.LZF:
      return CompressLZF(bytes);
    default:
      throw new ArgumentException("Compression method " + method + " is not supported");
    }
  }

  public static byte[] Decompress(byte[] bytes, int startIndex, CompressionMethod method) {
    switch(method) {
    case CompressionMethod.LZF:
      return DecompressLZF(bytes, startIndex);
    case CompressionMethod.Zip:
      return DecompressZip(bytes, startIndex);
    default:
      throw new ArgumentException("Compression method " + method + " is not supported");
    }
  }

  private static void ReadFully(Stream stream, byte[] buffer, int offset, int count) {
    while(count > 0) {
      int read = stream.Read(buffer, offset, count);
      if(read <= 0) {
        throw new EndOfStreamException("The stream ended inside a BSON document");
      }
      offset += read;
      count -= read;
    }
  }

  // the first entry of the zip archive
  private static byte[] DecompressZip(byte[] bytes, int startIndex) {
    using(ZipInputStream zipInputStream = new ZipInputStream(new MemoryStream(bytes, startIndex, bytes.Length - startIndex))) {
      zipInputStream.GetNextEntry();
      MemoryStream output = new MemoryStream();
      StreamUtils.Copy(zipInputStream, output, new byte[4096]);
      return output.ToArray();
    }
  }

  // LZF format: a control byte below 32 is followed by that many plus one literal bytes;
  // otherwise its top 3 bits are the length - 2 of a back reference (7: one more length byte
  // follows), its low 5 bits and the next byte the offset - 1.
  private static byte[] CompressLZF(byte[] input) {
    int[] table = new int[1 << HashLog];
    for(int n = 0; n < table.Length; n++) {
      table[n] = -1;
    }
    List<byte> output = new List<byte>(input.Length + input.Length / MaxLiteral + 1);
    int literals = 0;
    int control = output.Count;
    output.Add(0);
    int ip = 0;
    while(ip < input.Length) {
      int reference = -1;
      if(ip + 2 < input.Length) {
        int hash = (input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2];
        hash = ((hash >> (24 - HashLog)) ^ hash) & ((1 << HashLog) - 1);
        reference = table[hash];
        table[hash] = ip;
      }
      int offset = ip - reference - 1;
      if(reference >= 0 && offset < MaxOffset && input[reference] == input[ip] &&
         input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2]) {
        int maxLength = Math.Min(MaxReference, input.Length - ip);
        int length = 3;
        while(length < maxLength && input[reference + length] == input[ip + length]) {
          length++;
        }
        if(literals > 0) {
          output[control] = (byte)(literals - 1);
        } else {
          output.RemoveAt(control);
        }
        int encoded = length - 2;
        if(encoded < 7) {
          output.Add((byte)((encoded << 5) | (offset >> 8)));
        } else {
          output.Add((byte)((7 << 5) | (offset >> 8)));
          output.Add((byte)(encoded - 7));
        }
        output.Add((byte)offset);
        ip += length;
        literals = 0;
        control = output.Count;
        output.Add(0);
      } else {
        output.Add(input[ip++]);
        literals++;
        if(literals == MaxLiteral) {
          output[control] = (byte)(literals - 1);
          literals = 0;
          control = output.Count;
          output.Add(0);
        }
      }
    }
    if(literals > 0) {
      output[control] = (byte)(literals - 1);
    } else {
      output.RemoveAt(control);
    }
    return output.ToArray();
  }

  private static byte[] DecompressLZF(byte[] input, int startIndex) {
    List<byte> output = new List<byte>(input.Length * 2);
    int ip = startIndex;
    while(ip < input.Length) {
      int control = input[ip++];
      if(control < MaxLiteral) {
        for(int n = 0; n <= control; n++) {
          output.Add(input[ip++]);
        }
      } else {
        int length = control >> 5;
        if(length == 7) {
          length += input[ip++];
        }
        int reference = output.Count - ((control & 0x1f) << 8) - input[ip++] - 1;
        for(int n = 0; n < length + 2; n++) {
          output.Add(output[reference + n]);
        }
      }
    }
    return output.ToArray();
  }

}
