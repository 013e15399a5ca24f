/*
 * Platform definition selected when the platform constant matches Identifier, ignoring case;
 * Resources points to its WPF resource dictionary inside the SetupHelper assembly, with a new Uri
 * made on every read.
 */
using System;
using System.Windows;

namespace SetupHelper.Platform
{
    public class DrasaTec : Platform
    {
        public const string Identifier = "DrasaTec";

        public override string Id => Identifier;

        public override string Name => "drasaTec";

        public override Uri Resources => new Uri("/SetupHelper;component/Resources/DrasaTec/Resources.xaml", UriKind.RelativeOrAbsolute);

        public static readonly Platform Instance = new DrasaTec();
    }
}
