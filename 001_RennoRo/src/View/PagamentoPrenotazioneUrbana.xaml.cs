/*
 * Loads a web payment page for the urban booking held in VariabiliGlobali.datiPrenotazione and
 * reacts to where the web view lands. The constructor builds the purchase URL from that booking
 * and sets it as the web view source. The two navigation handlers share a plain BaseViewModel to
 * raise and lower IsBusy. Once a URL containing "pagamentook" loads, the page confirms success and
 * removes itself. StampaTitolo fetches the booking details, pushes a DettaglioViaggioPage and
 * drops this page from the stack.
 */
#region

using RennoRo.Base;
using RennoRo.Models;
using RennoRo.Services;
using Newtonsoft.Json;
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace RennoRo.View
{
	public partial class PagamentoPrenotazioneUrbana : BasePage
	{
		/// <summary>
		/// Holds the BindingContext so the web view handlers can toggle IsBusy; it is assigned in
		/// InizializzaPagina.
		/// </summary>
		BaseViewModel ViewModel;

		// **********************************************************************
		public PagamentoPrenotazioneUrbana ()
		{
			this.InitializeComponent ();
			InizializzaPagina ();
		}

		// **********************************************************************
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		// **********************************************************************
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}

		// **********************************************************************
		private async void InizializzaPagina ()
		{
			try
			{
				this.Title = " Pagamento";

				this.BindingContext = new BaseViewModel ();
				ViewModel = this.BindingContext as BaseViewModel;
				// Stays true until WebOnEndNavigating clears it after a page finishes loading.
				ViewModel.IsBusy = true;

				string jsonRestituito = JsonConvert.SerializeObject (VariabiliGlobali.datiPrenotazione);
				string jsonEncodedString = System.Net.WebUtility.UrlEncode (jsonRestituito);
				// RestUrl takes two placeholders, the azienda path and the action. The email is
				// URL-encoded, so a '+' or '&' in it reaches the server as written. The comma in
				// costo becomes a dot, e.g. "12,50" becomes "12.50", whatever the device culture.
				string UrlPerAcquisto = string.Format (VariabiliGlobali.RestUrl,
													VariabiliGlobali.azienda + "/Payment",
													"AcquistaViaggioTest")
													+ "?guidWeb=" + VariabiliGlobali.datiPrenotazione.GuidWeb
													+ "&emailPrenotato=" + System.Net.WebUtility.UrlEncode (VariabiliGlobali.datiPrenotazione.Prenotato.Email)
													+ "&costo=" + VariabiliGlobali.datiPrenotazione.Titolo.Costo.ToString ().Replace (",", ".");

				webView.Source = UrlPerAcquisto;
			}
			catch (Exception e)
			{
				await DisplayAlert ("Attenzione!", e.Message, "OK");
			}
		}

		// **********************************************************************
		public void WebOnNavigating (object sender, WebNavigatingEventArgs e)
		{
			// On iOS the flag is not raised here, only lowered when navigation ends.
			if (Device.RuntimePlatform.ToLower () != "ios")
			{
				ViewModel.IsBusy = true;
			}
		}

		// **********************************************************************
		public void WebOnEndNavigating (object sender, WebNavigatedEventArgs e)
		{
			ViewModel.IsBusy = false;

			// Case-insensitive substring test on the whole URL, so "PagamentoOK" anywhere in it,
			// query included, matches.
			if (e.Url.ToLower ().Contains ("pagamentook"))
			{
				webView.IsVisible = false;
				Device.BeginInvokeOnMainThread (async () =>
				{
					webView.IsVisible = false;
					await DisplayAlert ("INFO", "Pagamento avvenuto con successo.", "OK");
					Navigation.RemovePage (this);
				});
			}

			// Runs before the queued lambda, which hides the web view again before the alert
			// shows.
			webView.IsVisible = true;
		}

		// **********************************************************************
		public async void StampaTitolo (bool prenotazionePagata)
		{
			ServiziBase svcBase = new ServiziBase (VariabiliGlobali.Username, VariabiliGlobali.Password);
			try
			{
				MyPrenotazione myPrenotazione = await svcBase.ritornaDettagliPrenotazione ();

				DettaglioViaggioPage page = new DettaglioViaggioPage (myPrenotazione);
				await Navigation.PushAsync (page);
				// After the push the new page is last, so Count - 2 is the page beneath it. With
				// stack [A, this], the push gives [A, this, D] and index 1 removes this page.
				Navigation.RemovePage (Navigation.NavigationStack [Navigation.NavigationStack.Count - 2]);
			}
			catch (Exception e)
			{
				await DisplayAlert ("Attenzione!", e.Message, "OK");
			}
		}
	}
}
