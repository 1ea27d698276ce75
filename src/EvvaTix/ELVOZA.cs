using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Preferences;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenlaTor;
using System.Text;

namespace EvvaTix
{
	public class ELVOZA
	{
		private static ELVOZA instance;

		public static string User_Agent { get { return Config_And.UserAgent; } }

		/// <summary>
		/// String du numéro de plateforme lorsque l'utilisateur n'est pas logué
		/// </summary>
		private string platformCallNumber = Config.DefaultPlatformCallNumber;
		public string PlatformCallNumber {
			get {
				// For PC users the number dialed is the user's Identifiant, not the platform
				// number.
				if (User.Instance.currentAppType == User.appType.PC)
					return User.Instance.Identifiant;
				
				return platformCallNumber;
			}
		}

		/// <summary>
		/// Liste des psychologues téléchargée depuis l'api
		/// </summary>
		private List<Psychologue> psychologues;

		/// <summary>
		/// Stocke les psy dont on a téléchargé les détail
		/// </summary>
		private List<Psychologue> psyDetailsDownloaded = new List<Psychologue>();

		/// <summary>
		/// Liste des psy que l'utilisateur suit. Obtenu a travers l'api a chaque launch de l'application
		/// </summary>
		private List<int> followPsychologuesId = new List<int>();

		/// <summary>
		/// Temporaire. Psy suivis reçus des settings, appliqués au chargement de la liste des psy.
		/// </summary>
		private List<int> tempFollowPsys;

		/// <summary>
		/// Retourne le timer de refresh
		/// </summary>
		public int TimerRefreshPsys{ get { return timerRefreshPsys; } }

		private int timerRefreshPsys;

		/// <summary>
		/// Clé de la SharedPreferences contenant le timestamp du dernier refresh des psy
		/// </summary>
		private const string KEY_LAST_REFRESH_TS = "LastRefreshPsys";

		/// <summary>
		/// Patterns de regex.
		/// </summary>
		private const string PATTERN_VISA = "^4[0-9]{12}(?:[0-9]{3})?$";

		private const string PATTERN_MASTERCARD = "^5[1-5][0-9]{14}$";

		/// <summary>
		/// The stored number is read before loadSettings starts. PlatformCallNumber then returns
		/// the last known number until the settings reply replaces it.
		/// </summary>
		private ELVOZA ()
		{
			string _num = LocalCallNumber;
			if (_num != null) {
				platformCallNumber = _num;
			}

			this.timerRefreshPsys = Config.TimerRefreshPsys;
			loadSettings ();
		}

		public static ELVOZA Instance {
			get {
				if (instance == null) {
					// The first access runs the constructor, which starts the settings request.
					instance = new ELVOZA ();
				}
				return instance;
			}
		}

		/// <summary>
		/// Télécharge (depuis l'api) et sauvegarde les variables de settings. Se fait a chaque ouverture de l'application pour mettre a jour les variables les plus susceptibles de changer (psys de l'utilisateur, numéro de la plateforme, etc...)
		/// </summary>
		private void loadSettings ()
		{
			HttpRequest request = new HttpRequest (Config.API_URL + "/settings", true, false);
			request.HttpMethod = HttpMethod.Post;

			// The body is only set when GCM returns a registration ID.
			if (DeviceToken != null) {
				JObject _jObject = new JObject ();
				_jObject ["device_token"] = DeviceToken;
				request.setJToken (_jObject);
			}

			request.execute ((obj, jToken) => {
				JObject _json = (JObject)jToken;
				if(_json["callNumber"] != null)
					platformCallNumber = (string)_json["callNumber"];

				if(_json["refreshTimer"] != null)
					timerRefreshPsys = (int)_json["refreshTimer"];

				if(_json["notifications"] != null) {
					tempFollowPsys = new List<int>();
					// When "notifications" is present, it must contain a "followPro" array of
					// integers, or the cast throws inside the callback.
					foreach (int proId in (JArray)_json["notifications"]["followPro"]) {
						tempFollowPsys.Add(proId);
					}
				}

				// The number is persisted here so the next constructor can start from it. This
				// runs even when callNumber was absent, and then it saves the current value again.
				LocalCallNumber = platformCallNumber;
			// Fonction appelée en cas d'erreur
			}, (statusCode, responseString, jToken) => {

			});
		}

