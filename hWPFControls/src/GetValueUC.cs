/*
 * Provides a WPF content control for entering a value in a unit: it links the source property
 * behind the BindedValue binding to a number property of the IUnit in Unit through a
 * PropertyBinder. Changes to Unit, SpecificWeight and AssociationType dispose the current binder
 * and build a new one, and BindedValue changes do so until a binder exists. Loaded builds the
 * binder again after Unloaded has disposed it. When a ListView is found in the control's template,
 * Loaded hooks its selection and focus events so that choosing or focusing an item moves keyboard
 * focus to that item's txtNumberStr text box, and Unloaded unhooks them.
 */
using velveVex;
using hUnitConverter;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace hWPFControls
{
	/// <summary>
	/// User control that let input a generic value
	/// </summary>
	public class GetValueUC : ContentControl
	{
		// ***************** PRIVATE FIELDS
		private static ILog						_Log				= null;
		/// <summary>
		/// Set once a binder has been built, cleared when Unloaded disposes it. While it is true,
		/// BindedValue changes no longer rebuild the binder, but changes to Unit, SpecificWeight
		/// and AssociationType still do.
		/// </summary>
		private bool							_IsBinderCreated;
		/// <summary>
		/// ListView found in this control's template at Loaded; while it is set its
		/// SelectionChanged and GotFocus are handled here, and Unloaded unhooks it and sets it back
		/// to null.
		/// </summary>
		private ListView						_FromStyleListView;
																					/// <summary>Binder for all properties</summary>
		protected PropertyBinder				_Binder;
		// ***************** PUBLIC FIELDS
		public static readonly DependencyProperty	UnitProperty		= DependencyProperty.Register("Unit", typeof(IUnit),
																	typeof(GetValueUC), 
																	new PropertyMetadata(null, new PropertyChangedCallback(UnitPropertyChanged)));
		/// <summary>
		/// A non-null value is passed through Clone and the result is stored in Unit, which in turn
		/// rebuilds the binder; a null value leaves Unit unchanged.
		/// </summary>
		public static readonly DependencyProperty	BaseSourceUnitProperty = DependencyProperty.Register("BaseSourceUnit", typeof(IUnit),
																	typeof(GetValueUC),
																	new PropertyMetadata(null, new PropertyChangedCallback(BaseSourceUnitPropertyChanged)));
		/// <summary>
		/// The binder uses only this property's binding, taking its resolved source object and
		/// property name; the double? value itself is not read by CreatePropertyBinder.
		/// </summary>
		public static readonly DependencyProperty	BindedValueProperty = DependencyProperty.Register("BindedValue", typeof(double?),
																	typeof(GetValueUC),
																	new PropertyMetadata(null, new PropertyChangedCallback(BindedValuePropertyChanged)));
		/// <summary>
		/// Default 1.0. Because UnitPropertyChanged checks ReadLocalValue, this default is never
		/// copied into a new unit; only a locally set or bound value is.
		/// </summary>
		public static readonly DependencyProperty	SpecificWeightProperty = DependencyProperty.Register("SpecificWeight", typeof(double),
																	typeof(GetValueUC),
																	new PropertyMetadata(1.0, new PropertyChangedCallback(SpecificWeightPropertyChanged)));
		/// <summary>
		/// Selects the unit property that the source is linked to (Number, NumberVolume or
		/// NumberWeight); any other value builds no binder.
		/// </summary>
		public static readonly DependencyProperty	AssociationTypeProperty = DependencyProperty.Register("AssociationType", typeof(E_UnitAssociationType),
																	typeof(GetValueUC),
																	new PropertyMetadata(E_UnitAssociationType.NumberVolume, new PropertyChangedCallback(AssociationTypePropertyChanged)));

		// ************************ CONSTRUCTOR
		/// <summary>Constructor</summary>
		static GetValueUC()
		{
			// The default template (Themes/Generic.xaml) shows the unit blocks.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(GetValueUC), new FrameworkPropertyMetadata(typeof(GetValueUC)));
		}

		public GetValueUC()
		{
			try
			{
				// _Log is static and shared by every instance, and each new instance sets it again
				// from its type name.
				_Log	= LogManager.GetLogger(this.GetType().Name);


				// Loaded and Unloaded tie the binder and the list handlers to the time the control
				// spends in the visual tree.
				this.Loaded += new RoutedEventHandler(GetValueUC_Loaded);
				this.Unloaded += new RoutedEventHandler(GetValue_Unloaded);
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		// ********************************* PUBLIC FUNCTIONS
		/// <summary>Current unit</summary>
		public IUnit Unit
		{
			get { return (IUnit)GetValue(UnitProperty); }
			set { SetValue(UnitProperty, value); }
		}
		private static void UnitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// A SpecificWeight given to the control, even before any unit, goes into each new
				// unit before the binder is rebuilt.
				if(e.NewValue != null && d.ReadLocalValue(SpecificWeightProperty) != DependencyProperty.UnsetValue)
					((IUnit)e.NewValue).NumberSpecificWeight = ((GetValueUC)d).SpecificWeight;
				// This also runs when the new unit is null, so the old binder is disposed and no
				// new one is built until a unit is set.
				CreatePropertyBinder((GetValueUC)d);
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>Base unit</summary>
		public IUnit BaseSourceUnit
		{
			get { return (IUnit)GetValue(BaseSourceUnitProperty); }
			set { SetValue(BaseSourceUnitProperty, value); }
		}
		private static void BaseSourceUnitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				GetValueUC myGetValue	= (GetValueUC)d;

				if(e.NewValue != null)
					myGetValue.Unit		= (IUnit)((e.NewValue as IUnit).Clone());
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary> Valore correntemente associato</summary>
		public double? BindedValue
		{
			get { return (double?)GetValue(BindedValueProperty); }
			set
			{
				SetValue(BindedValueProperty, value);
				// Bindings and styles write through SetValue and bypass this setter, so this check
				// only runs when code assigns the property; BindedValuePropertyChanged handles the
				// other cases.
				if(!_IsBinderCreated)
					CreatePropertyBinder(this);
			}
		}
		private static void BindedValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				GetValueUC myGetValueUC			= (GetValueUC)d;

				if(!myGetValueUC._IsBinderCreated)
					CreatePropertyBinder(myGetValueUC);
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>Specific weight</summary>
		public double SpecificWeight
		{
			get { return (double)GetValue(SpecificWeightProperty); }
			set { SetValue(SpecificWeightProperty, value); }
		}
		private static void SpecificWeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				GetValueUC myControl		= (GetValueUC)d;

				// With no Unit yet, UnitPropertyChanged applies the weight to the unit set later.
				// The weight goes into the unit before the binder is rebuilt, so the new link
				// starts from the updated unit.
				if(myControl.Unit != null)
					myControl.Unit.NumberSpecificWeight = myControl.SpecificWeight;
				CreatePropertyBinder(myControl);
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>Association Type</summary>
		public E_UnitAssociationType AssociationType
		{
			get { return (E_UnitAssociationType)GetValue(AssociationTypeProperty); }
			set { SetValue(AssociationTypeProperty, value); }
		}
		private static void AssociationTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// Rebuilding gives the binder the destination property name for the new type.
				CreatePropertyBinder((GetValueUC)d);
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		// *********************************** PRIVATE FUNCTIONS
		/// <summary>Create property binder for this control</summary>
		/// <param name="pSource">Sender object of request</param>
		private static void CreatePropertyBinder(GetValueUC pSource)
		{
			try
			{
				// Disposing first keeps at most one live binder per control. If the checks below
				// fail, the control has no binder, but _IsBinderCreated is not changed here.
				if(pSource._Binder != null)
				{
					pSource._Binder.Dispose();
					pSource._Binder			= null;
				}

				// Istanzia un nuovo binder tra la sorgente (se deriva da INotifyPropertyChanged) e questa unità
				BindingExpression myBinding	= pSource.GetBindingExpression(BindedValueProperty);
				// ResolvedSource stays null until the binding has found its source, so Loaded or a
				// later property change must call this again. For a path such as Item.Weight,
				// ResolvedSource is the Item object and ResolvedSourcePropertyName is Weight.
				if(myBinding != null && myBinding.ResolvedSource != null && myBinding.ResolvedSource is INotifyPropertyChanged &&
					pSource.Unit != null)
				{
                    // Each case links the same source to a different unit property, which the
                    // binder looks up by its string name.
                    switch (pSource.AssociationType)
                    {
                        case E_UnitAssociationType.Number:
                            pSource._Binder = new PropertyBinder
                            {
                                Source = new PropertyBinderItem((INotifyPropertyChanged)myBinding.ResolvedSource, myBinding.ResolvedSourcePropertyName),
                                Destination = new PropertyBinderItem(pSource.Unit, "Number")
                            };
                            break;
                        case E_UnitAssociationType.NumberVolume:
                            pSource._Binder = new PropertyBinder
                            {
                                Source = new PropertyBinderItem((INotifyPropertyChanged)myBinding.ResolvedSource, myBinding.ResolvedSourcePropertyName),
                                Destination = new PropertyBinderItem(pSource.Unit, "NumberVolume")
                            };
                            break;
                        case E_UnitAssociationType.NumberWeight:
                            pSource._Binder = new PropertyBinder
                            {
                                Source = new PropertyBinderItem((INotifyPropertyChanged)myBinding.ResolvedSource, myBinding.ResolvedSourcePropertyName),
                                Destination = new PropertyBinderItem(pSource.Unit, "NumberWeight")
                            };
                            break;
                    }

					// Set for any association type once the checks above pass, so later
					// BindedValue changes no longer rebuild the binder.
					pSource._IsBinderCreated = true;
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>
		/// Depth-first search that returns the first descendant of type T in child order; the
		/// starting object itself is not tested. It returns null for a null start or when no
		/// descendant matches.
		/// </summary>
		private T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
		{
			try
			{
				if(depObj != null)
				{
					for(int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
					{
						DependencyObject child		= VisualTreeHelper.GetChild(depObj, i);
						if(child != null && child is T)
						{
							return (T)child;
						}
						else
						{
							T childItem				= FindVisualChild<T>(child);
							if(childItem != null)
								return childItem;
						}
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}

			return null;
		}
		/// <summary>
		/// Finds the element named txtNumberStr in the DataTemplate of the item's first
		/// ContentPresenter and focuses it if it is a UCTextBox; a null item does nothing.
		/// </summary>
		private void SetFocusOnBlock(ListViewItem pItem)
		{
			try
			{
				if(pItem != null)
				{
					ContentPresenter cp				= FindVisualChild<ContentPresenter>(pItem);

					DataTemplate template			= cp.ContentTemplate;
					object dateTxtObj				= template.FindName("txtNumberStr", cp);
					if(dateTxtObj != null && dateTxtObj is UCTextBox)
					{
						UCTextBox myCasted			= dateTxtObj as UCTextBox;

						// Focus is posted at ContextIdle, which runs after pending layout and
						// render work, so the template's elements exist and the current selection
						// or focus event has finished.
						this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
						{
							myCasted.Focus();
						}));
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		// *********************************************** PUBLIC METHODS
		/// <summary>Force binding recreation</summary>
		public void ReCreateValueBinding()
		{
			// Lets callers rebuild the link, for example after the bound source object was
			// replaced, because BindedValue changes stop triggering a rebuild once a binder
			// exists.
			try
			{
				CreatePropertyBinder(this);
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		// ********************************************* PRIVATE METHODS
		/// <summary>Handles the loaded of this control</summary>
		/// <param name="sender">Sent of the event</param>
		/// <param name="e">Event arguments</param>
		private void GetValueUC_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Rebuilds the binder that Unloaded disposed.
				if(!_IsBinderCreated)
					CreatePropertyBinder(this);
				// The list is reached upward: the first ContentPresenter, then the ScrollViewer
				// whose template holds it, then the ListView whose template holds that
				// ScrollViewer. If any step of this chain is missing, no list is hooked.
				ContentPresenter sItem				= FindVisualChild<ContentPresenter>(this);

				if(sItem?.TemplatedParent != null)
				{
					ScrollViewer scrollViewer		= sItem.TemplatedParent as ScrollViewer;
					if(scrollViewer?.TemplatedParent != null)
					{
						ListView ClientsListView	= scrollViewer.TemplatedParent as ListView;
						if(ClientsListView != null)
						{
							_FromStyleListView		= ClientsListView;
							// Both handlers move focus into the text box of the item that is
							// selected at that moment.
							_FromStyleListView.SelectionChanged		+= new SelectionChangedEventHandler(_FromStyleListView_SelectionChanged);
							_FromStyleListView.GotFocus				+= new RoutedEventHandler(_FromStyleListView_GotFocus);
						}
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>Handles the unloaded of this control</summary>
		/// <param name="sender">Sent of the event</param>
		/// <param name="e">Event arguments</param>
		private void GetValue_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Rimuove il binder
				if(_Binder != null)
				{
					_Binder.Dispose();
					_Binder						= null;
					_IsBinderCreated			= false;
				}
				// Rimuove la gestione della lista
				if(_FromStyleListView != null)
				{
					// A new delegate for the same method and target compares equal to the one
					// added at Loaded, so this removes that handler.
					_FromStyleListView.SelectionChanged	-= new SelectionChangedEventHandler(_FromStyleListView_SelectionChanged);
					_FromStyleListView.GotFocus -= new RoutedEventHandler(_FromStyleListView_GotFocus);
					_FromStyleListView			= null;
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			try
			{
				base.OnGotFocus(e);
				if(_FromStyleListView?.Items != null && _FromStyleListView.Items.Count > 0)
				{
					// Clearing the selection raises SelectionChanged with index -1, which
					// _FromStyleListView_SelectionChanged ignores, so only the focus call below
					// takes effect.
					_FromStyleListView.SelectedIndex		= -1;

					// Focus goes to the last item; with three items, iCrono is 2.
					int iCrono						= _FromStyleListView.Items.Count - 1;
					// ContainerFromIndex returns null when the item has no generated container,
					// for example when it is virtualized off screen; SetFocusOnBlock then does
					// nothing.
					ListViewItem myItem				= _FromStyleListView.ItemContainerGenerator.ContainerFromIndex(iCrono) as ListViewItem;
					SetFocusOnBlock(myItem);
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		private void _FromStyleListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if(_FromStyleListView?.Items != null && _FromStyleListView.Items.Count > 0)
				{
					// Index -1 means nothing is selected, as right after OnGotFocus clears the
					// selection, so no item gets focus.
					if(_FromStyleListView.SelectedIndex >= 0)
					{
						ListViewItem myItem = _FromStyleListView.ItemContainerGenerator.ContainerFromIndex(_FromStyleListView.SelectedIndex) as ListViewItem;
						SetFocusOnBlock(myItem);
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		/// <summary>
		/// GotFocus is a routed event, so this also runs when focus lands on an element inside the
		/// list, including the text box itself; the posted Focus call then targets a box that
		/// already has focus.
		/// </summary>
		private void _FromStyleListView_GotFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				if(_FromStyleListView?.Items != null && _FromStyleListView.Items.Count > 0)
				{
					if(_FromStyleListView.SelectedIndex >= 0)
					{
						ListViewItem myItem			= _FromStyleListView.ItemContainerGenerator.ContainerFromIndex(_FromStyleListView.SelectedIndex) as ListViewItem;
						SetFocusOnBlock(myItem);
					}
				}
			}
			catch(Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		// ********************************** INOTIFYPROPERTYCHANGED
		/// <summary>Event fired when property are changed</summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>Notify property changed from viemodel to gui</summary>
		/// <param name="pPropertyName">Property name</param>
		private void OnPropertyChanged(string pPropertyName)
		{
			// Raises PropertyChanged with this control as the sender, and only when at least one
			// handler is attached.
			if(PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
		}
	}
}
