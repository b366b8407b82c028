/*
 * Holds one display color tied to a PID name and an offset that tells apart PIDs sharing the same
 * name. Only Color raises PropertyChanged; PidName and Offset are plain properties. Equals and
 * GetHashCode both use Color, PidName and Offset together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class PidColorViewModel : IEquatable<PidColorViewModel>, INotifyPropertyChanged
    {
        #region Fields
        private Color _Color;
        private bool _disposed;
        #endregion

        public Color Color
        {
            get { return _Color; }
            set
            {
                if (_Color != value)
                {
                    _Color = value;
                    NotifyPropertyChanged("Color");
                }
            }
        }

        public string PidName { get; set; }

        public int Offset { get; set; }

        /// <summary>
        /// Writes the field directly, so constructing the object raises no Color change.
        /// </summary>
        public PidColorViewModel(Color color, string pidName, int offset = 0)
        {
            _Color = color;
            PidName = pidName;
            Offset = offset;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Clears all PropertyChanged subscribers when called with disposing true.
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
        }
        #endregion

        #region Equals
        public override bool Equals(object obj)
        {
            return Equals(obj as PidColorViewModel);
        }

        /// <summary>
        /// Equal only when Color, PidName (ordinal string comparison) and Offset all match; a null
        /// argument or an object of another type is never equal.
        /// </summary>
        public bool Equals(PidColorViewModel other)
        {
            if (other != null)
            {
                if (Color.Equals(other.Color) && PidName == other.PidName && Offset == other.Offset)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Combines the same three values as Equals, so equal objects hash alike; because Color is
        /// settable, changing it after the object is placed in a hash set or dictionary changes its
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 834059635;
            hashCode = hashCode * -1521134295 + Color.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PidName);
            hashCode = hashCode * -1521134295 + Offset.GetHashCode();
            return hashCode;
        }
        #endregion
    }
}
