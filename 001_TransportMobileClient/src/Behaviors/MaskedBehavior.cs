using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace TransportMobileClient.Behaviors
{
    /// <summary>
    /// Lays typed characters into Mask: each X takes the next typed character, and any other mask
    /// character is put in by the behaviour once a typed character follows it. With
    /// Mask="XXX XXX-XX-XX", typing 9123456789 gives "912 345-67-89".
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public string Mask { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var masked = Apply(e.NewTextValue);
            if (masked != e.NewTextValue)
                entry.Text = masked;
        }

        /// <summary>
        /// The text with the mask's own characters taken out and put back in their places; what
        /// goes beyond the mask is dropped.
        /// </summary>
        string Apply(string text)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(Mask))
                return text;

            var typed = new Queue<char>(text.Where(c => c == 'X' || !Mask.Contains(c)));
            var result = new StringBuilder();
            foreach (var maskChar in Mask)
            {
                if (typed.Count == 0)
                    break;

                result.Append(maskChar == 'X' ? typed.Dequeue() : maskChar);
            }

            return result.ToString();
        }
    }
}
