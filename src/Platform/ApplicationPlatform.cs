/*
 * Chooses the branding platform once, at type initialization, from the constant
 * ReplacingConstants.PlatformId. It exposes that platform's id, display name and resource
 * dictionary URI through static shortcuts. Matching against each platform's Identifier ignores
 * case, and a blank or unrecognized value selects the same default as the first entry of All().
 */
using System;

namespace SetupHelper.Platform
{
    public static class ApplicationPlatform
    {
        /// <summary>
        /// Builds a new array on each call, holding the three shared singletons.
        /// </summary>
        public static Platform[] All()
        {
            return new Platform[]
            {
                Pelvato.Instance,
                IxmeVex.Instance,
                DrasaTec.Instance,
            };
        }
        public static string Id => Instance.Id;
        public static string Name => Instance.Name;
        public static Uri Resources => Instance.Resources;

        private static Platform GetPlatform()
        {
            const string CurrentPlatform = ReplacingConstants.PlatformId;
            if (string.IsNullOrWhiteSpace(CurrentPlatform))
            {
                return Pelvato.Instance;
            }
            else if (CurrentPlatform.Equals(IxmeVex.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return IxmeVex.Instance;
            }
            else if (CurrentPlatform.Equals(DrasaTec.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return DrasaTec.Instance;
            }
            else
            {
                return Pelvato.Instance;
            }
        }

        public static Platform Instance { get; } = GetPlatform();
    }
}
