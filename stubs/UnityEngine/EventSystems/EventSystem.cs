// Stand-in for UnityEngine.EventSystems.EventSystem (UI), with the part of an input module the
// game needs: the selection (select/deselect handlers), RaycastAll from a screen point, the hover
// (pointer enter/exit, from Input.mousePosition each frame) and, as stand-in drive API, Click and
// Submit. No layout engine: a Graphic's screen rectangle is centred on its transform's world
// position (x, y read as screen pixels, as for a screen-space overlay canvas) and is
// RectTransform.sizeDelta wide and high, scaled by the world scale; values are used as set.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        private GameObject m_currentSelected;
        private bool m_selectionGuard;
        private GameObject m_hovered;

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current
        {
            get
            {
                s_systems.RemoveAll(s => s == null);
                return s_systems.Count > 0 ? s_systems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_currentSelected; }
        }

        /// <summary>True while a selection change is sending its events.</summary>
        public bool alreadySelecting
        {
            get { return m_selectionGuard; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Sends OnDeselect to the old selection's handlers, then OnSelect to the new one's.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_selectionGuard = true;
            if (selected != m_currentSelected)
            {
                Execute<IDeselectHandler>(m_currentSelected, h => h.OnDeselect(pointer));
                m_currentSelected = selected;
                Execute<ISelectHandler>(m_currentSelected, h => h.OnSelect(pointer));
            }
            m_selectionGuard = false;
        }

        /// <summary>Every active Graphic with raycastTarget whose screen rectangle contains the
        /// position and whose CanvasGroups block raycasts; topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<Graphic> hits = new List<Graphic>();
            foreach (Graphic g in FindObjectsOfType<Graphic>())
            {
                if (g.IsActive() && g.raycastTarget && Contains(g, eventData.position) && BlocksRaycasts(g.transform))
                {
                    hits.Add(g);
                }
            }
            hits.Sort((a, b) => CompareDrawOrder(b.transform, a.transform));
            for (int i = 0; i < hits.Count; i++)
            {
                raycastResults.Add(new RaycastResult { gameObject = hits[i].gameObject, index = i });
            }
        }

        /// <summary>Stand-in API: a mouse click on target (pointer down, up, click; the handlers are
        /// looked up from target to its parents, like Unity). A null target clears the selection.</summary>
        public void Click(GameObject target)
        {
            PointerEventData data = new PointerEventData(this);
            data.position = Input.mousePosition;
            data.clickCount = 1;
            data.pointerEnter = target;
            if (GetHandler<ISelectHandler>(target) != m_currentSelected)
            {
                SetSelectedGameObject(null, data);
            }
            GameObject press = GetHandler<IPointerDownHandler>(target);
            Execute<IPointerDownHandler>(press, h => h.OnPointerDown(data));
            GameObject clickHandler = GetHandler<IPointerClickHandler>(target);
            if (press == null)
            {
                press = clickHandler;
            }
            data.pointerPress = press;
            Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            if (press != null && press == clickHandler)
            {
                Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
            }
        }

        /// <summary>Stand-in API: a mouse click at Input.mousePosition on the topmost UI hit;
        /// returns the object hit (or null).</summary>
        public GameObject Click()
        {
            GameObject target = RaycastTop(Input.mousePosition);
            Click(target);
            return target;
        }

        /// <summary>Stand-in API: the submit button, sent to the selected object's ISubmitHandlers.</summary>
        public void Submit()
        {
            BaseEventData data = new BaseEventData(this);
            Execute<ISubmitHandler>(m_currentSelected, h => h.OnSubmit(data));
        }

        private void OnEnable()
        {
            s_systems.Add(this);
        }

        private void OnDisable()
        {
            s_systems.Remove(this);
        }

        private void Update()
        {
            // Hover, as Unity's input module does every frame: exit for the objects the pointer
            // left, enter for the ones it is now over, up to their common parent.
            GameObject over = RaycastTop(Input.mousePosition);
            if (over == m_hovered)
            {
                return;
            }
            PointerEventData data = new PointerEventData(this);
            data.position = Input.mousePosition;
            data.pointerEnter = over;
            Transform common = null;
            for (Transform t = over != null ? over.transform : null; t != null && m_hovered != null; t = t.parent)
            {
                if (m_hovered.transform.IsChildOf(t))
                {
                    common = t;
                    break;
                }
            }
            for (Transform t = m_hovered != null ? m_hovered.transform : null; t != null && t != common; t = t.parent)
            {
                Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
            }
            m_hovered = over;
            for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
            {
                Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            }
        }

        private GameObject RaycastTop(Vector2 position)
        {
            PointerEventData data = new PointerEventData(this);
            data.position = position;
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(data, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        private static bool Contains(Graphic g, Vector2 point)
        {
            RectTransform rt = g.rectTransform;
            if (rt == null)
            {
                return false;
            }
            Vector3 centre = rt.position;
            Vector3 scale = rt.lossyScale;
            float halfWidth = Mathf.Abs(rt.sizeDelta.x * scale.x) * 0.5f;
            float halfHeight = Mathf.Abs(rt.sizeDelta.y * scale.y) * 0.5f;
            return Mathf.Abs(point.x - centre.x) <= halfWidth && Mathf.Abs(point.y - centre.y) <= halfHeight;
        }

        /// <summary>False when a CanvasGroup on the way up (to one that ignores its parents) has
        /// blocksRaycasts off.</summary>
        private static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.blocksRaycasts)
                    {
                        return false;
                    }
                    stop |= group.ignoreParentGroups;
                }
                if (stop)
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>Draw order: parents before children, earlier siblings before later ones, roots by
        /// creation.</summary>
        private static int CompareDrawOrder(Transform a, Transform b)
        {
            List<int> pa = DrawPath(a);
            List<int> pb = DrawPath(b);
            for (int i = 0; i < pa.Count && i < pb.Count; i++)
            {
                if (pa[i] != pb[i])
                {
                    return pa[i].CompareTo(pb[i]);
                }
            }
            return pa.Count.CompareTo(pb.Count);
        }

        private static List<int> DrawPath(Transform t)
        {
            List<int> path = new List<int>();
            for (; t.parent != null; t = t.parent)
            {
                int index = 0;
                foreach (Transform sibling in t.parent)
                {
                    if (sibling == t)
                    {
                        break;
                    }
                    index++;
                }
                path.Insert(0, index);
            }
            path.Insert(0, t.gameObject.GetInstanceID());
            return path;
        }

        /// <summary>The first object from go up to its root that has an active handler of type T.</summary>
        private static GameObject GetHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c is T && ShouldSend(c))
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>Calls the handler on every active component of go that implements T.</summary>
        private static void Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null)
            {
                return;
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T && ShouldSend(c))
                {
                    call(c as T);
                }
            }
        }

        private static bool ShouldSend(Component c)
        {
            Behaviour behaviour = c as Behaviour;
            return c != null && (behaviour == null || behaviour.isActiveAndEnabled);
        }
    }
}
