/*
 * Holds one shared set of application services behind a single static instance that the rest of
 * the UI reaches through Instance: settings, image resolver, plugin service, completion service
 * and form registry. The static field initializer builds the instance once, constructing each
 * service in field order and loading the settings in the private constructor before any caller can
 * see the object. The getters always return the same objects, so state put into them, such as the
 * form Program registers, is shared by every caller.
 */
using UI.Utilities;


namespace UI
{
    /// <summary>
    /// Global services.
    /// </summary>
    public class GlobalServices
    {
        #region Class Members
        // Implemented as singleton
        private static readonly GlobalServices instance = new GlobalServices();

        // Configuration settings for the application
        private readonly ProgramSettings programSettings = new ProgramSettings();

        private readonly ImageResolver imageResolver = new ImageResolver();
        private readonly PluginService pluginService = new PluginService();
        private readonly CompletionService completionService = new CompletionService();
        private readonly FormRegistry formRegistry = new FormRegistry();
        #endregion

        #region Constructors
        /// <summary>
        /// GlobalServices constructor.
        /// </summary>
        private GlobalServices()
        {
            // This runs after all field initializers, so the image resolver has already loaded its
            // source bitmap when the settings load.
            programSettings.LoadSettings();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// The singleton instance
        /// </summary>
        public static GlobalServices Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion
        #region Public properties

        public ImageResolver ImageResolverService
        {
            get
            {
                return imageResolver;
            }
        }

        public PluginService PluginService
        {
            get
            {
                return pluginService;
            }
        }

        public ProgramSettings ProgramSettings
        {
            get
            {
                return programSettings;
            }
        }

        public CompletionService CompletionService
        {
            get
            {
                return completionService;
            }
        }

        public FormRegistry FormRegistry
        {
            get
            {
                return formRegistry;
            }
        }
        #endregion
    }
}
