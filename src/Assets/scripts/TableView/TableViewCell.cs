/*
 * Base for list cells kept by a TableView: pressing a cell highlights it and clicking selects it,
 * each first updating the cell's own look through the subclass and then reporting _tableView and
 * _row to the view's Delegate. Both fields are read without checks, so they must be set before
 * input reaches the cell.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.TableView
{
    /// <summary>
    /// 列表格子的基类：按复用标识复用，按下时高亮、点击时选中并通知列表的代理
    /// </summary>
    public abstract class TableViewCell : MonoBehaviour, IPointerDownHandler, IPointerClickHandler
    {
        internal TableView _tableView;
        internal int _row;

        /// <summary>
        /// 复用标识，与注册预制体时的标识一致
        /// </summary>
        public abstract string ReuseIdentifier { get; }

        public abstract void SetHighlighted();

        public abstract void SetSelected();

        /// <summary>
        /// 格子排好位置后显示
        /// </summary>
        public abstract void Display();

        public void OnPointerDown(PointerEventData eventData)
        {
            SetHighlighted();
            _tableView.Delegate.TableViewDidHighlightCellForRow(_tableView, _row);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SetSelected();
            _tableView.Delegate.TableViewDidSelectCellForRow(_tableView, _row);
        }
    }
}
