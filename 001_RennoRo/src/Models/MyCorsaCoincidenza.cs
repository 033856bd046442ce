/*
 * Pairs two MyCorsa runs, CorsaA and then CorsaB, as one connection and exposes combined values:
 * the total duration, the summed cost, discount and difference, and "node - hh:mm" labels for each
 * end. Every member dereferences CorsaA and CorsaB, so both must be set before any member is read.
 * ReturnDurata measures each run in the same way, adds the two, and then adds the wait between A's
 * arrival and B's departure.
 */
namespace RennoRo.Models
{
    using System;

    public class MyCorsaCoincidenza
    {
        public int id { get; set; }
        public MyCorsa CorsaA { get; set; }
        public MyCorsa CorsaB { get; set; }
        /// <summary>
        /// Recomputed on each read.
        /// </summary>
        public TimeSpan Durata
        {
            get
            {
                return ReturnDurata();
            }
        }

        /// <summary>
        /// Each run's span is OraA minus OraP. When OraP is later than OraA the span wraps past
        /// midnight as OraA plus the time left to 24:00: 23:00 to 01:00 gives 59m59s + 1s + 1h =
        /// 2h.
        /// </summary>
        public TimeSpan ReturnDurata()
        {
            TimeSpan durataCorsaA = new TimeSpan();
            TimeSpan durataCorsaB = new TimeSpan();

            // There are three cases: no stop minutes, under one day, or one day or more. The first
            // two compute the same plain or wrapped span.
            if (CorsaA.SostaA > 0 || CorsaA.SostaP > 0)
            {
                // When SostaA or SostaP reaches 1440, whole days taken from SostaA alone (by
                // integer division) are added. SostaA 2880 with 08:00 to 10:00 gives 2h + 48h =
                // 50h.
                if (CorsaA.SostaA / 1440 > 0 || CorsaA.SostaP / 1440 > 0)
                {
                    if (CorsaA.OraP <= CorsaA.OraA)
                    {
                        var dur = CorsaA.OraA - CorsaA.OraP;
                        durataCorsaA = dur.Add(new TimeSpan((CorsaA.SostaA / 1440) * 24, 0, 0));
                    }
                    else
                    {
                        // When the run crosses midnight, the wrap already covers one day, so 24h
                        // is taken off: SostaA 2880 with 22:00 to 06:00 gives 8h + 48h - 24h =
                        // 32h.
                        durataCorsaA = CorsaA.OraA + (new TimeSpan(23, 59, 59) - CorsaA.OraP) + new TimeSpan(0, 0, 1) + new TimeSpan((CorsaA.SostaA / 1440) * 24 - 24, 0, 0);
                    }
                }
                else
                {
                    if (CorsaA.OraP <= CorsaA.OraA)
                    {
                        durataCorsaA = CorsaA.OraA - CorsaA.OraP;
                    }
                    else
                    {
                        durataCorsaA = CorsaA.OraA + (new TimeSpan(23, 59, 59) - CorsaA.OraP) + new TimeSpan(0, 0, 1);
                    }
                }
            }
            else
            {
                if (CorsaA.OraP <= CorsaA.OraA)
                {
                    durataCorsaA = CorsaA.OraA - CorsaA.OraP;
                }
                else
                {
                    durataCorsaA = CorsaA.OraA + (new TimeSpan(23, 59, 59) - CorsaA.OraP) + new TimeSpan(0, 0, 1);
                }
            }

            // CorsaB follows exactly the same rules as CorsaA above.
            if (CorsaB.SostaA > 0 || CorsaB.SostaP > 0)
            {
                if (CorsaB.SostaA / 1440 > 0 || CorsaB.SostaP / 1440 > 0)
                {
                    if (CorsaB.OraP <= CorsaB.OraA)
                    {
                        var dur = CorsaB.OraA - CorsaB.OraP;
                        durataCorsaB = dur.Add(new TimeSpan((CorsaB.SostaA / 1440) * 24, 0, 0));
                    }
                    else
                    {
                        durataCorsaB = CorsaB.OraA + (new TimeSpan(23, 59, 59) - CorsaB.OraP) + new TimeSpan(0, 0, 1) + new TimeSpan((CorsaB.SostaA / 1440) * 24 - 24, 0, 0);
                    }
                }
                else
                {
                    if (CorsaB.OraP <= CorsaB.OraA)
                    {
                        durataCorsaB = CorsaB.OraA - CorsaB.OraP;
                    }
                    else
                    {
                        durataCorsaB = CorsaB.OraA + (new TimeSpan(23, 59, 59) - CorsaB.OraP) + new TimeSpan(0, 0, 1);
                    }
                }
            }
            else
            {
                if (CorsaB.OraP <= CorsaB.OraA)
                {
                    durataCorsaB = CorsaB.OraA - CorsaB.OraP;
                }
                else
                {
                    durataCorsaB = CorsaB.OraA + (new TimeSpan(23, 59, 59) - CorsaB.OraP) + new TimeSpan(0, 0, 1);
                }
            }

            var tempdurata = durataCorsaA.Add(durataCorsaB);
            // Adds the wait between A's arrival and B's departure, rounded to whole minutes. For
            // example, A 08:00–10:00 and B 10:30–12:00 give 2h + 1h30 + 30m = 4h. When B leaves
            // after midnight, the wait wraps like a leg: A at 23:40 and B at 00:20 wait 40m.
            var attesa = CorsaB.OraP >= CorsaA.OraA ? CorsaB.OraP - CorsaA.OraA : CorsaB.OraP + (new TimeSpan(23, 59, 59) - CorsaA.OraA) + new TimeSpan(0, 0, 1);
            // Convert.ToInt32 rounds a half minute to the nearest even number, so a 2.5-minute
            // wait adds 2 minutes; the run spans keep their seconds.
            return tempdurata.Add(new TimeSpan(0, Convert.ToInt32(attesa.TotalMinutes), 0));
        }

        /// <summary>
        /// Sums CostoTotale of both runs; ScontoPromozione and DiffCosto below are summed the same
        /// way.
        /// </summary>
        public decimal Costo
        {
            get
            {
                return CorsaA.CostoTotale + CorsaB.CostoTotale;
            }
        }

        public decimal ScontoPromozione
        {
            get
            {
                return CorsaA.ScontoPromozione + CorsaB.ScontoPromozione;
            }
        }

        public decimal DiffCosto
        {
            get
            {
                return CorsaA.DiffCosto + CorsaB.DiffCosto;
            }
        }

        /// <summary>
        /// Covers the whole connection: A's origin and B's destination.
        /// </summary>
        public string FormatPartenzaArrivo
        {
            get
            {
                return CorsaA.DescNodoOrigine + " - " + CorsaB.DescNodoDestinazione;
            }
        }

        public string FormatPartenzaCorsaA
        {
            get
            {
                return CorsaA.DescNodoOrigine + " - " + CorsaA.OraP.ToString(@"hh\:mm");
            }
        }

        public string FormatArrivoCorsaA
        {
            get
            {
                return CorsaA.DescNodoDestinazione + " - " + CorsaA.OraA.ToString(@"hh\:mm");
            }
        }

        public string FormatPartenzaCorsaB
        {
            get
            {
                return CorsaB.DescNodoOrigine + " - " + CorsaB.OraP.ToString(@"hh\:mm");
            }
        }

        public string FormatArrivoCorsaB
        {
            get
            {
                return CorsaB.DescNodoDestinazione + " - " + CorsaB.OraA.ToString(@"hh\:mm");
            }
        }

    }

}
