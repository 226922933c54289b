// Stand-in for Prism's view-model location (Prism.Mvvm): ViewModelLocator.AutoWireViewModel="True" on a
// view sets its DataContext to the view model registered for the view's type, else to the one its
// name leads to (FooView -> FooViewModel, Foo -> FooViewModel), built by the default factory (the
// container, set by PrismApplication).
using System.Windows;

namespace Prism.Mvvm
{
   public static class ViewModelLocationProvider
   {
      private static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>();
      private static readonly Dictionary<Type, Type> ViewModelTypes = new Dictionary<Type, Type>();
      private static Func<Type, object> _defaultViewModelFactory = Activator.CreateInstance;

      public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
      {
         _defaultViewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
      }

      public static void Register<T, VM>()
      {
         lock (ViewModelTypes) ViewModelTypes[typeof(T)] = typeof(VM);
      }

      public static void Register<T>(Func<object> factory)
      {
         lock (Factories) Factories[typeof(T)] = factory;
      }

      /// <summary>The view model for a view of this type, or null when none is registered or named after it.</summary>
      public static object GetViewModel(Type viewType)
      {
         Func<object> factory;
         lock (Factories) Factories.TryGetValue(viewType, out factory);
         if (factory != null) return factory();

         Type viewModelType;
         lock (ViewModelTypes) ViewModelTypes.TryGetValue(viewType, out viewModelType);
         viewModelType ??= ViewModelTypeByName(viewType);
         return viewModelType == null ? null : _defaultViewModelFactory(viewModelType);
      }

      private static Type ViewModelTypeByName(Type viewType)
      {
         var name = viewType.FullName;
         if (name == null) return null;
         var suffix = name.EndsWith("View") ? "Model" : "ViewModel";
         return viewType.Assembly.GetType(name + suffix);
      }
   }

   public static class ViewModelLocator
   {
      public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
         "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

      public static bool? GetAutoWireViewModel(DependencyObject view) => (bool?)view.GetValue(AutoWireViewModelProperty);
      public static void SetAutoWireViewModel(DependencyObject view, bool? value) => view.SetValue(AutoWireViewModelProperty, value);

      private static void OnAutoWireViewModelChanged(DependencyObject view, DependencyPropertyChangedEventArgs e)
      {
         if (!(e.NewValue is bool autoWire) || !autoWire || !(view is FrameworkElement element)) return;
         var viewModel = ViewModelLocationProvider.GetViewModel(view.GetType());
         if (viewModel == null)
            throw new InvalidOperationException($"No view model is registered or named for {view.GetType().FullName}.");
         element.DataContext = viewModel;
      }
   }
}
