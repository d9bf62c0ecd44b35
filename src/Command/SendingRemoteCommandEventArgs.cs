/*
 * Immutable event data for a remote command send, holding the command, its execution arguments and
 * the command context, all set only by the constructor.
 */
using Lantedor.Workspace.Commands;
using System;

namespace Lantedor.Platform.Workspace.Command
{
    public sealed class SendingRemoteCommandEventArgs : EventArgs
    {
        public IWorkspaceCommand Command { get; private set; }

        public ExecuteCommandEventArgs CommandArgs { get; private set; }

        public ICommandContext Context { get; private set; }

        public SendingRemoteCommandEventArgs(ICommandContext context, IWorkspaceCommand command, ExecuteCommandEventArgs commandArgs)
        {
            Context = context;
            Command = command;
            CommandArgs = commandArgs;
        }
    }
}
