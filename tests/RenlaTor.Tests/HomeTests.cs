/*
 * Runs the app as a user would, sending text commands to the device and matching the printed
 * screen each one returns. Each printed view line holds a #N name and a view type, and list rows
 * are marked [ROW], so the helpers count cards and build patterns over that text. Tests combine
 * StopServer and NewDevice to check the offline start and what survives a restart. The wait, pull,
 * push and notification commands drive the timers, refreshes and push messages.
 */
using System.Text.RegularExpressions;
using EvvaTix;
using Xunit;

namespace RenlaTor.Tests
{
	/// <summary>The home screen, its list, its menu and push notifications, run as a user runs them.</summary>
	public class HomeTests : AppTest
	{
		/// <summary>
		/// Counts psychologist cards in the list; offline, the platform's own entry counts as the
		/// single card.
		/// </summary>
		private static int Cards(string screen)
		{
			return Regex.Matches(screen, @"\[ROW\] #\d+ PsyCardView").Count;
		}

		/// <summary>
		/// Pattern for a menu row: the line holding the icon drawable, then the next, indented line
		/// holding the title, whatever its #N.
		/// </summary>
		private static string Row(string icon, string title)
		{
			return "@drawable/" + icon + "\n +#\\d+ TextView \"" + title + "\"";
		}

		[Fact]
		public void Start_shows_the_header_the_welcome_message_and_the_cards_or_the_platform_offline()
		{
			// Online: header buttons, the welcome web view under its title, four cards and the
			// language image loaded from a local file.
			string screen = StartApp();
			Assert.StartsWith("MainActivity", screen);
			Assert.Contains("btnLogin \"Connexion\"", screen);
			Assert.Contains("btnRegister \"Inscription\"", screen);
			Assert.Matches("TextView \"Bienvenue\"\\n.*CardView\\n.*WebView \"Bienvenue Un psychologue", screen);
			Assert.Contains("[ROW] #13 TextView \"Nos psychologues\"", screen);
			Assert.Equal(4, Cards(screen));
			Assert.Contains("tvPseudo \"Clémence\"", screen);
			Assert.Contains("tvDispo \"En consultation\"", screen);
			Assert.Contains("tvProchaineDispo \"Prochaine disponibilité", screen);
			Assert.Contains("ivLang3 file://", screen);

			// Offline start: the stored welcome still shows, and the only card is the platform,
			// with no follow button; its call button dials the platform number.
			StopServer();
			NewDevice();
			screen = StartApp();
			Assert.Contains("WebView \"Bienvenue Un psychologue", screen);
			Assert.Equal(1, Cards(screen));
			Assert.Contains("tvPseudo \"La plateforme ELVOZA\"", screen);
			Assert.DoesNotContain("btnFollow", screen);

			screen = Do("tap recyclerView 3");
			Assert.StartsWith("PsyDetailsActivity", screen);
			Assert.Contains("btnCall \"Appeler la plateforme\"", screen);
			Assert.Contains("dialled: +33145000000", Do("tap btnCall"));
		}

		[Fact]
		public void The_list_is_reloaded_by_pull_on_resume_after_the_delay_and_by_the_timer()
		{
			StartApp();
			// With the last refresh far in the past, a pull reloads at once and moves the
			// timestamp forward.
			Device.Invoke(() => ELVOZA.Instance.LastRefreshPsysTimestamp = 1);
			Assert.DoesNotContain("progress", Do("pull swiperefresh"));
			Assert.True(ELVOZA.Instance.LastRefreshPsysTimestamp > 1);

			Do("tap btnLogin");
			Assert.DoesNotContain("progress", Do("back"));
			// Coming back from the login screen reloads only once the last refresh is more than 61
			// seconds old.
			Device.Invoke(() => ELVOZA.Instance.LastRefreshPsysTimestamp -= 61);
			Do("tap btnLogin");
			Assert.Contains("progress: Chargement…", Do("back"));

			// Nothing reloads after 50 seconds but it does after 11 more, twice over, so the timer
			// fires between 50 and 61 seconds apart.
			Assert.DoesNotContain("progress", Do("wait 50"));
			Assert.Contains("progress: Chargement…", Do("wait 11"));
			Assert.DoesNotContain("progress", Do("wait 50"));
			Assert.Contains("progress: Chargement…", Do("wait 11"));
		}

