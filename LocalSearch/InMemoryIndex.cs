using System.Collections.Generic;
using LocalSearch.Computer;
using PluginCore;

namespace LocalSearch
{
	/// <summary>
	/// An index of the drives' file and folder names, built drive by drive, then searched by name.
	/// </summary>
	internal interface InMemoryIndex
	{
		void AppendDrive(Drive dr);

		void Create();

		void Prepare();

		List<IFilterableObject> Find(string pattern);
	}
}
