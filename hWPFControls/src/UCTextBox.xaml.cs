/*
 * Restricts what can be typed or pasted into a WPF TextBox by checking each incoming character
 * against four configurable character sets. It also adds keyboard conveniences: select-all on
 * focus, undo on Escape or a custom key, and moving focus on Return, Space or a custom key. Typed
 * text, pasted text and the space key are all checked through IsAddingStringAllowed or
 * IsAddingCharAllowed. A rejected typed or pasted input raises InvalidCharDetected, optionally
 * with a system sound and a storyboard from the control's resources. The Preset property fills all
 * the character sets at once through LoadPreset, while assigning a set directly through its
 * property resets Preset to NoPreset; the _AssigingPreset flag keeps these two paths from undoing
 * each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Media;
using System.Linq;
using System.Globalization;

namespace hWPFControls
{
    /// <summary>
    /// Interaction logic for UCTextBox.xaml
    /// </summary>
    public partial class UCTextBox : TextBox
    {
        #region "Declarations"
        /// <summary>
        /// Defaults to NoPreset. Each change runs PresetPropertyChanged, which applies the chosen
        /// preset's character sets through LoadPreset. WPF invokes the callback only when the value
        /// actually changes, so assigning the same preset again does not reload it.
        /// </summary>
        public static readonly DependencyProperty PresetProperty = DependencyProperty.Register(
            "Preset",
            typeof(E_UCTextBoxPresets),
            typeof(UCTextBox),
            new PropertyMetadata(E_UCTextBoxPresets.NoPreset, new PropertyChangedCallback(PresetPropertyChanged)));

        /// <summary>
        /// Whitelist: when it is non-empty, a character not already settled by the sign or unique
        /// rules must appear here. When it is null or empty, any character that passes the other
        /// rules is allowed.
        /// </summary>
        public static readonly DependencyProperty ValidCharactersProperty = DependencyProperty.Register(
            "ValidCharacters",
            typeof(string),
            typeof(UCTextBox));

        /// <summary>
        /// Blacklist, checked first in IsAddingCharAllowed. A character found here is rejected
        /// whatever the other sets contain.
        /// </summary>
        public static readonly DependencyProperty InvalidCharactersProperty = DependencyProperty.Register(
            "InvalidCharacters",
            typeof(string),
            typeof(UCTextBox));

        /// <summary>
        /// Characters such as a sign, which may only be typed at position 0 and only when none of
        /// them is already present outside the selection. It is registered under the name
        /// ZeroPositionOnlyValidCharacters, the property it backs.
        /// </summary>
        public static readonly DependencyProperty OnlyFirstValidCharactersProperty = DependencyProperty.Register(
            "ZeroPositionOnlyValidCharacters",
            typeof(string),
            typeof(UCTextBox));

        /// <summary>
        /// Characters of which the text may hold at most one in total, counted across the whole
        /// set. With ".,", a text that already holds '.' also rejects ','.
        /// </summary>
        public static readonly DependencyProperty UniqueValidCharactersProperty = DependencyProperty.Register(
            "UniqueValidCharacters",
            typeof(string),
            typeof(UCTextBox));

        public static readonly DependencyProperty DefaultInvalidCharAnimationEnabledProperty = DependencyProperty.Register(
            "DefaultInvalidCharAnimationEnabled",
            typeof(bool),
            typeof(UCTextBox),
            new PropertyMetadata(true));

        public static readonly DependencyProperty PlaySoundOnInvalidCharEnabledProperty = DependencyProperty.Register(
            "PlaySoundOnInvalidCharEnabled",
            typeof(bool),
            typeof(UCTextBox),
            new PropertyMetadata(true));

        public static readonly DependencyProperty SelectAllOnGotFocusProperty = DependencyProperty.Register(
            "SelectAllOnGotFocus",
            typeof(bool),
            typeof(UCTextBox),
            new PropertyMetadata(true));

        public static readonly DependencyProperty UndoOnEscapePressProperty = DependencyProperty.Register(
            "UndoOnEscapePressed",
            typeof(bool),
            typeof(UCTextBox),
            new PropertyMetadata(true));

        /// <summary>
        /// Extra key that undoes the last edit, or null to disable it. It is checked only when
        /// Escape did not already trigger the undo.
        /// </summary>
        public static readonly DependencyProperty UndoCustomKeyProperty = DependencyProperty.Register(
            "UndoCustomKey",
            typeof(Key?),
            typeof(UCTextBox),
            new PropertyMetadata(null));

        public static readonly DependencyProperty MoveFocusToNextOnReturnPressedProperty = DependencyProperty.Register(
            "MoveFocusToNextOnReturnPressed",
            typeof(bool),
            typeof(UCTextBox),
            new PropertyMetadata(true));

        public static readonly DependencyProperty MoveFocusToNextOnSpacebarPressedProperty = DependencyProperty.Register(
            "MoveFocusToNextOnSpacebarPressed",
            typeof(bool),
            typeof(UCTextBox),
            new PropertyMetadata(false));

        /// <summary>
        /// Extra key that moves focus to the next control, or null to disable it. It is checked
        /// only after Return and Space.
        /// </summary>
        public static readonly DependencyProperty MoveFocusToNextCustomKeyProperty = DependencyProperty.Register(
            "MoveFocusToNextCustomKey",
            typeof(Key?),
            typeof(UCTextBox),
            new PropertyMetadata(null));

        /// <summary>
        /// Bubbling event raised whenever typed or pasted input is rejected, before the sound and
        /// the animation run.
        /// </summary>
        public static readonly RoutedEvent InvalidCharDetectedEvent = EventManager.RegisterRoutedEvent(
            "InvalidCharDetected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(UCTextBox));

        public static readonly RoutedEvent DefaultInvalidCharAnimationStartedEvent = EventManager.RegisterRoutedEvent(
            "DefaultInvalidCharAnimationStarted",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(UCTextBox));

        /// <summary>
        /// Set by LoadPreset while it assigns the character sets, so their setters do not reset
        /// Preset to NoPreset partway through applying a preset.
        /// </summary>
        private bool _AssigingPreset = false;

        /// <summary>
        /// Ready-made rule sets applied by LoadPreset: digits only, digits with a leading sign, and
        /// each of those with a single decimal separator.
        /// </summary>
        public enum E_UCTextBoxPresets
        {
            NoPreset,
            Uint,
            Int,
            UFloat,
            Float
        }
        #endregion

        #region "Construtores"
        public UCTextBox()
        {
            InitializeComponent();
            // Pasted text is checked in OnPasting rather than in OnPreviewTextInput, so the paste
            // handler is attached here for the control's lifetime.
            DataObject.AddPastingHandler(this, OnPasting);
        }
        #endregion

        #region "Preset"
        public E_UCTextBoxPresets Preset
        {
            get { return (E_UCTextBoxPresets)GetValue(PresetProperty); }
            set { SetValue(PresetProperty, value); }
        }

        /// <summary>
        /// Casts without a null check, relying on the property being registered for UCTextBox.
        /// </summary>
        private static void PresetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as UCTextBox).LoadPreset((E_UCTextBoxPresets)e.NewValue);
        }
        #endregion

        #region "Regras de validação"
        public string ValidCharacters
        {
            get { return (string)GetValue(ValidCharactersProperty); }
            // Only this accessor resets the preset, so code that assigns a set here drops any
            // active preset and marks the rules as custom. Calling SetValue on the property
            // directly, as XAML and bindings do, leaves Preset unchanged.
            set
            {
                SetValue(ValidCharactersProperty, value);
                if (!_AssigingPreset) { Preset = E_UCTextBoxPresets.NoPreset; }
            }
        }

        public string InvalidCharacters
        {
            get { return (string)GetValue(InvalidCharactersProperty); }
            set
            {
                SetValue(InvalidCharactersProperty, value);
                if (!_AssigingPreset) { Preset = E_UCTextBoxPresets.NoPreset; }
            }
        }

        public string ZeroPositionOnlyValidCharacters
        {
            get { return (string)GetValue(OnlyFirstValidCharactersProperty); }
            set
            {
                SetValue(OnlyFirstValidCharactersProperty, value);
                if (!_AssigingPreset) { Preset = E_UCTextBoxPresets.NoPreset; }
            }
        }

        public string UniqueValidCharacters
        {
            get { return (string)GetValue(UniqueValidCharactersProperty); }
            set
            {
                SetValue(UniqueValidCharactersProperty, value);
                if (!_AssigingPreset) { Preset = E_UCTextBoxPresets.NoPreset; }
            }
        }
        #endregion

        #region "Propriedades avançadas"
        public bool DefaultInvalidCharAnimationEnabled
        {
            get { return (bool)GetValue(DefaultInvalidCharAnimationEnabledProperty); }
            set { SetValue(DefaultInvalidCharAnimationEnabledProperty, value); }
        }

        public bool PlaySoundOnInvalidCharEnabled
        {
            get { return (bool)GetValue(PlaySoundOnInvalidCharEnabledProperty); }
            set { SetValue(PlaySoundOnInvalidCharEnabledProperty, value); }
        }

        public bool SelectAllOnGotFocus
        {
            get { return (bool)GetValue(SelectAllOnGotFocusProperty); }
            set { SetValue(SelectAllOnGotFocusProperty, value); }
        }

        public bool UndoOnEscapePressed
        {
            get { return (bool)GetValue(UndoOnEscapePressProperty); }
            set { SetValue(UndoOnEscapePressProperty, value); }
        }

        public Key? UndoCustomKey
        {
            get { return (Key?)GetValue(UndoCustomKeyProperty); }
            set { SetValue(UndoCustomKeyProperty, value); }
        }

        public bool MoveFocusToNextOnReturnPressed
        {
            get { return (bool)GetValue(MoveFocusToNextOnReturnPressedProperty); }
            set { SetValue(MoveFocusToNextOnReturnPressedProperty, value); }
        }

        public bool MoveFocusToNextOnSpacebarPressed
        {
            get { return (bool)GetValue(MoveFocusToNextOnSpacebarPressedProperty); }
            set { SetValue(MoveFocusToNextOnSpacebarPressedProperty, value); }
        }

        public Key? MoveFocusToNextCustomKey
        {
            get { return (Key?)GetValue(MoveFocusToNextCustomKeyProperty); }
            set { SetValue(MoveFocusToNextCustomKeyProperty, value); }
        }
        #endregion

        #region "Paste, PreviewTextInput, GotFocus, LeftButtonDown, KeyDown"
        /// <summary>
        /// Reads the data in the format about to be pasted. When that data is not a string, vstr is
        /// null and the paste goes ahead unchecked. A rejected paste is cancelled as a whole rather
        /// than trimmed to its valid characters, and any exception lets the paste through.
        /// </summary>
        protected virtual void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                string vstr = e.SourceDataObject.GetData(e.FormatToApply) as string;
                if (string.IsNullOrEmpty(vstr) == false && IsAddingStringAllowed(vstr) == false)
                {
                    e.CancelCommand();
                    e.Handled = true;
                    this.RaiseInvalidCharDetectedEvent();
                }
            }
            catch { }
        }

        /// <summary>
        /// The base call runs first; marking the event handled then stops the TextBox from
        /// inserting the text. Each composition is checked as a string, so multi-character input
        /// goes through the same unique-character count as a paste.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            try
            {
                if (string.IsNullOrEmpty(e.Text) == false && IsAddingStringAllowed(e.Text) == false)
                {
                    e.Handled = true;
                    this.RaiseInvalidCharDetectedEvent();
                }
            }
            catch { }
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            try
            {
                // Runs on every focus gain, whether it comes from keyboard or mouse, so the whole
                // text is selected and typing replaces it.
                if (this.SelectAllOnGotFocus)
                {
                    this.SelectAll();
                }
            }
            catch { }
        }

        /// <summary>
        /// When the box is not yet focused, the click is swallowed and only focus is taken. This
        /// keeps the select-all done on focus from being replaced by a caret placed at the click
        /// point; once the box has focus, clicks behave normally.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            try
            {
                if (this.IsKeyboardFocusWithin == false)
                {
                    e.Handled = true;
                    this.Focus();
                }
            }
            catch { }
        }

        /// <summary>
        /// Keys are handled in priority order: undo first, then focus move, then the space check.
        /// The undo keys act only when CanUndo is true; otherwise Escape or the custom undo key
        /// falls through and can still move focus if it matches a focus key.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            try
            {
                bool vundo = false, vnext = false;
                if (this.CanUndo)
                {
                    if (this.UndoOnEscapePressed == true && e.Key == Key.Escape)
                    {
                        vundo = true;
                    }
                    else if (this.UndoCustomKey != null)
                    {
                        if (this.UndoCustomKey == e.Key) { vundo = true; }
                    }

                    if (vundo == true)
                    {
                        e.Handled = true;
                        this.Undo();
                    }
                }
                if (vundo == false)
                {
                    if (this.MoveFocusToNextOnReturnPressed == true && e.Key == Key.Return)
                    {
                        vnext = true;
                    }
                    else if (this.MoveFocusToNextOnSpacebarPressed == true && e.Key == Key.Space)
                    {
                        vnext = true;
                    }
                    else if (this.MoveFocusToNextCustomKey != null)
                    {
                        if (this.MoveFocusToNextCustomKey == e.Key) { vnext = true; }
                    }

                    if (vnext == true)
                    {
                        e.Handled = true;
                        // Moves focus to the next control in tab order, as Tab would.
                        this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
                // A space reaching this point was neither an undo key nor a focus-move key, so it
                // is validated as a character at the caret. A rejection here only blocks the key
                // and does not raise InvalidCharDetected.
                if (vundo == false && vnext == false && e.Key == Key.Space)
                {
                    e.Handled = !IsAddingCharAllowed(' ');
                }
            }
            catch { }
        }
        #endregion

        #region "Routed evento InvalidCharDetected"
        public event RoutedEventHandler InvalidCharDetected
        {
            add { this.AddHandler(InvalidCharDetectedEvent, value); }
            remove { this.RemoveHandler(InvalidCharDetectedEvent, value); }
        }

        /// <summary>
        /// Raises the routed event outside the try block, so an exception from a handler reaches
        /// the caller. Every caller swallows it, and the sound and animation are then skipped.
        /// </summary>
        private void RaiseInvalidCharDetectedEvent()
        {
            RoutedEventArgs vnewEventArgs = new RoutedEventArgs(InvalidCharDetectedEvent);
            this.RaiseEvent(vnewEventArgs);

            try
            {
                if (this.PlaySoundOnInvalidCharEnabled == true)
                {
                    SystemSounds.Exclamation.Play();
                }

                if (this.DefaultInvalidCharAnimationEnabled == true)
                {
                    // Looks up the storyboard by key in this control's own Resources. Compose lets
                    // a new run combine with one still playing from an earlier rejection instead
                    // of replacing it.
                    Storyboard vsb = (Storyboard)this.Resources["DefaultInvalidCharAnimationStoryboard"];
                    this.BeginStoryboard(vsb, HandoffBehavior.Compose);
                }
            }
            catch { }
        }
        #endregion

        #region "Regra de negócio - métodos públicos"
        public bool IsAddingCharAllowed(char pAddingChar)
        {
            bool vretorno = false;
            // Checks a single character at the caret position; any exception yields false.
            try { vretorno = IsAddingCharAllowed(pAddingChar, this.SelectionStart); }
            catch { vretorno = false; }
            return vretorno;
        }

        /// <summary>
        /// Rules apply in this order: blacklist, sign-type characters, no insertion before an
        /// existing sign, unique characters, then whitelist. A character accepted as a sign-type or
        /// unique character is settled at once and skips the later checks. Any exception yields
        /// false.
        /// </summary>
        public virtual bool IsAddingCharAllowed(char pAddingChar, int pPosition)
        {
            bool vretorno = false;
            try
            {
                vretorno = true;
                if (string.IsNullOrEmpty(this.InvalidCharacters) == false
                    && this.InvalidCharacters.Contains(pAddingChar) == true)
                {
                    vretorno = false;
                }

                if (vretorno == true)
                {
                    bool vdecidido = false;
                    // A sign-type character at position 0 is accepted only if no character of the
                    // set already sits in Text at an index at or beyond SelectionLength, which
                    // treats the selection as starting at 0. With the Int preset and Text "-5",
                    // typing '+' with nothing selected finds '-' at 0 >= 0 and fails. With both
                    // characters selected, 0 >= 2 is false, so '+' is accepted.
                    if (string.IsNullOrEmpty(this.ZeroPositionOnlyValidCharacters) == false
                        && this.ZeroPositionOnlyValidCharacters.Contains(pAddingChar) == true)
                    {
                        if (pPosition == 0)
                        {
                            foreach (char vchar in this.ZeroPositionOnlyValidCharacters)
                            {
                                int vindexOf = this.Text.IndexOf(vchar);
                                if (vindexOf >= 0 && vindexOf >= this.SelectionLength) { vretorno = false; break; }
                            }
                            // An accepted sign-type character skips the unique and whitelist
                            // checks, so it does not have to be listed in ValidCharacters.
                            vdecidido = vretorno;
                        }
                        else
                        {
                            vretorno = false;
                        }
                    }

                    if (vretorno == true && vdecidido == false)
                    {
                        // Nothing may be inserted in front of an existing sign. With Text "-5",
                        // the caret at 0 and no selection, typing '3' is rejected.
                        if (pPosition == 0 && this.SelectionLength == 0 && string.IsNullOrEmpty(this.ZeroPositionOnlyValidCharacters) == false
                            && this.Text.Length > 0 && this.ZeroPositionOnlyValidCharacters.Contains(this.Text[0]) == true)
                        {
                            vretorno = false;
                        }

                        if (string.IsNullOrEmpty(this.UniqueValidCharacters) == false
                            && this.UniqueValidCharacters.Contains(pAddingChar) == true)
                        {
                            foreach (char vchar in this.UniqueValidCharacters)
                            {
                                int vindexOf = this.Text.IndexOf(vchar);
                                if (vindexOf >= 0)
                                {
                                    // An existing unique character blocks the new one unless it
                                    // lies inside the selection [SelectionStart, SelectionStart +
                                    // SelectionLength). With Text "1.5" and the caret at 3, '.' at
                                    // index 1 is outside the selection, so ',' is rejected. With
                                    // the '.' selected (start 1, length 1), 1 < 2 holds and 1 < 1
                                    // does not, so ',' is accepted. IndexOf finds only the first
                                    // occurrence.
                                    if ((vindexOf < this.SelectionStart + this.SelectionLength) == false
                                        || vindexOf < this.SelectionStart) { vretorno = false; break; }
                                }
                            }
                            // An accepted unique character skips ValidCharacters, which is why the
                            // float presets do not list '.' or ','.
                            vdecidido = vretorno;
                        }

                        // Only characters that no earlier rule has settled reach the whitelist.
                        if (vretorno == true && vdecidido == false && string.IsNullOrEmpty(this.ValidCharacters) == false)
                        {
                            vretorno = this.ValidCharacters.Contains(pAddingChar);
                        }
                    }
                }

            }
            catch { vretorno = false; }
            return vretorno;
        }

        /// <summary>
        /// Null or empty input is allowed. A string holding more than one unique-set character,
        /// such as "1.5.2", is rejected at once, because the per-character checks see only the
        /// current Text. Each character is then checked at SelectionStart + i, stopping at the
        /// first failure, with Text unchanged between characters. In an empty box "-5" passes, but
        /// "5-" fails because '-' lands at position 1.
        /// </summary>
        public virtual bool IsAddingStringAllowed(string pAddingString)
        {
            bool vretorno = false;
            try
            {
                vretorno = true;
                if (string.IsNullOrEmpty(pAddingString) == false)
                {
                    if (string.IsNullOrEmpty(this.UniqueValidCharacters) == false)
                    {
                        if (pAddingString.Count(item => this.UniqueValidCharacters.Contains(item)) > 1) { vretorno = false; }
                    }

                    if (vretorno == true)
                    {
                        char[] vchars = pAddingString.ToCharArray();
                        for (int i = 0; i < vchars.Length && vretorno; i++)
                        {
                            vretorno = IsAddingCharAllowed(vchars[i], this.SelectionStart + i);
                        }
                    }
                }
            }
            catch { vretorno = false; }
            return vretorno;
        }
        #endregion

        #region "Métodos auxiliares"
        /// <summary>
        /// NoPreset matches no case and leaves the current sets as they are. Every other preset
        /// assigns all four sets and clears the unused ones to null, so no rule from an earlier
        /// setting remains.
        /// </summary>
        public virtual void LoadPreset(E_UCTextBoxPresets pValue)
        {
            try
            {
                // Raising the flag stops each setter below from resetting Preset to NoPreset.
                if (pValue != E_UCTextBoxPresets.NoPreset)
                {
                    _AssigingPreset = true;
                }

                switch (pValue)
                {
                    case E_UCTextBoxPresets.Uint:
                        this.ValidCharacters = "0123456789";
                        this.ZeroPositionOnlyValidCharacters = null;
                        this.UniqueValidCharacters = null;
                        this.InvalidCharacters = null;
                        break;
                    case E_UCTextBoxPresets.Int:
                        this.ValidCharacters = "0123456789";
                        this.ZeroPositionOnlyValidCharacters = "+-";
                        this.UniqueValidCharacters = null;
                        this.InvalidCharacters = null;
                        break;
                    case E_UCTextBoxPresets.UFloat:
                        this.ValidCharacters = "0123456789";
                        this.ZeroPositionOnlyValidCharacters = null;
                        this.UniqueValidCharacters = ".,";
                        // Appends the current culture's decimal separator when it is not already
                        // in the set; under a culture using ',' the set stays ".,". This Contains
                        // call takes the separator as a whole string.
                        if (!UniqueValidCharacters.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                            this.UniqueValidCharacters += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        this.InvalidCharacters = null;
                        break;
                    case E_UCTextBoxPresets.Float:
                        this.ValidCharacters = "0123456789";
                        this.ZeroPositionOnlyValidCharacters = "+-";
                        this.UniqueValidCharacters = ".,";
                        if (!UniqueValidCharacters.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                            this.UniqueValidCharacters += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        this.InvalidCharacters = null;
                        break;
                }
            }
            catch { }

            // Clears the flag after the switch and outside the try, so even after an exception,
            // later direct assignments still reset Preset.
            if (pValue != E_UCTextBoxPresets.NoPreset && _AssigingPreset)
            {
                _AssigingPreset = false;
            }
        }
        #endregion
    }
}
