using System.Drawing;

namespace UI.Utilities
{
    /// <summary>
    /// An entry of the completion list: a command or a filter.
    /// </summary>
    public interface ICompletionListItem
    {
        string Label { get; }

        string Description { get; }

        Bitmap Icon { get; }

        string Value { get; }
    }
}
