/*
 * TableView.ReloadData calls NumberOfRowsInTableView once, then SizeForRowInTableView and
 * CellForRowInTableView for each row in order from 0.
 */
namespace Assets.Scripts.TableView
{
    /// <summary>
    /// 列表数据源：提供行数、行高和每一行的格子
    /// </summary>
    public interface ITableViewDataSource
    {
        int NumberOfRowsInTableView(TableView tableView);

        float SizeForRowInTableView(TableView tableView, int row);

        TableViewCell CellForRowInTableView(TableView tableView, int row);
    }
}
