// Stand-in for the Unity engine's Transform and RectTransform (the engine is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get { ThrowIfDestroyed(); return _lp; } set { ThrowIfDestroyed(); _lp = value; } }
        public Vector3 localScale { get { ThrowIfDestroyed(); return _ls; } set { ThrowIfDestroyed(); _ls = value; } }

        public Vector3 position
        {
            get { ThrowIfDestroyed(); return _parent == null ? _lp : _parent.TransformPoint(_lp); }
            set { ThrowIfDestroyed(); _lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { ThrowIfDestroyed(); return _parent == null ? _lr : _parent.rotation * _lr; }
            set { ThrowIfDestroyed(); _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        /// <summary>
        /// Unlike Unity, whose lossyScale comes from the whole world matrix and so changes when a
        /// parent is rotated, this stub multiplies the parents' scales axis by axis and ignores
        /// rotation.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => _children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }

        public void SetParent(Transform parent) => SetParent(parent, true, true);
        public void SetParent(Transform parent, bool worldPositionStays) => SetParent(parent, worldPositionStays, true);

        internal void SetParent(Transform p, bool worldStays, bool notify)
        {
            ThrowIfDestroyed();
            if ((object)p != null && p._destroyed) p = null;
            if (ReferenceEquals(p, _parent)) return;
            for (var t = p; t != null; t = t._parent)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make a transform a child of itself or of its children."); return; }
            bool was = _go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (_parent != null) _parent._children.RemoveAt(Engine.IndexOfRef(_parent._children, this));
            _parent = p;
            if (p != null) p._children.Add(this);
            if (worldStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                _ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (!notify) return;
            bool now = _go.activeInHierarchy;
            if (was && !now) Engine.Deactivate(_go);
            else if (!was && now) Engine.Activate(_go);
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = _lr * Vector3.Scale(_ls, p) + _lp;
            return _parent == null ? v : _parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_lr) * (p - _lp);
            return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
        }

        internal virtual void CopyLocalFrom(Transform o) { _lp = o._lp; _lr = o._lr; _ls = o._ls; }
    }

    // Anchors are taken as the parent's centre, so anchoredPosition is the local x/y position.
    public sealed class RectTransform : Transform
    {
        internal Vector2 _sizeDelta = new Vector2(100f, 100f);
        internal Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { var p = localPosition; return new Vector2(p.x, p.y); }
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Rect rect => new Rect(-_sizeDelta.x * _pivot.x, -_sizeDelta.y * _pivot.y, _sizeDelta.x, _sizeDelta.y);

        internal override void CopyLocalFrom(Transform o)
        {
            base.CopyLocalFrom(o);
            if (o is RectTransform r) { _sizeDelta = r._sizeDelta; _pivot = r._pivot; }
        }
    }

    public class UnityException : System.Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
