using System.CodeDom.Compiler;
using Android.Runtime;

namespace Infrastructure.Devices.Printer.Base
{
	[GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		static Resource ()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}
		
		public class Attribute
		{
			static Attribute ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}

			private Attribute ()
			{
			}
		}
	}
}
