/*
 * Defines the fixed entries shown for the special words exit, settings and help. Each carries a
 * constant name, type string and description. Private constructors force creation through GetOne,
 * which returns a new instance on every call. All three report the same plugin name.
 */
namespace UI.Special
{
    using System;

    using PluginCore;

    abstract class SpecialResult : IFilterableObject
    {
        private readonly string name, type, description;

        protected SpecialResult(string name, string type, string description)
        {
            this.name = name;
            this.type = type;
            this.description = description;
        }

        public string Name
        {
            get { return name; }
            // The name is fixed at construction; any assignment through IFilterableObject throws
            // NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        public string Type
        {
            get { return type; }
        }

        public string Description
        {
            get { return description; }
            // Like Name, the description is read-only in practice; setting it throws.
            set { throw new NotSupportedException(); }
        }

        public string PluginName
        {
            get { return "ObbevelSpecial"; }
        }
    }

    class ExitSpecial : SpecialResult
    {
        private ExitSpecial() : base("Exit", "191", "Close Obbevel App") { }

        public static ExitSpecial GetOne()
        {
            return new ExitSpecial();
        }
    }

    class SettingsSpecial : SpecialResult
    {
        private SettingsSpecial() : base("Settings", "192", "Open the settings of Obbevel App") { }

        public static SettingsSpecial GetOne()
        {
            return new SettingsSpecial();
        }
    }

    class HelpSpecial : SpecialResult
    {
        private HelpSpecial() : base("Help", "193", "Open the help page of Obbevel App") { }

        public static HelpSpecial GetOne()
        {
            return new HelpSpecial();
        }
    }
}
