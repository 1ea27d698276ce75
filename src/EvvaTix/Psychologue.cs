/*
 * Turns a practitioner JSON object into a Psychologue. It copies the profile fields, downloads up
 * to three flag images into the personal folder, and expands per-day availability slots into
 * DisponibiliteDates. fromJObject creates an empty instance and fills it through updateProperties,
 * which can be called again on the same instance to refresh it. getDisposByDay regroups the stored
 * slots by calendar day. Outside code can only read values, and only updateProperties and the flag
 * download it calls change them.
 */
using EvvaTix;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using System.IO;

namespace EvvaTix
{
    public class Psychologue
    {
        private string pseudo;
        private string codePersoPro;
        private Genre genre;
        private string presentationCourte;
        private string presentationComplement;
        private Disponibilite disponibilite;
        private double tarifMin;
        private string photoUrl;
        private string lang1ImgUrl;
        private string lang2ImgUrl;
        private string lang3ImgUrl;
        private int proId;
        private int statut;
        /// <summary>
        /// Null when "prochaine_dispo" is missing or null.
        /// </summary>
        private DateTime? prochaineDispo;

        /// <summary>
        /// Both lists stay null until the JSON carries their key. A later update without the key
        /// leaves the earlier list in place.
        /// </summary>
        private List<string> specialites;
        private List<DisponibiliteDates> dispoAVenir;

        public Psychologue()
        {

        }

        /// <summary>
        /// Inherits every requirement of updateProperties, including the synchronous flag
        /// downloads.
        /// </summary>
        public static Psychologue fromJObject(JObject jObject)
        {
            Psychologue psy = new Psychologue();

            psy.updateProperties(jObject);

            return psy;
        }

        /// <summary>
        /// Chooses which of the three lang image fields receives the saved path.
        /// </summary>
        private enum FlagEnum
        {
            Flag1,
            Flag2,
            Flag3
        };

        /// <summary>
        /// A null URL does nothing and leaves the field unchanged. On success, the field holds a
        /// local file path instead of the URL. Any download or write error is caught and logged,
        /// and the field is not updated.
        /// </summary>
        private void SaveFlagsImageInCache(FlagEnum flagEnum, string urlString)
        {
            if (urlString != null)
            {
                string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                using WebClient client = new WebClient();

                // The last path segment becomes the file name: "a/b/fr.png" gives "fr.png". URLs
                // ending in the same segment therefore write the same file.
                string filename = urlString.Split('/').Last();

                try
                {
                    byte[] payload = client.DownloadData(new Uri(urlString));

                    string fullpath = string.Format("{0}/{1}", folder, filename);
                    // The field is assigned only after the file has been written, so it never
                    // points to a file that failed to save.
                    File.WriteAllBytes(fullpath, payload);  // download success

                    switch (flagEnum)
                    {
                        case FlagEnum.Flag1:
                            lang1ImgUrl = fullpath;
                            break;
                        case FlagEnum.Flag2:
                            lang2ImgUrl = fullpath;
                            break;
                        case FlagEnum.Flag3:
                            lang3ImgUrl = fullpath;
                            break;
                    }
                }
                catch
                {
                    Console.WriteLine("Erreur de sauvegarde en cache des images drapeaux {0}", filename);
                }
            }
        }

