/*
 * Event arguments that pair the chosen normalizer axis, X or Y, with the view model bound to that
 * axis. NormalizerView raises them when one of its two normalizers is pressed.
 */
using Ixravo.PowerCal.ViewModels.Functions;
using System;

namespace PowerCal.UI.Controls.Maps
{
    class NormalizerSeletectedEventArgs : EventArgs
    {
        public Normalizer SelectedNormalizer { get; }
        public FunctionTuneItemViewModelEx NormalizerViewModel { get; }

        public NormalizerSeletectedEventArgs(Normalizer selectedNormilizer, FunctionTuneItemViewModelEx viewModel)
        {
            this.SelectedNormalizer = selectedNormilizer;
            this.NormalizerViewModel = viewModel;
        }
    }
}
