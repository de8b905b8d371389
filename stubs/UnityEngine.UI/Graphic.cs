// Stand-in for UnityEngine.UI.Graphic / MaskableGraphic: colour and the "dirty vertices" callbacks raised when what it shows changes.
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;

        // Run-time callbacks are kept outside the component, so Instantiate does not carry them to a copy (as in Unity).
        sealed class Callbacks { public UnityAction dirtyVertices; }
        static readonly ConditionalWeakTable<Graphic, Callbacks> s_Callbacks = new ConditionalWeakTable<Graphic, Callbacks>();

        public virtual Color color
        {
            get { return m_Color; }
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public void RegisterDirtyVerticesCallback(UnityAction action) { s_Callbacks.GetOrCreateValue(this).dirtyVertices += action; }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { s_Callbacks.GetOrCreateValue(this).dirtyVertices -= action; }

        public virtual void SetVerticesDirty()
        {
            if (s_Callbacks.TryGetValue(this, out var c) && c.dirtyVertices != null) c.dirtyVertices();
        }
        public virtual void SetAllDirty() { SetVerticesDirty(); }
    }

    public abstract class MaskableGraphic : Graphic { }
}
