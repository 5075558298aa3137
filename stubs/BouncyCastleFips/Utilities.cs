// Stand-in for the BouncyCastle FIPS API (bc-fips): only the members DataModels.Security calls,
// handing on to the served BouncyCastle.Cryptography.
extern alias BC;
using System.IO;

namespace Org.BouncyCastle.Security
{
    public class SecureRandom
    {
        private readonly BC::Org.BouncyCastle.Security.SecureRandom random = new BC::Org.BouncyCastle.Security.SecureRandom();

        public void NextBytes(byte[] buffer) => random.NextBytes(buffer);
    }
}

namespace Org.BouncyCastle.Utilities.Encoders
{
    public static class Hex
    {
        public static byte[] Decode(string data) => BC::Org.BouncyCastle.Utilities.Encoders.Hex.Decode(data);

        public static string ToHexString(byte[] data) => BC::Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(data);
    }
}

namespace Org.BouncyCastle.Utilities.IO
{
    /// <summary>A read-only stream over a byte array.</summary>
    public class MemoryInputStream : MemoryStream
    {
        public MemoryInputStream(byte[] buffer) : base(buffer, false)
        {
        }
    }
}
