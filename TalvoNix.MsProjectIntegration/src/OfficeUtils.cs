/*
 * Releases the COM runtime wrapper of a non-null object through Marshal.ReleaseComObject.
 */
namespace TalvoNix.MsProjectIntegration
{
	public class OfficeUtils
	{      
		public static void Nr(object o)
		{
			if(o != null)
			{
				try
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
				}
				finally
				{
					o = null;
				}
			}
		}
	}
}
