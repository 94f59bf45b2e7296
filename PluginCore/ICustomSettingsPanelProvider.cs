/*
 * Supplies a Windows Forms panel for editing settings and applies the panel's values back to the
 * settings.
 */
using System.Windows.Forms;

namespace PluginCore
{
    public interface ICustomSettingsPanelProvider
    {
        Panel GetCustomSettingsPanel();

        void UpdateSettingsFromPanel();
    }
}
