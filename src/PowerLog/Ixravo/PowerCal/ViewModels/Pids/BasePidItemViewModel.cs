/*
 * Shared base for PID item view models: wraps one IPid and exposes its display name, description,
 * module, group, visibility, selection, use count and color to bindings through PropertyChanged.
 * The constructor derives Module and Group from the PID's slash-separated path and gives the item
 * a transparent PidColorViewModel. The PidColor setter subscribes to whichever color object is
 * current, so a change inside that object is re-raised as a "PidColor" change on the item. Dispose
 * drops all PropertyChanged subscribers, and CleanUp is an empty hook for subclasses.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    /// <summary>
    /// Base class for PIDItemViewModels
    /// </summary>
    public abstract class BasePidItemViewModel : IBasePidItemViewModel, ITreeViewableBaseItemViewModel, IBaseItemViewModel, INotifyPropertyChanged, IDisposable, ISelectable
    {
        #region Fields  
        protected bool _IsVisible;
        bool _isSelected;
        protected PidColorViewModel _PidColor;
        private string _moduleName;
        private string _group;
        private int _UseCount;
        private bool _disposed;
        #endregion

        #region INotifyPropertyChanged        
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IPidItemViewModel
        public string Name
        {
            // The " (SAE)" suffix is added only when the PID is a LorsatixPid whose IsSae is true;
            // any other IPid gives its plain name.
            get { return Pid.Name + ((Pid as LorsatixPid)?.IsSae == true ? " (SAE)" : string.Empty); }
        }

        public string Description
        {
            get { return Pid.GetDescription(); }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            // Raises IsVisible on every set, even when the value is unchanged, unlike IsSelected
            // below.
            set
            {
                _IsVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) { return; }
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        #endregion

        #region Properties
        public IPid Pid
        {
            get; protected set;
        }

        public IDaqObservable DaqObservable { get; set; }

        public PidColorViewModel PidColor
        {
            get { return _PidColor; }
            // The old color object is unhooked before the new one is stored, so a replaced color
            // no longer forwards its changes to this item; assigning null clears the link and
            // still raises PidColor.
            set
            {
                if (value != _PidColor)
                {
                    if (_PidColor != null)
                    { _PidColor.PropertyChanged -= PidColor_PropertyChanged; }

                    _PidColor = value;

                    if (value != null)
                    { _PidColor.PropertyChanged += PidColor_PropertyChanged; }
                    NotifyPropertyChanged("PidColor");
                }
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the BasePidItemViewModel class.
        /// </summary>
        /// <param name="pid"></param>
        public BasePidItemViewModel(IPid pid)
        {
            // Pid must be assigned before PidColor, because the color is created with Name, which
            // reads Pid.
            Pid = pid;
            PidColor = new PidColorViewModel(Colors.Transparent, Name, 0);

            // Example: the path "/Engine/Fuel/Rpm" splits into "", "Engine", "Fuel", "Rpm", giving
            // Module "Engine" and Group "Fuel"; with fewer parts the missing values stay null. The
            // fields are written directly, so no change is raised here.
            string[] splits = pid.GetPath().Split('/');

            if (splits.Length > 1)
            {
                _moduleName = splits[1];
            }

            if (splits.Length > 2)
            {
                _group = splits[2];
            }
        }

        /// <summary>
        /// Defaults to true, so an item counts as visible until a search filter clears it; setting
        /// it raises no notification.
        /// </summary>
        public bool IsVisibleForSearchFilter { get; set; } = true;
        #endregion

        #region Module

        public string Module
        {
            get { return _moduleName; }
            set
            {
                if (_moduleName != value)
                {
                    _moduleName = value;
                    NotifyPropertyChanged("Module");
                }
            }
        }
        #endregion

        #region Group

        public string Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    NotifyPropertyChanged("Group");
                }
            }
        }
        #endregion

        #region UseCount
        public int UseCount
        {
            get { return _UseCount; }

            set
            {
                if (value != UseCount)
                {
                    _UseCount = value;
                    NotifyPropertyChanged("UseCount");
                }
            }
        }
        #endregion


        #region NotifyPropertyChanged
        /// <summary>
        /// Shared by all setters and subclasses; it does nothing when there are no subscribers.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region PidColor_PropertyChanged
        /// <summary>
        /// Any property change on the current color object, such as its Color, is reported as a
        /// change of the whole PidColor property.
        /// </summary>
        void PidColor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("PidColor");
        }
        #endregion

        #region CleanUp
        /// <summary>
        /// Empty in the base; subclasses can override it to release their own resources.
        /// </summary>
        public virtual void CleanUp()
        {
        }
        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subscribers are cleared only when disposing is true on the first call; _disposed is set
        /// even for a call with false, so a later Dispose(true) then skips the clearing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed objects
                    PropertyChanged = null;
                }
            }
            _disposed = true;
        }
        #endregion
    }
}
