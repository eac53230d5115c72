// Stand-in for Prism.Forms (Prism.Mvvm), written for this project from its callers; not the maker's code.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>Which view model each registered view gets (RegisterForNavigation, RegisterDialog).</summary>
    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<Type, Type> ViewModelTypes = new Dictionary<Type, Type>();

        /// <summary>Builds a view model for a view that asks for one itself (AutowireViewModel); set by
        /// the application.</summary>
        public static Func<object, Type, object> DefaultViewModelFactory { get; set; }

        public static void Register(Type viewType, Type viewModelType)
        {
            lock (ViewModelTypes)
            {
                ViewModelTypes[viewType] = viewModelType;
            }
        }

        /// <returns>The registered view model type, or null when the view has none.</returns>
        public static Type GetViewModelType(Type viewType)
        {
            lock (ViewModelTypes)
            {
                return ViewModelTypes.TryGetValue(viewType, out var viewModelType) ? viewModelType : null;
            }
        }

        /// <summary>Binds the view's registered view model, if it has one and nothing bound one yet.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null || DefaultViewModelFactory == null) return;
            setDataContext(view, DefaultViewModelFactory(view, viewModelType));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue && bindable.BindingContext == null)
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, viewModel) => ((BindableObject)view).BindingContext = viewModel);
        }
    }
}
