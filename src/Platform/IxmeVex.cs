/*
 * Platform definition selected when the platform constant matches Identifier, ignoring case; its
 * display name differs from that identifier, and Resources builds a new Uri to its dictionary on
 * every read.
 */
using System;
using System.Windows;

namespace SetupHelper.Platform
{
    public class IxmeVex : Platform
    {
        public const string Identifier = "IxmeVex";

        public override string Id => Identifier;

        public override string Name => "LorreVia";

        public override Uri Resources => new Uri("/SetupHelper;component/Resources/IxmeVex/Resources.xaml", UriKind.RelativeOrAbsolute);

        public static readonly Platform Instance = new IxmeVex();
    }
}
