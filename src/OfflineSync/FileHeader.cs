/*
 * Describes one file for XML exchange: its id, server and client names, MIME type, size,
 * modification time and folder relative to a root. Build fills a header from a FileInfo with the
 * client name equal to the server name. Later code may change the client name, so
 * GetServerFilePath and GetClientFilePath can differ.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Renlerio.MSCrm.Core.OfflineSync
{
	[XmlRoot("header")]
	[DebuggerDisplay("File Name: {FileName} ({FileId})")]
	public sealed class FileHeader
	{
		private Guid _guid;

		private String _fileName;

		private String _clientFileName;

		private String _fileType;

		private Int64 _fileSize;

		private String _dateModifiedStr;

		private String _targetFolder;

		private Boolean _deleted;

		/// <summary>
		/// Describes a file relative to rootPath. A file directly in rootPath gets an empty target
		/// folder. A trailing separator on rootPath is ignored.
		/// </summary>
		public static FileHeader Build(String rootPath, FileInfo file)
		{
			rootPath = rootPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			// Example: root c:\site\ is trimmed to c:\site, and a file in c:\site\scripts gives
			// target folder scripts once the root and one separator are skipped. The equality test
			// is ordinal and case-sensitive.
			var fileDirectory = Path.GetDirectoryName(file.FullName);

			// The "R" format writes the UTC write time in the culture-invariant RFC 1123 pattern,
			// which DateModified parses back.
			var result = new FileHeader
			             	{
			             		FileName = file.Name,
			             		ClientFileName = file.Name,
								FileType = getMimeType(file.Name),
								TargetFolder = (rootPath == fileDirectory) ? string.Empty : fileDirectory.Substring(rootPath.Length + 1),
								DateModifiedStr = file.LastWriteTimeUtc.ToString("R"),
								FileSize = file.Length,
			             	};

			return result;
		}

		/// <summary>
		/// An empty id is replaced by a new Guid on first read and then kept, so a header gets a
		/// stable id once read or serialized.
		/// </summary>
		[XmlAttribute("id")]
		public Guid FileId
		{
			get
			{
				if (Guid.Empty == _guid) _guid = Guid.NewGuid();
				return _guid;
			}
			set { _guid = value; } 
		}

		[XmlElement("fileName")]
		public String FileName
		{
			get { return _fileName; }
			set { _fileName = value; } 
		}

		[XmlElement("clientFileName")]
		public String ClientFileName
		{
			get { return _clientFileName; }
			set { _clientFileName = value; }
		}

		[XmlElement("fileType")]
		public String FileType
		{
			get { return _fileType; }
			set { _fileType = value; }
		}

		[XmlElement("fileSize")]
		public Int64 FileSize
		{
			get { return _fileSize; }
			set { _fileSize = value; }
		}

		[XmlElement("dateModified")]
		public String DateModifiedStr
		{
			get { return _dateModifiedStr; }
			set { _dateModifiedStr = value; }
		}

		[XmlIgnore]
		public DateTime DateModified { get { return DateTime.Parse(_dateModifiedStr); } }

		[XmlElement("target")]
		public String TargetFolder
		{
			get { return _targetFolder; }
			set { _targetFolder = value; }
		}

		/// <summary>
		/// Excluded from XML, so the deleted state lives only in memory; code outside the assembly
		/// can read it through MarkedAsDeleted but cannot set it.
		/// </summary>
		[XmlIgnore]
		internal Boolean Deleted
		{
			get { return _deleted; }
			set { _deleted = value; }
		}

		[XmlIgnore]
		public Boolean MarkedAsDeleted { get { return _deleted; } }

		/// <summary>
		/// Both paths are relative to the root given to Build; with an empty target folder only the
		/// file name remains.
		/// </summary>
		public String GetServerFilePath()
		{
			return Path.Combine(_targetFolder, _fileName);
		}

		public String GetClientFilePath()
		{
			return Path.Combine(_targetFolder, _clientFileName);
		}

		/// <summary>
		/// Matches the extension exactly and case-sensitively, so .JPG or an unlisted extension
		/// gives application/other; for a.min.js the extension is .js.
		/// </summary>
		private static String getMimeType(String fileName)
		{
			var fileType = Path.GetExtension(fileName);

			switch (fileType)
			{
				case ".htm":
				case ".html":
				case ".ashx":
				case ".ascx":
				case ".aspx":
				case ".htc":
					{
						return "text/html";
					}

				case ".dll":
					{
						return "application/dll";
					}

				case ".gif":
					{
						return "image/gif";
					}

				case ".jpg":
				case ".jpeg":
					{
						return "image/jpeg";
					}

				case ".png":
					{
						return "image/png";
					}

				case ".js":
					{
						return "application/javascript";
					}

				case ".xsd":
				case ".xml":
				case ".xsl":
					{
						return "text/xml";
					}

				case ".css":
					{
						return "text/css";
					}
			}
			
			return "application/other";
		}
	}
}
