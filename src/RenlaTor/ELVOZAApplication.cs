/*
 * Android application class that stores its application context and itself in static fields during
 * OnCreate, so static properties can supply the context, the app name string and the package
 * version name anywhere in the process.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
namespace RenlaTor
{
	[Application(Theme="@style/ELVOZA.Theme", Icon="@drawable/icon")]

	public class ELVOZAApplication : Application
	{
		private static ELVOZAApplication instance;

		private static Context context;

		public ELVOZAApplication (IntPtr javaReference, JniHandleOwnership transfer) 
			: base(javaReference, transfer)
		{
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
			// Both statics stay null until this runs, so AppName and AppVersion fail if read
			// earlier.
			context = ApplicationContext;
			instance = this;

		}

		static public Context AppContext
		{
			get { return context; }
		}


		public static ELVOZAApplication Instance
		{
			get { return instance; }
		}


	    public static string AppName
	    {
	        get { return ELVOZAApplication.AppContext.GetString(Resource.String.app_name); }
	    }

        public static string AppVersion
        {
            get
            {
                try
                {
                    return ELVOZAApplication.AppContext.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                }
                catch (Exception) { }
               
                // Any exception from the package lookup ends here and yields an empty string.
                return string.Empty;
            }
        }
	}
}
