/*
 * Drives the ELVOZA and User singletons directly through their public calls against the local API
 * server, without opening screens. The constructor starts the core, calls run on the device
 * through Device.Invoke, and assertions then read the singletons' state. NewDevice followed by
 * StartCore acts as a new process start over the same data directory, so anything that survives it
 * must come from stored data. StopServer partway through a test exercises the offline fallbacks,
 * and each test begins again from the API's original data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using EvvaTix;
using Gcm.Client;
using Newtonsoft.Json.Linq;
using RenlaTor;
using Xunit;

namespace RenlaTor.Tests
{
	/// <summary>The core's jobs, each from its public call against the API stand-in.</summary>
	public class CoreTests : AppTest
	{
		/// <summary>
		/// Runs after the base constructor has made a fresh Device, so the core is started before
		/// any test body touches ELVOZA or User.
		/// </summary>
		public CoreTests()
		{
			StartCore();
		}

		/// <summary>
		/// Runs f on the device and hands back its value through the captured local, which stays
		/// default(T) if f never runs.
		/// </summary>
		private T On<T>(Func<T> f)
		{
			T result = default(T);
			Device.Invoke(() => result = f());
			return result;
		}

		/// <summary>
		/// Both callbacks are empty; the tests read Psychologues straight after Invoke and rely on
		/// the list being filled by then.
		/// </summary>
		private List<Psychologue> LoadPsys()
		{
			Device.Invoke(() => ELVOZA.Instance.loadPsychologues(() => { }, () => { }, true));
			return ELVOZA.Instance.Psychologues;
		}

		/// <summary>
		/// First throws when the loaded list holds no entry with that availability, which fails the
		/// test.
		/// </summary>
		private Psychologue Psy(Disponibilite disponibilite)
		{
			return LoadPsys().First(p => p.Disponibilite == disponibilite);
		}

		/// <summary>
		/// Follow tests call this first, because FollowPsyDispo reports notifications as off until
		/// GCM is registered.
		/// </summary>
		private void RegisterGcm()
		{
			Device.Invoke(() => GcmClient.Register(ELVOZAApplication.AppContext, GcmBroadcastReceiver.SENDER_IDS));
		}

		[Fact]
		public void Settings_keep_the_platform_number_and_follows_for_the_next_start()
		{
			// Registration comes first so that the follow below is accepted and can be found again
			// after the restart.
			RegisterGcm();
			On(() => ELVOZA.Instance);
			Assert.Equal("+33145000000", ELVOZA.Instance.PlatformCallNumber);
			Assert.Equal(60, ELVOZA.Instance.TimerRefreshPsys);
			Psychologue psy = LoadPsys()[1];
			Device.Invoke(() => ELVOZA.Instance.FollowPsyDispo(true, psy, () => { }, (off, errors) => { }));

			// A new start over the same data must restore the follow of the second entry only, not
			// the first.
			NewDevice();
			StartCore();
			On(() => ELVOZA.Instance);
			Assert.True(ELVOZA.Instance.IsFollowingPsychologue(LoadPsys()[1]));
			Assert.False(ELVOZA.Instance.IsFollowingPsychologue(ELVOZA.Instance.Psychologues[0]));

			// With the API down, a fresh start still knows the platform number, so it must come
			// from what the earlier starts stored.
			StopServer();
			NewDevice();
			StartCore();
			Assert.Equal("+33145000000", On(() => ELVOZA.Instance.PlatformCallNumber));
		}

		[Fact]
		public void Welcome_message_falls_back_on_the_stored_copy()
		{
			// The first load reaches the API; after StopServer the same call must return exactly
			// the copy kept from that load.
			string message = null;
			Device.Invoke(() => ELVOZA.Instance.loadWelcomeHTML(m => message = m));
			Assert.Contains("<", message);
			StopServer();
			string offline = null;
			Device.Invoke(() => ELVOZA.Instance.loadWelcomeHTML(m => offline = m));
			Assert.Equal(message, offline);
		}

		[Fact]
		public void Psychologues_list_and_details()
		{
			// Entries with a first-language image get it as a local file, and DispoAVenir stays
			// null until details are loaded.
			List<Psychologue> psys = LoadPsys();
			Assert.True(psys.Count >= 3);
			Psychologue psy = psys.First(p => p.Lang1ImgUrl != null);
			Assert.True(File.Exists(psy.Lang1ImgUrl));
			Assert.Null(psy.DispoAVenir);

			// After loadPsychologue, each upcoming slot must start after today and end after its
			// start.
			psy = psys.First(p => p.HasDetails);
			Device.Invoke(() => ELVOZA.Instance.loadPsychologue(psy, () => { }, false));
			Assert.True(ELVOZA.Instance.IsPsyDetailsDownloaded(psy));
			Assert.NotEmpty(psy.Specialites);
			Assert.All(psy.DispoAVenir, d => Assert.True(d.FromDate > DateTime.Now.Date && d.ToDate > d.FromDate));
		}

		[Fact]
		public void Register_accepts_a_new_user_and_returns_refused_fields()
		{
			// A first register with true accepts the new address; the same call with false must
			// report exactly two refused fields.
			bool ok = false;
			Dictionary<int, string> errors = null;
			Device.Invoke(() => ELVOZA.Instance.Register("paul@example.com", "motdepasse", "5105105105105100", 4, 29, "321",
				"0611223344", true, () => ok = true, e => errors = e));
			Assert.True(ok);
			Device.Invoke(() => ELVOZA.Instance.Register("paul@example.com", "motdepasse", "5105105105105100", 4, 29, "321",
				"0611223344", false, () => { }, e => errors = e));
			Assert.Equal(2, errors.Count);
			// The seeded account still logs in after the registrations.
			Login("secret1");
		}

		[Fact]
		public void Login_reads_the_token_stores_it_as_the_toggles_say_and_logout_clears_it()
		{
			bool failed = false;
			// A wrong password runs the failure callback and leaves the user logged out.
			Device.Invoke(() => User.Instance.Login("marie@example.com", "faux", () => { }, (s, r, j) => failed = true));
			Assert.True(failed);
			Assert.False(User.Instance.IsLogged);

			Login();
			User user = User.Instance;
			Assert.Equal("marie@example.com", user.Identifiant);
			Assert.Equal("0612345678", user.Telephone);
			Assert.Equal(CBType.Visa, user.CbType);
			Assert.Equal("7890", user.CbLast);
			// With the toggles at their defaults, both the identifier and the token are stored in
			// Config_And.
			Assert.Equal("marie@example.com", Config_And.LocalIdentifiant);
			Assert.Equal(user.JWT, Config_And.LocalJWT);

			// After a restart the stored token alone keeps the user logged in; logout clears both
			// the token and the stored password.
			NewDevice();
			StartCore();
			Assert.True(On(() => User.Instance.IsLogged));
			User.Instance.logout();
			Assert.False(User.Instance.IsLogged);
			Assert.Null(Config_And.LocalJWT);
			Assert.Null(Config_And.UserPassword);
		}

		[Fact]
		public void A_refused_token_reloads_the_session_and_runs_again()
		{
			Login();
			string jwt = User.Instance.JWT;
			// The restart resets the API's data, so the token from Login is refused;
			// loadConsultations must log in again, succeed and hold a new JWT.
			StopServer();
			StartServer();
			bool ok = false;
			Device.Invoke(() => User.Instance.loadConsultations(() => ok = true, () => { }, true));
			Assert.True(ok);
			Assert.NotEqual(jwt, User.Instance.JWT);
		}

		[Fact]
		public void My_consultations()
		{
			bool refused = false;
			// Logged out, the refused callback runs; once logged in, the first consultation has
			// its psychologist and consistent dates, duration and cost.
			Device.Invoke(() => User.Instance.loadConsultations(() => { }, () => refused = true, true));
			Assert.True(refused);
			Login();
			Device.Invoke(() => User.Instance.loadConsultations(() => { }, () => { }, true));
			Consultation c = User.Instance.Consultations[0];
			Assert.NotNull(c.Psychologue.Pseudo);
			Assert.True(c.DateFin > c.DateDebut && c.DureeReelle > 0 && c.CoutTotal > 0);
		}

		[Fact]
		public void Edit_password_phone_and_card()
		{
			Login();
			// Each of the three edits bumps done on success; the new card number is expected to
			// read as MasterCard with month 7.
			int done = 0;
			Dictionary<int, string> errors = null;
			Device.Invoke(() => User.Instance.EditInfos("0699887766", () => done++, e => errors = e));
			Device.Invoke(() => User.Instance.EditCreditCard("5105105105105100", 7, 30, "456", () => done++, e => errors = e));
			Device.Invoke(() => User.Instance.EditPassword("secret1", "secret2", () => done++, e => errors = e));
			Assert.Equal(3, done);
			Assert.Equal("0699887766", User.Instance.Telephone);
			Assert.Equal(CBType.MasterCard, User.Instance.CbType);
			Assert.Equal(7, User.Instance.CbExpMonth);
			// The old password is now refused with errors, while the new one logs in and is stored
			// as UserPassword.
			Device.Invoke(() => User.Instance.EditPassword("secret1", "secret3", () => done++, e => errors = e));
			Assert.NotEmpty(errors);
			Login("secret2");
			Assert.Equal("secret2", Config_And.UserPassword);
		}

		[Fact]
		public void CallPsychologue_asks_a_call_back_then_dials_the_platform()
		{
			Psychologue available = Psy(Disponibilite.Disponible);
			Psychologue absent = Psy(Disponibilite.Absent);
			bool started = false;
			// Logged out, the call-back is never started, but the platform number is still
			// dialled.
			Device.Invoke(() => ELVOZA.Instance.CallPsychologue(available, ELVOZAApplication.AppContext, () => started = true, (s, e) => { }));
			Assert.False(started);
			Assert.Contains("dialled: +33145000000", Device.Command("screen"));

			// Logged in, an available entry starts the call-back, succeeds and dials; an absent
			// one fails with errors and dials nothing.
			Login();
			bool? success = null;
			Device.Invoke(() => ELVOZA.Instance.CallPsychologue(available, ELVOZAApplication.AppContext, () => started = true, (s, e) => success = s));
			Assert.True(started && success.Value);
			Assert.Contains("dialled: +33145000000", Device.Command("screen"));

			Dictionary<int, string> errors = null;
			Device.Invoke(() => ELVOZA.Instance.CallPsychologue(absent, ELVOZAApplication.AppContext, () => { }, (s, e) => { success = s; errors = e; }));
			Assert.False(success.Value);
			Assert.NotEmpty(errors);
			Assert.DoesNotContain("dialled", Device.Command("screen"));
		}

		[Fact]
		public void FollowPsyDispo_needs_notifications_then_follows_and_unfollows()
		{
			Psychologue psy = LoadPsys()[0];
			bool? off = null;
			// Before GCM registration the failure callback reports notifications as off.
			Device.Invoke(() => ELVOZA.Instance.FollowPsyDispo(true, psy, () => { }, (o, e) => off = o));
			Assert.True(off.Value);

			RegisterGcm();
			Device.Invoke(() => ELVOZA.Instance.FollowPsyDispo(true, psy, () => { }, (o, e) => { }));
			Assert.True(ELVOZA.Instance.IsFollowingPsychologue(psy));
			Device.Invoke(() => ELVOZA.Instance.FollowPsyDispo(false, psy, () => { }, (o, e) => { }));
			Assert.False(ELVOZA.Instance.IsFollowingPsychologue(psy));
		}

		[Fact]
		public void Partner_app_type()
		{
			User user = User.Instance;
			// In the PC app type, an unknown number gets NotFound and a known number succeeds.
			user.currentAppType = User.appType.PC;
			HttpStatusCode? status = null;
			bool ok = false;
			Device.Invoke(() => user.PCCheckEntID("0899000000", () => { }, (s, r, j) => status = s));
			Assert.Equal(HttpStatusCode.NotFound, status);
			Device.Invoke(() => user.PCCheckEntID("0800123456", () => ok = true, (s, r, j) => { }));
			Assert.True(ok);
			// Before the partner login, the welcome falls back on LocalWelcomeHTMLDefault and is
			// flagged as the default.
			ELVOZA.Instance.LocalWelcomeHTMLDefault = "<p>défaut</p>";
			string welcome = null;
			bool isDefault = false;
			Device.Invoke(() => ELVOZA.Instance.loadWelcomeHTMLPC((m, d) => { welcome = m; isDefault = d; }));
			Assert.True(isDefault);
			Assert.Equal("<p>défaut</p>", welcome);

			ok = false;
			// PCLogin replaces the platform number with the partner number, sets the phone, and
			// sets a secret code that requires the lock screen; the welcome then comes from the
			// API.
			Device.Invoke(() => user.PCLogin("0800123456", "ACCES42", "1234", "0600000001", () => ok = true, (s, r, j) => { }));
			Assert.True(ok);
			Assert.Equal("0800123456", ELVOZA.Instance.PlatformCallNumber);
			Assert.Equal("0600000001", user.Telephone);
			Assert.True(user.IsNeedLockScreen && user.codeSecretMatch("1234"));
			Device.Invoke(() => ELVOZA.Instance.loadWelcomeHTMLPC((m, d) => { welcome = m; isDefault = d; }));
			Assert.False(isDefault);
			Assert.NotEqual("<p>défaut</p>", welcome);

			bool changed = false, refused = false;
			// A change needs the current code: 0000 is refused, while 1234 is accepted and
			// replaced by 5678.
			user.CheckCurrentPassword("0000", "5678", () => { }, () => refused = true);
			user.CheckCurrentPassword("1234", "5678", () => changed = true, () => { });
			Assert.True(refused && changed && user.codeSecretMatch("5678"));

			user.logoutPC();
			Assert.False(user.IsLogged || user.IsNeedLockScreen);
			Assert.Null(user.LocalIdentifiant);
		}

		[Fact]
		public void Error_replies_refresh_delay_and_login_toggles()
		{
			ELVOZA elvoza = On(() => ELVOZA.Instance);
			// Two errors with code 3 keep only the first text, so messages come out as a and c; a
			// reply without an errors array yields null.
			Dictionary<int, string> errors = elvoza.parseHttpRequestErrors(JObject.Parse(
				@"{""errors"": [{""code"": 3, ""texte"": ""a""}, {""code"": 3, ""texte"": ""b""}, {""code"": 5, ""texte"": ""c""}]}"));
			Assert.Equal(new[] { "a", "c" }, elvoza.getErrorsMessages(errors));
			Assert.Null(elvoza.parseHttpRequestErrors(JObject.Parse(@"{""error"": 1}")));

			// A fresh instance cannot refresh yet; 30 seconds ago is still too recent, while 61 is
			// past the 60-second delay the settings give.
			Assert.False(elvoza.CanRefreshPsysSinceLastUpdate);
			elvoza.LastRefreshPsysTimestamp = ELVOZA.TimeStampDateTime(DateTime.UtcNow) - 30;
			Assert.False(elvoza.CanRefreshPsysSinceLastUpdate);
			elvoza.LastRefreshPsysTimestamp = ELVOZA.TimeStampDateTime(DateTime.UtcNow) - 61;
			Assert.True(elvoza.CanRefreshPsysSinceLastUpdate);

			User user = User.Instance;
			// The toggles are linked: turning Mémoriser off turns Exiger on, Login then stores
			// neither identifier nor token, and turning Exiger off turns Mémoriser back on.
			user.IsMemoriserIdentifiant = false;
			Assert.True(user.IsExigerCodeSecret);
			Login();
			Assert.Null(Config_And.LocalIdentifiant);
			Assert.Null(Config_And.LocalJWT);
			user.IsExigerCodeSecret = false;
			Assert.True(user.IsMemoriserIdentifiant);
		}
	}
}
