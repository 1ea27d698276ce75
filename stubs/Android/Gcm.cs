// Stand-in of the GCM client library and of the support library's notification builder for
// running the app off-device: the registration id is kept in the device's data folder, and
// messages come from the device's "push" command.
using System;
using Android.App;
using Android.Content;

namespace Gcm.Client
{
	public static class Constants
	{
		public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
		public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
		public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
		public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
	}

	public static class GcmClient
	{
		public static void CheckDevice(Context context) { }
		public static void CheckManifest(Context context) { }

		/// <summary>Makes and stores an id when there is none, then delivers it to the app's receiver on the main looper.</summary>
		public static void Register(Context context, params string[] senderIds) { Android.Device.Current.GcmRegister(); }
		public static bool IsRegistered(Context context) { return GetRegistrationId(context) != null; }
		/// <summary>Null when not registered.</summary>
		public static string GetRegistrationId(Context context) { return Android.Device.Current.GcmRegistrationId; }
	}

	public abstract class GcmServiceBase : Service
	{
		protected GcmServiceBase(params string[] senderIds) { }

		protected abstract void OnRegistered(Context context, string registrationId);
		protected abstract void OnUnRegistered(Context context, string registrationId);
		protected abstract void OnMessage(Context context, Intent intent);
		protected abstract void OnError(Context context, string errorId);
		protected virtual bool OnRecoverableError(Context context, string errorId) { return true; }

		internal void Handle(Intent intent)
		{
			if (intent.Action == Constants.INTENT_FROM_GCM_MESSAGE) OnMessage(this, intent);
			else if (intent.Action == Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK) OnRegistered(this, intent.GetStringExtra("registration_id"));
		}
	}

	/// <summary>Creates the service T for each intent and hands the intent to it.</summary>
	public abstract class GcmBroadcastReceiverBase<T> : BroadcastReceiver where T : GcmServiceBase
	{
		public override void OnReceive(Context context, Intent intent)
		{
			((T)Activator.CreateInstance(typeof(T))).Handle(intent);
		}
	}
}

namespace Android.Support.V4.App
{
	using Notification = global::Android.App.Notification;

	public class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetSound(Android.Net.Uri sound) { return this; }
			public Notification Build() { return n; }
		}
	}
}
