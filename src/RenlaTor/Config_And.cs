/*
 * Keeps the app's Android-side state and small screen helpers in one static class. Each preference
 * property reads the default shared preferences of the application context with a fixed default.
 * Each write goes through its own editor and is applied at once, so the next read sees it. The
 * fields notificationShowProId and PsyDetails pass a psychologist between screens, and the helpers
 * build the loading dialog, the logo action bar and phone calls used by the activities.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using EvvaTix;

namespace RenlaTor
{
	/// <summary>
	/// Android side of the configuration: the app's default preferences and what is kept in them,
	/// the psychologist passed to the details screen, and small helpers shared by the screens.
	/// </summary>
	public static class Config_And
	{
		/// <summary>
		/// Rebuilt from ELVOZAApplication.AppVersion on every read.
		/// </summary>
		public static string UserAgent {
			get { return "ELVOZA Android " + ELVOZAApplication.AppVersion; }
		}

		/// <summary>
		/// Looked up again on each access from the application context rather than from an
		/// activity, so it can be used from any screen or without one.
		/// </summary>
		public static ISharedPreferences SharedPreferences {
			get { return PreferenceManager.GetDefaultSharedPreferences(ELVOZAApplication.AppContext); }
		}

		/// <summary>
		/// Id of the psychologist named by a tapped notification, opened once the list is loaded (0: none).
		/// </summary>
		public static int notificationShowProId;

		/// <summary>
		/// Psychologist shown by PsyDetailsActivity (null: the platform card).
		/// </summary>
		public static Psychologue PsyDetails;

		/// <summary>
		/// ACTION_CALL places the call directly instead of opening the dialer, which on Android
		/// needs the CALL_PHONE permission; the number is appended as given after "tel:".
		/// </summary>
		public static void CallTelNumber(string number, Context context)
		{
			Intent intent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + number));
			context.StartActivity(intent);
		}

		public static void SetELVOZALogoActionBar(Android.Support.V7.App.ActionBar actionBar, Context context)
		{
			actionBar.SetDisplayShowTitleEnabled(false);
			actionBar.SetDisplayUseLogoEnabled(true);
			actionBar.SetLogo(Resource.Drawable.icon);
		}

		/// <summary>
		/// Returned unshown: the caller calls Show and must call Dismiss, because the dialog is not
		/// cancelable and the user cannot close it.
		/// </summary>
		public static ProgressDialog GetProgressDialogLoading(Context context)
		{
			ProgressDialog progressDialog = new ProgressDialog(context);
			progressDialog.SetMessage(context.GetString(Resource.String.loading));
			progressDialog.SetCancelable(false);
			return progressDialog;
		}

		#region Preferences
		/// <summary>
		/// Like every string preference below, this reads null until a value has been stored.
		/// </summary>
		public static string UserPassword {
			get { return GetString("UserPassword"); }
			set { PutString("UserPassword", value); }
		}

		/// <summary>
		/// Defaults to true when never set, while the two other flags default to false.
		/// </summary>
		public static bool IsMemoriserIdentifiant {
			get { return SharedPreferences.GetBoolean("IsMemoriserIdentifiant", true); }
			set { PutBoolean("IsMemoriserIdentifiant", value); }
		}

		public static bool IsExigerCodeSecret {
			get { return SharedPreferences.GetBoolean("IsExigerCodeSecret", false); }
			set { PutBoolean("IsExigerCodeSecret", value); }
		}

		public static bool IsNeedLockScreen {
			get { return SharedPreferences.GetBoolean("IsNeedLockScreen", false); }
			set { PutBoolean("IsNeedLockScreen", value); }
		}

		public static string LocalIdentifiant {
			get { return GetString("LocalIdentifiant"); }
			set { PutString("LocalIdentifiant", value); }
		}

		public static string LocalPCAccessKey {
			get { return GetString("LocalPCAccessKey"); }
			set { PutString("LocalPCAccessKey", value); }
		}

		public static string LocalPCLockKey {
			get { return GetString("LocalPCLockKey"); }
			set { PutString("LocalPCLockKey", value); }
		}

		public static string LocalJWT {
			get { return GetString("LocalJWT"); }
			set { PutString("LocalJWT", value); }
		}

		public static string LocalPCTelephone {
			get { return GetString("LocalPCTelephone"); }
			set { PutString("LocalPCTelephone", value); }
		}

		private static string GetString(string key)
		{
			return SharedPreferences.GetString(key, null);
		}

		/// <summary>
		/// Storing null removes the key, as Android's editor does, so the next GetString returns
		/// null again.
		/// </summary>
		private static void PutString(string key, string value)
		{
			ISharedPreferencesEditor editor = SharedPreferences.Edit();
			editor.PutString(key, value);
			editor.Apply();
		}

		private static void PutBoolean(string key, bool value)
		{
			ISharedPreferencesEditor editor = SharedPreferences.Edit();
			editor.PutBoolean(key, value);
			editor.Apply();
		}
		#endregion
	}
}
