/*
 * Contract that each branding platform fills: identifier, display name and resource dictionary
 * location.
 */
using System;
using System.Windows;

namespace SetupHelper.Platform
{

    public abstract class Platform
    {
        public abstract string Id { get; }

        public abstract string Name { get; }

        public abstract Uri Resources { get; }
    }
}
