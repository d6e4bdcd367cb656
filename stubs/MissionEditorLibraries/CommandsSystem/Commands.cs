// Stand-in for the maker's CommandsSystem library (not to be had): undoable commands and the
// history that does, undoes and redoes them.
using System;
using System.Collections.Generic;

namespace CommandsSystem
{
	/// <summary>How a command is being run by the <see cref="CommandsManager"/>.</summary>
	public enum ExecutionMode { Do, Undo, Redo }

	/// <summary>An undoable edit.</summary>
	public abstract class Command
	{
		/// <param name="firstDo">True on the first execution, false when it is redone.</param>
		public abstract void Do(bool firstDo);
		public abstract void Undo();
		/// <summary>The text shown for the command in the history.</summary>
		public abstract string Name { get; }
	}

	/// <summary>Runs its commands in order, and undoes them in reverse order.</summary>
	public class CompoundCommand : Command
	{
		public List<Command> Commands { get; } = new List<Command>();

		public override void Do(bool firstDo)
		{
			foreach (Command command in Commands)
				command.Do(firstDo);
		}

		public override void Undo()
		{
			for (int i = Commands.Count - 1; i >= 0; --i)
				Commands[i].Undo();
		}

		public override string Name
		{
			get { return Commands.Count == 1 ? Commands[0].Name : Commands.Count + " commands"; }
		}
	}

	public delegate void CommandExecutionEventHandler(CommandsManager manager, Command command, ExecutionMode executionMode);

	/// <summary>
	/// The command history. Every state of the history has its own id: doing a command moves to
	/// a new id, undo goes back to the id before it and redo forward to the id after it.
	/// </summary>
	public class CommandsManager
	{
		readonly List<Command> m_commands = new List<Command>();
		readonly List<long> m_stateIds = new List<long>();
		int m_position;
		long m_baseStateId;
		long m_lastStateId;

		/// <summary>Raised before a command is done, undone or redone.</summary>
		public event CommandExecutionEventHandler CommandExecuting;
		/// <summary>Raised after a command was done, undone or redone.</summary>
		public event CommandExecutionEventHandler CommandExecuted;

		public long StateId
		{
			get { return m_position == 0 ? m_baseStateId : m_stateIds[m_position - 1]; }
		}

		public bool CanUndo { get { return m_position > 0; } }
		public bool CanRedo { get { return m_position < m_commands.Count; } }

		/// <summary>
		/// Does the command and puts it in the history, dropping the commands that could be redone.
		/// A command that throws is not recorded.
		/// </summary>
		public void Do(Command command)
		{
			if (CommandExecuting != null)
				CommandExecuting(this, command, ExecutionMode.Do);
			command.Do(true);
			m_commands.RemoveRange(m_position, m_commands.Count - m_position);
			m_stateIds.RemoveRange(m_position, m_stateIds.Count - m_position);
			m_commands.Add(command);
			m_stateIds.Add(++m_lastStateId);
			m_position++;
			if (CommandExecuted != null)
				CommandExecuted(this, command, ExecutionMode.Do);
		}

		public void Undo()
		{
			if (!CanUndo)
				throw new InvalidOperationException("Nothing to undo.");
			Command command = m_commands[m_position - 1];
			if (CommandExecuting != null)
				CommandExecuting(this, command, ExecutionMode.Undo);
			command.Undo();
			m_position--;
			if (CommandExecuted != null)
				CommandExecuted(this, command, ExecutionMode.Undo);
		}

		public void Redo()
		{
			if (!CanRedo)
				throw new InvalidOperationException("Nothing to redo.");
			Command command = m_commands[m_position];
			if (CommandExecuting != null)
				CommandExecuting(this, command, ExecutionMode.Redo);
			command.Do(false);
			m_position++;
			if (CommandExecuted != null)
				CommandExecuted(this, command, ExecutionMode.Redo);
		}

		/// <summary>Forgets every command; the current state keeps its id.</summary>
		public void ClearHistory()
		{
			m_baseStateId = StateId;
			m_commands.Clear();
			m_stateIds.Clear();
			m_position = 0;
		}
	}
}
