// Stand-in for UnityEngine.UI (Unity UI) controls: Selectable, Button, Toggle, ToggleGroup, InputField, ScrollRect.
// The host clicks/drags by calling onClick.Invoke() or the pointer handlers; nothing is raycast or drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>
        /// Only this control's own flag is read, whereas Unity also turns a selectable off when a
        /// parent CanvasGroup is not interactable.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A left click on an active, interactable button raises onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleGroup group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        /// <summary>Setting it tells the group (which may keep it on or turn the others off) and raises onValueChanged on a change.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (group != null && IsActive() && (m_IsOn || (!group.allowSwitchOff && !group.AnyTogglesOn())))
                {
                    bool changed = m_IsOn;
                    m_IsOn = true;
                    group.NotifyToggleOn(this);
                    // When the group forces a switched-off toggle back on, this stub raises no
                    // onValueChanged, whereas Unity still raises it with true.
                    if (!changed) return;
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    /// <summary>Its toggles are the active toggles under the same root whose group is this one.</summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        /// <summary>
        /// Finds toggles by walking this group's root hierarchy depth-first, so a toggle under
        /// another root that names this group is missed, whereas Unity's toggles register with
        /// their group when enabled.
        /// </summary>
        private List<Toggle> Toggles()
        {
            var found = new List<Toggle>();
            var stack = new Stack<Transform>();
            stack.Push(transform.root);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var toggle = t.GetComponent<Toggle>();
                if (toggle != null && toggle.group == this && toggle.IsActive()) found.Add(toggle);
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
            return found;
        }

        public IEnumerable<Toggle> ActiveToggles() { return Toggles().FindAll(t => t.isOn); }

        public bool AnyTogglesOn() { return Toggles().Exists(t => t.isOn); }

        public void NotifyToggleOn(Toggle toggle)
        {
            // Nothing checks that the toggle belongs to this group, whereas Unity throws an
            // ArgumentException for a toggle it does not hold.
            foreach (var t in Toggles()) if (t != toggle) t.isOn = false;
        }

        public void SetAllTogglesOff()
        {
            bool keep = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in Toggles()) t.isOn = false;
            allowSwitchOff = keep;
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        [SerializeField] private Vector2 m_Normalized = new Vector2(0, 1);
        private bool _dragging;

        /// <summary>0..1 per axis (0 = left/bottom); setting it raises onValueChanged when it changes.</summary>
        public Vector2 normalizedPosition
        {
            // A stored value only, and the content is never moved, whereas Unity derives this from
            // the content's position and moves the content when it is set.
            get { return m_Normalized; }
            set
            {
                if (m_Normalized.x == value.x && m_Normalized.y == value.y) return;
                m_Normalized = value;
                onValueChanged.Invoke(value);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_Normalized.x; }
            set { normalizedPosition = new Vector2(value, m_Normalized.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Normalized.y; }
            set { normalizedPosition = new Vector2(m_Normalized.x, value); }
        }

        public void StopMovement() { velocity = Vector2.zero; }

        public virtual void OnBeginDrag(PointerEventData eventData) { _dragging = true; StopMovement(); }

        /// <summary>Moves by the drag delta over the scrollable range (content minus viewport); may overshoot 0..1 while dragging.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            Rect view = (viewport != null ? viewport : (RectTransform)transform).rect;
            float rangeX = content.rect.width - view.width, rangeY = content.rect.height - view.height;
            Vector2 p = m_Normalized;
            if (horizontal && rangeX > 0) p.x -= eventData.delta.x / rangeX;
            if (vertical && rangeY > 0) p.y -= eventData.delta.y / rangeY;
            normalizedPosition = p;
        }

        public virtual void OnEndDrag(PointerEventData eventData) { _dragging = false; }

        /// <summary>After a drag, an overshoot springs back into 0..1 (at once).</summary>
        protected virtual void LateUpdate()
        {
            if (!_dragging) normalizedPosition = new Vector2(Mathf.Clamp01(m_Normalized.x), Mathf.Clamp01(m_Normalized.y));
        }
    }
}
