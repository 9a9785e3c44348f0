using System;
using System.Reflection;

namespace hUnitConverter
{
	/// <summary>
	/// Encapsulate a property of the system to be syncronized.
	/// </summary>
	public class PropertyBinderItem
	{
		#region PropertyBinderItem()
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyBinderItem"/> class. 
		/// </summary>
		/// <param name="pItemClass">The class which contain that item property.</param>
		/// <param name="pItemPropertyName">Name of that item property.</param>
		/// <exception cref="ArgumentNullException">Wrong information provided.</exception>
		/// <exception cref="ArgumentException">Wrong information provided.</exception>
		/// <seealso cref="ItemClass"/>
		/// <seealso cref="ItemPropertyName"/>
		/// <seealso cref="ItemPropertyInfo"/>
		public PropertyBinderItem(System.ComponentModel.INotifyPropertyChanged pItemClass, string pItemPropertyName)
		{
			try
			{
				ItemClass = pItemClass;
				ItemPropertyName = pItemPropertyName;
				// Property lookup goes through the runtime type of the instance, so properties of
				// a derived class are found as well.
				ItemPropertyInfo = ItemClass.GetType().GetRuntimeProperty(ItemPropertyName);
			}
			catch
			{
				throw;
			}
		}
		#endregion PropertyBinderItem()

		/// <summary>
		/// The item class instance to syncronize with the other properties.
		/// </summary>
		/// <remarks>
		/// Also used as an INotifyPropertyChanged reference, if this interface is supported.
		/// </remarks>
		public System.ComponentModel.INotifyPropertyChanged ItemClass { get; }

		/// <summary>
		/// The property name to syncronize with the other properties.
		/// </summary>
		public string ItemPropertyName { get; }

		/// <summary>
		/// The property info of the object.
		/// </summary>
		public PropertyInfo ItemPropertyInfo { get; }

		/// <summary>
		/// Gets or sets the property value.
		/// </summary>
		/// <value>
		/// The property value.
		/// </value>
		public object ItemPropertyValue
		{
			get
			{
				try
				{
					return ItemPropertyInfo.GetValue(ItemClass);
				}
				catch
				{
					throw;
				}

			}
			set
			{
				try
				{
					if (value != null)
					{
						object lValueToSetIn = value;
						// Conversion happens only when the runtime type differs from the property
						// type; a matching value is stored as it is.
						if (lValueToSetIn.GetType() != ItemPropertyInfo.PropertyType)
						{
							// A TimeSpan source goes over as its total milliseconds, e.g. 1.5
							// seconds becomes 1500 converted to the property type.
							if (value is TimeSpan)
								lValueToSetIn = Convert.ChangeType(((TimeSpan)value).TotalMilliseconds, ItemPropertyInfo.PropertyType);
							else
							{
								// A TimeSpan property reads numeric input as milliseconds, the
								// reverse of the mapping above, so values can travel both ways.
								if (ItemPropertyInfo.PropertyType == typeof(TimeSpan))
									lValueToSetIn = TimeSpan.FromMilliseconds((double)Convert.ChangeType(value, typeof(double)));
								else
									lValueToSetIn = Convert.ChangeType(value, ItemPropertyInfo.PropertyType);
							}
						}
						// Writing only when the value differs keeps two bound properties from
						// setting each other back and forth without end.
						if (!lValueToSetIn.Equals(ItemPropertyValue))
						{
							ItemPropertyInfo.SetValue(ItemClass, lValueToSetIn);
							// Read again after writing so a setter that clamps or rejects the
							// value is detected and reported with the value it kept instead.
							if (!lValueToSetIn.Equals(ItemPropertyValue))
								OnValueNotAccepted(new PropertyBinderItemValueNotAcceptedEventArgs() { SourceOriginalValue = value, SourceCastedValue = lValueToSetIn, DestinationActualAcceptedValue = ItemPropertyValue });
						}
					}
					else
						ItemPropertyInfo.SetValue(ItemClass, value);
				}
				catch
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Occurs when the source value was not accepted by the destination.
		/// </summary>
		public event EventHandler<PropertyBinderItemValueNotAcceptedEventArgs> ValueNotAccepted;

		/// <summary>
		/// Raises the <see cref="E:ValueNotAccepted" /> event.
		/// </summary>
		/// <param name="e">The <see cref="PropertyBinderItemValueNotAcceptedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnValueNotAccepted(PropertyBinderItemValueNotAcceptedEventArgs e)
		{
			// Without subscribers, refused values go unreported.
			if (ValueNotAccepted != null)
				ValueNotAccepted(this, e);
		}
	}

	/// <summary>
	/// Contains event source and data.
	/// </summary>
	public class PropertyBinderItemValueNotAcceptedEventArgs
	{
		/// <summary>
		/// Gets or sets the source original value.
		/// </summary>
		/// <value>
		/// The source original value.
		/// </value>
		public object SourceOriginalValue { get; set; }

		/// <summary>
		/// Gets or sets the source casted value.
		/// </summary>
		/// <value>
		/// The source casted value.
		/// </value>
		public object SourceCastedValue { get; set; }

		/// <summary>
		/// Gets or sets the destination actual accepted value.
		/// </summary>
		/// <value>
		/// The destination actual accepted value.
		/// </value>
		public object DestinationActualAcceptedValue { get; set; }
	}
}
