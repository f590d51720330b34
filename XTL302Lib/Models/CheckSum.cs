/*
 * Provides two integrity checks over byte sequences: an 8-bit additive sum and a 16-bit CRC. Each
 * check has span, memory and array overloads that share one algorithm. The Check methods recompute
 * the value and compare it with the one supplied.
 */
using System;
using System.Buffers.Binary;

namespace XTL302Lib.Models;

public class CheckSum
{
  public static byte GetSumLowByte(ReadOnlySpan<byte> bytes)
  {
    // The bytes are summed into a long and only the low 8 bits are kept, so 0xFF + 0x02 = 0x101
    // gives 0x01.
    long result = 0;
    for (int i = 0; i < bytes.Length; i++) {
      result += bytes[i];
    }
    return (byte)result;
  }
  public static byte GetSumLowByte(ReadOnlyMemory<byte> bytes)
  {
    long result = 0;
    for (int i = 0; i < bytes.Length; i++) {
      result += bytes.Span[i];
    }
    return (byte)result;
  }
  public static byte GetSumLowByte(byte[] bytes)
  {
    long result = 0;
    for (int i = 0; i < bytes.Length; i++) {
      result += bytes[i];
    }
    return (byte)result;
  }

  public static bool CheckSumLowByte(ReadOnlySpan<byte> bytes, byte b)
  {
    return GetSumLowByte(bytes) == b;
  }
  public static bool CheckSumLowByte(ReadOnlyMemory<byte> bytes, byte b)
  {
    return GetSumLowByte(bytes) == b;
  }
  public static bool CheckSumLowByte(byte[] bytes, byte b)
  {
    return GetSumLowByte(bytes) == b;
  }

  /// <summary>
  /// This is a sixteen-entry table used one nibble at a time, so each byte takes two lookups.
  /// </summary>
  private static readonly ushort[] _crc_tbl = new ushort[] {
            0x0000, 0x1081, 0x2102, 0x3183, 0x4204, 0x5285, 0x6306, 0x7387,
            0x8408, 0x9489, 0xa50a, 0xb58b, 0xc60c, 0xd68d, 0xe70e, 0xf78f
  };
  private static ushort GetCrc16(byte[] data, int len)
  {
    // The CRC starts from all ones. The low nibble of each byte is folded in first, then its high
    // nibble, and the final value is inverted.
    ushort crc = 0xffff;

    for (int i = 0; i < len; i++) {
      var c = data[i];
      ushort tmp = (ushort)(((crc >> 4) & 0xfff) ^ _crc_tbl[(crc ^ c) & 0xf]);
      byte tmp_c = (byte)(c >> 4);
      crc = (ushort)(((tmp >> 4) & 0xfff) ^ _crc_tbl[(tmp ^ tmp_c) & 0xf]);
    }

    return (ushort)(~crc & 0xffff);
  }
  private static ushort GetCrc16(ReadOnlyMemory<byte> data, int len)
  {
    ushort crc = 0xffff;

    var span = data.Span;

    for (int i = 0; i < len; i++) {
      var c = span[i];
      ushort tmp = (ushort)(((crc >> 4) & 0xfff) ^ _crc_tbl[(crc ^ c) & 0xf]);
      byte tmp_c = (byte)(c >> 4);
      crc = (ushort)(((tmp >> 4) & 0xfff) ^ _crc_tbl[(tmp ^ tmp_c) & 0xf]);
    }

    return (ushort)(~crc & 0xffff);
  }

  public static byte[] GetCrc16(byte[] data)
  {
    // The result is two bytes in the machine's byte order. Null data yields the CRC of a single
    // zero byte.
    if (data is not null) {
      return System.BitConverter.GetBytes(GetCrc16(data, data.Length));
    }
    else {
      return GetCrc16(new byte[] { 0x00 });
    }
  }
  public static bool CheckCrc16(byte[] data, byte[] crc)
  {
    var computedCrc = GetCrc16(data);
    // crc must hold at least two bytes.
    return computedCrc[0] == crc[0] && computedCrc[1] == crc[1];
  }
  public static byte[] GetCrc16(ReadOnlyMemory<byte> data)
  {
    return System.BitConverter.GetBytes(GetCrc16(data, data.Length));
  }
  public static bool CheckCrc16(ReadOnlyMemory<byte> data, ReadOnlyMemory<byte> crc)
  {
    var computedCrc = GetCrc16(data);
    return computedCrc[0] == crc.Span[0] && computedCrc[1] == crc.Span[1];
  }
}
