using System;

namespace TalvoNix.JobServices
{
	// BusinessObjectChangedEventHandler
	//
	// This delegate is the type of event handler that BusinessObjects clients may register to receive some event when a 
	// a business object property is changed.
	// 
	public delegate void BusinessObjectChangedEventHandler(Object sender, BusinessObject newValue);
}
