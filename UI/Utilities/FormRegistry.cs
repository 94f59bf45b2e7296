/*
 * Holds references to the main command-line form and the settings dialog so other code can reach
 * them. Both start null, Program sets the command-line form after creating it, and the setters
 * store values without checks.
 */
using UI.CustomForms;

namespace UI.Utilities
{
    public class FormRegistry
    {
        #region Properties

        private CommandLineForm commandLineForm;
        public CommandLineForm CommandLineForm
        {
            get
            {
                return commandLineForm;
            }
            set
            {
                commandLineForm = value;
            }
        }

        private SettingsDialog settingsDialog;
        public SettingsDialog SettingsDialog
        {
            get
            {
                return settingsDialog;
            }
            set
            {
                settingsDialog = value;
            }
        }
        #endregion
    }
}