		/// <summary>
		/// Renvoi le message d'accueil (depuis l'API)
		/// </summary>
		/// <param name="callback">Callback fonction appellée en fin téléchargement</param>
		public void loadWelcomeHTML (Action<string> callback)
		{
			HttpRequest request = new HttpRequest (Config.API_URL + "/html/welcome", true, false);
			request.execute ((str, jToken) => {
				LocalWelcomeHTML = str;
				callback (str);
			}, (statusCode, responseString, jToken) => {
				// On failure the last stored message is returned, which is null if no download has
				// ever succeeded.
				callback (LocalWelcomeHTML);
			});
		}

		/// <summary>
		/// Renvoi le message d'accueil partemaire/standard (depuis l'API)
		/// </summary>
		/// <param name="callback">Callback fonction appellée en fin téléchargement</param>
		public void loadWelcomeHTMLPC (Action<string, Boolean> callback)
		{
			// A logged-in user gets the enterprise message, cached under the same key as the
			// standard one. A logged-out user of any other app type than PC or THD gets no
			// callback.
			if (User.Instance.IsLogged) {
				HttpRequest request = new HttpRequest (Config.API_URL + "/html/welcome/entreprise", true, true);
				request.execute ((str, jToken) => {
					LocalWelcomeHTML = str;
					callback (str, false);
				}, (statusCode, responseString, jToken) => {
					callback (LocalWelcomeHTML, false);
				});
			} else if (User.Instance.currentAppType == User.appType.PC) {
				// The true flag marks the default message, which is only read from local storage
				// here.
				callback (LocalWelcomeHTMLDefault, true);
			} else if (User.Instance.currentAppType == User.appType.THD) {
				callback (LocalWelcomeHTML, false);
			}
		}

		/// <summary>
		/// Télécharge la liste des psychologues
		/// </summary>
		/// <param name="onFinish">Fonction appelée en fin de téléchargement</param>
		/// <param name="onError">Fonction appelée en cas d'erreur</param>
		/// <param name="forceDownload">Télécharge même si la liste est complète en local (depuis l'api)</param>
		public void loadPsychologues (Action onFinish, Action onError, bool forceDownload)
		{
			// A null list means no download has succeeded yet, so the request always runs in that
			// case.
			if (psychologues != null && !forceDownload) {
				onFinish ();
				return;
			}
			HttpRequest request = new HttpRequest (Config.API_URL + "/psys", true, false);

			request.execute ((obj, jToken) => {
				psychologues = new List<Psychologue>();

				JArray a =(JArray)jToken;
				foreach (JObject psyJson in a) {
					Psychologue _psy = Psychologue.fromJObject (psyJson);
					psychologues.Add(_psy);
					// Follow IDs received from the settings call are applied only here, while the
					// list is being built. If the settings reply arrives after the list has
					// already loaded, those IDs wait for the next load.
					if (tempFollowPsys != null && tempFollowPsys.Contains(_psy.ProId)) {
						SetFollowingPsychologue(_psy, true);
					}
				}

				// This is cleared after one use, so settings follows are applied to a single list
				// load. Later forced reloads keep followPsychologuesId as it stands in memory.
				tempFollowPsys = null;
				// Fonction appelée en fin de téléchargement
				onFinish();
			// Fonction appelée en cas d'erreur
			}, (statusCode, responseString, jToken) => {
				// Fontion appelée en cas d'erreur
				onError();
			});
		}

