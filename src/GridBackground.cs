/*
 * Draws the graph editor's background each repaint with immediate-mode GL calls: a solid
 * rectangle, then thin and thick vertical and horizontal grid lines. The lines follow the pan
 * offset and zoom of the graph view's content container. Line colors come from the editor skin and
 * the grid line transparency setting. The settings object is read once in the constructor and
 * shared with SnapPosition, so snapped positions use the same spacing as the grid.
 */
using Opsive.GraphDesigner.Editor.Events;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Opsive.GraphDesigner.Editor.Views;

namespace Opsive.GraphDesigner.Editor
{
    public class GridBackground : ImmediateModeElement
    {
        public GridBackground(GraphView graphView)
        {
            m_GraphView = graphView;
            m_Settings = graphView.GraphWindow.GraphEditor.Settings;
            UpdateColors();
            // Ignoring picking lets pointer events pass through to other elements instead of
            // stopping at the grid.
            pickingMode = PickingMode.Ignore;
            // The grid fills its parent, so the repaint can take the graph view's size as its
            // drawing area.
            this.StretchToParentSize();
            // Colors depend on the grid transparency setting, so they are rebuilt and the element
            // repainted whenever settings change while the grid is in a panel.
            RegisterCallback<AttachToPanelEvent>(c => GraphEventHandler.RegisterEvent(GraphEventType.SettingsChanged, OnSettingsChanged));
            RegisterCallback<DetachFromPanelEvent>(c => GraphEventHandler.UnregisterEvent(GraphEventType.SettingsChanged, OnSettingsChanged));
        }

        private Color m_DefaultLineColor;
        private Color m_DefaultThickLineColor;
        private Color m_DefaultGridBackgroundColor;
        /// <summary>
        /// Number of thin cells between thick lines; for example, a spacing of 10 puts a thick line
        /// every 50 units before zoom.
        /// </summary>
        private float m_DefaultThickLines = 5f;
        private GraphView m_GraphView;
        private GraphSettings m_Settings;

        private void OnSettingsChanged()
        {
            UpdateColors();
            MarkDirtyRepaint();
        }

        /// <summary>
        /// Updates the grid background lines. Account for the skin color.
        /// </summary>
        private void UpdateColors()
        {
            // The transparency setting scales only the line alphas. At 0.5 the pro-skin thin line
            // alpha becomes 0.025, while the background color stays fixed.
            var transparency = m_Settings.GridLineTransparency;
            m_DefaultLineColor = EditorGUIUtility.isProSkin ? new Color(1f, 1f, 1f, 0.05f * transparency) : new Color(0f, 0f, 0f, 0.12f * transparency);
            m_DefaultThickLineColor = EditorGUIUtility.isProSkin ? new Color(1f, 1f, 1f, 0.08f * transparency) : new Color(0f, 0f, 0f, 0.18f * transparency);
            m_DefaultGridBackgroundColor = EditorGUIUtility.isProSkin ? new Color(0.17f, 0.17f, 0.17f, 1f) : new Color(0.36f, 0.36f, 0.36f, 1f);
        }

        /// <summary>
        /// Snap to the grid.
        /// </summary>
        /// <param name="position">The position to snap.</param>
        /// <returns>The snapped position.</returns>
        public Vector2 SnapPosition(Vector2 position)
        {
            // With snapping off, the position is returned unchanged.
            if (!m_Settings.SnapToGrid) {
                return position;
            }
            var spacing = m_Settings.GridLineSpacing;
            // The int cast truncates toward zero. With a spacing of 10, 27 becomes 20 and -27
            // becomes -20, so negative values move up toward zero rather than down.
            position.x = (int)(position.x / spacing) * spacing;
            position.y = (int)(position.y / spacing) * spacing;
            return position;
        }

        /// <summary>
        /// Renders the lines.
        /// </summary>
        protected override void ImmediateRepaint()
        {
            // Zoom is read per axis as the length of each column of the content container's
            // transform. Pan is read from the translation column.
            var contentContainer = m_GraphView.ContentViewContainer;
            var layout = m_GraphView.layout;
            // Zeroing x and y keeps the view's size but puts the drawing area at the element's own
            // origin.
            layout.x = 0;
            layout.y = 0;
            var scale = new Vector3(contentContainer.transform.matrix.GetColumn(0).magnitude,
                contentContainer.transform.matrix.GetColumn(1).magnitude,
                contentContainer.transform.matrix.GetColumn(2).magnitude);
            var offset = contentContainer.transform.matrix.GetColumn(3);
            var contentContainerLayout = contentContainer.layout;
            Handles.DrawPolyLine(new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0) });
            // Draw a background rectangle.
            GL.Begin(GL.QUADS);
            // The quad covers the whole view, so the lines that follow are drawn over a solid
            // background.
            GL.Color(m_DefaultGridBackgroundColor);
            GL.Vertex(new Vector3(layout.x, layout.y));
            GL.Vertex(new Vector3(layout.xMax, layout.y));
            GL.Vertex(new Vector3(layout.xMax, layout.yMax));
            GL.Vertex(new Vector3(layout.x, layout.yMax));

            GL.End();

