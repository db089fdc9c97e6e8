/*
 * Static file helpers. Most methods take names relative to the models folder under
 * persistentDataPath and resolve them with GetPathForFile. The FilePath variants take full paths
 * as given. The Resources variants write under Assets/Elrolix/Resources and read back through
 * Resources.Load, with '/' flattened to '-'.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Elrolix;

namespace Elrolix.Dictionaries
{
	public static class FileHelper
	{
		private static string GetResourcesFolderPath()
		{
			return "Assets/Elrolix/Resources";
		}

		/// <summary>
		/// All relative paths are rooted at persistentDataPath/Elrolix/Models.
		/// </summary>
		public static void CheckRelativeFolder(string folderPath = "")
		{
			CheckFolder(Application.persistentDataPath + "/Elrolix/Models/" + folderPath);
		}
		
		/// <summary>
		/// CreateDirectory also creates any missing parent folders.
		/// </summary>
		public static void CheckFolder(string folderPath)
		{
			if (!Directory.Exists(folderPath))
				Directory.CreateDirectory(folderPath);
		}
		
		internal static string GetPathForFile(string name)
		{
			return Application.persistentDataPath + "/Elrolix/Models/" + name;
		}

		public static void SaveToFile(string aFileName, string data)
		{
			File.WriteAllText(GetPathForFile(aFileName), data);
		}

		public static void SaveSprite(string aFileName, Sprite sprite, bool toResources = false)
		{
			if (sprite == null)
				return;

			var extension = Path.GetExtension(aFileName)?.ToLower(CultureInfo.InvariantCulture);
			// ".jpg" and ".jpeg" in any case encode as JPG; every other extension, or none,
			// encodes as PNG.
			var bytes = extension == ".jpg" || extension == ".jpeg" ? sprite.texture.EncodeToJPG() : sprite.texture.EncodeToPNG();
			File.WriteAllBytes(toResources ? GetPathForResourcesFile(aFileName) : GetPathForFile(aFileName), bytes);
		}

		public static string RemoveExtension(string path)
		{
			// Cuts at the last dot anywhere in the string. For example, "img/a.png" gives "img/a",
			// while "v1.2/a" gives "v1".
			var index = path.LastIndexOf('.');
			if (index < 0)
				return path;
			return path.Substring(0, index);
		}
		
		public static Sprite LoadSprite(string aFileName, Vector4 border, int pixelsPerUnit)
		{
			var fullPath = GetPathForFile(aFileName);
			if (string.IsNullOrEmpty(fullPath))
				return null;
			
			if (File.Exists(fullPath))
			{
				byte[] bytes = File.ReadAllBytes(fullPath);
				// A 1x1 placeholder; LoadImage resizes it to the decoded image, so the Rect below
				// covers the full picture.
				Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				texture.wrapMode = TextureWrapMode.Clamp;
				texture.LoadImage(bytes);
				return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit, 0, SpriteMeshType.FullRect, border);
			}
			return null;
		}

		public static string GetPathForResourcesFile(string name)
		{
			return GetResourcesFolderPath() + "/" + name;
		}

		public static void RemoveResourcesFolder()
		{
			var fullOutputFolderPath = GetResourcesFolderPath();
			if(Directory.Exists(fullOutputFolderPath))
				Directory.Delete(fullOutputFolderPath, true);
		}
		public static void SaveToResourcesFile(string aFileName, string data)
		{
			// For example, "dicts/items" is written as "dicts-items.json". LoadFromResourcesFile
			// flattens names the same way and loads without the extension.
			aFileName = aFileName.Replace('/', '-');
			var path = GetPathForResourcesFile(aFileName + ".json");
			UnityUtils.CheckAndCreateDirectoryForFile(path);
			File.WriteAllText(path, data);
		}
		
		public static void SaveToFilePath(string aFilePath, string data)
		{
			File.WriteAllText(aFilePath, data);
		}
		
		public static string LoadFromFilePath(string aFilePath)
		{
			if (!File.Exists(aFilePath))
				return null;
			return File.ReadAllText(aFilePath);
		}
		
		public static void DeleteFileAtPath(string aFilePath)
		{
			File.Delete(aFilePath);
		}

		public static string LoadFromFile(string aFileName)
		{
			var path = GetPathForFile(aFileName);
			if (File.Exists(path))
			{
				return File.ReadAllText(path);
			}
			return null;
		}

        public static bool IsFileExistsInStorage(string aFileName)
        {
	        return File.Exists(GetPathForFile(aFileName));
        }
		
		public static string LoadFromResourcesFile(string aFileName)
		{
			var textAsset = Resources.Load<TextAsset>(aFileName.Replace('/', '-'));
			return textAsset != null ? textAsset.text : null;
		}
		
		public static void CopyFile(string sourceFile, string destFile)
		{
			sourceFile = GetPathForFile(sourceFile);
			destFile = GetPathForFile(destFile);
			
			if (!File.Exists(sourceFile))
				return;

			var destDirectory = Path.GetDirectoryName(destFile);
			if (!Directory.Exists(destDirectory))
				Directory.CreateDirectory(destDirectory);
			
			File.Copy(sourceFile, destFile, true);
		}
		
		/// <summary>
		/// Files are moved rather than copied by the helper, and the emptied source tree is then
		/// deleted.
		/// </summary>
		public static void MoveDirectory(string sourceDir, string destDir)
		{
			CopyDirectory(sourceDir, destDir);
			var directory = new DirectoryInfo(GetPathForFile(sourceDir));
			if(directory.Exists)
				directory.Delete(true);
		}
		
		public static void CopyDirectory(string sourceDir, string destDir)
		{
			sourceDir = GetPathForFile(sourceDir);
			destDir = GetPathForFile(destDir);
			
			CopyDirectoryPrivate(sourceDir, destDir);
		}
		
		private static void CopyDirectoryPrivate(string sourceDir, string destDir)
		{
			var dir = new DirectoryInfo(sourceDir);

			if (!dir.Exists)
				return;
			
			// Subfolders are listed before the destination is created, so a destination nested
			// inside the source is not walked into.
			var dirs = dir.GetDirectories();
			// If the destination directory doesn't exist, create it.       
			if (!Directory.Exists(destDir))
				Directory.CreateDirectory(destDir);

			// Get the files in the directory and move them to the new location.
			var files = dir.GetFiles();
			foreach (var file in files)
			{
				var tempPath = Path.Combine(destDir, file.Name);
				// FileInfo.MoveTo fails if the target exists, so any existing file there is
				// deleted first.
				if(File.Exists(tempPath))
					File.Delete(tempPath);
				file.MoveTo(tempPath);
			}

			// Process subdirectories and their contents the same way.
			foreach (var subdir in dirs)
			{
				var tempPath = Path.Combine(destDir, subdir.Name);
				CopyDirectoryPrivate(subdir.FullName, tempPath);
			}
		}
	}
}