		/// <summary>
		/// Télécharge les détails d'un psy
		/// </summary>
		/// <param name="psy">Psychologue concerné</param>
		/// <param name="onFinish">Fonction appelée en fin téléchargement</param>
		/// <param name="forceDownload">
		/// Télécharge même si nous avons déja les détailles du psychologue
		/// </param>
		public void loadPsychologue (Psychologue psy, Action onFinish, bool forceDownload)
		{
			if (IsPsyDetailsDownloaded (psy) && !forceDownload) {
				onFinish ();
				return;
			}
			HttpRequest request = new HttpRequest (Config.API_URL + "/psy/" + psy.ProId, true, false);

			// Only a successful response marks the psy as downloaded. Both outcomes call onFinish,
			// so callers cannot tell success from failure.
			request.execute ((obj, jToken) => {
				psy.updateProperties((JObject)jToken);
				psyDetailsDownloaded.Add (psy);
				// Fonction appelée en fin de téléchargement
				onFinish ();
			// Fonction appelée en cas d'erreur
			}, (statusCode, responseString, jToken) => {
				// Fontion appelée en cas d'erreur
				onFinish ();
			});
		}

		/// <summary>
		/// Vérifie si les informations détaillées du psy ont déjà été téléchargées
		/// </summary>
		/// <returns>The psy details downloaded.</returns>
		/// <param name="psy">Psy.</param>
		public bool IsPsyDetailsDownloaded (Psychologue psy)
		{
			// List.Contains relies on Psychologue's Equals, so the cache only works for the same
			// instances as the ones added.
			return psyDetailsDownloaded.Contains (psy);
		}

		/// <summary>
		/// Enregistre un nouvel utilisateur (via l'API)
		/// </summary>
		/// <param name="username">Nom d'utilisateur (mail)</param>
		/// <param name="password">Mot de passe</param>
		/// <param name="cbNumber">Numéro de la carte bancaire</param>
		/// <param name="cbExpMonth">Mois d'expiration de la carte bancaire (exemple : '2' pour février)</param>
		/// <param name="cbExpYear">Année d'expiration de la carte bancaire (exemple : 2015)</param>
		/// <param name="cbCVV">Code de sécurité de la carte bancaire</param>
		/// <param name="phoneNumber">Numéro de téléphone pour MRT</param>
		/// <param name="isCGUAccepted">Acceptation des CGU</param>
		/// <param name="onSuccess">Fonction appelée en cas de réussite</param>
		/// <param name="onError">
		/// Fonction appelée en cas d'échec, avec les erreurs renvoyées par l'api (null si la réponse ne contient pas de json)
		/// </param>
		public void Register (string username, string password, string cbNumber, int cbExpMonth, 
			int cbExpYear, string cbCVV, string phoneNumber, bool isCGUAccepted,
			Action onSuccess, Action<Dictionary<int, string>> onError)
		{
			JObject jObject = new JObject ();
			jObject.Add("username", username);
			jObject.Add("password", password);
			jObject.Add("cb_numero", cbNumber);
			jObject.Add("cb_exp_mois", cbExpMonth);
			jObject.Add("cb_exp_annee", cbExpYear);
			jObject.Add("cb_cvv", cbCVV);
			jObject.Add("telephone", phoneNumber);
			jObject.Add("cgu", isCGUAccepted);

			HttpRequest request = new HttpRequest (Config.API_URL + "/register", true, false);
			request.setJToken (jObject);

			// Fonction lancée en cas de reussite
			request.execute ((str, jToken) => {
				onSuccess ();

				// Fonction lancée en cas d'échec
			}, (statusCode, str, jToken) => {
				// A null jToken means the response held no JSON, so onError gets null instead of a
				// dictionary.
				if (jToken == null)
					onError (null);
				else
					onError (parseHttpRequestErrors (jToken));
			});
		}

		/// <summary>
		/// Retourne les erreurs envoyés par l'api sous forme de dictionnaire, avec la clé l'integer de l'erreur et comme
		/// valeur la phrase associée à l'erreur, directement traduite et formattée
		/// </summary>
		/// <returns>The http request errors.</returns>
		/// <param name="jToken">JToken.</param>
		public Dictionary<int, string> parseHttpRequestErrors (JToken jToken)
		{
			JObject obj = (JObject)jToken;
			// Any body without an "errors" array yields null, so callers must handle null.
			if (obj ["errors"] is JArray) {
				JArray errorsArray = (JArray)obj ["errors"];
				var errors = new Dictionary<int,string> ();
				foreach (JObject error in errorsArray) {
					// When a code appears more than once, the first text is kept.
					if (!errors.ContainsKey ((int)error ["code"]))
						errors.Add ((int)error ["code"], (string)error ["texte"]);
				}
				return errors;
			}
			return null;
		}

