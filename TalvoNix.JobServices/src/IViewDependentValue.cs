/*
 * Cloneable, serializable number owned by a business object, with value, display and stored forms.
 * Clone can attach the copy to a new parent.
 */
using System;
using System.Runtime.Serialization;

namespace TalvoNix.JobServices
{
	public interface IViewDependentValue : ICloneable, ISerializable
	{
		BusinessObject ParentObject	{get;}
		double Value	{get;}
		double DisplayValue	{get;}
		double StoredValue	{get;}

		void ApplyFactor(double factor, bool ignoreIsUnit);
		IViewDependentValue Clone(BusinessObject newParent, bool force);
	}
}
