using System;
using System.IO;
using System.Windows.Forms;
using PluginCore;
using log4net;
using log4net.Core;
using log4net.Config;
using log4net.Appender;

namespace LocalSearch
{
	internal class SearchObject : IFilterableFileObject, IComparable<SearchObject>
	{
		private string fileName;

		private string filePath;

		/// <summary>
		/// Initializes a new record
		/// </summary>
		/// <param name="name">File name</param>
		/// <param name="description">File containing folder</param>
		public SearchObject(string name, string description)
		{
			this.fileName = name;
			this.filePath = description;
		}

		/// <summary>
		/// Gets file name
		/// </summary>
		public string Name
		{
			get { return fileName; }
			set { this.fileName = value; }
		}

		/// <summary>
		/// Gets file type
		/// </summary>
		public string Type
		{
			get
			{
				// Type code separates file objects from other entries; CompareTo orders by it
				// first, so the two kinds stay grouped.
				if (this is FileObject)
					return "275";
				else
					return "203";
			}
		}

		/// <summary>
		/// Gets file containing folder
		/// </summary>
		public string Description
		{
			get { return filePath; }
			set { this.filePath = value; }
		}

		/// <summary>
		/// Gets file full path
		/// </summary>
		public string Path
		{
			get { return System.IO.Path.Combine(this.filePath, this.fileName); }
			// Path is read-only in practice; it is always derived from folder and name.
			set { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Returns a common string representation with file name
		/// </summary>
		/// <returns>File name as string</returns>
		public override string ToString()
		{
			return fileName;
		}

		/// <summary>
		/// Gets the name of the owner for the file
		/// </summary>
		public string PluginName
		{
			get { return LocalSearch.PLUGIN_NAME; }
		}

		public bool PaintOverlay
		{
			get { return true; }
		}

		public int CompareTo(SearchObject obj)
		{
			//FSfolders go for up
			int typesCompare = this.Type.CompareTo(obj.Type);
			if (typesCompare != 0)
			{
				return typesCompare;
			}

			// Names are compared culture-sensitively and case-sensitively, unlike the
			// case-insensitive matching.
			int namesCompare = this.fileName.CompareTo(obj.fileName);

			if (namesCompare != 0)
				return namesCompare;

			//typically the same, except inner files not from root folders
			if (this.filePath == null) return 0;
			else return this.filePath.CompareTo(obj.filePath);
		}
	}
}
