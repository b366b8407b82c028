using PowerCal.UI.Controls.Enums;
using PowerCal.UI.Controls.SerializeHelp;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using static System.Net.Mime.MediaTypeNames;

namespace PowerCal.UI.Controls.BaseClasses
{
    public class SplitPanelViewBase : UserControl, Interfaces.ISplitPanelView, System.ComponentModel.INotifyPropertyChanged
    {
        #region Protected Fields
        static protected readonly Dictionary<string, int> InstanceCounters = new Dictionary<string, int>();
        #endregion

        public virtual Boards.SplitPanelControl SplitPanel => throw new NotSupportedException();

        #region Public Properties

        public SplitPanelPosition UtilityViewPosition
        {
            get { return SplitPanel.UtilityViewPosition; }
            set
            {
                SetUtilityViewPosition(value);
            }
        }

        /// <summary>
        /// Get/Set the type of the secondary display slot
        /// </summary>
        public SecondaryDisplayMode SecondaryDisplayMode
        {
            get
            {
                return GetSecondaryDisplayMode(SplitPanel?.Panel2Content);
            }

            set
            {
                SetSecondaryDisplayMode(value);
            }
        }

        #region SplitPanelOrientation Property

        /// <summary>
        /// Gets or sets the orientation between the 2 split panels.
        /// Note: This is our own Orientation since that one is reserved for stacking elements in Visual Studio
        /// </summary>
        public SplitPanelOrientation UtilityViewOrientation
        {
            get { return SplitPanel.Orientation; }
            set { SplitPanel.SetOrientation(value); }
        }

        #endregion SplitPanelOrientation Property

        public SplitPanelViewDisplayState DisplayState
        {
            get
            {
                return GetDispayState();
            }

            set
            {
                SetDisplayState(value);
            }
        }


        public Action ContainerResizeCallback { get; set; }


        #region IsLiveBoardActive Property

        /// <summary>
        /// Returns whether or not the application is in ready to run mode
        /// </summary>
        public virtual bool IsLiveBoardActive { get; set; }

        #endregion IsLiveBoardActive Property

        #endregion Public Properties

        #region Virtual Public Methods

        public virtual void SetUtilityViewPosition(SplitPanelPosition value)
        {
            //not every derived view uses the split panel for horizontal and vertical display
            if (UtilityViewPosition != value)
            {
                SplitPanel.SwapPanelContents();
            }
        }

        #endregion

        #region Protected Abstract Methods

        protected virtual void SetSplitterPosition(double value)
        {
            SplitPanel.SetSplitterPosition(value);
        }

        /// <summary>
        /// Override in derived View to return what should be displayed on the utility side for the given view
        /// </summary>
        protected virtual SecondaryDisplayMode GetSecondaryDisplayMode(UIElement utilityViewContent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Override in derived View to set the utility side of the split panel to the Slot type specified
        /// </summary>
        protected virtual void SetSecondaryDisplayMode(SecondaryDisplayMode value)
        {
            throw new NotSupportedException();
        }

        protected virtual SplitPanelViewDisplayState GetDispayState()
        {
            return new SplitPanelViewDisplayState()
            {
                SecondaryDisplayMode = this.SecondaryDisplayMode,
                SplitPanelState = SplitPanel.GetSplitPanelState(),
                GraphViewState = GetGraphViewState()
            };
        }
        protected virtual void SetDisplayState(SplitPanelViewDisplayState value)
        {
            throw new NotSupportedException();
        }

        protected virtual List<float[]> GetGraphViewState()
        {
            return null;
        }

        #endregion

        #region Helper Methods

        protected int GetInstanceCount(string name)
            {
                int count;
                if (!InstanceCounters.TryGetValue(name, out count))
                {
                    count = 0;
                }
                InstanceCounters[name] = count + 1;
                return count;
            }

        protected void ClearAutomationId()
        {
            try
            {
                this.SetValue(AutomationProperties.AutomationIdProperty, "");
            }
            catch (Exception)
            {
                // control was deleted
            }
        }

        protected void SetAutomationIdIfItIsEmpty()
        {
            if (this.DataContext == null)
            {
                // dispose
                return;
            }
            try
            {
                string id = this.GetValue(AutomationProperties.AutomationIdProperty) as string;
                if (string.IsNullOrWhiteSpace(id))
                {
                    id = IsLiveBoardActive
                        ? GetLiveBoardAutomationId()
                        : GetTuningBoardAutomationId();
                    this.SetValue(AutomationProperties.AutomationIdProperty, id);
                }
            }
            catch (Exception)
            {
                // control was deleted
            }
        }

        protected virtual string GetLiveBoardAutomationId()
        {
            throw new NotSupportedException();
        }

        protected virtual string GetTuningBoardAutomationId()
        {
            throw new NotSupportedException();
        }


        #endregion
        #region INotifyPropertyChanged Implementation
        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Implementation
    }
}
