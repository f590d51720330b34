/*
 * Parses an identification challenge of 16 random bytes, 16 salt bytes and a little-endian
 * iteration count, then derives Password from them. A payload under 34 bytes or a zero count
 * leaves Password null.
 */
using System.Buffers.Binary;
using System.Linq;
using System.Security.Cryptography;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;
public class IdentificationResponseModel : BasePacketModel
{
  private const string SecretKey = "YOUR_SECRET_KEY";

  public byte[]? Random { get; private set; } = null;
  public byte[]? Salt { get; private set; } = null;
  public ushort IterationNumber { get; private set; } = 0;
  public byte[]? Password { get; private set; } = null;

  public IdentificationResponseModel(BasePacketModel parent)
  {
    FrameType = parent.FrameType;
    Function = parent.Function;
    Data = parent.Data;
  }
  public override void ProcessData()
  {
    if (Data is null || !Data.Any()) {
      return;
    }

    // Two bytes beyond the 32 of random and salt are needed for the count.
    if (Data.Length < 34) {
      return;
    }

    this.Random = Data
      .Take(16)
      .ToArray();

    this.Salt = Data
      .Skip(16)
      .Take(16)
      .ToArray();

    var ibytes = Data
      .Skip(32)
      .Take(2)
      .ToArray();

    this.IterationNumber = BinaryPrimitives.ReadUInt16LittleEndian(ibytes);

    if (this.IterationNumber == 0) {
      return;
    }

    UpdateHMAC();
  }
  private void UpdateHMAC()
  {
    // PBKDF2 over SecretKey and Salt, run for the received iteration count, yields a 16-byte key.
    using var pbkdf2 = new Rfc2898DeriveBytes(SecretKey, this.Salt, this.IterationNumber);
    var derivedKey = pbkdf2.GetBytes(0x10);

    // HMAC-SHA1 keyed with Random over the derived key gives a 20-byte Password.
    using var hmac = HMAC.Create("HMACSHA1")!;
    hmac.Key = this.Random!;

    this.Password = hmac.ComputeHash(derivedKey);
  }
}
