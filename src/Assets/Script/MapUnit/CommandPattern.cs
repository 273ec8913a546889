//命令类
using UnityEngine;

/// <summary>
/// Keeps only the last executed command, so exactly one step can be undone.
/// </summary>
public class CommandManager
{
    ICommand lastCommand;//每次进行移动的时候记录下来

    public CommandManager()
    {
    }
    public void ExecuteCommand(ICommand c)
    {
        c.Execute();

        lastCommand = c;
    }
    public bool IsUndoAvailable()
    {
        if (lastCommand == null)
        {
            return false;
        }
        else
        {
            return true;
        }

    }
    /// <summary>
    /// Undoes once and forgets the command; a second call does nothing.
    /// </summary>
    public void Undo()
    {
        if (lastCommand != null)
        {
            lastCommand.Undo();
            lastCommand = null;
        }
    }

}
