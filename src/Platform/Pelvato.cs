/*
 * Default platform definition, also used for a blank or unknown constant; its display name equals
 * its identifier, and Resources builds a new Uri to its dictionary on every read.
 */
using System;
using System.Windows;

namespace SetupHelper.Platform
{
    public class Pelvato : Platform
    {
        public const string Identifier = "Pelvato";

        public override string Id => Identifier;

        public override string Name => Identifier;

        public override Uri Resources => new Uri("/SetupHelper;component/Resources/Pelvato/Resources.xaml", UriKind.RelativeOrAbsolute);

        public static readonly Platform Instance = new Pelvato();
    }
}
