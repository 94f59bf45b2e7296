/*
 * Supplies a fixed result entry for hiding the application, with a constant name, description,
 * type and plugin name. Its setters throw NotSupportedException, so the text cannot be changed.
 */
namespace UI.Special
{
    using System;

    using UI.CustomForms;
    using PluginCore;

    class HideSpecial : IFilterableObject
    {
        public static HideSpecial GetOne()
        {
            return new HideSpecial();
        }
        #region IFilterableObject Members

        public string Name
        {
            get
            {
                return "Hide";
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string Type
        {
            // ResultBox passes this type string to ImageResolver, which parses it as a tile index
            // in its icon sheet.
            get { return "190"; }
        }

        public string Description
        {
            get
            {
                return "Hide Obbevel App in system tray";
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string PluginName
        {
            get { return "ObbevelSpecial"; }
        }

        #endregion
    }
}
