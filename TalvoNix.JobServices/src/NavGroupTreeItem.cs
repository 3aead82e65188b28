/*
 * Defines the base type for items in main-menu tree views, holding an ID, a parent ID, a caption
 * and an image; each subclass decides through GetIsEnabled whether its item is enabled.
 * TreeItemUtil builds one ImageList for a set of items and writes each item's index into that list
 * back onto the item. It also holds a static delegate, set through SetReportTreeItemFunction, that
 * RefreshReportList invokes.
 */
using System.Drawing;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using System.Collections.Generic;
using System.Windows.Forms;
using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Abstract class for all tree items used by tree views in main menu dialogs.
	/// </summary>
	/// <exclude />
	public abstract class NavGroupTreeItem
	{
		#region fields

		protected internal string mID;
		protected internal string mParentID;
		protected string mCaption;
		protected string mImageName;
		protected TalvoNix.SecurityServices.Action mAction;

		#endregion

		#region properties

		public string ID
		{
			get { return mID; }
		}

		public string ParentID
		{
			get { return mParentID; }
		}

		public string Caption
		{
			get { return mCaption; }
		}

		public int ImageIndex
		{
			get { return mImageIndex; }
			set { mImageIndex = value; }
		}

		public string ImageName
		{
			get { return mImageName; }
			set { mImageName = value; }
		}

		#endregion

		#region constructors

		protected NavGroupTreeItem()
		{
		}
		#endregion

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares reference fields such as
		/// mAction with the original.
		/// </summary>
		public virtual NavGroupTreeItem TypedClone()
		{
			return (NavGroupTreeItem)MemberwiseClone();
		}

		public abstract bool GetIsEnabled(Job formJob, bool isReportDialog, IMainDialog mainDialog);

		/// <summary>
		/// Stays -2 until GetImageList assigns an index to an item with an image name.
		/// </summary>
		protected int mImageIndex = -2;
	}

	public class TreeItemUtil
	{
		public static void RefreshReportList()
		{
			if (mReportTreeItemFunction != null)
			{
				// The list the delegate returns is discarded.
				mReportTreeItemFunction();
			}
		}

		public static ImageList GetImageList(List<NavGroupTreeItem> treeItems)
		{
			ImageList imageList = new ImageList();
			foreach (NavGroupTreeItem treeItemInfo in treeItems)
			{
				if (!string.IsNullOrEmpty(treeItemInfo.ImageName))
				{
					// Items that share an image name reuse one entry, so each bitmap is loaded
					// once.
					int imageIndex = imageList.Images.IndexOfKey(treeItemInfo.ImageName);
					if (imageIndex < 0)
					{
						Bitmap bitmap = ImageUtility.GetImage(treeItemInfo.ImageName, true);
						if (bitmap != null)
						{
							// Add appends, so the new image's index is the count before the Add.
							imageIndex = imageList.Images.Count;
							imageList.Images.Add(treeItemInfo.ImageName, bitmap);
						}
					}
					// If no bitmap could be loaded, IndexOfKey's -1 is stored.
					treeItemInfo.ImageIndex = imageIndex;
				}
			}
			return imageList;
		}

		public static void SetReportTreeItemFunction(Func<List<NavGroupTreeItem>> func)
		{
			mReportTreeItemFunction = func;
		}

		private static Func<List<NavGroupTreeItem>> mReportTreeItemFunction;
	}
}