		/// <summary>
		/// Retourne un tableau qui stocke les messages d'erreurs seuls
		/// </summary>
		/// <returns>The erors messages.</returns>
		/// <param name="errors">Errors.</param>
		public List<string> getErrorsMessages (Dictionary<int, string> errors)
		{
			List<string> messages = new List<string> ();
			// errors must not be null. parseHttpRequestErrors and the onError callbacks can both
			// produce null.
			foreach (KeyValuePair<int, string> entry in errors) {
				messages.Add (entry.Value);
			}
			return messages;
		}

		/// <summary>
		/// Enregistre en local le texte de bienvenue
		/// </summary>
		/// <value>The local welcome HTML.</value>
		private string LocalWelcomeHTML {
			get {
				return Config_And.SharedPreferences.GetString("welcomeMessage", null);
			}

			set {
				ISharedPreferencesEditor editor = Config_And.SharedPreferences.Edit();
			
				editor.PutString("welcomeMessage", value);
				editor.Apply();
			}
		}

		public string LocalWelcomeHTMLDefault {
			get {
				return Config_And.SharedPreferences.GetString("welcomeMessageDefault", null);
			}
			
			set {
				ISharedPreferencesEditor editor = Config_And.SharedPreferences.Edit();

				editor.PutString("welcomeMessageDefault", value);
				editor.Apply();
			}
		}

		/// <summary>
		/// Retourne le psy correspondant à l'ID envoyé 
		/// </summary>
		/// <param name="proId">ID du psychologue</param>
		public Psychologue GetPsychologue (int proId)
		{
			// A proId of 0 is treated as no psy.
			if (psychologues == null || proId == 0) {
				return null;
			}

			foreach (Psychologue psy in psychologues) {
				if (psy.ProId == proId) {
					return psy;
				}
			}
			return null;
		}

		/// <summary>
		/// Retourne la List du tableau des psychologues
		/// </summary>
		/// <value>The psychologues.</value>
		public List<Psychologue> Psychologues {
			get{ return psychologues;}
		}

		/// <summary>
		/// Rappele le psychologue. Appele l'API auto_mrt qui le rappele s'il est DISPONIBLE ou EN LIGNE
		/// </summary>
		/// <param name="psychologue">Psychologue.</param>
		/// <param name="onFinishAutoMRT">Fonction lancée a la fin de la tentative de rappel</param>
		public void CallPsychologue (Psychologue psychologue, Context context, Action onStartAutoMRT, Action<bool, Dictionary<int, string>> onFinishAutoMRT)
		{
			// Without a psy, a login or a phone number, the platform is dialed directly and
			// neither callback runs.
			if (psychologue == null || !User.Instance.IsLogged || User.Instance.Telephone == null) {
				CallPlatform (context);
				return;
			}
			onStartAutoMRT ();

			JObject jObject = new JObject ();
			jObject["telephone"] = User.Instance.Telephone;
			jObject["pro_id"] = psychologue.ProId;
			jObject["is_android"] = true;

			HttpRequest request = new HttpRequest (Config.API_URL + "/auto_mrt", true, true);
			// ajout des valeurs dans la requetes
			request.setJToken (jObject);

			request.execute ((str, jToken) => {
				// Le MRT a bien été envoyé, notification de l'utilisateur de la mise en relation
				Console.WriteLine("Success");
				onFinishAutoMRT(true, null);
				// After a successful request the platform number is dialed as well.
				CallPlatform(context);

				// Notifie l'erreur de rappel a l'utilisateur
			}, (statusCode, responseString, jToken) => {
				Console.WriteLine("error");
				if (jToken == null)
					// Format de la réponse pas compris par le serveur
					onFinishAutoMRT(false, null);
				else
					onFinishAutoMRT(false, parseHttpRequestErrors(jToken));
			});
		}

