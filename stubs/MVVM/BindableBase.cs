// Stands in for the maker's GALMEZA.MVVM BindableBase: the property-change base of the view-facing models.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GALMEZA.MVVM;

/// <summary>
/// Base of objects that raise <see cref="INotifyPropertyChanged.PropertyChanged"/> when their properties change.
/// </summary>
public abstract class BindableBase : INotifyPropertyChanged
{
    /// <summary>
    /// Raised after a property value changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Stores the value and raises <see cref="PropertyChanged"/> when it differs from the stored one.
    /// </summary>
    /// <returns><see langword="true"/> when the value changed.</returns>
    protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(storage, value)) return false;

        storage = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Raises <see cref="PropertyChanged"/> for the named property.
    /// </summary>
    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
