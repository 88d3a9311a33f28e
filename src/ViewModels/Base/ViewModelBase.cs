/*
 * Base class for view models. It keeps the main window and the navigation manager, and raises
 * PropertyChanged for bindings, either by the caller's property name or from a lambda that names
 * the property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Launcher.Utils.Navigation;

namespace Launcher.ViewModels.Base
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected ViewModelBase(MainWindow window, INavigationManager navigation)
        {
            MainWindow = window;
            Navigation = navigation;
        }

        protected MainWindow MainWindow { get; }
        protected INavigationManager Navigation { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return without notifying: setting 5 when the field already holds 5
            // raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // The lambda must be a bare member access such as () => Name; any other body fails the
            // cast.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}
