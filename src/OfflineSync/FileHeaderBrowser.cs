/*
 * Walks a directory tree and returns a FileHeader for each file to synchronize, in a client or
 * server mode fixed by the factory methods. Each file is tested against an exclude list of
 * wildcard tokens compiled to regular expressions. Recursion skips or restricts certain site
 * subdirectories. In server mode some directories also get a database-specific file filter and a
 * rewritten client file name. Path tests use lowercased paths with backslash separators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Renlerio.Common.DataAccess;
using Renlerio.Common.Utility;

namespace Renlerio.MSCrm.Core.OfflineSync
{
	public class FileHeaderBrowser
	{
		private enum SpecialPath
		{
			None,

			SiteConfig,

			SiteScripts
		}

		private struct SyncFileInfo
		{
			public String FileName;

			public Regex Pattern;
		}

		/// <summary>
		/// One entry per semicolon-separated token of the exclude pattern, holding the trimmed text
		/// and its compiled regex.
		/// </summary>
		private readonly SyncFileInfo[] _excludeList;

		private String _uiStyle;

		private List<Guid> _publishSets;

		private FileHeaderBrowserMode _mode;

		private FileHeaderBrowser(String excludePattern)
		{
			var excludeTokens = excludePattern.Split(';');

			_excludeList = new SyncFileInfo[excludeTokens.Length];

			for (var i = 0; i < excludeTokens.Length; i++)
			{
				var fileName = excludeTokens[i].Trim();

				_excludeList[i] = new SyncFileInfo
				{
					FileName = fileName,

					Pattern = new Regex(getRegPattern(fileName), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.ExplicitCapture)
				};
			}

			
		}

		public static FileHeaderBrowser ServerBrowser(String excludePattern, String uiStyle, List<Guid> publishSets)
		{
			// The caller's pattern is appended with no separator, so only a leading semicolon
			// makes it separate tokens; for example ";*.log" adds the token *.log.
			var rootPattern = String.IsNullOrEmpty(excludePattern)
				? "web*.config; settings*.config; *.asmx; *.InstallLog; *.InstallState"
				: "web*.config; settings*.config; *.asmx; *.InstallLog; *.InstallState" + excludePattern;

			// uiStyle is lowercased to match the lowercased child paths compared in
			// shouldRecurseChildPath.
			return new FileHeaderBrowser(rootPattern)
				   {
					   _uiStyle = uiStyle.ToLowerInvariant(), 
					   _mode = FileHeaderBrowserMode.Server, 
					   _publishSets = publishSets
				   };
		}

		public static FileHeaderBrowser ClientBrowser()
		{
			return new FileHeaderBrowser("web.config; *.exe")
			{
				_mode = FileHeaderBrowserMode.Client
			};
		}

		public FileHeader[] GetFileHeaders(String rootDirectory)
		{
			return getFiles(rootDirectory);
		}

		public FileHeaderBrowserMode Mode { get { return _mode; } }

		/// <summary>
		/// Turns a wildcard token into an anchored regex: * becomes a lazy run of any characters, ?
		/// any one character and . a literal dot, and other characters are copied unescaped. For
		/// example web*.config becomes ^web(.*?)\.config$.
		/// </summary>
		private static String getRegPattern(IEnumerable<char> item)
		{
			var strBld = new StringBuilder();

			strBld.Append("^");

			foreach (var c in item)
			{
				switch (c)
				{
					case '*':
						{
							strBld.Append("(.*?)");
						}
						break;

					case '.':
						{
							strBld.Append("\\.");
						}
						break;

					case '?':
						{
							strBld.Append(".");
						}
						break;

					default:
						{
							strBld.Append(c);
						}
						break;
				}
			}

			strBld.Append("$");

			return strBld.ToString();
		}

		private FileHeader[] getFiles(String rootDirectory)
		{
			if (!Directory.Exists(rootDirectory)) return new FileHeader[0];

			var dictionary = new List<FileHeader>();

			// Lowercasing the root, like each child path in recurseFiles, lets the lowercase
			// EndsWith checks match directories whatever their case on disk.
			rootDirectory = rootDirectory.ToLowerInvariant();

			recurseFiles(rootDirectory, rootDirectory, dictionary);

			return dictionary.ToArray();
		}

		private Boolean isServerMode()
		{
			return _mode == FileHeaderBrowserMode.Server;
		}

		private Boolean isClientMode()
		{
			return FileHeaderBrowserMode.Client == _mode;
		}

		private void recurseFiles(String basePath, String path, List<FileHeader> list)
		{
			var fileFilter = "*.*";

			var specialPath = SpecialPath.None;

			// In server mode the config directory yields only XML files with the database name
			// between underscores. The publish archive directory yields only files prefixed by a
			// listed publish set id, one pattern per id joined by semicolons, e.g. two ids give
			// id1_*.*;id2_*.*.
			if (isServerMode())
			{
				if (path.EndsWith("renlerio\\site\\config"))
				{
					specialPath = SpecialPath.SiteConfig;

					fileFilter = String.Format("*_{0}_*.xml", DataContext.Current.DatabaseName);
				}
				else if (path.EndsWith("renlerio\\site\\scripts"))
				{
					specialPath = SpecialPath.SiteScripts;
				}
				else if (path.EndsWith("renlerio\\offlinesync\\publisharchives"))
				{
					var fileFilterSB = new DelimitedString(";"); ;

					foreach (var pubId in this._publishSets)
						fileFilterSB.Append(String.Concat(pubId, "_*.*"));

					fileFilter = fileFilterSB.ToString();
				}
			}

			// Each pattern is listed on its own; a file is added only if it passes the exclude
			// list and fixupFileName, and it is built relative to basePath.
			var filePatterns = fileFilter.Split(';');

			foreach (var filePattern in filePatterns)
			{
				foreach (var fileName in Directory.GetFiles(path, filePattern))
				{
					var fileInfo = new FileInfo(fileName);

					if (!isFileValidForSynchronization(fileInfo.FullName)) continue;

					var header = FileHeader.Build(basePath, fileInfo);

					if (fixupFileName(specialPath, header))
						list.Add(header);
				}
			}

			foreach (var childDirName in Directory.GetDirectories(path))
			{
				var childPath = childDirName.ToLowerInvariant();

				var recurseChildPath = shouldRecurseChildPath(path, childPath);

				if (recurseChildPath) recurseFiles(basePath, childPath, list);
			}
		}

		/// <summary>
		/// Client mode skips the site config, controls, images and scripts subtrees. Server mode
		/// enters only the common folder and the configured UI style's folder under styles, and
		/// elsewhere skips services, config, controls, images and scripts.
		/// </summary>
		private Boolean shouldRecurseChildPath(String parentDir, String childDir)
		{
			if (isClientMode())
			{
				return !hasChildPathMatch(childDir, new[] { "\\renlerio\\site\\config", "\\renlerio\\site\\controls", "\\renlerio\\site\\images", "\\renlerio\\site\\scripts" });
			}

			if (parentDir.EndsWith("\\renlerio\\site\\styles"))
			{
				return hasChildPathMatch(childDir, new[] { "\\renlerio\\site\\styles\\common", "\\renlerio\\site\\styles\\" + _uiStyle });
			}
			
			return !hasChildPathMatch(childDir, new[] { "\\renlerio\\services", "\\renlerio\\site\\config", "\\renlerio\\site\\controls", "\\renlerio\\site\\images", "\\renlerio\\site\\scripts" });
		}

		/// <summary>
		/// EndsWith matches only the named directory itself, e.g. c:\web\renlerio\site\images;
		/// since it is not entered, nothing below it is visited.
		/// </summary>
		private static Boolean hasChildPathMatch(String childDir, IEnumerable<String> dirList)
		{
			return dirList.Any(childDir.EndsWith);
		}

		/// <summary>
		/// Returns whether to keep the header. Client mode and ordinary directories keep every
		/// file, while the site config and scripts directories keep only names that match the
		/// database pattern and get a ClientFileName without the database name.
		/// </summary>
		private Boolean fixupFileName(SpecialPath specialPath, FileHeader header)
		{
			var include = true;

			if (isServerMode())
			{
				switch (specialPath)
				{
					case SpecialPath.None:
						{
							
						}
						break;

					case SpecialPath.SiteConfig:
						{
							// The database name is inserted without escaping, so regex characters
							// in it change the pattern. For a_db_x.xml with database db, the
							// client name becomes a_Renlerio_Offline_x.xml.
							var siteConfig = new Regex(String.Format("(?'PREFIX'.+_)(?'DATABASE'{0})(?'SUFFIX'_.+\\.xml)", DataContext.Current.DatabaseName), RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

							var siteConfigFileMatch = siteConfig.Match(header.FileName);

							if (siteConfigFileMatch.Success)
								header.ClientFileName = siteConfigFileMatch.Groups["PREFIX"].Value + "Renlerio_Offline" + siteConfigFileMatch.Groups["SUFFIX"].Value;
							else
								include = false;
						}
						break;

					case SpecialPath.SiteScripts:
						{
							var siteScripts = new Regex(String.Format("(?'DATABASE'{0})(?'SUFFIX'_DependentLists\\.js)", DataContext.Current.DatabaseName), RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

							var siteScriptsFileMatch = siteScripts.Match(header.FileName);

							// db_DependentLists.js becomes Renlerio_Offline_DependentLists.js.
							if (siteScriptsFileMatch.Success)
								header.ClientFileName = "Renlerio_Offline" + siteScriptsFileMatch.Groups["SUFFIX"].Value;
							else
								include = false;
						}
						break;

					default:
						{
							throw new ArgumentException("Invalid special path specification.");
						}
				}
			}

			return include;
		}

		/// <summary>
		/// Rejects a file if any token equals its bare name or is a case-sensitive suffix of its
		/// full path, or if the token's regex matches the bare name or the whole path.
		/// </summary>
		private Boolean isFileValidForSynchronization(String fileName)
		{
			var shortFileName = Path.GetFileName(fileName);

			for (var i = 0; i < this._excludeList.Length; i++)
			{
				var excludeList = this._excludeList[i].FileName;

				// Exact comparison is case-sensitive, but the regex check below ignores case. An empty
				// token is no suffix of a name.
				if ((shortFileName == excludeList) || (excludeList.Length > 0 && fileName.EndsWith(excludeList))) return false;

				if (this._excludeList[i].Pattern.IsMatch(shortFileName) || this._excludeList[i].Pattern.IsMatch(fileName))
				{
					return false;
				}
			}

			return true;
		}
	}
}
