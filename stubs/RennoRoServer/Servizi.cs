// Stand-in for the operator's booking server: the services the app calls, one public method each,
// named and with parameters as in the app's ServiziBase; a refusal is an ErroreServizio.
using System;
using Newtonsoft.Json;
using RennoRo.Models;

namespace RennoRoServer
{
    public partial class Servizi
    {
        readonly DatiServer dati;
        readonly StatoServer stato;

        public Servizi(DatiServer dati)
        {
            this.dati = dati;
            stato = new StatoServer(dati);
        }

        /// <summary>What the server keeps in memory; a test marks orders paid through it.</summary>
        public StatoServer Stato => stato;

        /// <summary>
        /// "scheme://host/azienda" of the request being answered: the server's own pages start
        /// there.
        /// </summary>
        internal string IndirizzoBase { get; set; }

        string Assoluto(string link)
        {
            return link != null && link.StartsWith("/") ? IndirizzoBase + link : link;
        }

        public Config GetConfigurazioneApp()
        {
            Config config = JsonConvert.DeserializeObject<Config>(JsonConvert.SerializeObject(dati.Config));
            config.UrlPaginaPromozioni = Assoluto(config.UrlPaginaPromozioni);
            config.PathOrari = Assoluto(config.PathOrari);
            config.LinkCondizioniGenerali = Assoluto(config.LinkCondizioniGenerali);
            config.LinkInformativaPrivacy = Assoluto(config.LinkInformativaPrivacy);
            config.LinkInformativaNewsletter = Assoluto(config.LinkInformativaNewsletter);
            foreach (var pulsante in config.listaPulsantiOrari)
            {
                foreach (var linea in pulsante.listaLinee)
                {
                    linea.link = Assoluto(linea.link);
                }
            }
            return config;
        }
    }
}
