/*
 * Moves to the previous or next business object starting from a given one. The callback passed to
 * each call judges which objects qualify.
 */
using System;

namespace TalvoNix.JobServices
{
	// INavigator
	//
	// Provides enumeration of items in a subcategory.
	// 
	public interface INavigator
	{
		event EventHandler RefreshRequired;

		bool IsOK	{get;}
		bool SelectBusinessObject(BusinessObject bo);
		bool IsPreviousExists(BusinessObject bo, INavigatorCallback callback);
		bool IsNextExists(BusinessObject bo, INavigatorCallback callback);
		BusinessObject MovePrevious(BusinessObject bo, INavigatorCallback callback);
		BusinessObject MoveNext(BusinessObject bo, INavigatorCallback callback);
	}	// interface INavigator
}