            // Vertical grid.
            var cellSpacing = m_Settings.GridLineSpacing;
            // This finds where the content origin sits in view space: the transform translation
            // plus the content layout offset scaled by zoom.
            var position1 = new Vector3(layout.x, layout.y, 0);
            var position2 = new Vector3(layout.x, layout.height, 0);
            var matrix = Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one);
            position1 = matrix.MultiplyPoint(position1);
            position2 = matrix.MultiplyPoint(position2);
            position1.x += contentContainerLayout.x * scale.x;
            position1.y += contentContainerLayout.y * scale.y;
            position2.x += contentContainerLayout.x * scale.x;
            position2.y += contentContainerLayout.y * scale.y;

            // These saved origin coordinates give the thick-line phase later; vertTrans is also
            // used by the horizontal thick lines.
            var horizTrans = position1.x;
            var vertTrans = position1.y;
            // The modulo gives the origin's phase within one scaled cell, and one cell is
            // subtracted because the loop steps before drawing. For example, with spacing 10, zoom
            // 2 and origin x 45: 45 % 20 = 5, minus 20 gives -15, so lines fall at 5, 25, 45, and
            // so on. C# % keeps the sign, so an origin at -45 starts at -25.
            position2.x = position1.x = position1.x % (cellSpacing * scale.x) - cellSpacing * scale.x;
            position1.y = layout.y;
            position2.y = layout.y + layout.height;
            // The loop stops after the first line drawn at or past the right edge.
            while (position1.x < layout.width)
            {
                position1.x += cellSpacing * scale.x;
                position2.x += cellSpacing * scale.x;
                GL.Begin(GL.LINES);
                GL.Color(m_DefaultLineColor);
                // Endpoints are clamped into the view rectangle, so GL never gets vertices outside
                // the area.
                GL.Vertex(Clip(layout, position1));
                GL.Vertex(Clip(layout, position2));
                GL.End();
            }
            cellSpacing *= m_DefaultThickLines;
            // Thick lines use five times the spacing with the same phase logic, but draw before
            // stepping, so the first one lies a full thick cell left of its phase.
            position2.x = position1.x = horizTrans % (cellSpacing * scale.x) - cellSpacing * scale.x;
            while (position1.x < layout.width + cellSpacing)
            {
                GL.Begin(GL.LINES);
                GL.Color(m_DefaultThickLineColor);
                GL.Vertex(Clip(layout, position1));
                GL.Vertex(Clip(layout, position2));
                GL.End();
                position1.x += cellSpacing * scale.x;
                position2.x += cellSpacing * scale.x;
            }

            // Horizontal grid.
            cellSpacing = m_Settings.GridLineSpacing;
            position1 = new Vector3(layout.x, layout.y, 0);
            position2 = new Vector3(layout.x + layout.width, layout.y, 0);
            position1.x += contentContainerLayout.x * scale.x;
            position1.y += contentContainerLayout.y * scale.y;
            position2.x += contentContainerLayout.x * scale.x;
            position2.y += contentContainerLayout.y * scale.y;
            // The matrix is a pure translation (identity rotation, unit scale), so adding the
            // layout offset before multiplying gives the same point as adding it after, as the
            // vertical pass does.
            position1 = matrix.MultiplyPoint(position1);
            position2 = matrix.MultiplyPoint(position2);
            // Same phase computation as the vertical pass, applied to y with the vertical zoom.
            position2.y = position1.y = position1.y % (cellSpacing * scale.y) - cellSpacing * scale.y;
            position1.x = layout.x;
            // Horizontal lines run from the left edge to the view width.
            position2.x = layout.width;
            while (position1.y < layout.height)
            {
                position1.y += cellSpacing * scale.y;
                position2.y += cellSpacing * scale.y;
                GL.Begin(GL.LINES);
                GL.Color(m_DefaultLineColor);
                GL.Vertex(Clip(layout, position1));
                GL.Vertex(Clip(layout, position2));
                GL.End();
            }
            cellSpacing *= m_DefaultThickLines;
            // Uses the y origin saved during the vertical pass, so thick rows line up with the
            // same content origin.
            position2.y = position1.y = vertTrans % (cellSpacing * scale.y) - cellSpacing * scale.y;
            while (position1.y < layout.height + cellSpacing)
            {
                GL.Begin(GL.LINES);
                GL.Color(m_DefaultThickLineColor);
                GL.Vertex(Clip(layout, position1));
                GL.Vertex(Clip(layout, position2));
                GL.End();
                position1.y += cellSpacing * scale.y;
                position2.y += cellSpacing * scale.y;
            }
        }

        /// <summary>
        /// Restricts the grid to the graph editor window.
        /// </summary>
        /// <param name="clipRect">The rectangle that the grid should be restricted to.</param>
        /// <param name="position">The position of the grid.</param>
        private Vector3 Clip(Rect clipRect, Vector3 position)
        {
            // Each axis is clamped on its own, which moves an out-of-range point onto the nearest
            // edge of the rectangle.
            if (position.x < clipRect.xMin) position.x = clipRect.xMin;
            if (position.x > clipRect.xMax) position.x = clipRect.xMax;
            if (position.y < clipRect.yMin) position.y = clipRect.yMin;
            if (position.y > clipRect.yMax) position.y = clipRect.yMax;
            return position;
        }
    }
}
