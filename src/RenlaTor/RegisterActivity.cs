/*
 * Registration screen. On Valider it rejects an incomplete card form with a toast. Otherwise it
 * sends mail, password, card, phone and the terms checkbox to ELVOZA.Instance.Register behind a
 * loading dialog. Success shows a toast and closes the screen; errors are shown and the form stays
 * open.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using EvvaTix;

namespace RenlaTor
{
	[Activity(Label = "@string/register_valider")]
	public class RegisterActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.Register);

			EditText etMail = FindViewById<EditText>(Resource.Id.etMail);
			EditText etPassword = FindViewById<EditText>(Resource.Id.etPassword);
			CBForm cbForm = FindViewById<CBForm>(Resource.Id.cbForm);
			EditText etPhone = FindViewById<EditText>(Resource.Id.etPhone);
			CheckBox cbCGU = FindViewById<CheckBox>(Resource.Id.cbCGU);

			FindViewById<Button>(Resource.Id.btnValider).Click += delegate {
				// Here the card form must be complete, even when untouched, unlike the account
				// screen.
				if (!cbForm.IsValid) {
					Toast.MakeText(this, Resource.String.cb_incomplete, ToastLength.Long).Show();
					return;
				}
				ProgressDialog progressDialog = Config_And.GetProgressDialogLoading(this);
				progressDialog.Show();
				ELVOZA.Instance.Register(etMail.Text, etPassword.Text, cbForm.CardNumber, cbForm.ExpMonth, cbForm.ExpYear,
					cbForm.CVV, etPhone.Text, cbCGU.Checked, () => {
					progressDialog.Dismiss();
					Toast.MakeText(this, Resource.String.register_success, ToastLength.Long).Show();
					Finish();
				}, (errors) => {
					progressDialog.Dismiss();
					this.ShowErrors(errors);
				});
			};
		}
	}
}
