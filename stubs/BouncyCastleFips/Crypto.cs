// Stand-in for the BouncyCastle FIPS API (bc-fips): only the members DataModels.Security calls,
// handing on to the served BouncyCastle.Cryptography.
extern alias BC;
using System.IO;

namespace Org.BouncyCastle.Crypto
{
    /// <summary>A key or parameter set that knows the service it creates.</summary>
    public interface ICryptoServiceType<out TService>
    {
        TService CreateService();
    }

    public static class CryptoServicesRegistrar
    {
        public static T CreateService<T>(ICryptoServiceType<T> type) => type.CreateService();
    }

    public interface ICipher
    {
        Stream Stream { get; }
    }

    public interface ICipherBuilder<out A>
    {
        A AlgorithmDetails { get; }
        ICipher BuildCipher(Stream stream);
    }

    public interface IAeadBlockCipherService
    {
        ICipherBuilder<A> CreateEncryptorBuilder<A>(A algorithmDetails) where A : Fips.FipsAes.ParametersWithIV;
        ICipherBuilder<A> CreateDecryptorBuilder<A>(A algorithmDetails) where A : Fips.FipsAes.ParametersWithIV;
    }

    public interface IBlockResult
    {
        byte[] Collect();
    }

    public interface IStreamCalculator<out TResult>
    {
        Stream Stream { get; }
        TResult GetResult();
    }

    public interface IDigestFactory<out A>
    {
        A AlgorithmDetails { get; }
        IStreamCalculator<IBlockResult> CreateCalculator();
    }
}
