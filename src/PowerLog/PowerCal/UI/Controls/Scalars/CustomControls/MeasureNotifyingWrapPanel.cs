/*
 * A WrapPanel that measures itself normally and then calls an optional callback, so other code can
 * react each time layout measures the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Scalars.CustomControls
{
    public class MeasureNotifyingWrapPanel : WrapPanel
    {
        public Action OnMeasureCallback { get; set; }

        protected override Size MeasureOverride(Size constraint)
        {
            var result = base.MeasureOverride(constraint);
            var callback = this.OnMeasureCallback;

            if (callback == null)
            {
                return result;
            }

            // Runs after the base measure, so the children already have their desired sizes when
            // the callback runs.
            callback();

            return result;
        }
    }
}
