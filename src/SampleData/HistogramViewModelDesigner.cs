/*
 * Produces histogram bar heights for two series: everyone's participation and the owner's share of
 * it. The designer subclass fills both 52-slot series with random values. The real view model
 * either scales supplied series by one shared factor or, with no data, starts from 52 zeros in
 * each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.Extensions;
using GitHub.ViewModels;

namespace GitHub.SampleData
{
    public class HistogramViewModelDesigner : HistogramViewModel
    {
        public HistogramViewModelDesigner()
        {
            // Passing 52 matches the array length in the default constructor, and a maximum of 48
            // keeps values at 47 or below, which is the same 47 used as maxHeight.
            var random = GetRandomSequence(48, 52).ToList();
            // Both arrays are taken from one materialized list, so index i of each series comes
            // from the same tuple.
            Participation = random.Select(x => x.Item1).ToArray();
            OwnerParticipation = random.Select(x => x.Item2).ToArray();
        }

        static IEnumerable<Tuple<double, double>> GetRandomSequence(int max, int count)
        {
            var rand = new Random();
            for (int i = 0; i < count; i++)
            {
                var participation = rand.Next(0, max);
                // The owner value is drawn below the total, so owner bars never exceed the overall
                // bar; when participation is 0, Next(0, 0) returns 0.
                var ownerParticipation = rand.Next(0, participation);

                yield return new Tuple<double, double>(
                    participation,
                    ownerParticipation);
            }
        }
    }
}

namespace GitHub.ViewModels
{
    public class HistogramViewModel
    {
        public HistogramViewModel(IEnumerable<double> all, IEnumerable<double> owner) : this()
        {
            // When either series is null, the constructor leaves the two 52-element zero arrays
            // set up by the chained parameterless constructor.
            if (all == null || owner == null)
                return;

            var maxHeight = 47D;
            var values = all.ToArray();
            // The scale is derived from the overall series alone and then applied to both, so the
            // owner bars keep their proportion to the overall bars.
            double scale = EnumerableExtensions.GetScale(values, maxHeight);
            Participation = values.Select(val => val * scale).ToArray();
            OwnerParticipation = owner.Select(val => val * scale).ToArray();
        }

        public HistogramViewModel()
        {
            OwnerParticipation = new double[52];
            Participation = new double[52];
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification="Needs to expose a serializable type.")]
        public double[] OwnerParticipation { get; set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Needs to expose a serializable type.")]
        public double[] Participation { get; set; }
    }
}
