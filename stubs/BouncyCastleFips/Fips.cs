// Stand-in for the BouncyCastle FIPS API (bc-fips): only the members DataModels.Security calls,
// handing on to the served BouncyCastle.Cryptography.
extern alias BC;
using System.IO;
using BcCipherStream = BC::Org.BouncyCastle.Crypto.IO.CipherStream;
using BcCipherUtilities = BC::Org.BouncyCastle.Security.CipherUtilities;
using BcKeyParameter = BC::Org.BouncyCastle.Crypto.Parameters.KeyParameter;
using BcParametersWithIV = BC::Org.BouncyCastle.Crypto.Parameters.ParametersWithIV;
using BcDigestCalculator = BC::Org.BouncyCastle.Crypto.Operators.DefaultDigestCalculator;
using BcSha256Digest = BC::Org.BouncyCastle.Crypto.Digests.Sha256Digest;

namespace Org.BouncyCastle.Crypto.Fips
{
    public static class FipsAes
    {
        /// <summary>AES key; its service is AES in CTR mode (no padding, no authentication).</summary>
        public class Key : ICryptoServiceType<IAeadBlockCipherService>
        {
            internal readonly byte[] KeyBytes;

            public Key(byte[] keyBytes)
            {
                KeyBytes = (byte[])keyBytes.Clone();
            }

            public IAeadBlockCipherService CreateService() => new Service(this);
        }

        public class ParametersWithIV
        {
            internal readonly byte[] IV;

            internal ParametersWithIV(byte[] iv)
            {
                IV = iv;
            }

            public ParametersWithIV WithIV(byte[] iv) => new ParametersWithIV((byte[])iv.Clone());
        }

        public static readonly ParametersWithIV Ctr = new ParametersWithIV(null);

        private class Service : IAeadBlockCipherService
        {
            private readonly Key key;

            internal Service(Key key)
            {
                this.key = key;
            }

            public ICipherBuilder<A> CreateEncryptorBuilder<A>(A algorithmDetails) where A : ParametersWithIV
                => new Builder<A>(key, algorithmDetails, true);

            public ICipherBuilder<A> CreateDecryptorBuilder<A>(A algorithmDetails) where A : ParametersWithIV
                => new Builder<A>(key, algorithmDetails, false);
        }

        private class Builder<A> : ICipherBuilder<A> where A : ParametersWithIV
        {
            private readonly Key key;
            private readonly bool forEncryption;

            internal Builder(Key key, A algorithmDetails, bool forEncryption)
            {
                this.key = key;
                AlgorithmDetails = algorithmDetails;
                this.forEncryption = forEncryption;
            }

            public A AlgorithmDetails { get; }

            /// <summary>Encryption writes through the returned stream into <paramref name="stream"/>; decryption reads from it.</summary>
            public ICipher BuildCipher(Stream stream)
            {
                // Every cipher built here is AES in CTR mode with no padding, and only the IV is
                // taken from the parameters, whereas in the real FIPS API the parameter set
                // chooses the mode.
                var cipher = BcCipherUtilities.GetCipher("AES/CTR/NoPadding");
                cipher.Init(forEncryption, new BcParametersWithIV(new BcKeyParameter(key.KeyBytes), AlgorithmDetails.IV));
                return new Cipher(forEncryption ? new BcCipherStream(stream, null, cipher) : new BcCipherStream(stream, cipher, null));
            }
        }

        private class Cipher : ICipher
        {
            internal Cipher(Stream stream)
            {
                Stream = stream;
            }

            public Stream Stream { get; }
        }
    }

    public static class FipsShs
    {
        public class Parameters : ICryptoServiceType<IDigestFactory<Parameters>>
        {
            internal Parameters()
            {
            }

            public IDigestFactory<Parameters> CreateService() => new DigestFactory(this);
        }

        public static readonly Parameters Sha256 = new Parameters();

        private class DigestFactory : IDigestFactory<Parameters>
        {
            internal DigestFactory(Parameters parameters)
            {
                AlgorithmDetails = parameters;
            }

            public Parameters AlgorithmDetails { get; }

            public IStreamCalculator<IBlockResult> CreateCalculator() => new Calculator();
        }

        private class Calculator : IStreamCalculator<IBlockResult>, IBlockResult
        {
            private readonly BcDigestCalculator calculator = new BcDigestCalculator(new BcSha256Digest());

            public Stream Stream => calculator.Stream;

            public IBlockResult GetResult() => this;

            public byte[] Collect() => calculator.GetResult().Collect();
        }
    }
}
