/*
 * Lays out the cells supplied by an ITableViewDataSource under the child TableViewContent,
 * stacking them from the top. ReloadData first deactivates each shown cell and stores it in
 * _reusableCells by its ReuseIdentifier, then asks the data source for every row. A data source
 * can get its cells through ReusableCellForRow, which returns a stored cell or instantiates the
 * prefab registered for that identifier. Each placed cell gets its table and row, is activated and
 * positioned, and the content height becomes the sum of the row heights.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.TableView
{
    /// <summary>
    /// 列表视图：向数据源要行数、行高和每行的格子，自上而下排在子节点 TableViewContent 下；
    /// 重新加载时旧格子进入复用池。同一物体上挂 ScrollRect 和 ScrollViewController
    /// </summary>
    public class TableView : MonoBehaviour
    {
        private ITableViewDataSource _dataSource;
        private ITableViewDelegate _delegate;
        /// <summary>
        /// One prefab per reuse identifier; registering the same identifier again replaces the
        /// prefab.
        /// </summary>
        private Dictionary<string, GameObject> _cellPrefabs = new Dictionary<string, GameObject>();
        /// <summary>
        /// Stored cells per identifier, kept inactive until ReloadData places them again.
        /// </summary>
        private Dictionary<string, List<TableViewCell>> _reusableCells = new Dictionary<string, List<TableViewCell>>();
        /// <summary>
        /// The cells placed by the last ReloadData, in row order.
        /// </summary>
        private List<TableViewCell> _visibleCells = new List<TableViewCell>();

        public ITableViewDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        public ITableViewDelegate Delegate
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        /// <summary>
        /// 列表的滑动控制（同一物体上）
        /// </summary>
        public ScrollViewController tableViewScroll
        {
            get { return GetComponent<ScrollViewController>(); }
        }

        private RectTransform Content
        {
            // Looked up on every access; a TableView without a TableViewContent child throws here.
            get { return transform.Find("TableViewContent").GetComponent<RectTransform>(); }
        }

        public void RegisterPrefabForCellReuseIdentifier(GameObject prefab, string reuseIdentifier)
        {
            _cellPrefabs[reuseIdentifier] = prefab;
        }

        /// <summary>
        /// 取一个可复用的格子，没有则用注册的预制体新建
        /// </summary>
        public TableViewCell ReusableCellForRow(string reuseIdentifier, int row)
        {
            List<TableViewCell> cells;
            // Returns the oldest stored cell. It stays parented under Content from when it was
            // created, and inactive until ReloadData activates it.
            if (_reusableCells.TryGetValue(reuseIdentifier, out cells) && cells.Count > 0)
            {
                TableViewCell reusedCell = cells[0];
                cells.RemoveAt(0);
                return reusedCell;
            }
            // An identifier that was never registered throws KeyNotFoundException from the
            // dictionary lookup.
            GameObject cellObject = Instantiate(_cellPrefabs[reuseIdentifier]);
            cellObject.transform.SetParent(Content, false);
            return cellObject.GetComponent<TableViewCell>();
        }

        /// <summary>
        /// 重新加载所有行
        /// </summary>
        public void ReloadData()
        {
            // Every shown cell is stored before any row is built, so CellForRowInTableView can
            // hand the same cells out again.
            foreach (TableViewCell cell in _visibleCells)
            {
                if (!_reusableCells.ContainsKey(cell.ReuseIdentifier))
                {
                    _reusableCells[cell.ReuseIdentifier] = new List<TableViewCell>();
                }
                _reusableCells[cell.ReuseIdentifier].Add(cell);
                cell.gameObject.SetActive(false);
            }
            _visibleCells.Clear();

            RectTransform content = Content;
            int rows = _dataSource.NumberOfRowsInTableView(this);
            float top = 0;
            // For example, heights 80, 100 and 80 put the rows at y 0, -80 and -180 and make the
            // content 260 tall.
            for (int row = 0; row < rows; row++)
            {
                float height = _dataSource.SizeForRowInTableView(this, row);
                TableViewCell cell = _dataSource.CellForRowInTableView(this, row);
                cell._tableView = this;
                cell._row = row;
                // The sibling index follows the row number, so the hierarchy order matches the
                // layout.
                cell.transform.SetSiblingIndex(row);
                cell.gameObject.SetActive(true);
                RectTransform cellRect = cell.GetComponent<RectTransform>();
                // Only the y position and the height change; x and width keep the prefab's values.
                // Negative y stacks the rows downward.
                cellRect.anchoredPosition = new Vector2(cellRect.anchoredPosition.x, -top);
                cellRect.sizeDelta = new Vector2(cellRect.sizeDelta.x, height);
                cell.Display();
                _visibleCells.Add(cell);
                top += height;
            }
            // With zero rows the content height becomes 0.
            content.sizeDelta = new Vector2(content.sizeDelta.x, top);
        }
    }
}
