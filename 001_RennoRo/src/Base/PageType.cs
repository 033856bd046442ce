/*
 * Numbers each page of the app: the values 0 to 21 run without gaps, while Undefined stands apart
 * at 255.
 */
namespace RennoRo.Base
{
    public enum PageType
    {
        Benvenuto = 0,
        Impostazioni = 1,
        Login = 2,
        LoginSuccessivo = 3,
        Registrazione = 4,
        RicercaViaggio = 5,
        AcquistoUrbano = 6,
        RicercaNodi = 7,
        Carrello = 8,
        Promozioni = 9,
        CarnetViaggi = 10,
        Biglietterie = 11,
        RiepilogoViaggi = 12,
        AreaUtente = 13,
        News = 14,
        Orari = 15,
        Segnalazioni = 16,
        Info = 17,
        Pagamento = 18,
        SceltaPagamento = 19,
        DatiPasseggero = 20,
        Esci = 21,
        /// <summary>
        /// 255 is the largest value a byte can hold, which leaves 22 to 254 free between the last
        /// page and this one.
        /// </summary>
        Undefined = 255,
    }
}
