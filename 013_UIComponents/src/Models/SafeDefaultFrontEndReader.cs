/*
 * Exposes one shared reader for the default front-end database text through Instance. Reading and
 * in-memory caching come from SafeFileOperator, and this class supplies the target path through
 * GetFilePath.
 */
using System.Collections.Concurrent;
using UIComponents.HelperClasses;

namespace UIComponents.Models
{
    public class SafeDefaultFrontEndReader : SafeFileOperator
    {
        private static SafeDefaultFrontEndReader _safeDataSourceFileReader;

        public SafeDefaultFrontEndReader()
        {
            InternalFolderRoot = GenericTools.GetAppConfigFolder();
            FileNameRoot = "defaultFrontEndDb";
            Extension = ".txt";
        }
        public override string ReadText()
        {
            return base.ReadText();
        }

        protected override string GetFilePath()
        {
            return GenericTools.GetDefaultAttachedFrontEndFacilityNamePath();
        }

        public static SafeDefaultFrontEndReader Instance
        {
            get
            {

                // Created on first access and reused by every later call.
                if (_safeDataSourceFileReader == null)
                {
                    _safeDataSourceFileReader = new SafeDefaultFrontEndReader();
                }

                return _safeDataSourceFileReader;
            }
        }

    }
}
