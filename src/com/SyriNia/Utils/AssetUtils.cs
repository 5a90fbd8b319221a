/*
 * Reads embedded resources from the executing assembly: LoadString returns a resource's full text
 * by its complete manifest name, while GetStream prefixes the Assets namespace and returns the raw
 * stream for the caller to dispose.
 */
using System.IO;
using System.Reflection;

namespace com.SyriNia.Utils
{
    public class AssetUtils
    {
        public static string LoadString(string assetPath)
        {
            // Stays null for a null or empty path, a resource that is not found, or any exception
            // while reading, so callers must check for null.
            string result = null;

            if (!string.IsNullOrEmpty(assetPath))
            {
                var assembly = Assembly.GetExecutingAssembly();

                try
                {
                    using (var stream = assembly.GetManifestResourceStream(assetPath))
                    {
                        if (stream != null)
                        {
                            // StreamReader decodes as UTF-8 by default and detects byte order
                            // marks.
                            using (var reader = new StreamReader(stream))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                    }
                }
                catch
                { 
                    // failed to locate/load embedded resource... 
                }
            }

            return result;
        }

        public static Stream GetStream(string filename)
        {
            try
            {
                // Prefixes the asset namespace, so "Syranex.ico" resolves to
                // "WindowsSyranexInstaller.src.com.SyriNia.Assets.Syranex.ico". A missing
                // resource yields null; Stream.Null is returned only when the lookup throws.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream(@"WindowsSyranexInstaller.src.com.SyriNia.Assets." + filename);
            }
            catch
            {
                return Stream.Null;
            }
        }
    }
}
