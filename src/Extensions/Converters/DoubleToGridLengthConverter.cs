/*
 * Registers a converter between double and GridLength with ReactiveUI's binding system, so a
 * numeric view-model property can bind to a grid row or column size. The double to GridLength
 * direction reuses GridLengthConverter's own conversion, and the reverse reads GridLength.Value.
 * MEF shares one instance.
 */
using GitHub.Helpers;
using GitHub.Models;
using ReactiveUI;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace GitHub.Extensions.Converters
{
    [Export(typeof(IBindingTypeConverter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DoubleToGridLengthConverter : GridLengthConverter, IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type lhs, Type rhs)
        {
            // Affinity 2 is returned when either direction of the pair is asked for, and -1 tells
            // the binder to pick another converter; the forward check asks CanConvertFrom rather
            // than testing for double.
            if ((!CanConvertFrom(lhs) || rhs != typeof(GridLength))
                && (rhs != typeof(double) || lhs != typeof(GridLength)))
            {
                return -1;
            }
            return 2;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            Ensure.ArgumentNotNull(from, "from");
            Ensure.ArgumentNotNull(toType, "toType");

            if (toType == typeof(GridLength) && from is double)
            {
                result = ConvertFrom(from);
                return true;
            }

            if (toType == typeof(double) && from is GridLength)
            {
                // Only the number is kept and the unit type is dropped, so a 2* length becomes 2.
                result = ((GridLength)from).Value;
                return true;
            }

            result = null;
            return false;
        }
    }
}