		private void CallPlatform(Context context) {
			Console.WriteLine ("CallPlatform");
			Config_And.CallTelNumber (Instance.PlatformCallNumber, context);
		}

		/// <summary>
		/// Cacher ou afficher le psy dans la liste des psy dispo
		/// </summary>
		/// <param name="follow">Si <c>true</c>, afficher le psy</param>
		/// <param name="psychologue">Le psychologue</param>
		/// <param name="onError">Fonction a lancer en cas d'échec de l'opération (input avec erreur)</param>
		public void FollowPsyDispo (Boolean follow, Psychologue psychologue, Action onSuccess, Action<Boolean, Dictionary<int, string>> onError)
		{
			// Following requires GCM registration. onError(true, null) means notifications are
			// off, while false marks a server failure.
			if (follow && !Instance.IsNotificationsEnabled) {
				onError(true, null);
				return;
			}

			JObject jObject = new JObject ();

			jObject["pro_id"] = psychologue.ProId;
			jObject["device_token"] = DeviceToken;
			jObject["is_android"] = true;

			string URI;
			if (follow) {
				URI = Config.API_URL + "/psy/follow";
			} else {
				URI = Config.API_URL + "/psy/unfollow";
			}

			HttpRequest request = new HttpRequest (URI, true, User.Instance.IsLogged);
			request.setJToken (jObject);

			request.execute ((str, jToken) => {
				// enregistrement
				ELVOZA.Instance.SetFollowingPsychologue (psychologue, follow);
				onSuccess();
			}, (statusCode, responseString, jToken) => {
				// Vérifie si le json n'est pas nul
				if (jToken != null)
					onError (false, parseHttpRequestErrors (jToken));
				else
					onError (false, null);
			});
		}

		/// <summary>
		/// Retourne la string sans tous les caractères \n, \r et \t
		/// </summary>
		public static string removeSpaces (string s)
		{
			if (s == null)
				return null;
			
			s = s.Replace ("\n", string.Empty);
			s = s.Replace ("\r", string.Empty);
			s = s.Replace ("\t", string.Empty);
			return s;
		}

		public static List<string> GetDisponibilitesHeures (List<DisponibiliteDates> dispos, string format)
		{
			var dispoHours = new List<string>();
			foreach (var currentDispo in dispos) {
				// HH is on the 24-hour clock, and minutes appear only when non-zero. With format
				// "{0} - {1}", 09:00 to 17:30 gives "09h - 17h30".
				string _from = currentDispo.FromDate.ToString ("HH")+ "h";
				if (currentDispo.FromDate.Minute != 0)
					_from += currentDispo.FromDate.ToString ("mm");
				string _to = currentDispo.ToDate.ToString ("HH")+ "h";
				if (currentDispo.ToDate.Minute != 0)
					_to += currentDispo.ToDate.ToString ("mm");
				dispoHours.Add (string.Format(format, _from, _to));
			}
			return dispoHours;
		}

		/// <summary>
		/// Convertit l'objet string retourné par l'appli en DateTime
		/// </summary>
		public static DateTime ParseDateTime (string dateTime)
		{
			// The input must match exactly, with K as "Z" or an offset, or a FormatException is
			// thrown. The null provider means the current culture is used.
			return System.DateTime.ParseExact (dateTime, "yyyy-MM-dd HH:mm:ss K", null);
		}

		public static byte[] Base64UrlDecode(string input)
		{
			string output = input;
			output = output.Replace('-', '+'); // 62nd char of encoding
			output = output.Replace('_', '/'); // 63rd char of encoding
			
			// Base64 needs a length that is a multiple of 4. For example, 6 characters leave 2, so
			// "==" is added. A remainder of 1 can never come from valid encoding.
			switch (output.Length % 4) // Pad with trailing '='s
			{
			case 0:
				break; // No pad chars in this case
			case 2: 
				output += "==";
				break; // Two pad chars
			case 3:
				output += "=";
				break; // One pad char
			default: throw new System.Exception("Illegal base64url string!");
			}
			
			return Convert.FromBase64String(output); // Standard base64 decoder
		}

