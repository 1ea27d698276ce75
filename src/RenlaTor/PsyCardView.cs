/*
 * Draws one psychologist card, or the platform card. Setting Psychologue fills every view and the
 * follow label from the current follow state. SetPsyAnonymous clears psychologue and hides the
 * price, availability and follow views. The follow button flips the follow state through ELVOZA,
 * then sets the same psychologist again to refresh the label before raising FollowStatusChanged.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using EvvaTix;
using Square.Picasso;

namespace RenlaTor
{
	/// <summary>
	/// Card of one psychologist (or of the platform, see SetPsyAnonymous), with its follow button.
	/// In the home list (isInList) the card also shows the short presentation; the details screen
	/// shows the full presentation below the card instead.
	/// </summary>
	public class PsyCardView : CardView
	{
		/// <summary>
		/// Raised only after a follow or unfollow succeeded, once the card already shows the new
		/// state.
		/// </summary>
		public event EventHandler FollowStatusChanged;

		/// <summary>
		/// Null while the platform card is shown.
		/// </summary>
		private Psychologue psychologue;
		private bool isInList;

		private ImageView ivPhoto, ivLang1, ivLang2, ivLang3;
		private TextView tvPseudo, tvTarif, tvDispo, tvProchaineDispo, tvPresentationCourte;
		private Button btnFollow;

		/// <summary>
		/// The layout is inflated into this card, so FindViewById finds its own children; isInList
		/// is fixed for the card's life.
		/// </summary>
		public PsyCardView(Context context, bool isInList) : base(context)
		{
			this.isInList = isInList;
			LayoutInflater.From(context).Inflate(Resource.Layout.PsyCard, this);
			ivPhoto = FindViewById<ImageView>(Resource.Id.ivPhoto);
			ivLang1 = FindViewById<ImageView>(Resource.Id.ivLang1);
			ivLang2 = FindViewById<ImageView>(Resource.Id.ivLang2);
			ivLang3 = FindViewById<ImageView>(Resource.Id.ivLang3);
			tvPseudo = FindViewById<TextView>(Resource.Id.tvPseudo);
			tvTarif = FindViewById<TextView>(Resource.Id.tvTarif);
			tvDispo = FindViewById<TextView>(Resource.Id.tvDispo);
			tvProchaineDispo = FindViewById<TextView>(Resource.Id.tvProchaineDispo);
			tvPresentationCourte = FindViewById<TextView>(Resource.Id.tvPresentationCourte);
			btnFollow = FindViewById<Button>(Resource.Id.btnFollow);
			btnFollow.Click += delegate {
				FollowClicked();
			};
		}

		public Psychologue Psychologue {
			get {
				return psychologue;
			}
			// The value must not be null, because its fields are read right away. This setter also
			// shows again the views SetPsyAnonymous hid, so a card can switch from the platform
			// back to a psychologist.
			set {
				psychologue = value;
				tvPseudo.Text = value.Pseudo;
				Picasso.With(Context).Load(value.PhotoUrl).Into(ivPhoto);
				tvTarif.Text = string.Format(Context.GetString(Resource.String.psy_tarif), value.TarifMin);
				tvDispo.SetText(DisponibiliteString(value.Disponibilite));
				// With no next availability the text is cleared, but the view stays visible.
				tvProchaineDispo.Text = value.ProchaineDispo == null ? null : string.Format(Context.GetString(Resource.String.psy_prochaine_dispo), value.ProchaineDispo);
				tvPresentationCourte.Text = value.PresentationCourte;
				// The short presentation appears only in the list; on the details screen it is
				// hidden.
				tvPresentationCourte.Visibility = isInList ? ViewStates.Visible : ViewStates.Gone;
				ShowFlag(ivLang1, value.Lang1ImgUrl);
				ShowFlag(ivLang2, value.Lang2ImgUrl);
				ShowFlag(ivLang3, value.Lang3ImgUrl);
				btnFollow.SetText(ELVOZA.Instance.IsFollowingPsychologue(value) ? Resource.String.psy_unfollow : Resource.String.psy_follow);
				SetDetailsVisibility(ViewStates.Visible);
			}
		}

		/// <summary>
		/// Shows the platform instead of a psychologist: the call then goes to the platform.
		/// </summary>
		public void SetPsyAnonymous()
		{
			psychologue = null;
			ivPhoto.SetImageResource(Resource.Drawable.icon);
			tvPseudo.SetText(Resource.String.psy_anonymous_pseudo);
			tvPresentationCourte.SetText(Resource.String.psy_anonymous_presentation);
			tvPresentationCourte.Visibility = ViewStates.Visible;
			// Together with SetDetailsVisibility below, this hides the follow button, so it cannot
			// be tapped while psychologue is null.
			ivLang1.Visibility = ivLang2.Visibility = ivLang3.Visibility = ViewStates.Gone;
			SetDetailsVisibility(ViewStates.Gone);
		}

		private void SetDetailsVisibility(ViewStates visibility)
		{
			tvTarif.Visibility = tvDispo.Visibility = tvProchaineDispo.Visibility = btnFollow.Visibility = visibility;
		}

		private void ShowFlag(ImageView imageView, string path)
		{
			imageView.Visibility = path == null ? ViewStates.Gone : ViewStates.Visible;
			if (path != null)
				Picasso.With(Context).Load("file://" + path).Into(imageView);
		}

		/// <summary>
		/// Returns a string resource id. Any status other than Disponible or EnConsultation shows
		/// as absent.
		/// </summary>
		private static int DisponibiliteString(Disponibilite disponibilite)
		{
			switch (disponibilite) {
			case Disponibilite.Disponible:
				return Resource.String.psy_disponible;
			case Disponibilite.EnConsultation:
				return Resource.String.psy_en_consultation;
			default:
				return Resource.String.psy_absent;
			}
		}

		private void FollowClicked()
		{
			// The wanted state is the opposite of the follow state ELVOZA reports at click time,
			// not of the button label.
			bool follow = !ELVOZA.Instance.IsFollowingPsychologue(psychologue);
			ELVOZA.Instance.FollowPsyDispo(follow, psychologue, () => {
				// Setting the same object again reruns the setter, which reads the new follow
				// state and swaps the button label.
				Psychologue = psychologue;
				if (FollowStatusChanged != null)
					FollowStatusChanged(this, EventArgs.Empty);
			}, (notificationsOff, errors) => {
				// Notifications being off gets its own toast instead of the error list.
				if (notificationsOff)
					Toast.MakeText(Context, Resource.String.psy_follow_notifications_off, ToastLength.Long).Show();
				else
					Context.ShowErrors(errors);
			});
		}
	}
}
