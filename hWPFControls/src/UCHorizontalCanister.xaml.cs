/*
 * Defines a WPF user control whose state lives in dependency properties: a current level and three
 * threshold levels given as percentages, plus colors, visibilities, label settings and sizing
 * values for three lines. Each public CLR property is a thin wrapper that reads and writes its
 * registered dependency property through GetValue and SetValue. Values are therefore stored per
 * instance by the WPF property system and fall back to the registered default until set. No
 * property registers a change callback, and the constructor only loads the companion markup. Only
 * the current, alert and warning level setters reject values outside 0 to 100.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace hWPFControls
{
    /// <summary>
    /// Interaction logic for UCHorizontalCanister.xaml
    /// </summary>
    public partial class UCHorizontalCanister : UserControl
    {
        #region Properties

        /// <summary>
        /// Registered under the name "CurrentLevelPerc", which must stay equal to the CLR property
        /// name for XAML and bindings to resolve it. The default is written as 50.0 because the
        /// metadata default must be a double; an int literal such as 50 would make Register throw
        /// when the type is first initialized.
        /// </summary>
        public static readonly DependencyProperty CurrentLevelPercProperty =
            DependencyProperty.Register("CurrentLevelPerc", typeof(double), typeof(UCHorizontalCanister),
            new PropertyMetadata(50.0));  //set default value to 50.0

        /// <summary>
        /// The wrapper adds nothing to storage; the value itself is held by the property system,
        /// keyed by CurrentLevelPercProperty.
        /// </summary>
        public double CurrentLevelPerc
        {
            get
            {
                // Returns the locally set value if there is one, otherwise the 50.0 default, boxed
                // as object. The cast to double holds because the registration only accepts
                // doubles.
                return (double)GetValue(CurrentLevelPercProperty);
            }
            set
            {
                // Values outside 0 to 100 are ignored without an exception, leaving the previous
                // value in place: setting 120 on a fresh control keeps 50. NaN fails both
                // comparisons and is dropped too. The check exists only in this CLR setter. XAML
                // attributes, bindings, styles and animations call SetValue directly, so a value
                // such as 150 that arrives that way is stored unchecked.
                if ((value >= 0.0)
                    && (value <= 100.0))
                    SetValue(CurrentLevelPercProperty, value);
            }
        }

        /// <summary>
        /// The default of 10.0 sits below the warning default of 20.0, but nothing here enforces
        /// any order between the alert, warning and current levels.
        /// </summary>
        public static readonly DependencyProperty AlertLevelPercProperty =
           DependencyProperty.Register("AlertLevelPerc", typeof(double), typeof(UCHorizontalCanister),
           new PropertyMetadata(10.0));  //set default value to 10.0

        public double AlertLevelPerc
        {
            get
            {
                return (double)GetValue(AlertLevelPercProperty);
            }
            set
            {
                // Same 0 to 100 guard as CurrentLevelPerc, with the same silent drop and the same
                // bypass for values set through the property system directly.
                if ((value >= 0.0)
                    && (value <= 100.0))
                    SetValue(AlertLevelPercProperty, value);
            }
        }


        public static readonly DependencyProperty WarningLevelPercProperty =
            DependencyProperty.Register("WarningLevelPerc", typeof(double), typeof(UCHorizontalCanister),
            new PropertyMetadata(20.0));  //set default value to 20.0

        public double WarningLevelPerc
        {
            get
            {
                return (double)GetValue(WarningLevelPercProperty);
            }
            set
            {
                // Guarded like the other two level setters. A warning level lower than the alert
                // level, for example 5 against 10, is accepted.
                if ((value >= 0.0)
                    && (value <= 100.0))
                    SetValue(WarningLevelPercProperty, value);
            }
        }

        /// <summary>
        /// Default 10.0, the same as the alert level default, but registered separately so the two
        /// can be set independently.
        /// </summary>
        public static readonly DependencyProperty LevelSensorWorkingLevelPercProperty =
            DependencyProperty.Register("LevelSensorWorkingLevelPerc", typeof(double), typeof(UCHorizontalCanister),
            new PropertyMetadata(10.0));

        public double LevelSensorWorkingLevelPerc
        {
            get
            {
                return (double)GetValue(LevelSensorWorkingLevelPercProperty);
            }
            set
            {
                // Unlike the three level properties above, this setter has no range check, so
                // negative values or values above 100 are stored as given.
                SetValue(LevelSensorWorkingLevelPercProperty, value);
            }
        }

        /// <summary>
        /// Colors are registered as Color structs rather than brushes. Each read returns a value
        /// copy, so changing FillColor on one instance never affects another.
        /// </summary>
        public static readonly DependencyProperty FillColorProperty =
            DependencyProperty.Register("FillColor", typeof(Color), typeof(UCHorizontalCanister), new PropertyMetadata(Colors.DodgerBlue));

        public Color FillColor
        {
            get
            {
                return (Color)GetValue(FillColorProperty);
            }
            set
            {
                SetValue(FillColorProperty, value);
            }
        }

        /// <summary>
        /// Typed as Object, so text or any other object can be assigned. No type check is applied
        /// beyond what the property system does for Object.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty =
           DependencyProperty.Register("LabelContent", typeof(Object), typeof(UCHorizontalCanister),
           new PropertyMetadata(""));

        public Object LabelContent
        {
            get
            {
                return GetValue(LabelContentProperty);
            }
            set
            {
                SetValue(LabelContentProperty, value);
            }
        }

        /// <summary>
        /// Opaque light gray: alpha 255 with equal red, green and blue channels. The bottom color
        /// below uses a slightly higher channel value, so the two defaults differ a little in
        /// brightness.
        /// </summary>
        public static readonly DependencyProperty CanisterTopColorProperty =
            DependencyProperty.Register("CanisterTopColor", typeof(Color), typeof(UCHorizontalCanister),
            new PropertyMetadata(Color.FromArgb((byte)255, 215, 215, 215))); //215

        public Color CanisterTopColor
        {
            get
            {
                return (Color)GetValue(CanisterTopColorProperty);
            }
            set
            {
                SetValue(CanisterTopColorProperty, value);
            }
        }

        public static readonly DependencyProperty CanisterBottomColorProperty =
          DependencyProperty.Register("CanisterBottomColor", typeof(Color), typeof(UCHorizontalCanister),
          new PropertyMetadata(Color.FromArgb((byte)255, 224, 224, 224)));   //224

        public Color CanisterBottomColor
        {
            get
            {
                return (Color)GetValue(CanisterBottomColorProperty);
            }
            set
            {
                SetValue(CanisterBottomColorProperty, value);
            }
        }

        /// <summary>
        /// Alert, warning and level sensor colors default to Red, Yellow and Black and are plain
        /// settable values with no change callback.
        /// </summary>
        public static readonly DependencyProperty AlertColorProperty =
          DependencyProperty.Register("AlertColor", typeof(Color), typeof(UCHorizontalCanister), new PropertyMetadata(Colors.Red));

        public Color AlertColor
        {
            get
            {
                return (Color)GetValue(AlertColorProperty);
            }
            set
            {
                SetValue(AlertColorProperty, value);
            }
        }

        public static readonly DependencyProperty WarningColorProperty =
          DependencyProperty.Register("WarningColor", typeof(Color), typeof(UCHorizontalCanister), new PropertyMetadata(Colors.Yellow));

        public Color WarningColor
        {
            get
            {
                return (Color)GetValue(WarningColorProperty);
            }
            set
            {
                SetValue(WarningColorProperty, value);
            }
        }

        public static readonly DependencyProperty LevelSensorColorProperty =
          DependencyProperty.Register("LevelSensorColor", typeof(Color), typeof(UCHorizontalCanister), new PropertyMetadata(Colors.Black));

        public Color LevelSensorColor
        {
            get
            {
                return (Color)GetValue(LevelSensorColorProperty);
            }
            set
            {
                SetValue(LevelSensorColorProperty, value);
            }
        }

        /// <summary>
        /// Alert and warning lines default to Visible, the level sensor line to Hidden and the
        /// label to Collapsed. An element bound to Hidden still reserves its layout space, while
        /// Collapsed takes none.
        /// </summary>
        public static readonly DependencyProperty AlertLineVisibilityProperty =
          DependencyProperty.Register("AlertLineVisibility", typeof(Visibility), typeof(UCHorizontalCanister), new PropertyMetadata(Visibility.Visible));

        public Visibility AlertLineVisibility
        {
            get
            {
                return (Visibility)GetValue(AlertLineVisibilityProperty);
            }
            set
            {
                SetValue(AlertLineVisibilityProperty, value);
            }
        }

        public static readonly DependencyProperty WarningLineVisibilityProperty =
           DependencyProperty.Register("WarningLineVisibility", typeof(Visibility), typeof(UCHorizontalCanister), new PropertyMetadata(Visibility.Visible));

        public Visibility WarningLineVisibility
        {
            get
            {
                return (Visibility)GetValue(WarningLineVisibilityProperty);
            }
            set
            {
                SetValue(WarningLineVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Hidden by default, unlike the alert and warning lines, so the level sensor line must be
        /// switched on explicitly.
        /// </summary>
        public static readonly DependencyProperty LevelSensorLineVisibilityProperty =
          DependencyProperty.Register("LevelSensorLineVisibility", typeof(Visibility), typeof(UCHorizontalCanister), new PropertyMetadata(Visibility.Hidden));

        public Visibility LevelSensorLineVisibility
        {
            get
            {
                return (Visibility)GetValue(LevelSensorLineVisibilityProperty);
            }
            set
            {
                SetValue(LevelSensorLineVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Collapsed by default, so LabelContent is not shown until this is set to Visible.
        /// </summary>
        public static readonly DependencyProperty LabelVisibilityProperty =
         DependencyProperty.Register("LabelVisibility", typeof(Visibility), typeof(UCHorizontalCanister), new PropertyMetadata(Visibility.Collapsed));

        public Visibility LabelVisibility
        {
            get
            {
                return (Visibility)GetValue(LabelVisibilityProperty);
            }
            set
            {
                SetValue(LabelVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Unlike the level percentages, this percentage is not limited to 0 to 100 by its setter;
        /// any double, including negatives, is stored. The default is 1.5.
        /// </summary>
        public static readonly DependencyProperty FillToCanisterGradientPercProperty =
        DependencyProperty.Register("FillToCanisterGradientPerc", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.5));

        public double FillToCanisterGradientPerc
        {
            get
            {
                return (double)GetValue(FillToCanisterGradientPercProperty);
            }
            set
            {
                SetValue(FillToCanisterGradientPercProperty, value);
            }
        }

        /// <summary>
        /// CornerRadius(4) sets all four corners to 4. Because CornerRadius is a struct, every read
        /// yields a copy, and instances cannot share a mutated radius.
        /// </summary>
        public static readonly DependencyProperty CanisterCornerRadiusProperty =
        DependencyProperty.Register("CanisterCornerRadius", typeof(CornerRadius), typeof(UCHorizontalCanister), new PropertyMetadata(new CornerRadius(4)));

        public CornerRadius CanisterCornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CanisterCornerRadiusProperty);
            }
            set
            {
                SetValue(CanisterCornerRadiusProperty, value);
            }
        }

        /// <summary>
        /// Brushes.DarkGray is a frozen, shared brush, so every instance using the default refers
        /// to the same object. To change it, assign a new Brush; modifying the default brush in
        /// place would throw because it is frozen.
        /// </summary>
        public static readonly DependencyProperty CanisterBorderBrushProperty =
       DependencyProperty.Register("CanisterBorderBrush", typeof(Brush), typeof(UCHorizontalCanister), new PropertyMetadata(Brushes.DarkGray));

        public Brush CanisterBorderBrush
        {
            get
            {
                return (Brush)GetValue(CanisterBorderBrushProperty);
            }
            set
            {
                SetValue(CanisterBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// Thickness(1) sets all four sides to 1. Thickness is a struct, so the default is copied
        /// on each read.
        /// </summary>
        public static readonly DependencyProperty CanisterBorderThicknessProperty =
       DependencyProperty.Register("CanisterBorderThickness", typeof(Thickness), typeof(UCHorizontalCanister), new PropertyMetadata(new Thickness(1)));

        public Thickness CanisterBorderThickness
        {
            get
            {
                return (Thickness)GetValue(CanisterBorderThicknessProperty);
            }
            set
            {
                SetValue(CanisterBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// The label margin defaults to 8 on every side, and the padding below defaults to 2.
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
        DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(UCHorizontalCanister), new PropertyMetadata(new Thickness(8)));

        public Thickness LabelMargin
        {
            get
            {
                return (Thickness)GetValue(LabelMarginProperty);
            }
            set
            {
                SetValue(LabelMarginProperty, value);
            }
        }

        public static readonly DependencyProperty LabelPaddingProperty =
        DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(UCHorizontalCanister), new PropertyMetadata(new Thickness(2.0)));

        public Thickness LabelPadding
        {
            get
            {
                return (Thickness)GetValue(LabelPaddingProperty);
            }
            set
            {
                SetValue(LabelPaddingProperty, value);
            }
        }

        /// <summary>
        /// The Transparent default is a non-null brush that draws nothing visible. It is frozen and
        /// shared like the other Brushes defaults.
        /// </summary>
        public static readonly DependencyProperty LabelBackgroundProperty =
        DependencyProperty.Register("LabelBackground", typeof(Brush), typeof(UCHorizontalCanister), new PropertyMetadata(Brushes.Transparent));

        public Brush LabelBackground
        {
            get
            {
                return (Brush)GetValue(LabelBackgroundProperty);
            }
            set
            {
                SetValue(LabelBackgroundProperty, value);
            }
        }

        /// <summary>
        /// A separate brush from CanisterBorderBrush, although both default to the same shared
        /// DarkGray instance.
        /// </summary>
        public static readonly DependencyProperty LabelBorderBrushProperty =
       DependencyProperty.Register("LabelBorderBrush", typeof(Brush), typeof(UCHorizontalCanister), new PropertyMetadata(Brushes.DarkGray));

        public Brush LabelBorderBrush
        {
            get
            {
                return (Brush)GetValue(LabelBorderBrushProperty);
            }
            set
            {
                SetValue(LabelBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// A zero border thickness draws nothing whatever brush is paired with it, so the gray
        /// LabelBorderBrush only shows once a positive thickness is set wherever the two are
        /// applied together.
        /// </summary>
        public static readonly DependencyProperty LabelBorderThicknessProperty =
        DependencyProperty.Register("LabelBorderThickness", typeof(Thickness), typeof(UCHorizontalCanister), new PropertyMetadata(new Thickness(0)));

        public Thickness LabelBorderThickness
        {
            get
            {
                return (Thickness)GetValue(LabelBorderThicknessProperty);
            }
            set
            {
                SetValue(LabelBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// All three line heights default to 3.00 and accept any double, including zero or negative
        /// values, since none of these setters validates.
        /// </summary>
        public static readonly DependencyProperty AlertLineHeightProperty =
        DependencyProperty.Register("AlertLineHeight", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(3.00));

        public double AlertLineHeight
        {
            get
            {
                return (double)GetValue(AlertLineHeightProperty);
            }
            set
            {
                SetValue(AlertLineHeightProperty, value);
            }
        }

        /// <summary>
        /// Same default and the same lack of validation as AlertLineHeight.
        /// </summary>
        public static readonly DependencyProperty WarningLineHeightProperty =
        DependencyProperty.Register("WarningLineHeight", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(3.00));

        public double WarningLineHeight
        {
            get
            {
                return (double)GetValue(WarningLineHeightProperty);
            }
            set
            {
                SetValue(WarningLineHeightProperty, value);
            }
        }

        /// <summary>
        /// Shares the 3.00 default with the alert and warning line heights but is stored
        /// independently.
        /// </summary>
        public static readonly DependencyProperty LevelSensorLineHeightProperty =
        DependencyProperty.Register("LevelSensorLineHeight", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(3.00));

        public double LevelSensorLineHeight
        {
            get
            {
                return (double)GetValue(LevelSensorLineHeightProperty);
            }
            set
            {
                SetValue(LevelSensorLineHeightProperty, value);
            }
        }

        /// <summary>
        /// RadiusX and RadiusY default to 1.00 for every line and are stored without any check.
        /// </summary>
        public static readonly DependencyProperty AlertLineRadiusXProperty =
        DependencyProperty.Register("AlertLineRadiusX", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double AlertLineRadiusX
        {
            get
            {
                return (double)GetValue(AlertLineRadiusXProperty);
            }
            set
            {
                SetValue(AlertLineRadiusXProperty, value);
            }
        }

        public static readonly DependencyProperty WarningLineRadiusXProperty =
        DependencyProperty.Register("WarningLineRadiusX", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double WarningLineRadiusX
        {
            get
            {
                return (double)GetValue(WarningLineRadiusXProperty);
            }
            set
            {
                SetValue(WarningLineRadiusXProperty, value);
            }
        }

        public static readonly DependencyProperty LevelSensorLineRadiusXProperty =
        DependencyProperty.Register("LevelSensorLineRadiusX", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double LevelSensorLineRadiusX
        {
            get
            {
                return (double)GetValue(LevelSensorLineRadiusXProperty);
            }
            set
            {
                SetValue(LevelSensorLineRadiusXProperty, value);
            }
        }


        /// <summary>
        /// The Y radius is registered separately from the X radius, so unequal values such as 1.00
        /// and 2.00 are allowed.
        /// </summary>
        public static readonly DependencyProperty AlertLineRadiusYProperty =
        DependencyProperty.Register("AlertLineRadiusY", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double AlertLineRadiusY
        {
            get
            {
                return (double)GetValue(AlertLineRadiusYProperty);
            }
            set
            {
                SetValue(AlertLineRadiusYProperty, value);
            }
        }

        public static readonly DependencyProperty WarningLineRadiusYProperty =
        DependencyProperty.Register("WarningLineRadiusY", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double WarningLineRadiusY
        {
            get
            {
                return (double)GetValue(WarningLineRadiusYProperty);
            }
            set
            {
                SetValue(WarningLineRadiusYProperty, value);
            }
        }

        public static readonly DependencyProperty LevelSensorLineRadiusYProperty =
        DependencyProperty.Register("LevelSensorLineRadiusY", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double LevelSensorLineRadiusY
        {
            get
            {
                return (double)GetValue(LevelSensorLineRadiusYProperty);
            }
            set
            {
                SetValue(LevelSensorLineRadiusYProperty, value);
            }
        }


        /// <summary>
        /// The scale values default to 1.00 for all three lines and are stored without validation.
        /// </summary>
        public static readonly DependencyProperty AlertLineScaleXProperty =
        DependencyProperty.Register("AlertLineScaleX", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double AlertLineScaleX
        {
            get
            {
                return (double)GetValue(AlertLineScaleXProperty);
            }
            set
            {
                SetValue(AlertLineScaleXProperty, value);
            }
        }

        public static readonly DependencyProperty WarningLineScaleXProperty =
        DependencyProperty.Register("WarningLineScaleX", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double WarningLineScaleX
        {
            get
            {
                return (double)GetValue(WarningLineScaleXProperty);
            }
            set
            {
                SetValue(WarningLineScaleXProperty, value);
            }
        }

        public static readonly DependencyProperty LevelSensorLineScaleXProperty =
        DependencyProperty.Register("LevelSensorLineScaleX", typeof(double), typeof(UCHorizontalCanister), new PropertyMetadata(1.00));

        public double LevelSensorLineScaleX
        {
            get
            {
                return (double)GetValue(LevelSensorLineScaleXProperty);
            }
            set
            {
                SetValue(LevelSensorLineScaleXProperty, value);
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// Every property above already reports its registered default before this constructor
        /// runs, because defaults come from the static metadata rather than from instance field
        /// initializers.
        /// </summary>
        public UCHorizontalCanister()
        {
            // Loads the markup for this control and connects its named elements. It must run
            // before any code touches those elements, and it is the only work the constructor
            // does.
            InitializeComponent();
        }


        #endregion
    }
}
