/*
 * Keeps one shared instance, returned by Instance(), that holds busy and cancellable flags which
 * bindings can observe. Each setter raises PropertyChanged even when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace UIComponents.HelperClasses.Analytics
{
    public class ConverterProgess : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once when the type is first used. Instance() always returns this same object, so
        /// every caller shares its state.
        /// </summary>
        private static ConverterProgess _converterProges = new ConverterProgess();

        public static ConverterProgess Instance()
        {
            return _converterProges;
        }

        private bool _isBusy;
        private bool _isCancellable;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool Cancellable
        {
            get => _isCancellable;
            set
            {
                _isCancellable = value;
                OnPropertyChanged("Cancellable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
