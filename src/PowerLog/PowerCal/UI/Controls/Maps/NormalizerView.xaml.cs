/*
 * A WPF user control with two bindable view models, one for the X normalizer and one for the Y
 * normalizer, that reports which one the user presses. Each preview left-button-down handler
 * raises SelectedNormalizerChanged with the matching axis and the property's current value. It
 * passes the pressed element as sender, not the control.
 */
using Ixravo.PowerCal.ViewModels.Functions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PowerCal.UI.Controls.Maps
{
    /// <summary>
    /// Interaction logic for NormalizerView.xaml
    /// </summary>
    public partial class NormalizerView : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so the default is null and a change runs no callback; the
        /// handlers read whatever value is bound at click time.
        /// </summary>
        public static readonly DependencyProperty XNormalizerProperty = DependencyProperty.Register("XNormalizer", typeof(FunctionTuneItemViewModelEx), typeof(NormalizerView));
        public static readonly DependencyProperty YNormalizerProperty = DependencyProperty.Register("YNormalizer", typeof(FunctionTuneItemViewModelEx), typeof(NormalizerView));

        public FunctionTuneItemViewModelEx XNormalizer
        {
            get { return (FunctionTuneItemViewModelEx)GetValue(XNormalizerProperty); }
            set { SetValue(XNormalizerProperty, value); }
        }

        public FunctionTuneItemViewModelEx YNormalizer
        {
            get { return (FunctionTuneItemViewModelEx)GetValue(YNormalizerProperty); }
            set { SetValue(YNormalizerProperty, value); }
        }

        /// <summary>
        /// Internal, so only code in this assembly can subscribe; with no subscriber the handlers
        /// do nothing.
        /// </summary>
        internal event EventHandler<NormalizerSeletectedEventArgs> SelectedNormalizerChanged;


        public NormalizerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preview events tunnel, so this runs before the pressed element's bubbling handlers;
        /// e.Handled stays false, so the click still reaches them.
        /// </summary>
        private void X_Norm_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedNormalizerChanged?.Invoke(sender, new NormalizerSeletectedEventArgs(Normalizer.X, this.XNormalizer));
        }

        private void Y_Norm_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedNormalizerChanged?.Invoke(sender, new NormalizerSeletectedEventArgs(Normalizer.Y, this.YNormalizer));
        }
    }
}
