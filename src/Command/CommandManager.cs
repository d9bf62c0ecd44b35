/*
 * Routes commands raised by input or by DispatchCommand either to local execution through the base
 * workspace command manager or, when the context is not local, to a remote monitor. A remote send
 * goes out as an ExecuteWorkspaceCommandAction, or through the registered handlers when the
 * monitor is not found as an entity. The shared CommandManagerContext holds the target monitor,
 * tile, entity and entity type, and UpdateContext refreshes it from the command parameter before a
 * command is processed or sent. Registering a command can also publish a contextual action, and
 * the DisplayEntity command is kept for a scratch pad shortcut during input preprocessing.
 * Initialize must run before any remote send or DisplayEntity/DisplaySequence context update,
 * because Proxy is only set there.
 */
using Lantedor.Epsilon.Common.Interfaces.Commands;
using Lantedor.Epsilon.Common.Interfaces.Monitors;
using Lantedor.Epsilon.Common.Interfaces.Workspace;
using Lantedor.Platform.Interfaces;
using Lantedor.Platform.Interfaces.Commands;
using Lantedor.Platform.Interfaces.ContextualActions;
using Lantedor.Platform.Interfaces.Services;
using Lantedor.Platform.Windows.Data.ContextualActions;
using Lantedor.Synergis.Common.Enumerations;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy;
using Lantedor.Synergis.Common.Interfaces.Tiles;
using Lantedor.Synergis.Routables;
using Lantedor.Synergis.Routables.Actions;
using Lantedor.Windows.Data.Input;
using Lantedor.Workspace.Commands;
using Lantedor.Workspace.Pages;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Lantedor.Synergis.Common.Interfaces.DatastoreProxy.Entities;

namespace Lantedor.Platform.Workspace.Command
{
    /// <summary>
    /// Coordinates command handlers and fires command actions.
    /// </summary>
    public class CommandManager : Lantedor.Workspace.Commands.CommandManager, Epsilon.Common.Interfaces.Commands.ICommandManager
    {
        #region Private Members

        /// <summary>
        /// Shared with every handler through UpdateCommandContext; IsLocal chooses local or remote
        /// processing, and Monitor is the id remote commands are sent to.
        /// </summary>
        private readonly ICommandManagerContext m_context;

        /// <summary>
        /// Consulted only when the remote monitor is not found as a monitor entity;
        /// AddCommandHandler keeps each handler at most once.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1805:DoNotInitializeUnnecessarily", Justification = "Analysis was invalid with .Net Framework 3.5.")]
        private readonly IList<ICommandManagerHandler> m_commandManagerHandlers = new List<ICommandManagerHandler>();

        /// <summary>
        /// Keeps track of the contextual actions created for this manager.
        /// </summary>
        private readonly Dictionary<Guid, WorkspaceCommandContextualAction> m_contextualActions = new Dictionary<Guid, WorkspaceCommandContextualAction>();

        /// <summary>
        /// Filled lazily by the ContextualActionsService property and stays null while the
        /// workspace does not provide the service.
        /// </summary>
        private IContextualActionsService m_contextualActionsService;

        /// <summary>
        /// Set when a command with the DisplayEntity id is registered; it is null if that command
        /// is not an IScratchPadCommand, which turns off the preprocessing shortcut.
        /// </summary>
        private IScratchPadCommand m_displayEntityCommand;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the command manager context.
        /// </summary>		
        public ICommandManagerContext Context => m_context;

        /// <summary>
        /// Gets the Datastore proxy.
        /// </summary>
        public IDatastoreProxy Proxy { get; private set; }

        #endregion

        /// <summary>
        /// Called the input manager preprocess input
        /// </summary>
        protected override void OnInputManagerPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            // The shortcut applies only in a remote context, and only once a DisplayEntity scratch
            // pad command has been registered.
            if (!m_context.IsLocal && m_displayEntityCommand != null)
            {
                // Handle scratch pad by calling the DisplayEntity remote command.
                // This avoid Scratch pad entry delay (time to type number and wait before dispatching) when it is used in series.
                var args = e.StagingItem.Input as KeyEventArgs;
                if (args != null)
                {
                    // Ignore keys already processed locally.
                    if (MustIgnoreKey(args))
                        return;

                    // Only the first key down, not auto-repeats, and only keys the DisplayEntity
                    // command accepts take the shortcut; any other key falls through to the base
                    // preprocessing.
                    if (!args.IsRepeat && args.IsDown && m_displayEntityCommand.IsInputSupported(args))
                    {
                        // Passed as a non-repeated key; ProcessCommand returns true when the
                        // command was sent remotely, switched the context to local or ran locally.
                        if (ProcessCommand(m_displayEntityCommand, args, false))
                        {
                            // Cancel the processing of the event if I am the host (we did process input locally).
                            e.Cancel();
                        }
                        // Returns even when nothing was processed, so base preprocessing never
                        // sees a key the DisplayEntity command accepted.
                        return;
                    }
                }
            }

