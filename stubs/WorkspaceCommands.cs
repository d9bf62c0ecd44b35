// Stand-in for the maker's workspace command framework (commands, their context and arguments, and
// the base command manager with the framework's own commands). It is not the real library: it holds
// what the workspace calls and the joins its command manager relies on. WPF input stays WPF input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lantedor.Epsilon.Common.Interfaces.Commands;
using Lantedor.Synergis.Common.Interfaces.Services;
using Lantedor.Workspace.Monitors;
using Lantedor.Workspace.Pages;

namespace Lantedor.Workspace.Commands
{
    /// <summary>
    /// What a command can be sent to.
    /// </summary>
    public interface ICommandThunk
    {
        void EvaluateCommand(IWorkspaceCommand command, EvaluateCommandEventArgs args);

        void ExecuteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args);
    }

    public interface ICommandInfo
    {
        Guid Id { get; }
    }

    public interface IWorkspaceCommand : ICommandInfo
    {
        string Name { get; }

        bool IsLocalOnly { get; }

        int Priority { get; }

        CommandScope Scope { get; }
    }

    /// <summary>
    /// A command of the framework, known by its id.
    /// </summary>
    public class WorkspaceCommand : IWorkspaceCommand
    {
        public WorkspaceCommand(Guid id, string name, CommandScope scope, bool isLocalOnly = false)
        {
            Id = id;
            Name = name;
            Scope = scope;
            IsLocalOnly = isLocalOnly;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public bool IsLocalOnly { get; private set; }

        public int Priority => 0;

        public CommandScope Scope { get; private set; }
    }

    /// <summary>
    /// A command whose number is typed on the scratch pad with the digit keys.
    /// </summary>
    public class ScratchPadCommand : WorkspaceCommand, IScratchPadCommand
    {
        public ScratchPadCommand(Guid id, string name, CommandScope scope)
            : base(id, name, scope)
        {
        }

        public bool IsInputSupported(KeyEventArgs args)
        {
            return (args.Key >= Key.D0 && args.Key <= Key.D9) || (args.Key >= Key.NumPad0 && args.Key <= Key.NumPad9);
        }
    }

    public enum CommandScope
    {
        Application,
        Desktop,
        Monitor,
        Page,
        Tile,
        Popup
    }

    public interface ICommandContext
    {
        CommandScope? Scope { get; }

        MonitorBase TargetMonitor { get; }

        IPage TargetPage { get; }

        object Parameter { get; }
    }

    public class EvaluateCommandEventArgs : EventArgs
    {
        public EvaluateCommandEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; private set; }

        public bool CanExecute { get; set; }

        public bool Handled { get; set; }
    }

    public class ExecuteCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Kept as object: a field of a WPF type would keep these arguments from loading without WPF.
        /// </summary>
        private readonly object m_inputEvent;

        public ExecuteCommandEventArgs(object parameter, InputEventArgs inputEvent)
        {
            Parameter = parameter;
            m_inputEvent = inputEvent;
        }

        public object Parameter { get; private set; }

        public InputEventArgs InputEvent => m_inputEvent as InputEventArgs;

        public bool Handled { get; set; }
    }

    public interface ICommandManager
    {
        void Initialize();
    }

    /// <summary>
    /// Runs the registered commands on their targets, from the keyboard (scratch pad digits, bound
    /// gestures and typed handler texts) and from input managers.
    /// </summary>
    public abstract class CommandManager : ICommandManager, IDisposable
    {
        protected readonly Lantedor.Diagnostics.Logging.Logger m_logger = new Lantedor.Diagnostics.Logging.Logger(nameof(CommandManager));

        private readonly Dictionary<string, Action> m_handlers = new Dictionary<string, Action>();
        private readonly List<KeyValuePair<InputGesture, Guid>> m_bindings = new List<KeyValuePair<InputGesture, Guid>>();
        private string m_typedText = string.Empty;
        private int m_scratchPad;

        protected CommandManager(IWorkspace workspace)
        {
            Workspace = workspace;
            Workspace.Initialized += (sender, e) => OnWorkspaceInitialized();
        }

        public IWorkspace Workspace { get; private set; }

        public int ScratchPad => m_scratchPad;

        public Dictionary<Guid, IWorkspaceCommand> Commands { get; } = new Dictionary<Guid, IWorkspaceCommand>();

        /// <summary>
        /// Listens to the input, and registers the framework's commands, each bound to its key.
        /// </summary>
        public virtual void Initialize()
        {
            InputManager.Current.PreProcessInput += OnInputManagerPreProcessInput;

            Register(new WorkspaceCommand(WorkspaceCommands.DisplayOptions, nameof(WorkspaceCommands.DisplayOptions), CommandScope.Desktop, true), Key.F9);
            Register(new WorkspaceCommand(WorkspaceCommands.SortPages, nameof(WorkspaceCommands.SortPages), CommandScope.Monitor), Key.F7);
            Register(new WorkspaceCommand(WorkspaceCommands.SelectTile, nameof(WorkspaceCommands.SelectTile), CommandScope.Tile), Key.F5);
            Register(new ScratchPadCommand(WorkspaceCommands.DisplayEntity, nameof(WorkspaceCommands.DisplayEntity), CommandScope.Tile), Key.Enter);
            Register(new WorkspaceCommand(WorkspaceCommands.DisplaySequence, nameof(WorkspaceCommands.DisplaySequence), CommandScope.Tile), Key.F6);
        }

        public void Dispose()
        {
            InputManager.Current.PreProcessInput -= OnInputManagerPreProcessInput;
        }

        public virtual void RegisterCommand(IWorkspaceCommand command)
        {
            Commands[command.Id] = command;
        }

        public virtual void UnregisterCommand(IWorkspaceCommand command)
        {
            Commands.Remove(command.Id);
        }

        /// <summary>
        /// Runs the command when its gesture is input.
        /// </summary>
        public void BindInput(InputGesture gesture, Guid commandId)
        {
            m_bindings.Add(new KeyValuePair<InputGesture, Guid>(gesture, commandId));
        }

        /// <summary>
        /// Runs the handler when its text is typed.
        /// </summary>
        public void RegisterHandler(string text, Action handler)
        {
            m_handlers[text] = handler;
        }

        public void RegisterInputManager(IKeyboardInputManagerService inputManager)
        {
            inputManager.InputReceived += OnInputManagerInputReceived;
        }

        public void UnregisterInputManager(IKeyboardInputManagerService inputManager)
        {
            inputManager.InputReceived -= OnInputManagerInputReceived;
        }

        public bool EvaluateCommand(Guid commandId, object parameter)
        {
            var args = new EvaluateCommandEventArgs(parameter);
            if (Commands.TryGetValue(commandId, out IWorkspaceCommand command))
            {
                ExtractCommandThunk(command, null)?.EvaluateCommand(command, args);
            }

            return args.CanExecute;
        }

        public void ExecuteCommand(Guid commandId, object parameter)
        {
            Execute(commandId, new ExecuteCommandEventArgs(parameter, null));
        }

        protected void ClearScratchPad()
        {
            m_scratchPad = 0;
            OnScratchPadChanged();
        }

        protected IWorkspaceCommand FindCommand(InputEventArgs args)
        {
            var binding = m_bindings.FirstOrDefault(x => x.Key.Matches(null, args) && Commands.ContainsKey(x.Value));
            return binding.Key == null ? null : Commands[binding.Value];
        }

        /// <summary>
        /// Keys typed into a text box belong to it.
        /// </summary>
        protected bool MustIgnoreKey(KeyEventArgs args)
        {
            return args.Handled || args.OriginalSource is TextBoxBase;
        }

        /// <summary>
        /// Takes the preview key-down and text input only: WPF raises the event again for the
        /// key-down and text input that follow them.
        /// </summary>
        protected virtual void OnInputManagerPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            var input = e.StagingItem.Input;
            if (input.RoutedEvent == TextCompositionManager.PreviewTextInputEvent && input is TextCompositionEventArgs text)
            {
                m_typedText += text.Text;
                var handler = m_handlers.FirstOrDefault(x => m_typedText.EndsWith(x.Key, StringComparison.Ordinal));
                if (handler.Value != null)
                {
                    m_typedText = string.Empty;
                    handler.Value();
                }
            }
            else if (input.RoutedEvent == Keyboard.PreviewKeyDownEvent && input is KeyEventArgs key && !MustIgnoreKey(key))
            {
                int digit = key.Key >= Key.NumPad0 && key.Key <= Key.NumPad9 ? key.Key - Key.NumPad0 : key.Key - Key.D0;
                if (digit >= 0 && digit <= 9 && Keyboard.Modifiers == ModifierKeys.None && !key.IsRepeat)
                {
                    m_scratchPad = m_scratchPad * 10 + digit;
                    OnScratchPadChanged();
                }
                else if (ProcessInput(key, key.IsRepeat) != null)
                {
                    key.Handled = true;
                }
            }
        }

        protected virtual void OnScratchPadChanged()
        {
        }

        protected virtual void OnWorkspaceInitialized()
        {
        }

        protected virtual ICommandInfo ProcessInput(InputEventArgs args, bool isRepeatedKey)
        {
            return Run(args);
        }

        protected virtual void ProcessInputFromInputManager(InputEventArgs args)
        {
            Run(args);
        }

        protected abstract ICommandThunk ExtractCommandThunk(IWorkspaceCommand command, ICommandContext context);

        private void Register(IWorkspaceCommand command, Key key)
        {
            RegisterCommand(command);
            BindInput(new KeyGesture(key), command.Id);
        }

        /// <summary>
        /// Runs the command bound to the input with the scratch pad number.
        /// </summary>
        private IWorkspaceCommand Run(InputEventArgs args)
        {
            var command = FindCommand(args);
            if (command == null || !Execute(command.Id, new ExecuteCommandEventArgs(ScratchPad, args)))
                return null;

            ClearScratchPad();
            return command;
        }

        /// <summary>
        /// Executes the command on its target when the target says that it can.
        /// </summary>
        private bool Execute(Guid commandId, ExecuteCommandEventArgs args)
        {
            if (!Commands.TryGetValue(commandId, out IWorkspaceCommand command))
                return false;

            var target = ExtractCommandThunk(command, null);
            if (target == null || !EvaluateCommand(commandId, args.Parameter))
                return false;

            target.ExecuteCommand(command, args);
            return true;
        }

        private void OnInputManagerInputReceived(object sender, InputEventArgs e)
        {
            ProcessInputFromInputManager(e);
        }
    }
}
