namespace RennoRo.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using RennoRo.Models;

    /// <summary>
    /// The client of the operator's booking service. Each method posts its arguments as one JSON
    /// object, named like its parameters, to RestUrl with the path "azienda/Api" and the method's
    /// name, and reads the JSON answer. An answer that is not a success carries the service's
    /// message, which is thrown as the exception's Message for the caller's alert.
    /// </summary>
    public class ServiziBase : IDisposable
    {
        private readonly HttpClient client;

        /// <summary>
        /// Linked bookings refer to each other, and a computed property that can't be read is left
        /// out of the request; lists in an answer replace those a new model starts with.
        /// </summary>
        private static readonly JsonSerializerSettings impostazioni = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Error = (s, e) => e.ErrorContext.Handled = true,
        };

        public ServiziBase(string user, string pwd)
        {
            client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pwd)));
        }

        private async Task<T> Chiama<T>(object parametri, [CallerMemberName] string metodo = null)
        {
            string url = string.Format(VariabiliGlobali.RestUrl, VariabiliGlobali.azienda + "/Api", metodo);
            var contenuto = new StringContent(JsonConvert.SerializeObject(parametri ?? new { }, impostazioni), Encoding.UTF8, "application/json");
            using (HttpResponseMessage risposta = await client.PostAsync(url, contenuto))
            {
                string testo = await risposta.Content.ReadAsStringAsync();
                if (!risposta.IsSuccessStatusCode)
                {
                    throw new Exception(string.IsNullOrWhiteSpace(testo) ? "Il servizio non è raggiungibile (" + (int)risposta.StatusCode + ")." : testo);
                }
                return JsonConvert.DeserializeObject<T>(testo, impostazioni);
            }
        }

        /// <summary>
        /// The logged-in customer, whose promotions and carnets the cart can use; 0 when nobody is.
        /// </summary>
        private static int IdPrenotato => VariabiliGlobali.IsLogged ? VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato.Id : 0;

        /// <summary>
        /// Stores the operator's configuration in VariabiliGlobali.ConfigurazioneApp.
        /// </summary>
        public async Task GetConfigurazioneApp()
        {
            VariabiliGlobali.ConfigurazioneApp = await Chiama<Config>(null);
        }

        public Task<List<MyNodo>> GetNodiPartenzaAsync()
        {
            return Chiama<List<MyNodo>>(null);
        }

        public Task<List<MyNodo>> GetNodiArrivoByPartenzaAsync(int idNodoPartenza)
        {
            return Chiama<List<MyNodo>>(new { idNodoPartenza });
        }

        public Task<List<DateTime>> RecuperaListaDatePrenotabiliAndataAsync(int idNodoPartenza, int idNodoArrivo)
        {
            return Chiama<List<DateTime>>(new { idNodoPartenza, idNodoArrivo });
        }

        public Task<List<DateTime>> RecuperaListaDatePrenotabiliRitornoAsync(int idNodoPartenza, int idNodoArrivo, DateTime dataDa)
        {
            return Chiama<List<DateTime>>(new { idNodoPartenza, idNodoArrivo, dataDa });
        }

        public Task<List<MyTitolo>> RecuperaListaTitoliAcquistabiliAsync(int idNodoPartenza, int idNodoArrivo, bool AR)
        {
            return Chiama<List<MyTitolo>>(new { idNodoPartenza, idNodoArrivo, AR });
        }

        /// <summary>
        /// Checks that the run still has the seats asked for; answers the run's vehicle.
        /// </summary>
        public Task<int> ControlloCorseBIS(MyCorsa corsa, DatiRicerca datiRicerca)
        {
            return Chiama<int>(new { corsa, datiRicerca });
        }

        public Task<ObservableCollection<MyDatiCarrello>> AddCarrello(DatiRicerca datiRicerca, ObservableCollection<MyDatiCarrello> carrello, List<MyCorsa> corse,
            string keyCarrelloPrenotazioniStessaData, string piattaforma, string versionApp)
        {
            return Chiama<ObservableCollection<MyDatiCarrello>>(new { datiRicerca, carrello, corse, keyCarrelloPrenotazioniStessaData, piattaforma, versionApp, idPrenotato = IdPrenotato });
        }

        public Task<ObservableCollection<MyDatiCarrello>> RemoveFromCarrello(int index, ObservableCollection<MyDatiCarrello> carrello)
        {
            return Chiama<ObservableCollection<MyDatiCarrello>>(new { index, carrello });
        }

        public Task<ObservableCollection<MyDatiCarrello>> RielaboraCarrello(ObservableCollection<MyDatiCarrello> carrello)
        {
            return Chiama<ObservableCollection<MyDatiCarrello>>(new { carrello, idPrenotato = IdPrenotato });
        }

        public Task<ObservableCollection<MyDatiCarrello>> ApplicaCarnet(string codCarnet, string indexCarrello, ObservableCollection<MyDatiCarrello> carrello)
        {
            return Chiama<ObservableCollection<MyDatiCarrello>>(new { codCarnet, indexCarrello, carrello, idPrenotato = IdPrenotato });
        }

        /// <summary>
        /// Answers the cart with its seats for the seat map, or null when there are no seats to
        /// choose.
        /// </summary>
        public Task<ObservableCollection<MyDatiCarrello>> SalvaDatiAcquisto(ObservableCollection<MyDatiCarrello> carrello, MyPrenotato prenotato,
            string tipoPagamento, MyRichiestaFatturazioneTitoli richiestaFatturazione)
        {
            return Chiama<ObservableCollection<MyDatiCarrello>>(new { carrello, prenotato, tipoPagamento, richiestaFatturazione });
        }

        /// <summary>
        /// Answers the address of the payment page.
        /// </summary>
        public Task<string> CompletaAcquisto(ObservableCollection<MyDatiCarrello> carrello, MyPrenotato prenotato,
            string tipoPagamento, MyRichiestaFatturazioneTitoli richiestaFatturazione)
        {
            return Chiama<string>(new { carrello, prenotato, tipoPagamento, richiestaFatturazione });
        }

        /// <summary>
        /// Item1 true: the seat was free and is now the booking's. Item2: the seats of the run
        /// that other bookings hold.
        /// </summary>
        public Task<Tuple<bool, List<int>>> ControlloPostoLibero(int idPrenotazione, int numeroPosto)
        {
            return Chiama<Tuple<bool, List<int>>>(new { idPrenotazione, numeroPosto });
        }

        public Task<List<MyPrenotazione>> GetUltimoAcquistoEffettuato(string guidWeb)
        {
            return Chiama<List<MyPrenotazione>>(new { guidWeb });
        }

        public Task AggiornaPrenotazione(int idPrenotato, MyCorsa corsa, string dataViaggio, int idPrenotazione)
        {
            return Chiama<object>(new { idPrenotato, corsa, dataViaggio, idPrenotazione });
        }

        /// <summary>
        /// Answers the address of the booking's printable page.
        /// </summary>
        public Task<string> GetPaginaRistampaViaggio(string idCriptato)
        {
            return Chiama<string>(new { idCriptato });
        }

        public Task AnnullaPrenoTelefonica(int idPrenotazione, string note)
        {
            return Chiama<object>(new { idPrenotazione, note });
        }

        public Task<List<MyLinea>> RecuperaListaLineeAsync(int idNodoPartenza, int idNodoArrivo)
        {
            return Chiama<List<MyLinea>>(new { idNodoPartenza, idNodoArrivo });
        }

        public Task<List<MyTitolo>> RecuperaListaCarnetAcquistabiliAsync(int idNodoPartenza, int idNodoArrivo, int idLinea, DateTime dataInizioValidita)
        {
            return Chiama<List<MyTitolo>>(new { idNodoPartenza, idNodoArrivo, idLinea, dataInizioValidita });
        }

        public Task<List<MyTitolo>> RecuperaListaTitoliUrbaniAcquistabiliAsync()
        {
            return Chiama<List<MyTitolo>>(null);
        }

        /// <summary>
        /// Stores VariabiliGlobali.datiPrenotazione as a pending urban purchase and writes the
        /// GuidWeb it gets into it.
        /// </summary>
        public async Task MemorizzaDatiPrenotazioneUrbana()
        {
            VariabiliGlobali.datiPrenotazione.GuidWeb = await Chiama<string>(new { datiPrenotazione = VariabiliGlobali.datiPrenotazione });
        }

        /// <summary>
        /// The urban booking of VariabiliGlobali.datiPrenotazione.
        /// </summary>
        public Task<MyPrenotazione> ritornaDettagliPrenotazione()
        {
            return Chiama<MyPrenotazione>(new { guidWeb = VariabiliGlobali.datiPrenotazione.GuidWeb });
        }

        public Task<List<MyNews>> GetNews(int idNews)
        {
            return Chiama<List<MyNews>>(new { idNews });
        }

        public Task<List<string>> CheckMaxDataRitornoAsync(DatiRicerca datiRicerca)
        {
            return Chiama<List<string>>(new { datiRicerca });
        }

        public Task<MyDatiCorse> RecuperaListaCorseAsync(DatiRicerca datiRicerca, MyCorsa corsaAndata)
        {
            return Chiama<MyDatiCorse>(new { datiRicerca, corsaAndata });
        }

        public Task<List<MyDatiAbbonamento>> GetAbbonamentiUtenteAsync(int idPrenotato)
        {
            return Chiama<List<MyDatiAbbonamento>>(new { idPrenotato });
        }

        /// <summary>
        /// Adds the carnet chosen in VariabiliGlobali.CarnetViaggiViewModelGlobal to the cart and
        /// answers the whole cart.
        /// </summary>
        public Task<ObservableCollection<MyDatiCarrello>> AddCarrelloCarnetAsync()
        {
            var carnet = VariabiliGlobali.CarnetViaggiViewModelGlobal;
            return Chiama<ObservableCollection<MyDatiCarrello>>(new
            {
                idTitolo = carnet.Titolo.Id,
                idNodoPartenza = carnet.NodoPartenza.Id,
                idNodoArrivo = carnet.NodoArrivo.Id,
                idLinea = carnet.NodoLinea.Id,
                dataInizioValidita = carnet.DataInizioValidita,
                carrello = VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello
            });
        }

        public Task<MyPrenotato> LoginAsync(string email, string password)
        {
            return Chiama<MyPrenotato>(new { email, password });
        }

        public Task<EsitoRegistrazione> RegistrazioneAsync(MyPrenotato prenotato)
        {
            return Chiama<EsitoRegistrazione>(new { prenotato });
        }

        public Task<string> ForgotPasswordAsync(string email)
        {
            return Chiama<string>(new { email });
        }

        public Task<string> ModificaProfiloAsync(MyPrenotato prenotato)
        {
            return Chiama<string>(new { prenotato });
        }

        public Task<string> CancellaProfiloAsync(int idPrenotato)
        {
            return Chiama<string>(new { idPrenotato });
        }

        public Task<List<MyPrenotazione>> GetStoricoPrenotazioniAsync(int idPrenotato, DateTime dataDa, DateTime dataA, int idPromozione, int ordinamento)
        {
            return Chiama<List<MyPrenotazione>>(new { idPrenotato, dataDa, dataA, idPromozione, ordinamento });
        }

        public Task<MyInfoAzienda> GetInfoAziendaAsync()
        {
            return Chiama<MyInfoAzienda>(null);
        }

        public Task<List<MyBiglietteria>> GetBiglietterieAsync()
        {
            return Chiama<List<MyBiglietteria>>(null);
        }

        public Task<DatiAcquistoRinnovoAbbonamenti> CaricaDatiAcquistoRinnovoAbbonamentiAsync(DatiAcquistoRinnovoAbbonamenti dati, int idPrenotato,
            bool caricaAbbonati, bool caricaNodiPartenza)
        {
            return Chiama<DatiAcquistoRinnovoAbbonamenti>(new { dati, idPrenotato, caricaAbbonati, caricaNodiPartenza });
        }

        /// <summary>
        /// Answers the last day of validity, as dd/MM/yyyy.
        /// </summary>
        public Task<string> CalcolaFineValiditaAbbonamentoAsync(int idTitolo, string dataInizioValidita)
        {
            return Chiama<string>(new { idTitolo, dataInizioValidita });
        }

        public Task<ObservableCollection<MyDatiCarrello>> AddCarrelloAbbonamentoAsync(DatiAcquistoRinnovoAbbonamenti dati, ObservableCollection<MyDatiCarrello> carrello)
        {
            return Chiama<ObservableCollection<MyDatiCarrello>>(new { dati, carrello });
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