        /// <summary>
        /// "tarif" and "pro_id" must be present for their casts. Other keys may be missing. Fields
        /// are assigned one by one, so an exception part-way leaves the earlier fields already
        /// updated.
        /// </summary>
        public void updateProperties(JObject jObject)
        {
            pseudo = (string)jObject["pseudo"];
            presentationCourte = ELVOZA.removeSpaces((string)jObject["presentation_courte"]);
            presentationComplement = (string)jObject["presentation_complement"];
            codePersoPro = (string)jObject["code_perso_pro"];
            genre = Psychologue.getGenre((string)jObject["genre"]);
            // The nullable cast turns a missing key into null, which getDisponibilite maps to
            // Absent.
            disponibilite = Psychologue.getDisponibilite((int?)jObject["disponibilite"]);
            tarifMin = (double)jObject["tarif"];
            photoUrl = (string)jObject["photo_url"];

            SaveFlagsImageInCache(FlagEnum.Flag1, (string)jObject["lang_1_img_url"]);
            SaveFlagsImageInCache(FlagEnum.Flag2, (string)jObject["lang_2_img_url"]);
            SaveFlagsImageInCache(FlagEnum.Flag3, (string)jObject["lang_3_img_url"]);

            proId = (int)jObject["pro_id"];
            // The value 1 is what makes HasDetails true.
            statut = jObject["pro_statut"] != null ? (int)jObject["pro_statut"] : 1; // Attention à l'ancienne version de l'Api -> default=normal

            string prochaineDispoString = (string)jObject["prochaine_dispo"];

            if (prochaineDispoString == null)
            {
                prochaineDispo = null;
            }
            else
            {
                prochaineDispo = ELVOZA.ParseDateTime(prochaineDispoString);
            }

            // Any shape other than an object, an array for example, leaves dispoAVenir unchanged.
            if (jObject["dispo_a_venir"] != null && jObject["dispo_a_venir"] is JObject)
            {
                JObject dispos = (JObject)jObject["dispo_a_venir"];

                dispoAVenir = new List<DisponibiliteDates>();

                foreach (var dateDispo in dispos)
                {
                    string KeyDate = dateDispo.Key;
                    // Each value must be an array of objects, each with "from" and "to" objects
                    // that hold "heure" and "minute".
                    JArray jDispos = (JArray)dateDispo.Value;

                    foreach (JObject jDispo in jDispos)
                    {
                        JObject from = (JObject)jDispo["from"];
                        JObject to = (JObject)jDispo["to"];

                        // With heure 14 and minute 30, this gives "<key> 14:30:00". The key has to
                        // be a date text that DateTime.Parse accepts.
                        string fromAllDate = KeyDate + " " + from["heure"] + ":" + from["minute"] + ":00";
                        string toAllDate = KeyDate + " " + to["heure"] + ":" + to["minute"] + ":00";

                        // Parsing uses the current culture. A FormatException is not caught here
                        // and ends updateProperties.
                        DateTime fromDate = DateTime.Parse(fromAllDate);
                        DateTime toDate = DateTime.Parse(toAllDate);

                        dispoAVenir.Add(new DisponibiliteDates(fromDate, toDate));
                    }
                }
            }

            if (jObject["specialites"] != null)
            {
                JArray jSpecialites = (JArray)jObject["specialites"];

                // Replaced by a fresh list whenever the key exists, so an empty array yields an
                // empty list, not null. Each element is converted to string.
                specialites = new List<string>();

                if (jSpecialites.Count > 0)
                {
                    foreach (string jSpecialite in jSpecialites)
                    {
                        specialites.Add(jSpecialite);
                    }
                }
            }
        }

        /// <summary>
        /// Matches are exact and case-sensitive. Null and any other text give Inconnu.
        /// </summary>
        public static Genre getGenre(string genreCode)
        {
            if (genreCode == null)
            {
                return Genre.Inconnu;
            }

            if (genreCode.Equals("M."))
            {
                return Genre.Monsieur;
            }

            if (genreCode.Equals("Mme"))
            {
                return Genre.Madame;
            }

            if (genreCode.Equals("Melle"))
            {
                return Genre.Mademoiselle;
            }

            return Genre.Inconnu;
        }


        /// <summary>
        /// Null and any code other than 1 or 2 give Absent, because comparing a null int? with ==
        /// is false.
        /// </summary>
        public static Disponibilite getDisponibilite(int? dispoCode)
        {

            if (dispoCode == 0)
            {
                return Disponibilite.Absent;
            }

            if (dispoCode == 1)
            {
                return Disponibilite.Disponible;
            }

            if (dispoCode == 2)
            {
                return Disponibilite.EnConsultation;
            }

            return Disponibilite.Absent;
        }

