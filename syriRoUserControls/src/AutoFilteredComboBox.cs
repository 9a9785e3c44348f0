/*
 * Narrows an editable combo box's drop-down to the items whose text contains what was typed,
 * filtering again on every text change in its edit box.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace syriRo.UserControls
{
    /// <summary>
    /// An editable combo box whose drop-down shows only the items whose text contains what was typed.
    /// </summary>
    public class AutoFilteredComboBox : ComboBox
    {
        public AutoFilteredComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            StaysOpenOnEdit = true;
            AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) => ApplyFilter()));
        }

        private void ApplyFilter()
        {
            var vView = CollectionViewSource.GetDefaultView(ItemsSource ?? Items);
            if (vView == null) return;
            string vText = Text ?? string.Empty;
            // No filter when the box is empty or its text equals the selected item's text, so
            // choosing an item shows the whole list again; otherwise a case-insensitive substring
            // test, e.g. typed "ab" keeps "Cabin".
            vView.Filter = vText.Length == 0 || SelectedItem != null && Convert.ToString(SelectedItem) == vText ? null
                : new Predicate<object>(o => o != null && Convert.ToString(o).IndexOf(vText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            if (vText.Length > 0 && IsKeyboardFocusWithin) IsDropDownOpen = true;
        }
    }
}
