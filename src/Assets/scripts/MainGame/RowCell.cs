/*
 * Table-view row that shows up to three rooms: assigning RowRoomModels hands each model to one of
 * the RoomCell children named "0", "1" and "2" and hides the slots that a shorter list does not
 * use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.TableView;

/// <summary>
/// The cell class for row section
/// </summary>
public class RowCell : TableViewCell
{
    /// <summary>
    /// Fixed identifier the table view uses to recognise this row type.
    /// </summary>
    public override string ReuseIdentifier
    {
        get
        {
            return "RowCellReuseIdentifier";
        }
    }

    private List<RoomModel> _rowRoomModels;
    public List<RoomModel> RowRoomModels
    {
        get { return _rowRoomModels; }
        // Example: with 2 models, child "2" is hidden and the models go to "0" and "1", which are
        // activated. An empty list skips the loop, so the children keep their previous state; with
        // more than three, i%3 wraps and a fourth model overwrites slot "0".
        set {
            _rowRoomModels = value;
            int i = 0;
            foreach (var roomModel in RowRoomModels)
            {
                switch (RowRoomModels.Count)
                {
                    case 1:
                        transform.Find("1").gameObject.SetActive(false);
                        transform.Find("2").gameObject.SetActive(false); break;
                    case 2:
                        transform.Find("2").gameObject.SetActive(false); break;
                }
                switch (i%3)
                {
                    case 0:
                        Transform child0 = transform.Find("0");
                        child0.GetComponent<RoomCell>().RoomModel = roomModel;
                        child0.gameObject.SetActive(true);
                        break;
                    case 1:
                        Transform child1 = transform.Find("1");
                        child1.GetComponent<RoomCell>().RoomModel = roomModel;
                        child1.gameObject.SetActive(true);
                        break;
                    case 2:
                        Transform child2 = transform.Find("2");
                        child2.GetComponent<RoomCell>().RoomModel = roomModel;
                        child2.gameObject.SetActive(true);

                        break;

                }
                i++;
            }
        }
    }

    public override void SetHighlighted()
    {
    }

    public override void SetSelected()
    {
    }

    public override void Display()
    {
    }
}
