/*
 * Declares the public surface of a WPF user control that draws a canister with a fill level,
 * alert, warning and level-sensor lines, and a label. It does this by registering dependency
 * properties and wrapping each one in a CLR property. Every wrapper reads and writes through
 * GetValue and SetValue, so the values live in the WPF property system and can come from markup,
 * styles or bindings as well as from code. Only the current, alert and warning level setters
 * filter their input, silently dropping values outside 0 to 100. Every other setter passes its
 * value straight through. The constructor loads the markup half of this partial class.
 */
namespace hWPFControls {
	/// <summary>
	/// UCCanister.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class UCCanister {
		#region LevelPer DependencyProperty
		/// <summary>
		/// The four level properties are percentages, defaulting to 50 for the fill, 10 for alert,
		/// 20 for warning and 10 for the sensor line. Register gets no validate or change callback,
		/// so the property system itself accepts any double here. The only range check lives in the
		/// CLR setters below, and markup, bindings, styles and direct SetValue calls bypass those
		/// setters and write the value unchecked.
		/// </summary>
		public static readonly System.Windows.DependencyProperty CurrentLevelPercProperty = System.Windows.DependencyProperty.Register ("CurrentLevelPerc", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (50.0));
		public static readonly System.Windows.DependencyProperty AlertLevelPercProperty = System.Windows.DependencyProperty.Register ("AlertLevelPerc", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (10.0));
		public static readonly System.Windows.DependencyProperty WarningLevelPercProperty = System.Windows.DependencyProperty.Register ("WarningLevelPerc", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (20.0));
		public static readonly System.Windows.DependencyProperty LevelSensorWorkingLevelPercProperty = System.Windows.DependencyProperty.Register ("LevelSensorWorkingLevelPerc", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (10.0));
		#endregion

