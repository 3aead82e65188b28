using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DevExpress.Utils.Svg;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The program's icons by file name ("EditNew.svg", "SyncWorking.png", ...). They are read from
	/// the Images folder beside the program; a vector (.svg) name is served by the raster file of
	/// the same name (.png) there. Loaded images are cached by name and size when asked.
	/// </summary>
	public static class ImageUtility
	{
		private const string ImagesFolderName = "Images";
		private static readonly string[] RasterExtensions = { ".png", ".bmp", ".ico", ".gif" };
		private static readonly Dictionary<string, Bitmap> mCache = new Dictionary<string, Bitmap>(StringComparer.OrdinalIgnoreCase);
		private static readonly object mLock = new object();

		/// <summary>The size of ribbon and menu icons.</summary>
		public static Size IconSize { get; set; } = new Size(16, 16);

		/// <summary>The size of the picker (pick register) button images.</summary>
		public static Size PickerIconSize { get; set; } = new Size(16, 16);

		public static string ImagesPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ImagesFolderName); }
		}

		/// <summary>
		/// The image at icon size; an empty (transparent) icon when the image file is not there.
		/// </summary>
		public static Bitmap GetImage(string imageName, bool useCache)
		{
			return GetImage(imageName, IconSize, useCache) ?? new Bitmap(IconSize.Width, IconSize.Height);
		}

		/// <summary>
		/// The image at the given size; null when the image file is not there.
		/// </summary>
		public static Bitmap GetImage(string imageName, Size size, bool useCache)
		{
			if (string.IsNullOrEmpty(imageName))
				return null;

			string key = imageName + "|" + size.Width + "x" + size.Height;
			lock (mLock)
			{
				Bitmap image;
				if (useCache && mCache.TryGetValue(key, out image))
					return image;

				image = Load(imageName, size);
				if (useCache && image != null)
					mCache[key] = image;
				return image;
			}
		}

		public static SvgImage GetSvgImage(string imageName, bool useCache)
		{
			return GetImage(imageName, IconSize, useCache);
		}

		public static Bitmap GetBitmapImage(string imageName, bool useCache)
		{
			return GetImage(imageName, useCache);
		}

		public static Bitmap GetPickerImage(string imageName, bool useCache)
		{
			return GetImage(imageName, PickerIconSize, useCache);
		}

		private static Bitmap Load(string imageName, Size size)
		{
			string path = FindFile(imageName);
			if (path == null)
				return null;

			using (Image source = Image.FromFile(path))
			{
				return new Bitmap(source, size);
			}
		}

		private static string FindFile(string imageName)
		{
			string path = Path.Combine(ImagesPath, imageName);
			string extension = Path.GetExtension(imageName);
			if (File.Exists(path) && !string.Equals(extension, ".svg", StringComparison.OrdinalIgnoreCase))
				return path;

			foreach (string rasterExtension in RasterExtensions)
			{
				string raster = Path.ChangeExtension(path, rasterExtension);
				if (File.Exists(raster))
					return raster;
			}
			return null;
		}
	}
}