            // Any event that is cancel by the base class is not to be processed and might not be sent to the host.
            base.OnInputManagerPreProcessInput(sender, e);
        }

        protected override void OnScratchPadChanged()
        {
            // The base call comes first so that ScratchPad holds the new value before it is copied
            // into the shared context.
            base.OnScratchPadChanged();
            m_context.ScratchPad = ScratchPad;
        }

        /// <summary>
        /// Empty override, so no base implementation is called from here.
        /// </summary>
        protected override void OnWorkspaceInitialized()
        {
        }

        #region Public Interface

        /// <summary>
        /// Adds a command handler.
        /// </summary>
        public void AddCommandHandler(ICommandManagerHandler handler)
        {
            // A handler added twice is kept once, so it is asked only once per remote command.
            if (!m_commandManagerHandlers.Contains(handler))
            {
                m_commandManagerHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Dispatches the command with the specified argument if the command is found; or unsupported otherwise.
        /// If the commandId is not a registered commandId, the dispatch silently fails.
        /// </summary>
        /// <param name="commandId">The command id.</param>
        /// <param name="param">The param.</param>
        public void DispatchCommand(Guid commandId, object param)
        {
            // In a local context every command id is passed to ExecuteCommand. In a remote context
            // an unknown id does nothing here, and a local-only command is executed locally.
            if (!m_context.IsLocal)
            {
                // In a remote context only registered, non-null commands go anywhere; local-only
                // commands drop to the local execution below.
                IWorkspaceCommand command;

                if (!Commands.TryGetValue(commandId, out command) || (command == null))
                {
                    // Else, no command to execute...
                    return;
                }

                if (!command.IsLocalOnly)
                {
                    // The test reads ScratchPad, not param: with a scratch pad of 70, SelectTile
                    // runs locally, while a value of 64 or less sends it remotely.
                    if (command.Id == WorkspaceCommands.SelectTile && ScratchPad > 64)
                    {
                        // Tile selection won't be processed if used by series. Passing it as parameter is the safest...
                        ExecuteCommand(commandId, param);
                        return;
                    }

                    // No input event is attached here, unlike commands coming from input
                    // processing.
                    var workspaceParam = new ExecuteCommandEventArgs(param, null);

                    SendRemoteCommand(command, workspaceParam);
                    return;
                }
            }

            // Execute locally.
            ExecuteCommand(commandId, param);
        }

        /// <summary>
        /// Registers a new command.
        /// </summary>
        /// <param name="command"></param>
        public override void RegisterCommand(IWorkspaceCommand command)
        {
            // Remembers the DisplayEntity command for the scratch pad shortcut in
            // OnInputManagerPreProcessInput.
            if (command.Id == WorkspaceCommands.DisplayEntity)
            {
                m_displayEntityCommand = command as IScratchPadCommand;
            }

            // Each command id gets at most one contextual action, and none is created while the
            // contextual actions service is unavailable.
            if (ContextualActionsService != null && !m_contextualActions.ContainsKey(command.Id))
            {
                object[] attributes = command.GetType()
                    .GetCustomAttributes(typeof(WorkspaceCommandContextualActionAttribute), true);
                // Inherited attributes are included; a command type with zero or several of these
                // attributes gets no contextual action.
                if (attributes.Length == 1)
                {
                    if (attributes[0] is WorkspaceCommandContextualActionAttribute att)
                    {
                        var action = new WorkspaceCommandContextualAction(command.Id, att.SupportedContexts, command.Priority, att.Group);
                        // The action is initialized with the workspace before it is registered
                        // with the service and recorded for later unregistration.
                        action.Initialize((IWorkspace)Workspace);
                        ContextualActionsService.Register(action);
                        m_contextualActions.Add(command.Id, action);
                    }
                }
            }

            // Base registration happens after the contextual action, and also for commands that
            // have none.
            base.RegisterCommand(command);
        }

        /// <summary>
        /// Removes a command handler.
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveCommandHandler(ICommandManagerHandler handler)
        {
            // Removing an unknown handler does nothing.
            if (m_commandManagerHandlers.Contains(handler))
            {
                m_commandManagerHandlers.Remove(handler);
            }
        }

        /// <summary>
        /// Unregisters a command.
        /// </summary>
        /// <param name="command"></param>
        public override void UnregisterCommand(IWorkspaceCommand command)
        {
            // The entry is dropped only while the service is available; otherwise it stays in the
            // dictionary and the base unregistration still runs.
            if (ContextualActionsService != null && m_contextualActions.ContainsKey(command.Id))
            {
                ContextualActionsService.Unregister(m_contextualActions[command.Id]);
                m_contextualActions.Remove(command.Id);
            }

            base.UnregisterCommand(command);
        }

        #endregion

        #region Protected interface.

        /// <summary>
        /// Returns the object that runs a command locally, chosen from its scope: the workspace, a
        /// monitor, a page, popup content, tile content or an overriding plugin, or null when
        /// nothing matches.
        /// </summary>
        protected override ICommandThunk ExtractCommandThunk(IWorkspaceCommand command, ICommandContext context)
        {
            CommandScope scope = command.Scope;

            /*
             * First, find out which command implementation is registered in the command manager.
             */
            if (context != null)
            {
                // A scope carried by the context takes precedence over the command's own scope.
                if (context.Scope != null)
                {
                    /*
                     * If available, the context is ued to specialize the command dispatching.
                     */
                    scope = context.Scope.Value;
                }
            }

            /*
             * Then, identify the target execution contex.
             */
            if (scope != CommandScope.Application)
            {
                // Application scope skips all of this and ends with null; Desktop scope goes
                // straight to the workspace.
                if (scope == CommandScope.Desktop)
                {
                    // The command is instance sensitive, it must be dispatched to the application.
                    return Workspace;
                }

                // The context's target monitor is used first, then the workspace's active monitor.
                var monitor = context?.TargetMonitor as IMonitor;
                if (monitor == null)
                {
                    monitor = Workspace.ActiveMonitor as IMonitor;
                }

                ITileContentGroup content = null;
                var state = context?.Parameter as ITileState;
                // For Tile or Popup scope with a tile state parameter, that state's content is
                // used directly and the monitor and page lookup is skipped.
                if ((scope == CommandScope.Tile || scope == CommandScope.Popup) && state != null)
                {
                    content = state.Content;
                }
                else if (monitor != null)
                {
                    if (scope == CommandScope.Monitor)
                    {
                        // The command operates at the monitor scope only, send param to the monitor.
                        return monitor;
                    }

                    // Popup scope prefers the monitor's open popup; without one it goes on to the
                    // active tile's content.
                    if (scope == CommandScope.Popup && monitor.CurrentPopupContent != null)
                    {
                        // Send to popup.
                        return monitor.CurrentPopupContent;
                    }

                    // The context's target page wins over the monitor's active page.
                    IPage page = context?.TargetPage;
                    if (page == null)
                    {
                        page = monitor.ActivePage;
                    }
                    if (page != null)
                    {
                        // A layout host is replaced by its displayed layout, so Page scope returns
                        // the layout instance on screen.
                        if (page is ITileLayoutHost tileLayoutHost)
                        {
                            // Send command to the monitor's page (the displayed layout instance) that will operates at the page scope.
                            page = tileLayoutHost.DisplayedLayout;
                        }

                        if (scope == CommandScope.Page)
                        {
                            return page;
                        }

                        // The command will be sent to one of the page's tiles.
                        if (page is ITileLayout layout)
                        {
                            // An unpacked layout, when present, is the one asked for its active
                            // content.
                            if (layout.UnpackedLayout != null)
                            {
                                layout = layout.UnpackedLayout;
                            }

                            content = layout.RetrieveActiveContent();
                        }
                    }
                }

                // Content comes either from the tile state or from the page's active tile.
                if (content != null)
                {
                    // Special case for plugins. We check to see if it wants to override the default behavior and deal with its own commands.
                    if (content.Current is ITilePluginContent plugin && plugin.OverrideCommands)
                    {
                        // A plugin that overrides commands receives them ahead of the tile and
                        // popup handling below.
                        return plugin;
                    }

                    // For Tile scope the content group itself is returned.
                    if (scope == CommandScope.Tile)
                    {
                        return content;
                    }

                    if (scope == CommandScope.Popup)
                    {
                        // Popup scope falls back to the tile's current content when it has no
                        // override.
                        return content.CurrentOverride ?? content.Current;
                    }
                }
            }

            // Reached for Application scope, or when no target was found for the scope.
            return null;
        }

        /// <summary>
        /// Returns the command only when ProcessCommand reports it as processed; otherwise null.
        /// </summary>
        protected override ICommandInfo ProcessInput(InputEventArgs args, bool isRepeatedKey)
        {
            bool processed = false;
            var command = FindCommand(args);

            if (command != null)
            {
                processed = ProcessCommand(command, args, isRepeatedKey);
            }

            return processed ? command : null;
        }

        protected override void ProcessInputFromInputManager(InputEventArgs args)
        {
            IWorkspaceCommand command = FindCommand(args);

            if (command == null)
            {
                return;
            }

            // The parameter is the scratch pad value by default, the CCTV keyboard argument for
            // scratch pad commands, or the joystick speed for joystick input.
            var parameter = ScratchPad;
            if (command is IScratchPadCommand && args is CctvKeyboardEventArgs keyArgs)
            {
                parameter = keyArgs.Argument;
            }
            else if (args is JoystickEventArgs joystickArgs)
            {
                parameter = joystickArgs.Speed;
            }

            // The context is updated before the command is either sent remotely or passed to the
            // base processing.
            UpdateContext(command, parameter);

            if (!m_context.IsLocal)
            {
                if (!command.IsLocalOnly)
                {
                    var commandArgs = new ExecuteCommandEventArgs(parameter, args);
                    SendRemoteCommand(command, commandArgs);
                }
                else
                {
                    base.ProcessInputFromInputManager(args);
                }
            }
            else
            {
                base.ProcessInputFromInputManager(args);
            }
        }

        /// <summary>
        /// Runs the command locally, or sends it remotely using the scratch pad value as its
        /// parameter, and reports whether the input was consumed.
        /// </summary>
        private bool ProcessCommand([NotNull] IWorkspaceCommand command, InputEventArgs args, bool isRepeatedKey)
        {
            bool processed = false;
            UpdateContext(command, ScratchPad);

            if (!m_context.IsLocal)
            {
                // Local-only commands still run through the base processing even in a remote
                // context.
                if (command.IsLocalOnly)
                {
                    m_logger.TraceDebug($"Cannot process \"{command.Name} {ScratchPad}\" remotely. Process it locally.");
                    processed = (base.ProcessInput(args, isRepeatedKey) != null);
                }
                else
                {
                    // Auto-repeated keys are not sent again, but are still marked handled below.
                    if (!isRepeatedKey)
                    {
                        var epsilonWorkspace = Workspace as IWorkspace;
                        // Sending needs the RemoteSecurityDeskTask privilege; without it the
                        // context switches to local for later input.
                        if (epsilonWorkspace != null && epsilonWorkspace.Privileges.HasPrivilege(Privilege.RemoteSecurityDeskTask))
                        {
                            var workspaceParam = new ExecuteCommandEventArgs(ScratchPad, args);
                            SendRemoteCommand(command, workspaceParam);
                        }
                        else
                        {
                            // This switch lasts for the session: nothing here sets IsLocal back
                            // to false.
                            m_context.IsLocal = true;
                        }
                    }

                    // The key counts as processed even when the context has just switched to
                    // local, so this key is not also run locally.
                    args.Handled = true;
                    processed = true;
                }
                // In a remote context the scratch pad is cleared after every command, local-only
                // ones included.
                ClearScratchPad();
            }
            else
            {
                processed = (base.ProcessInput(args, isRepeatedKey) != null);
            }

            return processed;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Proxy is available only after this call; SendRemoteCommand and UpdateContext read
            // it.
            Proxy = ((IWorkspace)Workspace).Proxy;
        }

        #endregion

        #region Private Implementation

        private void SendRemoteCommand(IWorkspaceCommand command, ExecuteCommandEventArgs args)
        {
            // Looks up the context's monitor id as a monitor entity; if it is not found, the
            // registered handlers are tried instead.
            var monitor = Proxy.EntityManager.GetEntity<IBOMonitor>(m_context.Monitor, EntityType.Monitor, true);
            if (monitor != null)
            {
                var actionService = Workspace.Services.Get<Lantedor.Sentinel.Common.Interfaces.Services.IActionService>();
                if (actionService != null)
                {
                    // The current user needs remote access to the monitor's master application;
                    // without it the command is only logged.
                    if (!Lantedor.Platform.Common.Core.Actions.ActionsHelper.HasRemoteAccess(Proxy, Proxy.CurrentUserGuid, monitor.Owners.MasterApplication))
                    {
                        m_logger.TraceDebug($"SendRemoteCommand >> \"{command.Name} {args.Parameter}\" canceled on monitor {monitor.LogicalID} due to invalid access rights.");
                    }
                    else
                    {
                        // IsTransitionDown is read from the input event carried by the arguments.
                        var action = new ExecuteWorkspaceCommandAction
                        {
                            Recipient = monitor.EntityGuid,
                            WorkspaceCommandId = command.Id,
                            Parameter = args.Parameter,
                            IsTransitionDown = args.InputEvent.IsTransitionDown()
                        };

                        actionService.LaunchAction(action);

                        m_logger.TraceDebug($"SendRemoteCommand >> \"{command.Name} {args.Parameter}\" fired on monitor {monitor.LogicalID}.");
                    }
                }
            }
            else
            {
                // The monitor is not a device; it could be a SharedObject...
                bool handled = false;
                // Every handler that accepts the monitor is called, not just the first; the
                // command counts as handled if any one accepts.
                foreach (var commandManagerHandler in m_commandManagerHandlers)
                {
                    if (commandManagerHandler.CanExecuteRemoteCommand(m_context.Monitor))
                    {
                        string processedMessage;
                        commandManagerHandler.ExecuteRemoteCommand(m_context.Monitor, command, args, out processedMessage);
                        if (!string.IsNullOrEmpty(processedMessage)) m_logger.TraceDebug(processedMessage);
                        handled = true;
                    }
                }

                if (!handled)
                {
                    m_logger.TraceDebug($"SendRemoteCommand >> Cannot process \"{command.Name} {args.Parameter}\"; Monitor {m_context.Monitor} does not exist.");
                }
            }
        }

        /// <summary>
        /// Records the target of SelectTile, DisplayEntity and DisplaySequence in the shared
        /// context. For SelectTile, a parameter above 64 is a monitor id and a lower one is a tile:
        /// 101 sets Monitor to 101 and Tile to 0, while 3 sets Tile to 3.
        /// </summary>
        private void UpdateContext(IWorkspaceCommand command, int parameter)
        {
            if (command.Id == WorkspaceCommands.SelectTile)
            {
                if (parameter > 64)
                {
                    // Before the target monitor changes, the selected tile on the active displayed
                    // layout is deselected.
                    if (Workspace.ActiveMonitor.ActivePage is ITileLayoutHost tileLayoutHost &&
                            tileLayoutHost.DisplayedLayout?.SelectedState != null)
                    {
                        tileLayoutHost.DisplayedLayout.SelectedState.IsSelected = false;
                    }

                    // Switching monitor resets the tile and entity fields, then lets each handler
                    // update the context.
                    m_context.Monitor = parameter;
                    m_context.Tile = 0;
                    m_context.Entity = 0;
                    m_context.EntityType = 0;

                    foreach (var commandManagerHandler in m_commandManagerHandlers)
                    {
                        commandManagerHandler.UpdateCommandContext(m_context);
                    }
                }
                else
                {
                    // A tile selection keeps the monitor but clears the entity fields.
                    m_context.Tile = parameter;
                    m_context.Entity = 0;
                    m_context.EntityType = 0;
                }
            }
            else if (command.Id == WorkspaceCommands.DisplayEntity)
            {
                m_context.Entity = parameter;
                // The entity type is 0 when no entity with that id is found.
                var iboEntity = Proxy.EntityManager.GetEntity<IBOEntity>(parameter, true);
                m_context.EntityType = iboEntity?.Type ?? 0;
            }
            else if (command.Id == WorkspaceCommands.DisplaySequence)
            {
                m_context.Entity = parameter;
                // The entity type becomes Sequence only when a sequence with that id exists;
                // otherwise it is 0.
                var sequence = Proxy.EntityManager.GetEntity<IBOSequence>(parameter, EntityType.Sequence, true);
                m_context.EntityType = sequence != null ? EntityType.Sequence : 0;
            }
        }

        #endregion

        private IContextualActionsService ContextualActionsService
        {
            get
            {
                // The lookup is tried again on each access while the service is still null.
                if (m_contextualActionsService == null && Workspace != null)
                {
                    m_contextualActionsService = Workspace.Services.Get<IContextualActionsService>();
                }
                return m_contextualActionsService;
            }
        }

        public CommandManager(IWorkspace workspace) : base(workspace)
        {
            // Each manager owns its own context, created from the same workspace.
            m_context = new CommandManagerContext(workspace);
        }
    }
}
