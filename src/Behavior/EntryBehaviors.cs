using System.Linq;
using Xamarin.Forms;

namespace Welritec.SCMS.Apps.Behavior
{
    /// <summary>
    /// Checks an entry's text on every change.
    /// </summary>
    public abstract class EntryValidatorBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        protected abstract void OnTextChanged(object sender, TextChangedEventArgs e);
    }

    /// <summary>
    /// Keeps an entry's text at most MaxLength characters long.
    /// </summary>
    public class EntryLengthValidatorBehavior : EntryValidatorBehavior
    {
        public int MaxLength { get; set; }

        protected override void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue?.Length > MaxLength)
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
        }
    }

    /// <summary>
    /// Lets digits and the CNIC's dashes into an entry; any other character undoes the change.
    /// </summary>
    public class EntryNumericValidatorBehavior : EntryValidatorBehavior
    {
        protected override void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !e.NewTextValue.All(c => char.IsDigit(c) || c == '-'))
                ((Entry)sender).Text = e.OldTextValue;
        }
    }
}
