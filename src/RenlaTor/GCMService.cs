/*
 * Receives GCM push callbacks and turns each incoming message into a system notification.
 * OnMessage reads the "message" and "notification_id" extras and copies every other extra into a
 * dictionary. createNotification builds a notification that opens MainActivity with those extras
 * attached as strings. No notification is shown when the "message" extra is missing.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Gcm.Client;
using Android.Support.V4.App;

namespace RenlaTor
{
	[Service]
	public class GcmService : GcmServiceBase
	{

		/// <summary>
		/// Registers with the sender ids declared on GcmBroadcastReceiver.
		/// </summary>
		public GcmService() : base(GcmBroadcastReceiver.SENDER_IDS)
		{
		}

		protected override void OnRegistered(Context context, string registrationId)
		{
			Console.WriteLine("OnRegistered: {0}", registrationId);
		}

		protected override void OnUnRegistered(Context context, string registrationId)
		{

		}

		protected override void OnMessage(Context context, Intent intent)
		{
			string message = null;
			int id = 0;
			Dictionary<string, Object> opts = new Dictionary<string, object>();

			if (intent != null && intent.Extras != null)
			{
				if (intent.Extras.ContainsKey("message"))
				{
					message = intent.Extras.GetString("message");
				}

				if (intent.Extras.ContainsKey("notification_id"))
				{
					string notifId = intent.Extras.GetString("notification_id");
					// Without a notification_id extra, id stays 0, so such messages share one
					// notification slot and replace each other.
					id = Convert.ToInt32(notifId);
				}

				// Cast the rest of the data to a Dictionary.

				foreach (string key in intent.Extras.KeySet())
				{
					if (key.Equals("message") || key.Equals("notification_id"))
					{
						continue;
					}

					var value = intent.Extras.Get(key);

					opts.Add(key, value);
				}
			}

			if (message != null)
			{
				createNotification(message, opts, id);
			}
		}

		protected override bool OnRecoverableError(Context context, string errorId)
		{
			return base.OnRecoverableError(context, errorId);
		}

		protected override void OnError(Context context, string errorId)
		{

		}

		protected void createNotification(string desc, Dictionary<string, Object> opts, int notificationId)
		{
			var title = GetString(Resource.String.app_name);
			//Get the notification manager instance
			var notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
			 
			//Create a new intent to show the notification in the UI. 
			//PendingIntent allows you to open it later

			Intent uiIntent = new Intent(this.ApplicationContext, typeof(MainActivity));

			// SingleTop with ClearTop reuses a running MainActivity at the top of its task instead
			// of stacking another copy.
			uiIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);

			if (opts.Count > 0)
			{
				foreach (KeyValuePair<string, object> entry in opts)
				{
					uiIntent.PutExtra(entry.Key, entry.Value.ToString());
				}
			}
		
			// The notification id doubles as the request code, and UpdateCurrent refreshes the
			// extras of an existing PendingIntent with the same id.
			var pIntent = PendingIntent.GetActivity(this.ApplicationContext, notificationId, uiIntent, PendingIntentFlags.UpdateCurrent);
			 
			//Create a notification with a sound and add the intent.
			NotificationCompat.Builder builder = new NotificationCompat.Builder(this);

			var notification = builder.SetSmallIcon(Resource.Drawable.notification_icon)
				.SetContentTitle(title)
				.SetContentText(desc)
				.SetAutoCancel(true)
				.SetContentIntent(pIntent)
				.SetSound(Android.Media.RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification)).Build();

			notification.Defaults |= NotificationDefaults.Vibrate;
			// Posting with an id already shown replaces that notification.
			notificationManager.Notify(notificationId, notification);
		}
	}
}
