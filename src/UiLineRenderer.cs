/*
 * UI graphic that draws one straight line as a quad between two points given as fractions of its
 * own RectTransform. Changing Width, StartPoint or EndPoint marks the vertices dirty, so Unity
 * rebuilds the mesh through OnPopulateMesh.
 */
using UnityEngine.UI;
using UnityEngine;
using static Infrastructure.Utils;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Video;

namespace Infrastructure
{
    public class UiLineRenderer : MaskableGraphic
    {
        [SerializeField]
        private float m_width;
        [SerializeField]
        private Vector2 m_start;
        [SerializeField]
        private Vector2 m_end;
        
        /// <summary>
        /// The setters skip unchanged values, so setting the same value does not trigger a mesh
        /// rebuild.
        /// </summary>
        public float Width { get => m_width; set
        {
            if (m_width == value)
            {
                return;
            }
            m_width = value;
            SetVerticesDirty();
        } }
        public Vector2 StartPoint { get => m_start; set
        {
            if (m_start == value)
            {
                return;
            }
            m_start = value;
            SetVerticesDirty();
        } }
        public Vector2 EndPoint { get => m_end; set
        {
            if (m_end == value)
            {
                return;
            }
            m_end = value;
            SetVerticesDirty();
        } }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            RectTransform parent = transform as RectTransform;

            // Points are fractions of the rect: (0,0) is the bottom-left corner and (1,1) the
            // top-right, so with a rect min of (-50,-50) and size (100,100), (0.5,0) maps to
            // (0,-50).
            Vector2 start = parent.rect.min + m_start * parent.rect.size;
            Vector2 end = parent.rect.min + m_end * parent.rect.size;
            // If start and end coincide, dir and perp are zero and all four vertices land on one
            // point, so nothing visible is drawn.
            Vector2 dir = (end - start).normalized;
            // Rotating dir by 90 degrees about the screen axis gives the sideways direction used
            // for the line's thickness.
            Vector2 perp = Quaternion.AngleAxis(90f, Vector3.forward) * dir;
            perp = perp.normalized;

            UIVertex svert = new UIVertex();
            svert.color = color;
            svert.position            = start - dir * m_width / 2.5f + perp * m_width / 2f;
            vh.AddVert(svert);
            svert.position            = start - dir * m_width / 2.5f - perp * m_width / 2f;
            vh.AddVert(svert);
            svert.position            = end + dir * m_width / 2.5f + perp * m_width / 2f;
            vh.AddVert(svert);
            svert.position            = end + dir * m_width / 2.5f - perp * m_width / 2f;
            vh.AddVert(svert);
            // Vertices 0 and 1 are the start corners and 2 and 3 the end corners; these two
            // triangles cover the quad.
            vh.AddTriangle(0, 1, 3);
            vh.AddTriangle(3, 2, 0);
        }
    }

}
