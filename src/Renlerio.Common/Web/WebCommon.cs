using System.Web;

namespace Renlerio.Common.Web
{
	public static class WebCommon
	{
		/// <summary>
		/// The MIME type of a file extension (such as ".pdf"); application/octet-stream when not known.
		/// </summary>
		public static string GetKnownMimeType(string extension)
		{
			return MimeMapping.GetMimeMapping("file" + extension);
		}
	}
}
