// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): component state, events and real hit testing; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> calls = new List<Delegate>();
        public void RemoveAllListeners() => calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
                call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => calls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in calls.ToArray())
                call(arg0, arg1);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseRaycaster : UIBehaviour { }

    public class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position, delta, pressPosition, scrollDelta;
        public int pointerId, clickCount;
        public float clickTime;
        public InputButton button;
        public GameObject pointerEnter, pointerPress, rawPointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
        public bool dragging, eligibleForClick, useDragThreshold = true;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance, index;
        public int depth, sortingLayer, sortingOrder;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
        public void Clear() => this = default(RaycastResult);
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        GameObject selected;
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject => selected;

        protected virtual void OnEnable() => current = this;
        protected virtual void OnDisable()
        {
            if (current == this)
                current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
        /// <summary>
        /// Selection is only stored. No select or deselect event goes to the old or new object,
        /// unlike Unity's EventSystem.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => this.selected = selected;
        /// <summary>
        /// Always false, whereas Unity reports whether the pointer is over an object hit by a UI
        /// raycast.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<GameObject>();
            // Each root that holds a Canvas is searched whether or not it has a GraphicRaycaster,
            // where Unity needs a raycaster. Results come out last in tree order first, with
            // canvas sortingOrder and renderMode ignored, where Unity sorts hits by them.
            foreach (var root in EngineLoop.roots.ToArray().Where(r => r.GetComponent<Canvas>() != null)) // graphics are drawn and hit on a canvas only
                Collect(root, eventData.position, hits);
            for (int i = hits.Count - 1; i >= 0; i--)
                raycastResults.Add(new RaycastResult { gameObject = hits[i], depth = i, index = raycastResults.Count, screenPosition = eventData.position, worldPosition = eventData.position });
        }

        static void Collect(GameObject go, Vector2 point, List<GameObject> hits)
        {
            if (!go.activeSelf)
                return;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && !group.blocksRaycasts)
                return;
            var rt = (RectTransform)go.transform;
            bool inside = RectTransformUtility.RectangleContainsScreenPoint(rt, point);
            var g = go.GetComponent<UI.Graphic>();
            if (g != null && g.enabled && g.raycastTarget && inside)
                hits.Add(go);
            if (!inside && go.GetComponents<Behaviour>().Any(b => b.enabled && (b is UI.Mask || b is UI.RectMask2D)))
                return;
            foreach (Transform t in go.transform)
                Collect(t.gameObject, point, hits);
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler => (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler => (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, e) => h.OnEndDrag((PointerEventData)e);
        public static EventFunction<IDropHandler> dropHandler => (h, e) => h.OnDrop((PointerEventData)e);

        static T[] Handlers<T>(GameObject target) where T : IEventSystemHandler
            => target == null || !target.activeInHierarchy ? new T[0] : target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Length > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var target = GetEventHandler<T>(root);
            Execute(target, eventData, callbackFunction);
            return target;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0)
                    return t.gameObject;
            return null;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Material mat;
        public Color color = Color.white;
        public bool raycastTarget = true;
        /// <summary>
        /// Each Graphic builds its own Material on first read, whereas Unity hands back the shared
        /// default UI material when none is set.
        /// </summary>
        public virtual Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        Sprite overrideSpriteValue;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite;
        public Type type;
        public FillMethod fillMethod;
        public int fillOrigin;
        public bool preserveAspect, fillClockwise = true;
        public Sprite overrideSprite { get { return overrideSpriteValue != null ? overrideSpriteValue : sprite; } set { overrideSpriteValue = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public void SetNativeSize()
        {
            // Uses the sprite's pixel rect as is. Unity divides it by the sprite's pixelsPerUnit
            // over the canvas reference pixels per unit, so sizes differ when those are not equal.
            if (overrideSprite != null)
                rectTransform.sizeDelta = overrideSprite.rect.size;
        }
    }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic = true;
    }

    public class RectMask2D : UIBehaviour { }

    public class GraphicRaycaster : BaseRaycaster { }

    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public SpriteState spriteState;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        public virtual void Select()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public bool IsInteractable()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable)
                    return false;
                if (g != null && g.enabled && g.ignoreParentGroups)
                    break;
            }
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here, while Unity's Button reacts only to the left button.
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, every pointer button toggles, where Unity's Toggle takes only the
            // left button.
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] float m_Value;
        public float size = 0.2f;
        public int numberOfSteps;
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float value
        {
            get { return m_Value; }
            set
            {
                // numberOfSteps is not applied, so the value is not snapped to steps as it is in
                // Unity's Scrollbar.
                value = Mathf.Clamp01(value);
                if (m_Value == value)
                    return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Only the normalized positions act here. Content never moves by dragging, velocity, inertia
    /// or elasticity, and the linked scrollbars are never updated, unlike Unity's ScrollRect.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1f;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public void StopMovement() => velocity = Vector2.zero;
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetPosition(value.x, 0);
                SetPosition(value.y, 1);
            }
        }
        public float horizontalNormalizedPosition { get { return GetPosition(0); } set { SetPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetPosition(1); } set { SetPosition(value, 1); } }

        static void Bounds(RectTransform rt, out Vector2 min, out Vector2 max)
        {
            var c = new Vector3[4];
            rt.GetWorldCorners(c);
            min = c[0];
            max = c[2];
        }

        float Hidden(int axis, out float viewMin, out float contentMin)
        {
            Bounds(viewport != null ? viewport : (RectTransform)transform, out var vMin, out var vMax);
            Bounds(content, out var cMin, out var cMax);
            viewMin = vMin[axis];
            contentMin = cMin[axis];
            return (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
        }

        float GetPosition(int axis)
        {
            if (content == null)
                return 0f;
            float hidden = Hidden(axis, out var viewMin, out var contentMin);
            if (hidden <= 0)
                return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        void SetPosition(float value, int axis)
        {
            if (content == null)
                return;
            float hidden = Hidden(axis, out var viewMin, out var contentMin);
            float delta = viewMin - value * hidden - contentMin;
            if (Math.Abs(delta) < 0.001f)
                return;
            var p = content.position;
            p[axis] += delta;
            content.position = p;
            // onValueChanged fires at once on each set that moves the content, where Unity's
            // ScrollRect raises it from its LateUpdate.
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true, childControlWidth = true, childControlHeight = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Layout is never computed. Layout group, ContentSizeFitter and LayoutElement settings are
        /// only stored, and no child is placed or resized as Unity's layout system would.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    /// <summary>
    /// Scale settings are only stored; nothing here rescales a Canvas.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
        public float scaleFactor = 1f;
    }
}
