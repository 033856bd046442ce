/*
 * Checks the value converters, the date and duration formatting, a promotion's validity text and a
 * node's reset, each by direct calls with no app or server running.
 */
using System;
using System.Globalization;
using RennoRo.Converter;
using RennoRo.Models;
using Xunit;

namespace RennoRo.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Calls Convert with the invariant culture, a null parameter and object as target type, so
        /// the results don't depend on the machine's culture.
        /// </summary>
        static object Conv(Xamarin.Forms.IValueConverter c, object v) => c.Convert(v, typeof(object), null, CultureInfo.InvariantCulture);

        [Fact]
        public void ListeVuoteEFlagInvertiti()
        {
            Assert.Equal(true, Conv(InverseIntToBoolConverter.Instance, 0));
            Assert.Equal(false, Conv(InverseIntToBoolConverter.Instance, 2));
            Assert.Equal(false, Conv(InverseIntToBoolConverter.Instance, true));
            Assert.Equal(true, Conv(new IntToBoolConverter(), 1));
            Assert.Equal(false, Conv(InverseBoolConverter.Instance, true));
        }

        [Fact]
        public void FlagSiNoAndataERitorno()
        {
            Assert.Equal(true, Conv(StringSiNoToBoolConverter.Instance, "S"));
            Assert.Equal(false, Conv(StringSiNoToBoolConverter.Instance, null));
            Assert.Equal("N", StringSiNoToBoolConverter.Instance.ConvertBack(false, typeof(string), null, CultureInfo.InvariantCulture));
            // "R" maps to false and "A" to true; the line above shows ConvertBack turning false
            // into "N", the counterpart of "S" giving true.
            Assert.Equal(false, Conv(TipoCorsaToBoolConverter.Instance, "R"));
            Assert.Equal(true, Conv(TipoCorsaToBoolConverter.Instance, "A"));
        }

        [Fact]
        public void DateEDurate()
        {
            // DateTime.MinValue counts as no date and formats to an empty string.
            Assert.Equal("", Conv(DateTimeToStringConverter.Instance, DateTime.MinValue));
            Assert.Equal("05/03/2027", Conv(new DateTimeToStringConverter(), new DateTime(2027, 3, 5)));
            // Arrival 01:30 comes before departure 22:00, so the span wraps past midnight: 01:30 −
            // 22:00 + 24h = 3h 30m, the expected text, with SostaA set as well.
            Assert.Equal("3h 30m", Conv(DurataToStringConverter.Instance,
                new MyCorsa { OraP = new TimeSpan(22, 0, 0), OraA = new TimeSpan(1, 30, 0), SostaA = 1500 }.Durata));
        }

        [Fact]
        public void PeriodoDiValiditaDellaPromozione()
        {
            var promo = new jprenotatopromozione { DataInizioValidita = new DateTime(2027, 1, 1), DataFineValidita = new DateTime(2027, 1, 31) };
            // With both dates set the text reads "dal ... al ..."; with only the end date the
            // "dal" part is dropped.
            Assert.Equal("dal 01/01/2027 al 31/01/2027", promo.FormatPeriodoValidita);
            Assert.Equal("al 31/01/2027", new jprenotatopromozione { DataFineValidita = new DateTime(2027, 1, 31) }.FormatPeriodoValidita);
        }

        [Fact]
        public void InitDelNodoSvuotaLaVoce()
        {
            var nodo = new MyNodo { Id = 4, Descrizione = "Roma" };
            string cambiata = null;
            // Keeps only the name of the last property announced, so the check sees what Init
            // raised last.
            nodo.PropertyChanged += (s, e) => cambiata = e.PropertyName;
            nodo.Init();
            Assert.Equal("Descrizione", cambiata);
            Assert.Equal(0, nodo.Id);
        }
    }
}