        /// <summary>
        /// Returns null if no slots were ever loaded, and an empty dictionary if the list is empty.
        /// Slots are keyed by the calendar date of FromDate, so a slot crossing midnight stays
        /// under its start day. Order within a day follows dispoAVenir.
        /// </summary>
        public Dictionary<DateTime, List<DisponibiliteDates>> getDisposByDay()
        {
            if (dispoAVenir == null)
            {
                return null;
            }

            Dictionary<DateTime, List<DisponibiliteDates>> disposByDay = new Dictionary<DateTime, List<DisponibiliteDates>>();

            foreach (DisponibiliteDates disponibiliteDate in dispoAVenir)
            {
                List<DisponibiliteDates> list;

                // Slots at 9:00 and 14:00 on one day plus one on the next day give two keys, the
                // first holding two slots.
                if (!disposByDay.ContainsKey(disponibiliteDate.FromDate.Date))
                {
                    list = new List<DisponibiliteDates>();
                    disposByDay[disponibiliteDate.FromDate.Date] = list;

                }
                else
                {
                    list = disposByDay[disponibiliteDate.FromDate.Date];
                }

                list.Add(disponibiliteDate);
            }

            return disposByDay;
        }

        public string Pseudo
        {
            get
            {
                return pseudo;
            }
        }
        public string CodePersoPro
        {
            get
            {
                return codePersoPro;
            }
        }

        public Genre Genre
        {
            get
            {
                return genre;
            }
        }

        public string PresentationCourte
        {
            get
            {
                return presentationCourte;
            }
        }

        public Disponibilite Disponibilite
        {
            get
            {
                return disponibilite;
            }
        }

        public double TarifMin
        {
            get
            {
                return tarifMin;
            }
        }

        public string PhotoUrl
        {
            get
            {
                return photoUrl;
            }
        }

        /// <summary>
        /// A local file path after a successful download; otherwise null or the value from an
        /// earlier update. The same holds for Lang2ImgUrl and Lang3ImgUrl.
        /// </summary>
        public string Lang1ImgUrl
        {
            get
            {
                return lang1ImgUrl;
            }


        }

        public string Lang2ImgUrl
        {
            get
            {
                return lang2ImgUrl;
            }
        }

        public string Lang3ImgUrl
        {
            get
            {
                return lang3ImgUrl;
            }
        }


        public int ProId
        {
            get
            {
                return proId;
            }
        }

        public DateTime? ProchaineDispo
        {
            get
            {
                return prochaineDispo;
            }
        }

        public string PresentationComplement
        {
            get
            {
                return presentationComplement;
            }
        }

        public List<string> Specialites
        {
            get
            {
                return specialites;
            }
        }

        public List<DisponibiliteDates> DispoAVenir
        {
            get
            {
                return dispoAVenir;
            }
        }

        /// <summary>
        /// True only when statut is 1, which includes the case where "pro_statut" was missing.
        /// </summary>
        public bool HasDetails
        {
            get
            {
                return statut == 1;
            }
        }

    }

    /// <summary>
    /// A mutable start/end pair. Nothing checks that FromDate comes before ToDate.
    /// </summary>
    public class DisponibiliteDates
    {
        private DateTime fromDate;

        public DisponibiliteDates(DateTime fromDate, DateTime toDate)
        {
            this.fromDate = fromDate;
            this.toDate = toDate;
        }

        public DateTime FromDate
        {
            get
            {
                return fromDate;
            }

            set
            {
                fromDate = value;
            }
        }

        public DateTime ToDate
        {
            get
            {
                return toDate;
            }

            set
            {
                toDate = value;
            }
        }

        /// <summary>
        /// Declared after the members that use it; member order in a class has no effect.
        /// </summary>
        private DateTime toDate;


    }


    /// <summary>
    /// The enum values do not match the JSON codes: code 0 maps to Absent, while Disponible is this
    /// enum's default value.
    /// </summary>
    public enum Disponibilite
    {
        Disponible,
        EnConsultation,
        Absent
    }
}
