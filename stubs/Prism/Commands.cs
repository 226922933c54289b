// Stand-in for Prism's commands (Prism.Commands): DelegateCommand and DelegateCommand<T> call
// the methods they were built with; CompositeCommand dispatches to every command registered into it.
using System.Windows.Input;

namespace Prism.Commands
{
   public interface IActiveAware
   {
      bool IsActive { get; set; }
      event EventHandler IsActiveChanged;
   }

   public abstract class DelegateCommandBase : ICommand, IActiveAware
   {
      private bool _isActive;

      public event EventHandler CanExecuteChanged;
      public event EventHandler IsActiveChanged;

      public bool IsActive
      {
         get => _isActive;
         set
         {
            if (_isActive == value) return;
            _isActive = value;
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Raises CanExecuteChanged at once on the calling thread, whereas Prism's
      /// DelegateCommandBase posts it to the SynchronizationContext captured when the command was
      /// built if the caller is on another thread.
      /// </summary>
      public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

      protected abstract void Execute(object parameter);
      protected abstract bool CanExecute(object parameter);

      void ICommand.Execute(object parameter) => Execute(parameter);
      bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
   }

   public class DelegateCommand : DelegateCommandBase
   {
      private readonly Action _execute;
      private readonly Func<bool> _canExecute;

      public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

      public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
      {
         _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
         _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
      }

      public void Execute() => _execute();
      public bool CanExecute() => _canExecute();

      protected override void Execute(object parameter) => Execute();
      protected override bool CanExecute(object parameter) => CanExecute();
   }

   public class DelegateCommand<T> : DelegateCommandBase
   {
      private readonly Action<T> _execute;
      private readonly Func<T, bool> _canExecute;

      public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

      /// <summary>
      /// Accepts any T, whereas Prism's DelegateCommand&lt;T&gt; throws InvalidCastException in its
      /// constructor when T is a value type that is not Nullable&lt;T&gt;.
      /// </summary>
      public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
      {
         _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
         _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
      }

      public void Execute(T parameter) => _execute(parameter);
      public bool CanExecute(T parameter) => _canExecute(parameter);

      protected override void Execute(object parameter) => Execute(parameter == null ? default : (T)parameter);
      protected override bool CanExecute(object parameter) => CanExecute(parameter == null ? default : (T)parameter);
   }

   /// <summary>
   /// Runs every registered command. With monitorCommandActivity, only the commands that are
   /// IActiveAware and active take part.
   /// </summary>
   public class CompositeCommand : ICommand
   {
      private readonly List<ICommand> _registeredCommands = new List<ICommand>();
      private readonly bool _monitorCommandActivity;

      public CompositeCommand() { }

      public CompositeCommand(bool monitorCommandActivity) { _monitorCommandActivity = monitorCommandActivity; }

      public event EventHandler CanExecuteChanged;

      public IList<ICommand> RegisteredCommands
      {
         get { lock (_registeredCommands) return _registeredCommands.ToList(); }
      }

      public virtual void RegisterCommand(ICommand command)
      {
         if (command == null) throw new ArgumentNullException(nameof(command));
         if (command == this) throw new ArgumentException("Cannot register a CompositeCommand in itself.");
         lock (_registeredCommands)
         {
            if (_registeredCommands.Contains(command))
               throw new InvalidOperationException("Cannot register the same command twice in the same CompositeCommand.");
            _registeredCommands.Add(command);
         }
         command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
         if (_monitorCommandActivity && command is IActiveAware activeAware)
            activeAware.IsActiveChanged += OnRegisteredCommandCanExecuteChanged;
         OnCanExecuteChanged();
      }

      public virtual void UnregisterCommand(ICommand command)
      {
         bool removed;
         lock (_registeredCommands)
            removed = _registeredCommands.Remove(command);
         if (!removed) return;
         command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
         if (_monitorCommandActivity && command is IActiveAware activeAware)
            activeAware.IsActiveChanged -= OnRegisteredCommandCanExecuteChanged;
         OnCanExecuteChanged();
      }

      protected virtual bool ShouldExecute(ICommand command)
      {
         return !_monitorCommandActivity || !(command is IActiveAware activeAware) || activeAware.IsActive;
      }

      public virtual bool CanExecute(object parameter)
      {
         var any = false;
         foreach (var command in RegisteredCommands.Where(ShouldExecute))
         {
            if (!command.CanExecute(parameter)) return false;
            any = true;
         }
         return any;
      }

      public virtual void Execute(object parameter)
      {
         foreach (var command in RegisteredCommands.Where(ShouldExecute))
            command.Execute(parameter);
      }

      /// <summary>
      /// Invokes the handlers on the calling thread, whereas Prism's CompositeCommand marshals this
      /// event to the SynchronizationContext it captured when it was made.
      /// </summary>
      protected virtual void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

      private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => OnCanExecuteChanged();
   }
}
