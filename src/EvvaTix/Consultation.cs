/*
 * Builds a read-only consultation record from a JSON object and links it to its practitioner.
 * Values are set only inside fromJObject, through its object initializer, because the fields have
 * no setters. The practitioner comes from ELVOZA's cache when possible; otherwise the same JSON is
 * parsed as a practitioner.
 */
using EvvaTix;
using Newtonsoft.Json.Linq;
using System;

namespace EvvaTix
{
    public class Consultation
    {

        Psychologue psychologue;
        public Psychologue Psychologue
        {
            get
            {
                return psychologue;
            }
        }

        int consultationId;
        public int ConsultationId
        {
            get
            {
                return consultationId;
            }
        }

        DateTime dateDebut;
        public DateTime DateDebut
        {
            get
            {
                return dateDebut;
            }
        }

        DateTime dateFin;
        public DateTime DateFin
        {
            get
            {
                return dateFin;
            }
        }

        /// <summary>
        /// Copied as-is from "duree_reelle"; no unit conversion is applied here.
        /// </summary>
        int dureeReelle;
        public int DureeReelle
        {
            get
            {
                return dureeReelle;
            }
        }

        /// <summary>
        /// The rate read from this consultation's own "tarif" key, kept apart from the
        /// practitioner's TarifMin, which may come from a cached object.
        /// </summary>
        double tarifMin;
        public double TarifMin
        {
            get
            {
                return tarifMin;
            }
        }

        double coutTotal;
        public double CoutTotal
        {
            get
            {
                return coutTotal;
            }
        }



        /// <summary>
        /// Sets only the practitioner. The other fields keep their defaults (0 and
        /// DateTime.MinValue) unless the object is built through fromJObject.
        /// </summary>
        public Consultation(Psychologue psychologue)
        {
            this.psychologue = psychologue;
        }

        /// <summary>
        /// Uses the practitioner already known to ELVOZA for "pro_id" if there is one. Otherwise
        /// it parses a new practitioner from the same JSON object, which then needs the
        /// practitioner keys as well, including "tarif", and triggers the flag downloads.
        /// </summary>
        public static Consultation fromJObject(JObject jObject)
        {
            // "pro_id" must be present, because the int cast needs a value. A null result means
            // ELVOZA has no practitioner with that id.
            Psychologue psychologue = ELVOZA.Instance.GetPsychologue((int)jObject["pro_id"]);

            if (psychologue == null)
            {
                psychologue = Psychologue.fromJObject(jObject);
            }

            // An object initializer inside the class can set the private fields. Every key cast to
            // int or double here must be present in the JSON.
            return new Consultation(psychologue)
            {
                consultationId = (int)jObject["consultation_id"],
                dateDebut = ELVOZA.ParseDateTime((string)jObject["date_debut"]),
                dateFin = ELVOZA.ParseDateTime((string)jObject["date_fin"]),
                dureeReelle = (int)jObject["duree_reelle"],
                tarifMin = (double)jObject["tarif"],
                coutTotal = (double)jObject["cout"]
            };
        }

    }
}
