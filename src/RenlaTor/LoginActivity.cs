/*
 * Login screen: it prefills the identifier known to User, and on Valider shows a loading dialog
 * and passes both fields to User.Instance.Login. Success closes the screen; failure keeps it open
 * with a generic toast.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using EvvaTix;

namespace RenlaTor
{
	[Activity(Label = "@string/login_valider")]
	public class LoginActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Login);

			EditText etIdentifiant = FindViewById<EditText>(Resource.Id.etIdentifiant);
			EditText etPassword = FindViewById<EditText>(Resource.Id.etPassword);
			if (User.Instance.LocalIdentifiant != null)
				etIdentifiant.Text = User.Instance.LocalIdentifiant;

			FindViewById<Button>(Resource.Id.btnValider).Click += delegate {
				ProgressDialog progressDialog = Config_And.GetProgressDialogLoading(this);
				progressDialog.Show();
				// The status code, response text and JSON of a failure are dropped; the user
				// always sees login_error.
				User.Instance.Login(etIdentifiant.Text, etPassword.Text, () => {
					progressDialog.Dismiss();
					Finish();
				}, (statusCode, responseString, jToken) => {
					progressDialog.Dismiss();
					Toast.MakeText(this, Resource.String.login_error, ToastLength.Long).Show();
				});
			};
		}
	}
}