		#region Color DependencyProperty
		/// <summary>
		/// Color properties store Color structs rather than brushes. FillColor, AlertColor,
		/// WarningColor and LevelSensorColor default to named colors. The canister top and bottom
		/// defaults are built with FromArgb and alpha 0xff, so both are fully opaque.
		/// </summary>
		public static readonly System.Windows.DependencyProperty FillColorProperty = System.Windows.DependencyProperty.Register ("FillColor", typeof (System.Windows.Media.Color), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Colors.DodgerBlue));
		public static readonly System.Windows.DependencyProperty CanisterTopColorProperty = System.Windows.DependencyProperty.Register ("CanisterTopColor", typeof (System.Windows.Media.Color), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Color.FromArgb (0xff, 0xd7, 0xd7, 0xd7)));
		public static readonly System.Windows.DependencyProperty CanisterBottomColorProperty = System.Windows.DependencyProperty.Register ("CanisterBottomColor", typeof (System.Windows.Media.Color), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Color.FromArgb (0xff, 0xe0, 0xe0, 0xe0)));
		public static readonly System.Windows.DependencyProperty AlertColorProperty = System.Windows.DependencyProperty.Register ("AlertColor", typeof (System.Windows.Media.Color), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Colors.Red));
		public static readonly System.Windows.DependencyProperty WarningColorProperty = System.Windows.DependencyProperty.Register ("WarningColor", typeof (System.Windows.Media.Color), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Colors.Yellow));
		public static readonly System.Windows.DependencyProperty LevelSensorColorProperty = System.Windows.DependencyProperty.Register ("LevelSensorColor", typeof (System.Windows.Media.Color), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Colors.Black));
		#endregion

		#region Visibility DependencyProperty
		/// <summary>
		/// Alert line, warning line and label start Visible. The level sensor line starts Hidden,
		/// which in WPF still reserves its layout space, unlike Collapsed.
		/// </summary>
		public static readonly System.Windows.DependencyProperty AlertLineVisibilityProperty = System.Windows.DependencyProperty.Register ("AlertLineVisibility", typeof (System.Windows.Visibility), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Visibility.Visible));
		public static readonly System.Windows.DependencyProperty WarningLineVisibilityProperty = System.Windows.DependencyProperty.Register ("WarningLineVisibility", typeof (System.Windows.Visibility), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Visibility.Visible));
		public static readonly System.Windows.DependencyProperty LevelSensorLineVisibilityProperty = System.Windows.DependencyProperty.Register ("LevelSensorLineVisibility", typeof (System.Windows.Visibility), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Visibility.Hidden));
		public static readonly System.Windows.DependencyProperty LabelVisibilityProperty = System.Windows.DependencyProperty.Register ("LabelVisibility", typeof (System.Windows.Visibility), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Visibility.Visible));
		#endregion

		#region Label DependencyProperty
		/// <summary>
		/// Typed as object so the label can hold any content, such as plain text or an element. The
		/// default is a string.
		/// </summary>
		public static readonly System.Windows.DependencyProperty LabelContentProperty = System.Windows.DependencyProperty.Register ("LabelContent", typeof (object), typeof (UCCanister), new System.Windows.PropertyMetadata (""));
		#endregion

		#region Gradient DependencyProperty
		/// <summary>
		/// A plain double defaulting to 1.5. Unlike the level percentages, nothing in this class
		/// limits its range, either at registration or in its wrapper.
		/// </summary>
		public static readonly System.Windows.DependencyProperty FillToCanisterGradientPercProperty = System.Windows.DependencyProperty.Register ("FillToCanisterGradientPerc", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.5));
		#endregion

		#region Border DependencyProperty
		/// <summary>
		/// Border and label-box defaults: corner radius 16 on every corner, and uniform thicknesses
		/// of 1 for both borders, 8 for the label margin and 2 for the label padding. Brush
		/// defaults come from the predefined Brushes set, whose instances are frozen, so one
		/// default object serves every control instance without any of them changing it.
		/// </summary>
		public static readonly System.Windows.DependencyProperty CanisterCornerRadiusProperty = System.Windows.DependencyProperty.Register ("CanisterCornerRadius", typeof (System.Windows.CornerRadius), typeof (UCCanister), new System.Windows.PropertyMetadata (new System.Windows.CornerRadius (16)));
		public static readonly System.Windows.DependencyProperty CanisterBorderBrushProperty = System.Windows.DependencyProperty.Register ("CanisterBorderBrush", typeof (System.Windows.Media.Brush), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Brushes.DarkGray));
		public static readonly System.Windows.DependencyProperty CanisterBorderThicknessProperty = System.Windows.DependencyProperty.Register ("CanisterBorderThickness", typeof (System.Windows.Thickness), typeof (UCCanister), new System.Windows.PropertyMetadata (new System.Windows.Thickness (1)));
		public static readonly System.Windows.DependencyProperty LabelMarginProperty = System.Windows.DependencyProperty.Register ("LabelMargin", typeof (System.Windows.Thickness), typeof (UCCanister), new System.Windows.PropertyMetadata (new System.Windows.Thickness (8)));
		public static readonly System.Windows.DependencyProperty LabelPaddingProperty = System.Windows.DependencyProperty.Register ("LabelPadding", typeof (System.Windows.Thickness), typeof (UCCanister), new System.Windows.PropertyMetadata (new System.Windows.Thickness (2)));
		public static readonly System.Windows.DependencyProperty LabelBackgroundProperty = System.Windows.DependencyProperty.Register ("LabelBackground", typeof (System.Windows.Media.Brush), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Brushes.WhiteSmoke));
		public static readonly System.Windows.DependencyProperty LabelBorderBrushProperty = System.Windows.DependencyProperty.Register ("LabelBorderBrush", typeof (System.Windows.Media.Brush), typeof (UCCanister), new System.Windows.PropertyMetadata (System.Windows.Media.Brushes.DarkGray));
		public static readonly System.Windows.DependencyProperty LabelBorderThicknessProperty = System.Windows.DependencyProperty.Register ("LabelBorderThickness", typeof (System.Windows.Thickness), typeof (UCCanister), new System.Windows.PropertyMetadata (new System.Windows.Thickness (1)));
		#endregion

		#region Line DependencyProperty
		/// <summary>
		/// Each of the three lines has its own height, corner radii and horizontal scale. Heights
		/// default to 3 and radii and scales to 1, and none of them is range-checked anywhere in
		/// this class.
		/// </summary>
		public static readonly System.Windows.DependencyProperty AlertLineHeightProperty = System.Windows.DependencyProperty.Register ("AlertLineHeight", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (3.0));
		public static readonly System.Windows.DependencyProperty WarningLineHeightProperty = System.Windows.DependencyProperty.Register ("WarningLineHeight", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (3.0));
		public static readonly System.Windows.DependencyProperty LevelSensorLineHeightProperty = System.Windows.DependencyProperty.Register ("LevelSensorLineHeight", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (3.0));
		public static readonly System.Windows.DependencyProperty AlertLineRadiusXProperty = System.Windows.DependencyProperty.Register ("AlertLineRadiusX", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty WarningLineRadiusXProperty = System.Windows.DependencyProperty.Register ("WarningLineRadiusX", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty LevelSensorLineRadiusXProperty = System.Windows.DependencyProperty.Register ("LevelSensorLineRadiusX", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty AlertLineRadiusYProperty = System.Windows.DependencyProperty.Register ("AlertLineRadiusY", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty WarningLineRadiusYProperty = System.Windows.DependencyProperty.Register ("WarningLineRadiusY", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty LevelSensorLineRadiusYProperty = System.Windows.DependencyProperty.Register ("LevelSensorLineRadiusY", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty AlertLineScaleXProperty = System.Windows.DependencyProperty.Register ("AlertLineScaleX", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty WarningLineScaleXProperty = System.Windows.DependencyProperty.Register ("WarningLineScaleX", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		public static readonly System.Windows.DependencyProperty LevelSensorLineScaleXProperty = System.Windows.DependencyProperty.Register ("LevelSensorLineScaleX", typeof (double), typeof (UCCanister), new System.Windows.PropertyMetadata (1.0));
		#endregion

		#region Level Property
		/// <summary>
		/// Setting through this wrapper ignores any value below 0, above 100 or NaN, keeps the
		/// previous value and throws nothing. For example, setting 120 leaves the default 50 in
		/// place, while exactly 0 and exactly 100 are accepted.
		/// </summary>
		public double CurrentLevelPerc {
			get { return (double) GetValue (CurrentLevelPercProperty); }
			set {
				// NaN fails both comparisons and is dropped. Positive and negative infinity fall
				// outside the bounds and are dropped as well.
				if (value >= 0.0 && value <= 100.0) {
					SetValue (CurrentLevelPercProperty, value);
				}
			}
		}
		/// <summary>
		/// Same silent 0 to 100 guard as the current level. Nothing compares alert with warning, so
		/// an alert level above the warning level is stored as given.
		/// </summary>
		public double AlertLevelPerc {
			get { return (double) GetValue (AlertLevelPercProperty); }
			set {
				if (value >= 0.0 && value <= 100.0) {
					SetValue (AlertLevelPercProperty, value);
				}
			}
		}
		/// <summary>
		/// Guarded the same way as the two setters above. With the defaults, warning at 20 sits
		/// above alert at 10.
		/// </summary>
		public double WarningLevelPerc {
			get { return (double) GetValue (WarningLevelPercProperty); }
			set {
				if (value >= 0.0 && value <= 100.0) {
					SetValue (WarningLevelPercProperty, value);
				}
			}
		}
		/// <summary>
		/// Unlike the three level properties above, this setter has no range check, so negative or
		/// above-100 values are stored exactly as given.
		/// </summary>
		public double LevelSensorWorkingLevelPerc {
			get { return (double) GetValue (LevelSensorWorkingLevelPercProperty); }
			set { SetValue (LevelSensorWorkingLevelPercProperty, value); }
		}
		#endregion

		#region Color Property
		/// <summary>
		/// From here on, every wrapper adds no logic beyond a cast around GetValue and a plain
		/// SetValue. A value set in code and one set from markup therefore end up in the same place
		/// and read back the same.
		/// </summary>
		public System.Windows.Media.Color FillColor {
			get { return (System.Windows.Media.Color) GetValue (FillColorProperty); }
			set { SetValue (FillColorProperty, value); }
		}
		public System.Windows.Media.Color CanisterTopColor {
			get { return (System.Windows.Media.Color) GetValue (CanisterTopColorProperty); }
			set { SetValue (CanisterTopColorProperty, value); }
		}
		public System.Windows.Media.Color CanisterBottomColor {
			get { return (System.Windows.Media.Color) GetValue (CanisterBottomColorProperty); }
			set { SetValue (CanisterBottomColorProperty, value); }
		}
		public System.Windows.Media.Color AlertColor {
			get { return (System.Windows.Media.Color) GetValue (AlertColorProperty); }
			set { SetValue (AlertColorProperty, value); }
		}
		public System.Windows.Media.Color WarningColor {
			get { return (System.Windows.Media.Color) GetValue (WarningColorProperty); }
			set { SetValue (WarningColorProperty, value); }
		}
		public System.Windows.Media.Color LevelSensorColor {
			get { return (System.Windows.Media.Color) GetValue (LevelSensorColorProperty); }
			set { SetValue (LevelSensorColorProperty, value); }
		}
		#endregion
		
		#region Visibility Property
		/// <summary>
		/// Visibility wrappers. Only the level sensor line starts Hidden; the other three start
		/// Visible.
		/// </summary>
		public System.Windows.Visibility AlertLineVisibility {
			get { return (System.Windows.Visibility) GetValue (AlertLineVisibilityProperty); }
			set { SetValue (AlertLineVisibilityProperty, value); }
		}
		public System.Windows.Visibility WarningLineVisibility {
			get { return (System.Windows.Visibility) GetValue (WarningLineVisibilityProperty); }
			set { SetValue (WarningLineVisibilityProperty, value); }
		}
		public System.Windows.Visibility LevelSensorLineVisibility {
			get { return (System.Windows.Visibility) GetValue (LevelSensorLineVisibilityProperty); }
			set { SetValue (LevelSensorLineVisibilityProperty, value); }
		}
		public System.Windows.Visibility LabelVisibility {
			get { return (System.Windows.Visibility) GetValue (LabelVisibilityProperty); }
			set { SetValue (LabelVisibilityProperty, value); }
		}
		#endregion

		#region Label Property
		/// <summary>
		/// Returns the stored object without a cast, so callers get back whatever type was put in.
		/// </summary>
		public object LabelContent {
			get { return GetValue (LabelContentProperty); }
			set { SetValue (LabelContentProperty, value); }
		}
		#endregion

		#region Gradient Property
		/// <summary>
		/// Stored as given. A negative or very large value is not rejected here.
		/// </summary>
		public double FillToCanisterGradientPerc {
			get { return (double) GetValue (FillToCanisterGradientPercProperty); }
			set { SetValue (FillToCanisterGradientPercProperty, value); }
		}
		#endregion

		#region Border Property
		/// <summary>
		/// Corner radius and thickness are structs, so reading them gives a copy. To change one
		/// side, build a new value and assign it.
		/// </summary>
		public System.Windows.CornerRadius CanisterCornerRadius {
			get { return (System.Windows.CornerRadius) GetValue (CanisterCornerRadiusProperty); }
			set { SetValue (CanisterCornerRadiusProperty, value); }
		}
		/// <summary>
		/// Brush-typed wrappers take any Brush instance. A brush assigned here that is not frozen
		/// can still be changed later by whoever else holds it.
		/// </summary>
		public System.Windows.Media.Brush CanisterBorderBrush {
			get { return (System.Windows.Media.Brush) GetValue (CanisterBorderBrushProperty); }
			set { SetValue (CanisterBorderBrushProperty, value); }
		}
		public System.Windows.Thickness CanisterBorderThickness {
			get { return (System.Windows.Thickness) GetValue (CanisterBorderThicknessProperty); }
			set { SetValue (CanisterBorderThicknessProperty, value); }
		}
		/// <summary>
		/// Margin, padding, background and border settings for the label box, all plain
		/// pass-through wrappers over the registrations above.
		/// </summary>
		public System.Windows.Thickness LabelMargin {
			get { return (System.Windows.Thickness) GetValue (LabelMarginProperty); }
			set { SetValue (LabelMarginProperty, value); }
		}
		public System.Windows.Thickness LabelPadding {
			get { return (System.Windows.Thickness) GetValue (LabelPaddingProperty); }
			set { SetValue (LabelPaddingProperty, value); }
		}
		public System.Windows.Media.Brush LabelBackground {
			get { return (System.Windows.Media.Brush) GetValue (LabelBackgroundProperty); }
			set { SetValue (LabelBackgroundProperty, value); }
		}
		public System.Windows.Media.Brush LabelBorderBrush {
			get { return (System.Windows.Media.Brush) GetValue (LabelBorderBrushProperty); }
			set { SetValue (LabelBorderBrushProperty, value); }
		}
		public System.Windows.Thickness LabelBorderThickness {
			get { return (System.Windows.Thickness) GetValue (LabelBorderThicknessProperty); }
			set { SetValue (LabelBorderThicknessProperty, value); }
		}
		#endregion

		#region Line Property
		/// <summary>
		/// Line height, radius and scale wrappers pass every double through. For markup and
		/// bindings to find each property, the registered name, the field name without its Property
		/// suffix, and the wrapper name must stay identical. Renaming only one of them breaks that
		/// lookup.
		/// </summary>
		public double AlertLineHeight {
			get { return (double) GetValue (AlertLineHeightProperty); }
			set { SetValue (AlertLineHeightProperty, value); }
		}
		public double WarningLineHeight {
			get { return (double) GetValue (WarningLineHeightProperty); }
			set { SetValue (WarningLineHeightProperty, value); }
		}
		public double LevelSensorLineHeight {
			get { return (double) GetValue (LevelSensorLineHeightProperty); }
			set { SetValue (LevelSensorLineHeightProperty, value); }
		}
		/// <summary>
		/// RadiusX and RadiusY exist separately for each line, so rounding can differ horizontally
		/// and vertically and from one line to another.
		/// </summary>
		public double AlertLineRadiusX {
			get { return (double) GetValue (AlertLineRadiusXProperty); }
			set { SetValue (AlertLineRadiusXProperty, value); }
		}
		public double WarningLineRadiusX {
			get { return (double) GetValue (WarningLineRadiusXProperty); }
			set { SetValue (WarningLineRadiusXProperty, value); }
		}
		public double LevelSensorLineRadiusX {
			get { return (double) GetValue (LevelSensorLineRadiusXProperty); }
			set { SetValue (LevelSensorLineRadiusXProperty, value); }
		}
		public double AlertLineRadiusY {
			get { return (double) GetValue (AlertLineRadiusYProperty); }
			set { SetValue (AlertLineRadiusYProperty, value); }
		}
		public double WarningLineRadiusY {
			get { return (double) GetValue (WarningLineRadiusYProperty); }
			set { SetValue (WarningLineRadiusYProperty, value); }
		}
		public double LevelSensorLineRadiusY {
			get { return (double) GetValue (LevelSensorLineRadiusYProperty); }
			set { SetValue (LevelSensorLineRadiusYProperty, value); }
		}
		/// <summary>
		/// ScaleX is likewise per line, with no guard against zero or negative values.
		/// </summary>
		public double AlertLineScaleX {
			get { return (double) GetValue (AlertLineScaleXProperty); }
			set { SetValue (AlertLineScaleXProperty, value); }
		}
		public double WarningLineScaleX {
			get { return (double) GetValue (WarningLineScaleXProperty); }
			set { SetValue (WarningLineScaleXProperty, value); }
		}
		public double LevelSensorLineScaleX {
			get { return (double) GetValue (LevelSensorLineScaleXProperty); }
			set { SetValue (LevelSensorLineScaleXProperty, value); }
		}
		#endregion

		/// <summary>
		/// InitializeComponent is the generated loader for the markup half of this partial class.
		/// Named elements from the markup are not available until it has run, so code added to this
		/// constructor that touches them must come after the call.
		/// </summary>
		public UCCanister () {
			InitializeComponent ();
		}
	}
}