		[Fact]
		public void The_menu_rows_follow_the_login_and_each_does_its_job()
		{
			string screen = StartApp();
			// Logged out, the menu holds only the login row above the version row, and row 0 opens
			// the login screen.
			Assert.Matches("menuListView\\n.*\\n.*MenuLogout\\n.*\"Se connecter\"\\n.*\\[ROW\\] #\\d+ TextView \"ELVOZA 1.0\"", screen);
			Assert.StartsWith("LoginActivity", Do("tap menuListView 0"));
			Do("back");

			screen = LogIn();
			Assert.DoesNotContain("btnLogin", screen);
			Assert.Contains("\"Mon compte (marie@example.com)\"", screen);
			Assert.Contains("\"Mes consultations\"", screen);
			Assert.Matches(Row("MenuCheck", "Mémoriser l'identifiant"), screen);
			Assert.Matches(Row("MenuUncheck", "Exiger le code secret"), screen);
			Assert.Matches("\"Déconnexion\"\n.*\\[ROW\\] #\\d+ TextView \"ELVOZA 1.0\"", screen);

			// Tapping either toggle flips both, since they are linked.
			screen = Do("tap menuListView 2");
			Assert.Matches(Row("MenuUncheck", "Mémoriser l'identifiant"), screen);
			Assert.Matches(Row("MenuCheck", "Exiger le code secret"), screen);
			screen = Do("tap menuListView 3");
			Assert.Matches(Row("MenuCheck", "Mémoriser l'identifiant"), screen);
			Assert.Matches(Row("MenuUncheck", "Exiger le code secret"), screen);

			Assert.StartsWith("MonCompteActivity", Do("tap menuListView 0"));
			Do("back");
			Assert.StartsWith("MesConsultationsActivity", Do("tap menuListView 1"));
			Do("back");
			// Row 4 logs out and brings the header buttons and the login row back.
			screen = Do("tap menuListView 4");
			Assert.Contains("btnLogin \"Connexion\"", screen);
			Assert.Contains("\"Se connecter\"", screen);
			Assert.False(User.Instance.IsLogged);
		}

		[Fact]
		public void Tapping_a_card_opens_that_psychologist()
		{
			StartApp();
			// Row 3 opens Clémence and row 5 opens Ambre.
			string screen = Do("tap recyclerView 3");
			Assert.StartsWith("PsyDetailsActivity", screen);
			Assert.Contains("tvPseudo \"Clémence\"", screen);
			Do("back");
			Assert.Contains("tvPseudo \"Ambre\"", Do("tap recyclerView 5"));
		}

		[Fact]
		public void The_device_token_follows_a_psychologist_across_starts()
		{
			string screen = StartApp();
			// Num finds the first follow button; after a restart that card still shows the
			// unfollow text and no other card does.
			Assert.Contains("btnFollow \"Ne plus me prévenir\"", Do("tap " + Num(screen, "btnFollow")));
			NewDevice();
			screen = StartApp();
			Assert.Contains("btnFollow \"Ne plus me prévenir\"", screen);
			Assert.Single(Regex.Matches(screen, "Ne plus me prévenir"));
		}

		private const string Push = "push message=\"Ambre est disponible\" notification_id=7 action=show_pro pro_id=103";

		[Fact]
		public void A_push_shows_a_notification_that_opens_the_psychologist()
		{
			StartApp();
			Assert.Contains("notification 7: ELVOZA - Ambre est disponible", Do(Push));
			// A push with no message shows no notification.
			Assert.DoesNotContain("notification", Do("push notification_id=8 action=show_pro pro_id=101"));
			string screen = Do("notification 7");
			Assert.StartsWith("PsyDetailsActivity", screen);
			Assert.Contains("tvPseudo \"Ambre\"", screen);
			Assert.StartsWith("MainActivity", Do("back"));
		}

		[Fact]
		public void A_notification_tapped_before_the_list_is_in_opens_once_it_is()
		{
			// Offline, the tapped notification stays on MainActivity; the pull once the server is
			// back loads the list and then opens the pending psychologist.
			StopServer();
			StartApp();
			Do(Push);
			Assert.StartsWith("MainActivity", Do("notification 7"));
			StartServer();
			string screen = Do("pull swiperefresh");
			Assert.StartsWith("PsyDetailsActivity", screen);
			Assert.Contains("tvPseudo \"Ambre\"", screen);
		}
	}
}