		/// <summary>
		/// Retourne vrai si le psy est suivit par l'utilisateur
		/// </summary>
		public bool IsFollowingPsychologue (Psychologue psy)
		{
			return followPsychologuesId.Contains (psy.ProId);
		}

		/// <summary>
		/// Ajoute ou supprime du tableau des psy les psy suivits par l'user
		/// </summary>
		public void SetFollowingPsychologue (Psychologue psy, bool follow)
		{
			// This is a List, so following twice adds the ID twice, and Remove drops only one
			// occurrence.
			if (follow) {
				followPsychologuesId.Add (psy.ProId);
			} else {
				followPsychologuesId.Remove (psy.ProId);
			}
		}

		public bool IsNotificationsEnabled {
			get {
				return Gcm.Client.GcmClient.IsRegistered (ELVOZAApplication.AppContext);
			}
		}

		/// <summary>
		/// Retourne le device token de GCM
		/// </summary>
		public string DeviceToken {
			get {
				return Gcm.Client.GcmClient.GetRegistrationId (ELVOZAApplication.AppContext);
			}

			set {
			}
		}

		/// <summary>
		/// Convertir un datetime en timestamp
		/// </summary>
		/// <returns>The date time.</returns>
		/// <param name="datetime">Datetime.</param>
		public static int TimeStampDateTime(System.DateTime datetime)
		{
			// Subtraction ignores DateTime.Kind, so pass a UTC value, as
			// CanRefreshPsysSinceLastUpdate does. The result is in seconds and is truncated to
			// int.
			System.TimeSpan timeSpan = (datetime - new System.DateTime (1970, 1, 1, 0, 0, 0));
			return (int)timeSpan.TotalSeconds;
		}

		/// <summary>
		/// Sauvegarde le numéro de plateforme dans les variables de l'application
		/// </summary>
		/// <value>The local number of the call.</value>
		private string LocalCallNumber {
			get {
				ISharedPreferences prefs = Config_And.SharedPreferences;

				return prefs.GetString("callNumber", null);
			}
			set {
				ISharedPreferencesEditor editor = Config_And.SharedPreferences.Edit();
				editor.PutString("callNumber", value);
				editor.Apply();
			}
		}

		/// <summary>
		/// Enregistre le timestamp du dernier refresh des psy EN LOCAL
		/// </summary>
		public int LastRefreshPsysTimestamp {
			get {
				ISharedPreferences prefs = Config_And.SharedPreferences;
				return prefs.GetInt (KEY_LAST_REFRESH_TS, -1);
			}
			set {
				ISharedPreferencesEditor editor = Config_And.SharedPreferences.Edit();
				editor.PutInt(KEY_LAST_REFRESH_TS, value);
				editor.Apply ();
			}
		}

		/// <summary>
		/// Indique si la variable <see cref="LastRefreshPsysTimestamp"/> a été mise a jour depuis assez longtemps
		/// </summary>
		public bool CanRefreshPsysSinceLastUpdate {
			get {
				int lastRefreshTsLocal = LastRefreshPsysTimestamp;
				// The default of -1 means nothing has been stored, and refresh is then refused
				// until a timestamp is saved.
				if (lastRefreshTsLocal <= 0)
					return false; // Pas encore de sauvegardé en local

				int timeFromLastUpdate = TimeStampDateTime(DateTime.UtcNow) - lastRefreshTsLocal;
				// Both sides are in seconds. The timer defaults to 60 and can be replaced by
				// refreshTimer from the settings call.
				return timeFromLastUpdate > Instance.TimerRefreshPsys;
			}
		}

