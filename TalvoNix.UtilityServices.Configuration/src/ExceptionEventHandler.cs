/*
 * Declares a callback type that receives an Exception and returns nothing.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	public delegate void ExceptionEventHandler(Exception e);
}
