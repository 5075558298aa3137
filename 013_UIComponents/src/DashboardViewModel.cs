/*
 * Holds a bindable error message and raises change notifications for it and for a visibility flag
 * derived from it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

public class DashboardViewModel : INotifyPropertyChanged
{
    private string _errorMessage;
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            if (_errorMessage != value)
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                // IsErrorVisible has no setter of its own, so it is announced here whenever the
                // message changes.
                OnPropertyChanged(nameof(IsErrorVisible));
            }
        }
    }

    // Helper property for binding visibility
    public bool IsErrorVisible => !string.IsNullOrWhiteSpace(ErrorMessage);

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
