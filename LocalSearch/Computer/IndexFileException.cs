/*
 * A serializable exception with the usual constructors, including the protected one that rebuilds
 * an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace LocalSearch.Computer
{
	[Serializable]
	public class IndexFileException : Exception {
		public IndexFileException() {}
		public IndexFileException(String message) : base(message) {}
		public IndexFileException(String message, Exception inner) : base(message, inner) {}

		protected IndexFileException( SerializationInfo info, StreamingContext context )
			: base(info, context) {}
	}
}
