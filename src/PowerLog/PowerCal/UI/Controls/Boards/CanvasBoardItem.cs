/*
 * Models one item placed on a canvas board, holding its position, size and size limits, lock and
 * selection state, stacking order, title and hosted content. Each observable property setter
 * stores a new value and raises PropertyChanged with that property's name only when the value
 * differs from the stored one, so bound views refresh without repeated notifications for the same
 * value. The constructor sets location, content and title, sets width, height and both maxima to
 * NaN, and gives the item a fresh GUID string as its identifier. Json.NET writes every public
 * property except those marked JsonIgnore, so selection, content, the split panel reference, its
 * display state and the identifier are left out of the serialized form.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using PowerCal.UI.Controls;
using PowerCal.UI.Controls.Interfaces;
using PowerCal.UI.Controls.SerializeHelp;
using Newtonsoft.Json;

namespace PowerCal.UI.Controls.Boards
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CanvasBoardItem : INotifyPropertyChanged
    {
        private Point currentLocation;
        private bool _IsLocked;
        private double _Width;
        private double _Height;
        private double _MaxWidth;
        private double _MaxHeight;
        private double _MinWidth;
        private double _MinHeight;
        private bool _IsSelected;
        private int _ZIndex;

        /// <summary>
        /// Backs Content, whose setter raises no change notification.
        /// </summary>
        private object _Content;

        private ICommand _CloseItem;


        /// <summary>
        /// Assigned only by the constructor; ToString returns it, so an item built with a null
        /// title has a null ToString result.
        /// </summary>
        public string Title { get; private set; }


        /// <summary>
        /// A get-only property, so it can only be assigned in the constructor, where each new
        /// instance gets its own GUID string; being JsonIgnored, it is not written out.
        /// </summary>
        [JsonIgnore]
        public string BoardItemUid { get; }





        /// <summary>
        /// gets or sets the minimum visible width of collapsed utility view page item.
        /// </summary>
        public double CollapsedUtilityViewMinimumVisibleWidth { get; set; }


        /// <summary>
        /// gets or sets the width of collapsed utility view page item.
        /// </summary>
        public double CollapsedUtilityViewWidth { get; set; }


        /// <summary>
        /// gets or sets the height of collapsed utility view page item.
        /// </summary>
        public double CollapsedUtilityViewHeight { get; set; }


        /// <summary>
        /// gets or sets the width of expanded utility view page item.
        /// </summary>
        public double ExpandedUtilityViewWidth { get; set; }


        /// <summary>
        /// gets or sets the height of expanded utility view page item.
        /// </summary>
        public double ExpandedUtilityViewHeight { get; set; }


        /// <summary>
        /// gets or sets the state of SplitPanelViewDisplayState property
        /// </summary>
        [JsonIgnore]
        public SplitPanelViewDisplayState SplitPanelViewDisplayState { get; set; }





        #region Properties

        public Point CurrentLocation
        {
            get { return this.currentLocation; }
            set
            {
                // Point equality compares X and Y, so moving to the same coordinates raises no
                // event.
                if (value != this.currentLocation)
                {
                    this.currentLocation = value;
                    this.RaisePropertyChanged("CurrentLocation");
                }
            }
        }

        public bool IsLocked
        {
            get
            {
                return this._IsLocked;
            }

            set
            {
                if (value != this._IsLocked)
                {
                    this._IsLocked = value;
                    this.RaisePropertyChanged("IsLocked");
                }
            }
        }


        public double Width
        {
            get
            {
                return this._Width;
            }

            set
            {
                // A NaN comparison is never equal, so assigning NaN when Width is already NaN
                // still passes this test and raises PropertyChanged again each time; the same
                // holds for Height, MaxWidth and MaxHeight.
                if (value != this._Width)
                {
                    this._Width = value;
                    this.RaisePropertyChanged("Width");
                }
            }
        }


        public double Height
        {
            get
            {
                return this._Height;
            }

            set
            {
                if (value != this._Height)
                {
                    this._Height = value;
                    this.RaisePropertyChanged("Height");
                }
            }
        }


        public double MaxWidth
        {
            get
            {
                return this._MaxWidth;
            }

            set
            {
                if (value != this._MaxWidth)
                {
                    this._MaxWidth = value;
                    this.RaisePropertyChanged("MaxWidth");
                }
            }
        }


        public double MaxHeight
        {
            get
            {
                return this._MaxHeight;
            }

            set
            {
                if (value != this._MaxHeight)
                {
                    this._MaxHeight = value;
                    this.RaisePropertyChanged("MaxHeight");
                }
            }
        }


        public double MinWidth
        {
            get
            {
                return this._MinWidth;
            }

            set
            {
                // The constructor never sets MinWidth or MinHeight, so both start at the default
                // of 0 while the maxima start at NaN.
                if (value != this._MinWidth)
                {
                    this._MinWidth = value;
                    this.RaisePropertyChanged("MinWidth");
                }
            }
        }


        public double MinHeight
        {
            get
            {
                return this._MinHeight;
            }

            set
            {
                if (value != this._MinHeight)
                {
                    this._MinHeight = value;
                    this.RaisePropertyChanged("MinHeight");
                }
            }
        }




        /// <summary>
        /// Selection is view-only state and is excluded from serialization, so a deserialized item
        /// uses the field's default of false.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get { return this._IsSelected; }
            set
            {
                if (value != this._IsSelected)
                {
                    this._IsSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }


        public int ZIndex
        {
            get
            {
                return this._ZIndex;
            }

            set
            {
                if (value != this._ZIndex)
                {
                    this._ZIndex = value;
                    this.RaisePropertyChanged("ZIndex");
                }
            }
        }

        [JsonIgnore]
        public object Content
        {
            get { return this._Content; }

            // Unlike the other properties, replacing Content stores the value without comparing or
            // notifying, so bindings are not told of the change.
            set { this._Content = value; }
        }



        /// <summary>
        /// Holds a live view reference that is excluded from JSON together with the display state
        /// above.
        /// </summary>
        [JsonIgnore]
        public ISplitPanelView SplitPanelViewReference { get; set; }




        public ICommand CloseItem
        {
            get { return this._CloseItem; }
        }



        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public CanvasBoardItem(Point initalLocation, object content, string title)
        {
            this.CurrentLocation = initalLocation;
            this.Content = content;
            this.Title = title;

            // Each of these four assignments goes through its setter; 0.0 differs from NaN, so
            // every one stores NaN and raises PropertyChanged, which does nothing yet because no
            // handler can be attached during construction.
            this.Width = Double.NaN;
            this.Height = Double.NaN;
            this.MaxWidth = Double.NaN;
            this.MaxHeight = Double.NaN;

            // Created after the properties above are set, so the identifier does not depend on any
            // of them.
            BoardItemUid = Guid.NewGuid().ToString();

        }




        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their property names as strings; when no argument is given, the
        /// compiler fills in the calling member's name.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising when no handler is subscribed instead of
            // throwing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion



        /// <summary>
        /// Lets lists or controls that display the object directly show its title.
        /// </summary>
        public override String ToString()
        {
            return this.Title;
        }


    }
}
