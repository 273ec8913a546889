/*
 * Notices are keyed by row index. TableView holds the implementation in its Delegate property.
 */
namespace Assets.Scripts.TableView
{
    /// <summary>
    /// 列表代理：格子被按下（高亮）和被点击（选中）时通知
    /// </summary>
    public interface ITableViewDelegate
    {
        void TableViewDidHighlightCellForRow(TableView tableView, int row);

        void TableViewDidSelectCellForRow(TableView tableView, int row);
    }
}
