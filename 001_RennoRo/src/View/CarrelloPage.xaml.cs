/*
 * Runs the cart page, which is bound to the global cart view model held in VariabiliGlobali. From
 * here the user can remove bookings, open popups with connection, promotion and subscription
 * details, apply a carnet, go back to the search, or move on to passenger data. The handlers for
 * the named buttons and the list are attached in OnAppearing and detached in OnDisappearing. The
 * other handlers are wired from XAML and find their cart row, a MyDatiCarrello, in the sender's
 * BindingContext.
 */
using RennoRo.Base;
using RennoRo.Models;
using RennoRo.View.Popup;
using RennoRo.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
	public partial class CarrelloPage : BasePage
	{
		public CarrelloPage()
		{
			// The page uses the shared global instance instead of a view model of its own, so the
			// cart contents outlive this page object.
			this.BindingContext = VariabiliGlobali.CarrelloViewModelGlobal;
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Drops the stored search view model every time the cart is shown.
			VariabiliGlobali.RicercaViaggioViewModelGlobal = null;
			// Each subscription made here is undone in OnDisappearing, which keeps one handler per
			// button while the page is visible. Both "continue shopping" and "buy" go to
			// OnButtonAcquista.
			ListViewDatiCarrello.ItemSelected += OnItemSelected;
			ButtonContinuaAcquisti.Clicked += OnButtonAcquista;
			ButtonAcquista.Clicked += OnButtonAcquista;
			ButtonPaga.Clicked += OnButtonAvanti;
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ButtonContinuaAcquisti.Clicked -= OnButtonAcquista;
			ButtonAcquista.Clicked -= OnButtonAcquista;
			ListViewDatiCarrello.ItemSelected -= OnItemSelected;
			ButtonPaga.Clicked -= OnButtonAvanti;
        }

		async void OnVediDettaglioCorsa(System.Object sender, System.EventArgs args)
		{
			try
			{
				MyDatiCarrello datiCarrello = (sender as StackLayout).BindingContext as MyDatiCarrello;

				var listaCorseCoincidenza = new List<MyCorsaCoincidenza>();
				MyCorsaCoincidenza corsaCoincidenza = null;
				// Bookings are paired in order. One whose linked run HasCoinc opens a pair as
				// CorsaA, and the next one without it closes the pair as CorsaB. For example,
				// [A(coinc), B, C(coinc), D] gives (A,B) and (C,D).
				foreach (var p in datiCarrello.ListPrenotazioni)
				{
					if (p.corsaCollegata.HasCoinc)
					{
						corsaCoincidenza = new MyCorsaCoincidenza();
						corsaCoincidenza.CorsaA = p.corsaCollegata;
						// DescNodoOrigine is written onto the run object taken from the booking.
						corsaCoincidenza.CorsaA.DescNodoOrigine = p.DescNodoDa;
					}
					else
					{
						corsaCoincidenza.CorsaB = p.corsaCollegata;
						corsaCoincidenza.CorsaB.DescNodoOrigine = p.DescNodoDa;
						listaCorseCoincidenza.Add(corsaCoincidenza);
					}
				}
           
				await PopupNavigation.Instance.PushAsync(new PopupDettaglioCorsaCoincidenza(listaCorseCoincidenza), true);
			}
			catch (Exception)
			{
				// Any exception from the casts or the pairing ends here as a generic alert.
				await UserDialogs.Instance.AlertAsync("Si è verificato un errore durante il recupero delle informazioni riguardanti il cambio.", "ATTENZIONE", "OK");
			}
		}

		public async void OnButtonAcquista(object sender, EventArgs e)
		{
			RicercaViaggioPage page = new RicercaViaggioPage();
			await Navigation.PushAsync(page);
			// The count is read after the push, so the new search page is the last entry and is
			// kept. With [Home, Carrello, Ricerca] the count is 3, index 0 is removed twice, and
			// only Ricerca remains.
			int numeroPagineNavigationStack = Navigation.NavigationStack.Count;
			for (int i = 0; i < numeroPagineNavigationStack - 1; i++)
			{
				if (Device.RuntimePlatform.ToLower() == "android")
					await Task.Delay(100);                   // correzione animazione su Android
				Navigation.RemovePage(Navigation.NavigationStack[0]);
			}

		}

		public async void OnButtonAvanti(object sender, EventArgs e)
		{
			if (!VariabiliGlobali.IsLogged)
			{
				// Prima di passare alla pagina Login setto il tipo di pagina successiva alla Login appena effettuata....cosi li uno effettua il login per lo step del salta login
				await Navigation.PushAsync(new LoginSuccessivoPage(PageType.DatiPasseggero));
			}
			else
			{
				// A logged-in user skips the login step and goes straight to passenger data.
				await Navigation.PushAsync(new DatiPasseggero());
			}
		}


		public async void OnEliminaElemento(object sender, EventArgs e)
		{
			try
			{
				// Nothing is removed unless the user confirms. The loading dialog is disposed by
				// the using block when removal ends.
				var confermaEliminazioneElemento = await UserDialogs.Instance.ConfirmAsync("Vuoi eliminare questa prenotazione?", "ELIMINA PRENOTAZIONE", "Sì", "No");
				if (confermaEliminazioneElemento)
				{
					using (var d = UserDialogs.Instance.Loading("Attendere..."))
					{
						MyDatiCarrello datiCarrello = (sender as StackLayout).BindingContext as MyDatiCarrello;

						// Looks for a booking carrying a promotion and for one that refers to
						// another booking. On every branch, removal goes by the row's index in
						// ListaDatiCarrello.
						var prenPromo = datiCarrello.ListPrenotazioni.Where(p => p.IdPromozione > 0).FirstOrDefault();
						var prenAcquistoPromo = datiCarrello.ListPrenotazioni.Where(p => p.IdPrenotazioneRiferimento > 0).FirstOrDefault();
						if(prenPromo != null || prenAcquistoPromo != null)
						{
							if(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.Count() > 1)
							{
								// PROMO APPLICATA, SE EMINO CAMBIO@PROMO, SONO PER FORZA 2 CARRELLI
								await VariabiliGlobali.CarrelloViewModelGlobal.RemoveFromCarrello(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.IndexOf(datiCarrello));											
							}
							else
							{
								await VariabiliGlobali.CarrelloViewModelGlobal.RemoveFromCarrello(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.IndexOf(datiCarrello));								      
							}
						}
						else
						{
							await VariabiliGlobali.CarrelloViewModelGlobal.RemoveFromCarrello(VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.IndexOf(datiCarrello));						    
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Shows the exception message from the confirm or removal steps.
				await UserDialogs.Instance.AlertAsync($"{ex.Message}", "ATTENZIONE", "OK");
			}
		}

		/// <summary>
		/// Clears the selection so tapping a row leaves nothing selected. On Android this happens
		/// at once, elsewhere it is queued on the main thread.
		/// </summary>
		private void OnItemSelected(object sender, EventArgs e)
		{
			if (Device.RuntimePlatform.ToLower() == "android")
			{
				((ListView)sender).SelectedItem = null;
				return;
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				((ListView)sender).SelectedItem = null;
			});

		}

		async void OnVediPromoApplicate(System.Object sender, System.EventArgs args)
		{
			var vm = (sender as StackLayout).BindingContext as MyDatiCarrello;
			await PopupNavigation.Instance.PushAsync(new PopupDettaglioPromoApplicate(vm), true);
		}


		async void OnScegliPromoDaApplicare(System.Object sender, System.EventArgs args)
		{
			// Here the sender is a Button, not a StackLayout as in the other popup handlers.
			var vm = (sender as Xamarin.Forms.Button).BindingContext as MyDatiCarrello;
			await PopupNavigation.Instance.PushAsync(new PopupScegliPromoDaApplicare(vm), true);
		}


		async void OnVediDettaglioAbbonamento(System.Object sender, System.EventArgs args)
		{
			var vm = (sender as StackLayout).BindingContext as MyDatiCarrello;
			await PopupNavigation.Instance.PushAsync(new PopupDettaglioAbbonamentoApplicato (vm), true);
		}

		#region Eventi carnet

		private async void OnApplicaCarnet(object sender, EventArgs e)
		{
			// Applying requires a carnet chosen in the picker first.
			if(VariabiliGlobali.CarrelloViewModelGlobal.CarnetSelezionato != null)
			{
				try
				{
					var confermaAcquistaCarnet = true;
					if (confermaAcquistaCarnet)
					{
						using (var d = UserDialogs.Instance.Loading("Attendere..."))
						{
							char[] separatoriItemValue = { '-', ';' };

							// The carnet code is the trimmed first piece of Text split on '-' or
							// ';'.
							string codiceCarnet = VariabiliGlobali.CarrelloViewModelGlobal.CarnetSelezionato.Text.Split(separatoriItemValue)[0].Trim();
							// Value is read by position as sale id, remaining amount and section
							// type. With fewer than three pieces the indexing throws and the catch
							// below shows the alert.
							string[] datiItemValue = VariabiliGlobali.CarrelloViewModelGlobal.CarnetSelezionato.Value.Split(separatoriItemValue);
							string idVenditaCarnet = datiItemValue[0];
							string importoResiduoByCartnet = datiItemValue[1];
							string tipoSectionCarnet = datiItemValue[2];

							// Only the code and the row index, passed as a string, go to
							// ApplicaCarnet.
							await VariabiliGlobali.CarrelloViewModelGlobal.ApplicaCarnet(codiceCarnet, VariabiliGlobali.CarrelloViewModelGlobal.ListaDatiCarrello.IndexOf((sender as Button).BindingContext as MyDatiCarrello).ToString());
						
						}
					}
				}
				catch (Exception ex)
				{
					await UserDialogs.Instance.AlertAsync($"{ex.Message}", "ATTENZIONE", "OK");
				}
			}
			else
			{
				await UserDialogs.Instance.AlertAsync("Selezionare un carnet", "ATTENZIONE", "OK");
			}
		}

		private void OnCarnetSelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (Picker)sender;
			var selectedIndex = picker.SelectedIndex;

			// An index of -1 means no item is selected, and the previously stored carnet is kept.
			if (selectedIndex != -1)
			{
				VariabiliGlobali.CarrelloViewModelGlobal.CarnetSelezionato = (SelectListItem)picker.ItemsSource[selectedIndex];
			}
		}

		#endregion
	}
}
