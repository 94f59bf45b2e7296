/*
 * Stores and loads settings in the data directory path that the caller passes in.
 */
namespace PluginCore
{
    public interface ICustomSettingsStorageProvider
    {
        void StoreSettings(string dataDir);

        void LoadSettings(string dataDir);
    }
}
