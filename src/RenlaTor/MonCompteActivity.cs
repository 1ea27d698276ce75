/*
 * Account screen, prefilled from User.Instance. Save first checks the card form, then runs
 * SavePhone, SavePassword and SaveCard as a chain of callbacks. Each step either skips when
 * nothing changed or calls next only after its server call succeeds. An error stops the chain at
 * that step through ShowErrors, keeping the earlier saves, and the toast and Finish come only
 * after all three.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using EvvaTix;

namespace RenlaTor
{
	/// <summary>
	/// Account: phone, password and card, each saved in turn; the screen closes once all are kept.
	/// </summary>
	[Activity(Label = "@string/compte_save")]
	public class MonCompteActivity : AppCompatActivity
	{
		/// <summary>
		/// Kept as fields because the save steps read them long after OnCreate.
		/// </summary>
		private EditText etPhone, etCurrentPassword, etNewPassword;
		private CBForm cbForm;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.MonCompte);

			User user = User.Instance;
			FindViewById<TextView>(Resource.Id.tvIdentifiant).Text = user.Identifiant;
			etPhone = FindViewById<EditText>(Resource.Id.etPhone);
			etPhone.Text = user.Telephone;
			cbForm = FindViewById<CBForm>(Resource.Id.cbForm);
			if (user.HasCreditCard)
				cbForm.SetEditingCB(user.CbLast, user.CbExpMonth, user.CbExpYear, user.CbType);
			etCurrentPassword = FindViewById<EditText>(Resource.Id.etCurrentPassword);
			etNewPassword = FindViewById<EditText>(Resource.Id.etNewPassword);

			FindViewById<Button>(Resource.Id.btnSave).Click += delegate {
				// An untouched card form passes; an edited but incomplete one blocks every save,
				// including phone and password.
				if (cbForm.IsEdited && !cbForm.IsValid) {
					Toast.MakeText(this, Resource.String.cb_incomplete, ToastLength.Long).Show();
					return;
				}
				SavePhone(() => SavePassword(() => SaveCard(() => {
					Toast.MakeText(this, Resource.String.compte_saved, ToastLength.Short).Show();
					Finish();
				})));
			};
		}

		private void SavePhone(Action next)
		{
			// Null is treated as empty, so a user without a phone who leaves the field blank makes
			// no call.
			if (etPhone.Text == (User.Instance.Telephone ?? string.Empty)) {
				next();
				return;
			}
			User.Instance.EditInfos(etPhone.Text, next, this.ShowErrors);
		}

		private void SavePassword(Action next)
		{
			// A blank new password skips the step; the current password is only checked by
			// EditPassword.
			if (etNewPassword.Text.Length == 0) {
				next();
				return;
			}
			User.Instance.EditPassword(etCurrentPassword.Text, etNewPassword.Text, () => {
				// The session is reloaded with the stored password, so it follows the change.
				Config_And.UserPassword = etNewPassword.Text;
				next();
			}, this.ShowErrors);
		}

		private void SaveCard(Action next)
		{
			// When the form was not edited, the stored card is kept and no card call is made.
			if (!cbForm.IsEdited) {
				next();
				return;
			}
			User.Instance.EditCreditCard(cbForm.CardNumber, cbForm.ExpMonth, cbForm.ExpYear, cbForm.CVV, next, this.ShowErrors);
		}
	}
}
