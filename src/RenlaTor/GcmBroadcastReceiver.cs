/*
 * Declares the broadcast receiver through which the GCM client library delivers boot-completed,
 * message, registration-callback and retry intents to GcmService via its generic base class. The
 * permission attribute limits senders to holders of the GCM intents permission.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Gcm.Client;

namespace RenlaTor
{
	[BroadcastReceiver(Permission=Constants.PERMISSION_GCM_INTENTS)]
	[IntentFilter(new [] {Intent.ActionBootCompleted})]
	[IntentFilter(new [] {Constants.INTENT_FROM_GCM_MESSAGE}, Categories = new [] { "@PACKAGE_NAME@" })]
	[IntentFilter(new [] {Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK}, Categories = new [] { "@PACKAGE_NAME@" })]
	[IntentFilter(new [] {Constants.INTENT_FROM_GCM_LIBRARY_RETRY}, Categories = new [] { "@PACKAGE_NAME@" })]
	public class GcmBroadcastReceiver : GcmBroadcastReceiverBase<GcmService> 
	{
	    // Read by the GcmService constructor as the sender ids to register for.
	    public static string[] SENDER_IDS = new string[] {"YOUR_GCM_SENDER_ID"}; // With GCM 3.0, provide you project id here (without prefix).
	}
}
