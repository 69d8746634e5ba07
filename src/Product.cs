/*
 * Holds fixed names, folders and links for the product. Version and InstallBytes are read from
 * AssemblyMetadata attributes on the running assembly, with defaults when a key is missing or
 * unusable. HasPayload checks that the embedded installer resource exists.
 */
using System.Reflection;

namespace MelviVio
{
    /// <summary>
    /// Product name, defaults and payload id.
    /// </summary>
    public static class Product
    {
        public const string Name = "ZALROREN League 2027";
        /// <summary>
        /// Gives "ZALROREN League 2027.exe". The running-process check strips the extension back off.
        /// </summary>
        public const string ExeName = Name + ".exe";
        public const string UserDataDir = "zalroren-launcher";
        public const string DefaultFolderName = "zalroren-launcher";
        public const string ChoiceFileName = "installer-choice.json";
        public const string TermsUrl = "https://game-portal.example/agb";
        public const string PrivacyUrl = "https://company-site.example/datenschutz";
        public const string PayloadResource = "payload.exe";

        /// <summary>
        /// Returns the value of the first attribute whose key matches exactly (ordinal,
        /// case-sensitive), or null when none does.
        /// </summary>
        static string Meta(string key)
        {
            foreach (var a in Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>())
                if (a.Key == key) return a.Value;
            return null;
        }

        public static string Version => Meta("AppVersion") ?? "0.0.0";
        public static long InstallBytes
        {
            get
            {
                long b;
                // A missing, unparsable, zero or negative value falls back to 600 MiB, which is
                // 629145600 bytes.
                return long.TryParse(Meta("InstallBytes"), out b) && b > 0 ? b : 600L * 1024 * 1024;
            }
        }

        public static bool HasPayload =>
            Assembly.GetExecutingAssembly().GetManifestResourceInfo(PayloadResource) != null;
    }
}
