/*
 * A search object for a file, passing name and description straight to SearchObject.
 */
namespace LocalSearch {
	internal class FileObject : SearchObject {
		public FileObject(string name, string description) : base(name, description) {}
	}
}