		/// <summary>
		/// Retourne l'objet string "x minute(s)" en fonction d'un temps en seconde
		/// </summary>
		/// <param name="dureeSec">Duree en seconde.</param>
		public static string GetDureeString (int dureeSec)
		{
			// Minutes are floored: 59 gives "0 minute", 119 gives "1 minute", 120 gives "2
			// minutes". Negative values also give "0 minute".
			if (dureeSec < 60)
				return "0 minute";
			int minutes = (int)Math.Floor (dureeSec/60d);
			return Convert.ToString (minutes) + " minute" + (minutes > 1 ? "s" : String.Empty);
		}

		public static CBType CBTypeFromCode (string code)
		{
			switch (code) {
			case "CB":
				return CBType.CB;
			case "VISA":
				return CBType.Visa;
			case "MASTERCARD":
				return CBType.MasterCard;
			default:
				return CBType.Unknown;
			}
		}
		/// <summary>
		/// Retourne le type de carte depuis le numéro de la carte  
		/// </summary>
		/// <returns>The type from number.</returns>
		/// <param name="cardNumber">Card number.</param>
		public static CBType CBTypeFromNumber (string cardNumber) {
			// The patterns expect bare digits, so strip separators before calling. Visa means 13
			// or 16 digits starting with 4; MasterCard means 16 digits starting with 51 to 55. A
			// null input makes IsMatch throw.
			var visa = new Regex (PATTERN_VISA);
			if (visa.IsMatch(cardNumber)) {
				return CBType.Visa;
			}
			var mastercard = new Regex(PATTERN_MASTERCARD);
			if (mastercard.IsMatch (cardNumber)) {
				return CBType.MasterCard;
			}

			return CBType.Unknown;
		}

		/// <summary>
		/// Formatte l'expiration d'une carte bancaire pour la rentrer sous la forme "01/10"
		/// </summary>
		/// <param name="input">Input.</param>
		/// <param name="separator">Separator.</param>
		/// <param name="addSep">Add sep.</param>
		public static string FormatExpirationDate(string input, char separator, bool addSep) {
			// Examples with separator '/': "3" gives "03/", "1" gives "1", "13" gives "1", "12"
			// with addSep gives "12/", and "1225" gives "12/25". Up to two characters must be
			// digits, or Convert.ToInt16 throws. Beyond two characters the month is not checked.
			input = input.Trim ();
			// on enleve toutes les lignes
			input = input.Replace (separator.ToString(),string.Empty);
			if (input.Length == 0)
				return input;

			if (input.Length <= 2) {
				// 19 exemple
				// passage a l'int
				int num = Convert.ToInt16 (input);
				// A single digit from 2 to 9 can only be a month, so it is zero-padded and closed
				// at once. A 0 or 1 is left open because a second digit may follow.
				if (input.Length == 1 && num >= 2) {
					// Ajode 0 au début sa y est ;) et on ajoute separator
					return "0" + input + separator;
				}
				// mois invalide
				if (num > 12)
					input = input [0].ToString ();
	
				// on ajoute le separator
				string toReturn = input;
				if (addSep && input.Length == 2)
					toReturn += separator;

				// on retourne ce qu'il faut
				return toReturn;
			}
			// sans le seconde partie
			string append = input.Substring (0, 2);
			// on ajoute la seconde partie si nécessaire
			if (addSep|| input.Length >= 3) {
				append += separator;
				append += input.Substring(2);
			}
			return append;
		}

		/// <summary>
		/// Formatte le numéro de carte bancaire pour la rentrer sous la forme "1111 1234 5676 3456"
		/// </summary>
		/// <returns>The credit card number.</returns>
		/// <param name="input">Input.</param>
		/// <param name="separator">Separator.</param>
		public static string FormatCreditCardNumber(string input, char separator) {
			// retourn
			string output = string.Empty;
			// on enleve toutes les lignes
			input = input.Replace (separator.ToString(),string.Empty);
			input = input.Trim ();
			int nb = 0;
			foreach (char c in input) {
				// Ajoute le charactere
				output += c;
				// The nb < input.Length test stops a trailing separator. "12345678" gives "1234
				// 5678", and 16 digits give four groups of four.
				if (++nb % 4 == 0 && nb < input.Length)
					output += separator;
			}
			return output;
		}
	}
}
