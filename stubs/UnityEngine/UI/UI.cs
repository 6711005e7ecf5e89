// Stand-in for the engine's UI components (UnityEngine.UI) and Canvas/CanvasGroup: they keep their values and draw nothing; Button and Toggle act on the pointer calls the host makes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class CanvasRenderer : Component
    {
        float a = 1f;
        public float GetAlpha() => a;
        public void SetAlpha(float alpha) => a = alpha;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public virtual void SetAllDirty() { }

        // Fades the canvas renderer's alpha on the frame loop over the duration.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var cr = canvasRenderer; float from = cr.GetAlpha(), t = 0f;
            fade?.Invoke(); fade = null;
            if (duration <= 0f) { cr.SetAlpha(alpha); return; }
            Action step = null;
            step = () =>
            {
                if (!cr) { EngineHost.OnUpdate -= step; return; }
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                cr.SetAlpha(Mathf.Lerp(from, alpha, t / duration));
                if (t >= duration) { EngineHost.OnUpdate -= step; fade = null; }
            };
            fade = () => EngineHost.OnUpdate -= step;
            EngineHost.OnUpdate += step;
        }
        [NonSerialized] Action fade;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        /// <summary>
        /// This stub checks only this flag; Unity's Selectable also honors the interactable setting
        /// of parent CanvasGroups.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;
        /// <summary>
        /// Any pointer click fires in this stub; Unity's Button reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) m_OnClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
        /// <summary>
        /// Unity's Toggle likewise ignores clicks that are not from the left button; this stub does
        /// not.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && interactable) isOn = !isOn; }
    }

    public class Outline : UIBehaviour { }
}
