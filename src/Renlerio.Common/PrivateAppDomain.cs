using System;
using System.Reflection;

namespace Renlerio.Common
{
	/// <summary>
	/// A disposable scope in which libraries are loaded by file.
	/// </summary>
	public class PrivateAppDomain : IDisposable
	{
		/// <summary>
		/// Loads the library by its file, not through the load-from context.
		/// </summary>
		protected Assembly LoadAssemblyFromFile(string path)
		{
			return Assembly.LoadFile(path);
		}

		public void Dispose()
		{
		}
	}
}
