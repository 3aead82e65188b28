using System;

namespace TalvoNix.DataAccess
{
	// The purpose of this class is to set a viewcontext onto a datacontainer in the constructor then in the c# Disposable pattern the old viewcontext is restored.
	// so you should type this at the begining of a function or a Using block.
	// Passing in a null viewcontext is equivalant to not using this class at all.
	public class ViewContextHelper : IDisposable
	{
		IColumnDataContainer mContainer;
		IViewContext mOldViewContext;
		public ViewContextHelper() { }

		/// <summary>
		/// Replaces the view context of the current data container with the view context
		/// passed in.
		/// Call Dispose() on this object to revert the data container's view context to
		/// the original view context.
		/// Note that passing null in as a value of vewContext is equivalent to using
		/// this object for nothing
		/// </summary>
		/// <param name="container">The IColumnDataContiner whose context needs to be replaced</param>
		/// <param name="viewContext">The context to replace with.</param>
		public ViewContextHelper(IColumnDataContainer container, IViewContext viewContext)
		{
			// With a null context nothing is stored, so Dispose restores nothing.
			if (viewContext == null)
				return;
			mContainer = container;
			mOldViewContext = container.ViewContext;
			mContainer.ViewContext = viewContext;
		}

		public void Set(IColumnDataContainer container, IViewContext viewContext)
		{
			// Restores the previous container's context before taking a new one, so contexts never
			// stack up unrestored.
			if (mContainer != null)
				Dispose();
			if (viewContext == null)
				return;
			mContainer = container;
			mOldViewContext = container.ViewContext;
			mContainer.ViewContext = viewContext;
		}

		public void Dispose()
		{
			// Clearing the fields makes a second Dispose do nothing.
			if (mContainer != null)
			{
				mContainer.ViewContext = mOldViewContext;
				mContainer = null;
				mOldViewContext = null;
			}
		}
	}
}
