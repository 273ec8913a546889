/// <summary>
/// 命令接口：CommandManager 执行与撤回的命令
/// </summary>
public interface ICommand
{
    void Execute();
    void Undo();
}
