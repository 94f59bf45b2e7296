using System.Collections.Generic;

namespace PluginCore
{
    /// <summary>
    /// Basic command interface that must be implemented by every command in the app.
    /// It defines one mandatory method which process given input and returns some result.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Process is the main method of the ICommand class.
        /// It is expected that plugin processes provided input and returns some result
        /// which should be instance of IFilterableObject.
        /// </summary>
        /// <param name="source">List of objects to filter</param>
        /// <param name="args">Arguments given to a command</param>
        /// <returns>Filtered list</returns>
        List<IFilterableObject> Process(List<IFilterableObject> source, string args);

        /// <summary>
        /// Performs some default action on object. May be called by pressing Enter key.
        /// If extended action was requested, special is True.
        /// </summary>
        /// <param name="element">The object to process</param>
        /// <param name="special">Extended action is requested</param>
        void PerformDefaultAction(IFilterableObject element, bool special);
    }
}
