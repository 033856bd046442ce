/*
 * Shows the logged-in user's area. It binds to a shared global view model and copies feature flags
 * from the app configuration into it once, at construction. Each menu handler pushes its target
 * page and shows any exception in an alert. Logout clears the session through the view model, then
 * either replaces this page with the welcome page or pops back to the root, and finally shows a
 * toast.
 */
using RennoRo.Base;
using RennoRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoRo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AreaUtentePage : BasePage
	{
		MyPrenotatoViewModel ViewModel;
		public AreaUtentePage()
		{
			InitializeComponent();
			// The view model is a global instance, so any state set on it here is also seen by
			// other pages that use it.
			BindingContext = ViewModel = VariabiliGlobali.MyPrenotatoViewModelGlobal;
			// Load is async void and is not awaited. Flags are copied only when the user is logged
			// in; otherwise the view model keeps whatever values it already had.
			Load();
		}

		/// <summary>
		/// Load is not called again here, so configuration changes made after construction are not
		/// reflected when the page reappears.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		private async void Load()
		{
			if (VariabiliGlobali.IsLogged)
			{
				try
				{
					ViewModel.VisualizzaPromoAttiveInAreautente = VariabiliGlobali.ConfigurazioneApp.VisualizzaPromoAttiveInAreautente;
					ViewModel.AbilitaAcquistoTPL = VariabiliGlobali.ConfigurazioneApp.AbilitaAcquistoTPL;
					// The carnet flag comes from IsVisibleCarnetViaggi rather than a field named
					// like the view model property.
					ViewModel.AbilitaAcquistoCARNET = VariabiliGlobali.ConfigurazioneApp.IsVisibleCarnetViaggi;
				}
				catch (Exception ex)
				{
					await DisplayAlert("Attenzione!", ex.Message, "OK");
				}
			}
		}

		private async void OnMieiBigliettiSelezionato(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new RiepilogoViaggiPage(null));
			}
			catch (Exception ex)
			{
				await DisplayAlert("Attenzione!", ex.Message, "OK");
			}
		}

		private async void OnProfiloUtenteSelezionato(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new ProfiloUtentePage());
			}
			catch (Exception ex)
			{
				await DisplayAlert("Attenzione!", ex.Message, "OK");
			}

		}

		private async void OnPromoAttiveSelezionato(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new PromozioniUtenteAttivePage());
			}
			catch (Exception ex)
			{
				await DisplayAlert("Attenzione!", ex.Message, "OK");
			}

		}

		private async void OnLogoutSelezionato(object sender, EventArgs e)
		{
			ViewModel.Logout();
			// When this is the only page, PopToRootAsync would leave it in place. The welcome page
			// is therefore pushed before this page is removed, so the stack is never empty.
			if (Navigation.NavigationStack.Count == 1)
			{
				await Navigation.PushAsync(new BenvenutoPage());
				Navigation.RemovePage(this);
			}
			else
			{
				await Navigation.PopToRootAsync(); //Torno alla prima pagina
			}
			Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig("Hai effettuato il logout"));
		}

		private async void OnAcquistaSelezionato(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new RicercaViaggioPage());
			}
			catch (Exception ex)
			{
				await DisplayAlert("Attenzione!", ex.Message, "OK");
			}
		}

		private async void OnCarnetViaggiSelezionato(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new CarnetViaggiPage());
			}
			catch (Exception ex)
			{
				await DisplayAlert("Attenzione!", ex.Message, "OK");
			}
		}

		private async void OnAcquistaRinnovaAbbonamentiSelezionato(object sender, EventArgs e)
		{
			try
			{
				await Navigation.PushAsync(new AcquistaRinnovaAbbonamentiPage());
			}
			catch (Exception ex)
			{
				await DisplayAlert("Attenzione!", ex.Message, "OK");
			}
		}
	}
}
