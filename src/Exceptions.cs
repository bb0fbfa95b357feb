/*
 * URL validation errors share an abstract base derived from ApplicationException.
 * MalformedUrlException carries the offending URL in BadUrl, while InvalidUrlException records in
 * IsBlankUrl whether the URL was missing. InvalidCrmUrlException only narrows the latter to CRM
 * URLs and adds no state.
 */
using System;

namespace Renlerio.MSCrm.Core {
	public abstract class MSCrmCoreException : ApplicationException {
		protected MSCrmCoreException() { }
		protected MSCrmCoreException(string message) : base(message) {}
	}

	public sealed class MalformedUrlException : MSCrmCoreException {
		/// <summary>
		/// Leaves BadUrl null and uses the base exception's default message.
		/// </summary>
		public MalformedUrlException() {}
		public MalformedUrlException(string badUrl)					: base() { BadUrl = badUrl; }
		public MalformedUrlException(string badUrl, string message) : base(message) { BadUrl = badUrl; }

		public string BadUrl { get; private set; }
	}

	public class InvalidUrlException : MSCrmCoreException {
		public InvalidUrlException() {}
		public InvalidUrlException(bool isBlankUrl)						: base() { IsBlankUrl = isBlankUrl; }
		public InvalidUrlException(bool isBlankUrl, string message) : base(message) { IsBlankUrl = isBlankUrl; }

		public bool IsBlankUrl { get; private set; }
	}

	public sealed class InvalidCrmUrlException : InvalidUrlException {
		public InvalidCrmUrlException() {}
        public InvalidCrmUrlException(bool isBlankUrl) : base(isBlankUrl) { }
		public InvalidCrmUrlException(bool isBlankUrl, string message) : base(isBlankUrl, message) {}
	}
}
