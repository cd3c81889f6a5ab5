/*
 * Wraps a branch model for display. At construction it copies the model's display name, the
 * current-branch flag and the group, and turns an optional timestamp into a culture-formatted
 * activity string. Every property has a private setter that raises change notifications, but only
 * the constructor sets them. Equality and hashing use the wrapped model alone, so two view models
 * over equal models are equal even when their groups or timestamps differ.
 */
using System;
using System.Globalization;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class BranchViewModel : ReactiveObject, IBranchViewModel, IEquatable<IBranchViewModel>
    {
        private IBranchModel model;
        private BranchGroup group;
        private string displayName;
        private string activityTime;
        private bool isHead;
        private DateTimeOffset timestamp;

        public BranchViewModel(IBranchModel model, BranchGroup group, bool isHead, DateTimeOffset? timestamp = null)
        {
            Model = model;
            Group = group;
            DisplayName = model.DisplayName;
            IsCurrent = isHead;
            // A missing timestamp becomes DateTimeOffset.MinValue, which ConvertDate shows as a
            // month-and-year string because it is far more than 275 days in the past.
            Timestamp = timestamp ?? DateTimeOffset.MinValue;
            ActivityTime = ConvertDate(Timestamp);
        }

        static string ConvertDate(DateTimeOffset date)
        {
            var timeSpan = DateTimeOffset.Now.Subtract(date);
            // Days is the whole-day part of the span, so 23 hours ago gives 0 and shows the time.
            // A future date gives zero or a negative count and also shows the time.
            var days = timeSpan.Days;
            if (days < 1)
            {
                return date.ToString("t", CultureInfo.CurrentCulture);
            }
            // For example, 100 days ago shows month and day ("m"), while 300 days ago shows month
            // and year ("y").
            if (days < 275)
            {
                return date.ToString("m", CultureInfo.CurrentCulture);
            }
            return date.ToString("y", CultureInfo.CurrentCulture);
        }

        public IBranchModel Model
        {
            get { return model; }
            private set { this.RaiseAndSetIfChanged(ref model, value); }
        }

        public BranchGroup Group
        {
            get { return group; }
            private set { this.RaiseAndSetIfChanged(ref group, value); }
        }

        public string DisplayName
        {
            get { return displayName; }
            private set { this.RaiseAndSetIfChanged(ref displayName, value); }
        }

        public string ActivityTime
        {
            get { return activityTime;  }
            private set { this.RaiseAndSetIfChanged(ref activityTime, value); }
        }

        public bool IsCurrent
        {
            get { return isHead; }
            private set { this.RaiseAndSetIfChanged(ref isHead, value); }
        }

        public DateTimeOffset Timestamp
        {
            get { return timestamp; }
            private set { this.RaiseAndSetIfChanged(ref timestamp, value); }
        }

        public override bool Equals(object other)
        {
            return Equals(other as IBranchViewModel);
        }

        public bool Equals(IBranchViewModel other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            // object.Equals treats two null models as equal, and otherwise defers to the model's
            // own Equals.
            return System.Object.Equals(Model, other.Model);
        }

        public override int GetHashCode()
        {
            // Model can't be null here, because the constructor reads model.DisplayName. Hashing
            // only the model keeps this consistent with Equals.
            return Model.GetHashCode();
        }
    }
}
