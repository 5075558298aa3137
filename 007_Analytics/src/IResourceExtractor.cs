/*
 * Contract for unpacking bundled resources and for extracting one archive into a destination.
 */
using System.Threading.Tasks;

namespace Analytics
{
    public interface IResourceExtractor
    {
        Task ExtractResources();

        Task ExtractAndProcessResource(string archivePath, string destinationPath);
    }
}
