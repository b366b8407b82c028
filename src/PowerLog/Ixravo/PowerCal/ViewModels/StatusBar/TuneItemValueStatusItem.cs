/*
 * Status bar entry that mirrors one named property of an observed object into its DisplayData
 * through a formatter. SetTuneItem stores the property name and then assigns Item, whose setter
 * moves the PropertyChanged subscription from the old object to the new one. DisplayData changes
 * only when the observed object later raises a change for that name; assigning the item does not
 * refresh it.
 */
using System;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StatusBar
{
    public class TuneItemValueStatusItem<T> : GeneralStatusItem where T : class, INotifyPropertyChanged
    {
        T _item;

        public TuneItemValueStatusItem( string title, Func<object, string> formatItem )
            : base( title )
        {
            _item = null;
            ItemPropertyName = null;
            FormatItem = formatItem;
        }

        public T Item
        {
            get { return _item; }
            protected set
            {
                // Unsubscribing first stops a replaced object from still updating this entry.
                if (_item != null) 
                {
                    _item.PropertyChanged -= MappedItemPropertyChanged;
                }

                _item = value;
                if( _item != null ) 
                {
                    _item.PropertyChanged += MappedItemPropertyChanged;
                }
            }
        }

        public string ItemPropertyName
        {
            get;
            private set;
        }

        public Func<object, string> FormatItem
        {
            get;
            private set;
        }

        protected virtual void MappedItemPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( _item == sender && e.PropertyName == this.ItemPropertyName )
            {
                // Reads the value by reflection on the item's runtime type; a name with no
                // matching public property leaves pProperty null and the next line throws.
                var pProperty = _item.GetType().GetProperty( e.PropertyName );
                var pValue = pProperty.GetValue( _item );
                DisplayData = FormatItem.Invoke( pValue );
            }
        }

        public virtual void SetTuneItem( T pItem, string psPropertyName )
        {
            // Whitespace-only names are rejected as well as null and empty ones.
            if( string.IsNullOrWhiteSpace( psPropertyName ) ) 
            {
                throw new ArgumentException( "Property name cannot be null" );
            }

            // The name is stored before Item so the handler compares against the new name from the
            // first event after subscribing.
            this.ItemPropertyName = psPropertyName;
            this.Item = pItem;
        }
    }
}
