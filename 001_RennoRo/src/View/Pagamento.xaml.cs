#region

using Acr.UserDialogs;
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;
using RennoRo.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace RennoRo.View
{
	public partial class Pagamento : BasePage
	{
		/// <summary>
		/// Set once the purchase flow reaches its final page. OnDisappearing then hides the web
		/// view and clears the shared cart. It is reset on every OnAppearing.
		/// </summary>
		private bool raggiuntaPaginaStampa;

        public Pagamento ()
		{
			InitializeComponent ();
			InizializzaPagina ();
        }
		
		//**********************************************************************
		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// Ho inserito questa variabile perchè il OnDisappearing (il quale viene lanciato prima del templato corretto)
			// cancella il dato mostrato in questa pagina (la lista degli acquisti effettuati).
			// Il dato viene cancellato anche nella pagina precedente dove voglio fare il THROW di una nuova pagina
			raggiuntaPaginaStampa = false;

			// Handlers are attached here and detached in OnDisappearing. This keeps pages pushed
			// on top from receiving these events, and re-appearing from subscribing twice.
			webView.Navigating += OnNavigating;
			webView.Navigated += OnNavigated;
		}

		//**********************************************************************
		protected override void OnDisappearing()
		{
			base.OnDisappearing ();

			webView.Navigating -= OnNavigating;
			webView.Navigated -= OnNavigated;

			// Without the flag the cart is kept, so the previous page still shows its items.
			if (raggiuntaPaginaStampa)
			{
				webView.IsVisible = false;
				VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear ();
			}

		}

		//**********************************************************************
		private async void InizializzaPagina ()
		{
			// Assegno il bindingContext dell'oggetto CarrelloViewModelGlobal alla pagina, in modo da poter utilizzare il
			// dato PagaBordo (nei databinding della XAML), il quale va a sua volta a disabilitare o nasconde alcuni comandi (in base a PagaBordo)
			BindingContext = VariabiliGlobali.CarrelloViewModelGlobal; 

			String StringUrlPagamento = null;
			try
			{
				using (var dialog = UserDialogs.Instance.Loading ("Invio dati acquisto..."))
				{
					// restituisce l'url da aprire per invocare la pagina di pagamento
					StringUrlPagamento = await VariabiliGlobali.CarrelloViewModelGlobal
						.CompletaAcquisto (VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello, 
											VariabiliGlobali.MyPrenotatoViewModelGlobal.MyPrenotato, 
											VariabiliGlobali.CarrelloViewModelGlobal.TipologiaPagamento,
											VariabiliGlobali.CarrelloViewModelGlobal.DatiRichiestaFatturazione);
				}

				// A null URL loads nothing and leaves the page blank.
				if (StringUrlPagamento != null)
				{
					// Busy stays on until OnNavigated resets it.
					VariabiliGlobali.CarrelloViewModelGlobal.IsBusy = true;
					webView.Source = StringUrlPagamento;
				}

			}
			catch (Exception ex)
			{
				// The navigation choice rests on the error text. "pagata" or "elaborata" sets the
				// flag so leaving clears the cart. "paga a bordo" pops but keeps the cart. Any
				// other message leaves this page open.
				Device.BeginInvokeOnMainThread (async () =>
				{
					await DisplayAlert ("Attenzione!", ex.Message, "OK");
					VariabiliGlobali.CarrelloViewModelGlobal.IsBusy = false;
					// Se l'operazione non è consentita perchè ho un acquisto già inserito precedentemente che è stato pagato o è in
					// fase di elaborazione, allora stampo i biglietti o l'abbonamento
					if ( ex.Message.ToLower().Contains("pagata") || ex.Message.ToLower().Contains("elaborata"))
					{
						raggiuntaPaginaStampa = true;
						await Navigation.PopAsync();
						// In questo BeginInvokeOnMainThead non faccio alcun PUSH di pagina di stampa perchè il ViewModel del Carrello ha già provveduto
					}
					else
						if ( ex.Message.ToLower().Contains("paga a bordo"))
					{
						await Navigation.PopAsync();
					}

				});
			}

		}

		//**********************************************************************
		public void OnNavigating (object sender, WebNavigatingEventArgs e)
		{
			// iOS is skipped here. On other platforms the web view stays hidden until OnNavigated
			// shows it again.
			if ( Device.RuntimePlatform.ToLower() != "ios")
			{
				VariabiliGlobali.CarrelloViewModelGlobal.IsBusy = true;
				webView.IsVisible = false;
			}
		}


		//**********************************************************************
		public async void OnNavigated (object sender, WebNavigatedEventArgs e)
		{
			VariabiliGlobali.CarrelloViewModelGlobal.IsBusy = false;

			string url = e.Url.ToLower ();
			// Only the first matching branch runs. Matching is on the lowercased URL, so it
			// ignores case.
			if (url.Contains ("dettaglioviaggioapp") || url.Contains ("stampadiretta"))
			{
				raggiuntaPaginaStampa = true;

				try
				{
					ServiziBase servizi = new ServiziBase (VariabiliGlobali.Username, VariabiliGlobali.Password);

					Uri uri = new Uri (url);
					// The value is read from the lowercased URL, so guidWeb arrives in lowercase.
					string guidWeb = HttpUtility.ParseQueryString (uri.Query).Get ("GuidWeb");
					List<MyPrenotazione> lista = await servizi.GetUltimoAcquistoEffettuato (guidWeb);

					// Scrivo la lista nel ViewModel e nel Database per ritornare alla pagina precedente
					VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni = lista;

					// Go to RiepilogoViaggiPage
					MyPrenotazione primaPrenotazione = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.First ();

					// "B" opens the ticket summary and "A" opens the pass detail. For any other
					// value nothing is pushed, and the loop leaves this page as the only one.
					if( primaPrenotazione.titolo.Flg_Titolo == "B")
					{
						RiepilogoViaggiPage rv = new RiepilogoViaggiPage(guidWeb);
						await Navigation.PushAsync(rv);
					}
					else
						if(primaPrenotazione.titolo.Flg_Titolo== "A")
					{
						DettaglioAbbonamentoPage da = new DettaglioAbbonamentoPage(primaPrenotazione);
						await Navigation.PushAsync(da);
					}

					// Per tutte le pagine eccetto l'ultima (quella della stampa), tolgo dalla navigation
					int numeroPagineNavigationStack = Navigation.NavigationStack.Count;
					for (int i = 0; i < numeroPagineNavigationStack-1; i++)
					{
						// On Android each removal waits 100 ms. The loop keeps the count read
						// before it started.
						if ( Device.RuntimePlatform.ToLower() == "android")
							await Task.Delay (100);
						Navigation.RemovePage (Navigation.NavigationStack [0]);
					} 

				}
				catch (Exception ex)
				{
					await UserDialogs.Instance.AlertAsync (ex.Message + "\nControlla la tua area utente prima di effettuare un nuovo acquisto!");
					await Navigation.PopToRootAsync ();
				}
				finally
				{
					// The cart is emptied whether loading the purchase succeeded or failed.
					VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear ();
				}
			}

			else
				if (url.Contains ("tankyoupage"))
			{
				raggiuntaPaginaStampa = true;
				VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear ();
				await Navigation.PopToRootAsync();

			}
			else
				if (url.Contains ("pagamentooktest"))
			{
				raggiuntaPaginaStampa = true;

				// This is queued to the main thread, so it runs after the final IsVisible = true
				// below and hides the view again.
				Device.BeginInvokeOnMainThread (async () =>
				{
					webView.IsVisible = false;
					await DisplayAlert ("INFO", "Pagamento avvenuto con successo.", "OK");

					VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear ();
					await Navigation.PopToRootAsync();
				});
			}
			else
					if (url.Contains ("pagamentoko"))
			{
				//Qui hai la stringa dopo il "?"     
				string stringParamUrl = "";
				// Only query values are collected, one per line. Example: ?c=05&m=Rifiutato gives
				// "05\nRifiutato\n". A URL that is not absolute and well formed gives an empty
				// string.
				if (Uri.IsWellFormedUriString (e.Url, UriKind.Absolute))
				{
					var url_params = HttpUtility.ParseQueryString (new Uri (e.Url).Query);
					foreach (var x in url_params.Keys)
						stringParamUrl += url_params [(string)x] + "\n";
				}

				Device.BeginInvokeOnMainThread (async () =>
				{
					webView.IsVisible = false;
					// The leading newline is added only when there are parameters.
					string Messaggio = stringParamUrl.Length > 0 ? "\n"+stringParamUrl:"";
					await DisplayAlert ("ERRORE", "Si è verificato un errore durante il pagamento!!" + Messaggio, "OK");
					
					// Vado alla pagina precedente ==> PopAsync()
					Navigation.RemovePage (this);
				});
			}

			// This restores the view hidden in OnNavigating, including for URLs that match no
			// branch.
			webView.IsVisible = true;

		}

		//**********************************************************************
		public async void OnNavigated_old(object sender, WebNavigatedEventArgs e)
		{
			// Differs from OnNavigated: "dettaglioviaggioapp" opens DettaglioViaggioPage without
			// setting the flag, "stampadiretta" only sets the flag, and "tankyoupage" is not
			// handled.
			VariabiliGlobali.CarrelloViewModelGlobal.IsBusy = false;

			string url = e.Url.ToLower();
			if (url.Contains ("dettaglioviaggioapp"))
			{
				try
				{
					ServiziBase servizi = new ServiziBase (VariabiliGlobali.Username, VariabiliGlobali.Password);

					Uri uri = new Uri (url);
					string guidWeb = HttpUtility.ParseQueryString (uri.Query).Get ("GuidWeb");
					List<MyPrenotazione> lista = await servizi.GetUltimoAcquistoEffettuato (guidWeb);

					// Scrivo la lista nel ViewModel e nel Database per ritornare alla pagina precedente
					VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni = lista;

					// Go to DettaglioViaggioPage
					MyPrenotazione primaPrenotazione = VariabiliGlobali.MyPrenotatoViewModelGlobal.ListaStoricoPrenotazioni.First ();

					if( primaPrenotazione.titolo.Flg_Titolo == "B")
					{
						DettaglioViaggioPage dv = new DettaglioViaggioPage(primaPrenotazione);
						await Navigation.PushAsync(dv);
					}
					else
						if(primaPrenotazione.titolo.Flg_Titolo== "A")
					{
						DettaglioAbbonamentoPage da = new DettaglioAbbonamentoPage(primaPrenotazione);
						await Navigation.PushAsync(da);
					}

					// Per tutte le pagine eccetto l'ultima (quella della stampa), tolgo dalla navigation
					int numeroPagineNavigationStack = Navigation.NavigationStack.Count;
					for (int i = 0; i < numeroPagineNavigationStack-1; i++)
					{
						if ( Device.RuntimePlatform.ToLower() == "android")
							await Task.Delay (100);
						Navigation.RemovePage (Navigation.NavigationStack [0]);
					} 

				}
				catch (Exception ex)
				{
					await UserDialogs.Instance.AlertAsync (ex.Message + "\nControlla la tua area utente prima di effettuare un nuovo acquisto!");
					await Navigation.PopToRootAsync ();
				}
				finally
				{
					VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear ();
				}
			}

			else
				if (url.Contains ("stampadiretta"))
			{
					raggiuntaPaginaStampa = true;
			}
			else
				if (url.Contains ("pagamentooktest"))
			{
				Device.BeginInvokeOnMainThread (async () =>
				{
					webView.IsVisible = false;
					await DisplayAlert ("INFO", "Pagamento avvenuto con successo.", "OK");

					VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Clear ();
					await Navigation.PopToRootAsync();
				});
			}
			else
					if (url.Contains ("pagamentoko"))
			{
				//Qui hai la stringa dopo il "?"     
				string stringParamUrl = "";
				if (Uri.IsWellFormedUriString (e.Url, UriKind.Absolute))
				{
					var url_params = HttpUtility.ParseQueryString (new Uri (e.Url).Query);
					foreach (var x in url_params.Keys)
						stringParamUrl += url_params [(string)x] + "\n";
				}

				Device.BeginInvokeOnMainThread (async () =>
				{
					webView.IsVisible = false;
					string Messaggio = stringParamUrl.Length > 0 ? "\n"+stringParamUrl:"";
					await DisplayAlert ("ERRORE", "Si è verificato un errore durante il pagamento!!" + Messaggio, "OK");
					
					// Vado alla pagina precedente ==> PopAsync()
					Navigation.RemovePage (this);
				});
			}

			webView.IsVisible = true;
		}
	}
}
