/*
 * Builds a flat list of BindableFlag items, one per enum member per source, and keeps their Value
 * in step with a set of IHasGetFlag sources. The constructor creates the items and subscribes to
 * each source's PropertyChanged. When a source raises a change named UpdatePropertyName while
 * binding is enabled, only that source's items are refreshed by calling GetFlag with each item's
 * FlagIntValue, and switching BindingEnabled on refreshes all items at once. Dispose switches
 * binding off, drops the list and unsubscribes from every source in the current collection.
 */
using velveVex;
using hDispenserInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace syriRo.ViewModels
{
    public class BindableHasGetFlagEnumerable : INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Logger named after the runtime type, used by every catch block below.
        /// </summary>
        private ILog _Log;

        public BindableHasGetFlagEnumerable( IEnumerable<IHasGetFlag> pGetFlagSources, string pUpdatePropertyName, Type pFlagEnumerationType )
        {
            _Log = LogManager.GetLogger( GetType().Name );
            try
            {
                GetFlagSources = pGetFlagSources;
                UpdatePropertyName = pUpdatePropertyName;
                FlagEnumerationType = pFlagEnumerationType;

                // If either argument is null, Flags stays null and no source is subscribed, so
                // BindingEnabled can never read true.
                if (( null != GetFlagSources ) && ( null != FlagEnumerationType ))
                {
                    Array flagEnumValues = Enum.GetValues( FlagEnumerationType );
                    string[] flagEnumNames = Enum.GetNames( FlagEnumerationType );

                    Flags = new List<BindableFlag>();

                    // A board's index is its position in the sequence; Count and ElementAt
                    // enumerate it again on each pass, so the sources should not change order. Two
                    // sources and an enum of three members give six items, the three for board 0
                    // first.
                    for ( int iBoard = 0; iBoard < GetFlagSources.Count(); iBoard++ )
                    {
                        // GetNames and GetValues return members in the same order, so index iFlag
                        // pairs each name with its value; the (int) unboxing below requires an
                        // enum whose underlying type is int.
                        for ( int iFlag = 0; iFlag < Math.Min( flagEnumNames.Length, flagEnumValues.Length ); iFlag++ )
                        {
                            ((List<BindableFlag>)Flags).Add(
                                new BindableFlag()
                                {
                                    BoardIndex = iBoard,
                                    Code = flagEnumNames[iFlag],
                                    FlagIntValue = (int)flagEnumValues.GetValue( iFlag )
                                } );
                        }

                        GetFlagSources.ElementAt( iBoard ).PropertyChanged += FlagSource_PropertyChanged;
                    }

                    if ( BindingEnabled )
                    {
                        UpdateFromAllSources();
                    }
                }
            }
            catch ( Exception exRuntime )
            {
                _Log.Error( "Runtime error", exRuntime );
                // The error is logged and then rethrown, so a failed construction still reaches
                // the caller.
                throw;
            }

        }

        private IEnumerable<IHasGetFlag> _GetFlagSources;
        public IEnumerable<IHasGetFlag> GetFlagSources
        {
            get { return _GetFlagSources; }
            set
            {
                if ( _GetFlagSources != value )
                {
                    _GetFlagSources = value;
                    OnPropertyChanged( "GetFlagSources" );
                }
            }
        }

        private string _UpdatePropertyName = "";
        public string UpdatePropertyName
        {
            get { return _UpdatePropertyName; }
            set
            {
                if ( _UpdatePropertyName != value )
                {
                    _UpdatePropertyName = value;
                    OnPropertyChanged( "UpdatePropertyName" );
                }
            }
        }

        private Type _FlagEnumerationType;
        public Type FlagEnumerationType
        {
            get { return _FlagEnumerationType; }
            set
            {
                if ( _FlagEnumerationType != value )
                {
                    _FlagEnumerationType = value;
                    OnPropertyChanged( "FlagEnumerationType" );
                }
            }
        }

        private bool _BindingEnabled;
        public bool BindingEnabled
        {
            get
            {
                // A true request alone is not enough: sources, Flags and a non-empty
                // UpdatePropertyName must all be present, otherwise this reads false.
                return ( _BindingEnabled && ( null != GetFlagSources ) && ( null != Flags ) && ( null != UpdatePropertyName ) && ( "" != UpdatePropertyName ) );
            }
            set
            {
                if ( _BindingEnabled != value )
                {
                    _BindingEnabled = value;
                    OnPropertyChanged( "BindingEnabled" );
                    // Reads the computed getter, so a refresh happens only if the other
                    // requirements are met as well.
                    if ( BindingEnabled )
                    {
                        UpdateFromAllSources();
                    }
                }
            }
        }

        private IEnumerable<BindableFlag> _Flags;
        public IEnumerable<BindableFlag> Flags
        {
            get { return _Flags; }
            set
            {
                if ( _Flags != value )
                {
                    _Flags = value;
                    OnPropertyChanged( "Flags" );
                }
            }
        }

        #region helper methods

        /// <summary>
        /// Update the data-bound values from all the sources
        /// </summary>
        private void UpdateFromAllSources()
        {
            // Any negative index selects every source.
            UpdateFromSource( -1 );
        }

        /// <summary>
        /// Update the data-bound values from the given source
        /// </summary>
        /// <param name="pIndex">Index of the source to update from, all of them if less than 0</param>
        private void UpdateFromSource( int pIndex )
        {
            try
            {
                // A negative index recurses once for each source position 0 to Count minus 1.
                if ( pIndex < 0 )
                {
                    if ( null != GetFlagSources )
                    {
                        for ( int i = 0; i < GetFlagSources.Count(); i++ )
                        {
                            UpdateFromSource( i );
                        }
                    }
                }
                else if ( ( null != GetFlagSources ) && ( null != Flags ) )
                {
                    // Only the items belonging to the board at pIndex are updated.
                    foreach ( BindableFlag myItem in Flags.Where( myItem => myItem.BoardIndex.Equals( pIndex ) ) )
                    {
                        // Setting Value raises the item's own PropertyChanged only when the flag
                        // actually changed.
                        myItem.Value = GetFlagSources.ElementAt( pIndex ).GetFlag( myItem.FlagIntValue );
                    }
                }
            }
            catch ( Exception exRuntime )
            {
                // Errors are logged and not rethrown, so a failing source does not propagate back
                // into the event that triggered the refresh.
                _Log.Error( "Runtime error", exRuntime );
            }
        }

        private void FlagSource_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            try
            {
                // Only changes to the configured property matter; a null PropertyName makes Equals
                // throw, which the catch below logs.
                if ( BindingEnabled && ( sender is IHasGetFlag ) && e.PropertyName.Equals( UpdatePropertyName ) )
                {
                    // IndexOf finds the sender's position in a fresh list; a sender not found
                    // gives -1, which refreshes every source.
                    UpdateFromSource( GetFlagSources.ToList().IndexOf( (IHasGetFlag)sender ) );
                }
            }
            catch ( Exception exRuntime )
            {
                _Log.Error( "Runtime error", exRuntime );
            }
        }
        #endregion

        #region INotifyPropertyChanged members
        /// <summary>
        /// Event to be fired when value of property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to fire the PropertyChanged event for the given property changes.
        /// </summary>
        /// <param name="pPropertyName">Property name that has changed.</param>
        protected virtual void OnPropertyChanged( string pPropertyName )
        {
            if ( null != PropertyChanged )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( pPropertyName ) );
            }
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Set after the first call so any further Dispose call does nothing.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose( bool disposing )
        {
            if ( !disposedValue )
            {
                if ( disposing )
                {
                    try
                    {
                        // Binding is switched off first so change events arriving during teardown
                        // do nothing; clearing Flags also keeps BindingEnabled false.
                        BindingEnabled = false;
                        Flags = null;
                        if ( null != GetFlagSources )
                        {
                            foreach( IHasGetFlag source in GetFlagSources )
                            {
                                // Removing the handler stops each source from holding this object
                                // through its event.
                                source.PropertyChanged -= FlagSource_PropertyChanged;
                            }
                            GetFlagSources = null;
                        }
                    }
                    catch ( Exception exRuntime )
                    {
                        _Log.Error( "Runtime error", exRuntime );
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Put cleanup code in Dispose(bool disposing) above.
            Dispose( true );
        }
        #endregion
    }
}
