namespace Opsive.GraphDesigner.Editor.Elements
{
    using Opsive.GraphDesigner.Editor.Events;
    using Opsive.GraphDesigner.Editor.Manipulators;
    using Opsive.GraphDesigner.Editor.Views;
    using Opsive.GraphDesigner.Runtime;
    using Opsive.Shared.Editor.UIElements;
    using UnityEditor;
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// Draws the link between an output slot and an input slot. While one end is missing, that end
    /// follows the mouse and can snap to a compatible target slot. Tree graphs draw it as a
    /// three-segment elbow and other graphs as a bezier curve with an arrow.
    /// </summary>
    public class Connection : GraphElement
    {
        private const float c_DefaultLineWidth = 3f;
        private const float c_HoverLineWidth = 4f;
        private const float c_ArrowSize = 8f;
        private const float c_ArrowAngle = 0.5f;
        private const float c_ArrowOffset = 6f;
        private const float c_GraphFadeDelay = 0.3f;
        private const float c_GraphFadeDuration = 0.3f;
        private const float c_GraphSideTopOffset = 14f;

        private Color DefaultColor => EditorGUIUtility.isProSkin ? new Color(0.9f, 0.9f, 0.9f, 0.9f) : new Color(0.2f, 0.2f, 0.2f, 0.9f);
        private Color SelectedColor => new Color(0.26f, 0.75f, 1, 0.9f);
        private Color CreationColor => new Color(0.70f, 0.70f, 0.70f, 0.9f);
        private Color ActiveColor => EditorGUIUtility.isProSkin ? new Color(0, 0.47f, 0f, 0.9f) : new Color(0, 0.77f, 0f, 0.9f);
        private Color DisabledMultiplier => EditorGUIUtility.isProSkin ? new Color(0.4f, 0.4f, 0.4f, 0.7f) : new Color(0.8f, 0.8f, 0.8f, 0.9f);
        /// <summary>
        /// While dragging, a missing input end falls back to the hovered compatible target. When
        /// neither exists, the drawing code uses the mouse position instead.
        /// </summary>
        private IConnectionSlot EffectiveInputSlot => m_InputSlot ?? m_TargetSlot;
        private IConnectionSlot EffectiveOutputSlot => m_OutputSlot ?? m_TargetSlot;

        private INodeConnection m_RuntimeConnection;
        public INodeConnection RuntimeConnection { get => m_RuntimeConnection; set => m_RuntimeConnection = value; }

        private IConnectionSlot m_InputSlot;
        public IConnectionSlot Input => m_InputSlot;
        private IConnectionSlot m_OutputSlot;
        public IConnectionSlot Output => m_OutputSlot;
        private IConnectionSlot m_TargetSlot;
        private Vector2 m_MousePosition;
        private bool m_Hover;
        private bool m_Active;
        private bool m_Disabled;

        private ConnectionPanner m_ConnectionPanner;
        private Color m_Color;
        private IVisualElementScheduledItem m_FadeScheduledEvent;
        private bool m_EventsRegistered;

        /// <summary>
        /// Creates a new connection with the specified input and output targets.
        /// </summary>
        /// <param name="graphView">The GraphView that the connection belongs to.</param>
        /// <param name="inputTarget">The input target.</param>
        /// <param name="outputTarget">The output target.</param>
        /// <param name="mousePosition">The mouse position.</param>
        public Connection(GraphView graphView, IConnectionSlot inputTarget, IConnectionSlot outputTarget, Vector2 mousePosition) : base(graphView)
        {
            // Puts connections on their own drawing layer, above the groups and behind the nodes.
            m_Layer = (int)Elements.Layer.Connection;

            m_InputSlot = inputTarget;
            m_OutputSlot = outputTarget;
            m_MousePosition = mousePosition;

            // The element is added to the graph view before the manipulators and events are set
            // up. Later coordinate conversions rely on it having a parent.
            m_GraphView.AddElement(this);

            // The connection needs to be set to absolute positioning.
            style.position = Position.Absolute;

            // The connection should be created manually if a target is not specified.
            if (inputTarget == null || outputTarget == null) {
                // A missing end means the user is dragging a new connection. The panner is kept in
                // a field so Connect can remove it once the drag ends.
                AddManipulator (m_ConnectionPanner = new ConnectionPanner(graphView));
                // Tells listeners that a drag has started and passes whichever slot exists as its
                // origin. The matching stop event is raised at the end of Connect.
                GraphEventHandler.Invoke(GraphEventType.TransitionStartStopDrag, true, inputTarget ?? outputTarget);
            } else {
                // Only a fully wired connection has an input node whose collapse state can hide
                // it.
                UpdateCollapseState();
            }

            // A connection starts out disabled when its input node's hierarchy is disabled. A
            // connection with no input slot always starts in the default state.
            SetColorState(m_InputSlot != null && !m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyEnabled(m_InputSlot.EditorNode.RuntimeNode as ILogicNode) ? ColorState.Disabled : ColorState.Default);

            // Events are registered once here. The attach callback then re-registers them when the
            // element rejoins a panel after being detached.
            RegisterUnregisterEvents(true);
            
            // Clean up the events when the connection is removed.
            RegisterCallback<AttachToPanelEvent>((c) => { RegisterUnregisterEvents(true); });
            RegisterCallback<DetachFromPanelEvent>((c) => { RegisterUnregisterEvents(false); });
        }

        /// <summary>
        /// Registers or unregisters events.
        /// </summary>
        /// <param name="register">True if the events should be registered.</param>
        private void RegisterUnregisterEvents(bool register)
        {
            // The flag prevents double subscription when both the constructor and
            // AttachToPanelEvent register. Unregistering twice is also a no-op.
            if (m_EventsRegistered == register) {
                return;
            }

            if (register) {
                generateVisualContent += GenerateMesh;
                m_GraphView.OnGraphChange += UpdateLayoutRect;
                m_GraphView.OnViewTransformChange += UpdateLayoutRect;
                m_GraphView.RegisterCallback<MouseMoveEvent>(OnMouseMove);
                // Mouse-up handling is only needed while dragging. It completes or cancels the
                // link in Connect.
                if (m_InputSlot == null || m_OutputSlot == null) {
                    m_GraphView.OnCanShowContextMenu += CanShowContextMenu;
                    m_GraphView.RegisterCallback<MouseUpEvent>(OnMouseUp); // Support the child elements (such as the joints) when selecting a mouse up event.
                    m_GraphView.GraphWindow?.rootVisualElement?.parent?.RegisterCallback<MouseUpEvent>(OnMouseUp); // If the graph is within a custom editor the root visual element's parent must also be checked.
                    RegisterCallback<MouseUpEvent>(OnMouseUp); // The callback needs to be registered to this connection to check if the event is being triggered from a child VisualElement.
                } else {
                    // Only a completed link listens for collapse changes. UpdateCollapseState
                    // dereferences m_InputSlot, which is always set on this path.
                    GraphEventHandler.RegisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapseState);
                }
            } else {
                generateVisualContent -= GenerateMesh;
                m_GraphView.OnGraphChange -= UpdateLayoutRect;
                m_GraphView.OnViewTransformChange -= UpdateLayoutRect;
                // Every handler is removed, whichever subset was added. Removing a handler that
                // was never added is harmless for both C# events and UIElements callbacks.
                m_GraphView.OnCanShowContextMenu -= CanShowContextMenu;
                m_GraphView.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
                m_GraphView.UnregisterCallback<MouseUpEvent>(OnMouseUp);
                m_GraphView.GraphWindow?.rootVisualElement?.parent?.UnregisterCallback<MouseUpEvent>(OnMouseUp);
                UnregisterCallback<MouseUpEvent>(OnMouseUp);

                GraphEventHandler.UnregisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapseState);
            }

            // The flag is recorded last so that the early-return guard reflects the state actually
            // applied.
            m_EventsRegistered = register;
        }

        /// <summary>
        /// Should the context menu be shown?
        /// </summary>
        /// <returns>True if the context menu should be shown.</returns>
        private bool CanShowContextMenu()
        {
            // The graph's own context menu is suppressed while a connection is still being
            // dragged.
            if (m_InputSlot == null || m_OutputSlot == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the side closest to the given start position.
        /// </summary>
        /// <param name="startPosition">The position to check.</param>
        /// <param name="inputNode">The node to check.</param>
        /// <param name="container">The parent of the element.</param>
        /// <returns>The closest connection side.</returns>
        private NodeSide GetClosestSide(Vector2 startPosition, EditorNode inputNode, VisualElement container = null)
        {
            // With no node, the side defaults to Top.
            if (inputNode == null) {
                return NodeSide.Top;
            }

            var relativeElement = container ?? this;

            // Calculate local bounds of the element.
            var bounds = inputNode.worldBound;
            // Bounds are converted into the reference element's space so they can be compared with
            // startPosition, which callers pass in that same space.
            var localTopLeft = relativeElement.WorldToLocal(bounds.position);
            var localBottomRight = relativeElement.WorldToLocal(bounds.position + bounds.size);
            var width = localBottomRight.x - localTopLeft.x;
            var height = localBottomRight.y - localTopLeft.y;

            // Calculate mid-points and segment points along the sides.
            var topMidPoint = new Vector2(localTopLeft.x + width / 2, localTopLeft.y);
            var bottomMidPoint = new Vector2(localTopLeft.x + width / 2, localBottomRight.y);
            // The left and right probe points sit one third of the way down the node, not at its
            // middle. For a node 90 high, they sit 30 below the top.
            var leftTopRatioPoint = new Vector2(localTopLeft.x, localTopLeft.y + height / 3);
            var rightTopRatioPoint = new Vector2(localBottomRight.x, localTopLeft.y + height / 3);

            // Calculate distances to each point.
            var distances = new float[]
            {
                Vector2.Distance(startPosition, topMidPoint),
                Vector2.Distance(startPosition, bottomMidPoint),
                Vector2.Distance(startPosition, leftTopRatioPoint),
                Vector2.Distance(startPosition, rightTopRatioPoint)
            };

            // Determine the side with the minimum distance.
            var minDistance = Mathf.Min(distances[0], Mathf.Min(distances[1], Mathf.Min(distances[2], distances[3])));

            // Return the side corresponding to the minimum distance.
            if (minDistance == distances[0]) {
                return NodeSide.Top;
            } else if (minDistance == distances[1]) {
                return NodeSide.Bottom;
            } else if (minDistance == distances[2]) {
                return NodeSide.Left;
            } else {return NodeSide.Right;}
        }

        /// <summary>
        /// Generates the line.
        /// </summary>
        /// <param name="context">The Mesh context.</param>
        private void GenerateMesh(MeshGenerationContext context)
        {
            // Find the starting and ending local points.
            var painter = context.painter2D;
            // The hover width is also used by ContainsPoint and Overlaps, so the hit area matches
            // what is drawn.
            painter.lineWidth = m_Hover ? c_HoverLineWidth : c_DefaultLineWidth;
            painter.lineJoin = LineJoin.Round;
            painter.lineCap = LineCap.Round;
            // An unfinished connection always uses the creation colour, whatever the selection or
            // active state.
            if (m_InputSlot == null || m_OutputSlot == null) {
                painter.strokeColor = CreationColor;
            } else {
                painter.strokeColor = m_Color;
            }
            painter.BeginPath();

            var outputTarget =  EffectiveOutputSlot;
            var inputTarget = EffectiveInputSlot;
            // Each end aims toward the centre of the opposite node. GetPosition receives the other
            // node's centre, and the mouse stands in when that node is missing.
            var mainOutputPosition = (outputTarget != null && outputTarget.EditorNode != null) ? outputTarget.EditorNode.worldBound.position + new Vector2(outputTarget.EditorNode.worldBound.width / 2, outputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;
            var mainInputPosition = (inputTarget != null && inputTarget.EditorNode != null) ? inputTarget.EditorNode.worldBound.position + new Vector2(inputTarget.EditorNode.worldBound.width / 2, inputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;

            var startPosition = WorldToLocal(outputTarget == null ? m_MousePosition : outputTarget.GetPosition(mainInputPosition));
            // Non-tree graphs attach the input end to the node side nearest the start point, not
            // to the slot position.
            var endPosition = m_GraphView.GraphWindow.GraphEditor.IsTree ? 
                                                    WorldToLocal(inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition)) :
                                                    inputTarget != null && inputTarget.EditorNode != null ? 
                                                    GetClosestSideLocation(startPosition, inputTarget.EditorNode, null) : 
                                                    WorldToLocal(inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition));
            
            // Tree links run vertically from the start to a shared horizontal rail, along the
            // rail, then vertically down to the end.
            if (m_GraphView.GraphWindow.GraphEditor.IsTree) {
                // Sibling links from the same output share one rail height, so their horizontal
                // segments line up.
                float verticalSplitPosition = GetGroupVerticalSplitPosition();

                painter.MoveTo(startPosition); 
                painter.LineTo(new Vector2(startPosition.x, verticalSplitPosition));
                painter.LineTo(new Vector2(endPosition.x, verticalSplitPosition));
                painter.LineTo(endPosition);
            } else {
                // Butt caps keep the stroke from poking past the arrow base. Round caps would add
                // half the line width beyond adjustedEndPosition.
                painter.lineCap = LineCap.Butt;

                Vector2 controlPoint1, controlPoint2;
                GetBezierControlPoints(startPosition, endPosition, out controlPoint1, out controlPoint2);

                var arrowTangent = CalculateArrowTangent(startPosition, endPosition, controlPoint2);
                var hoverFactor = m_Hover ? 1.333f : 1f;
                var arrowSize = c_ArrowSize * hoverFactor;
                // The curve stops where the arrow's base begins, so the filled triangle covers the
                // tip. For example, with an input slot and no hover it stops 6 + 8 = 14 units
                // before the end point.
                var adjustedEndPosition = endPosition - arrowTangent * ((inputTarget != null ? c_ArrowOffset : 0) + arrowSize);

                painter.MoveTo(startPosition);
                painter.BezierCurveTo(controlPoint1, controlPoint2, adjustedEndPosition);
            }
            painter.Stroke();

            // The line should contain an arrow indicating its flow direction if it isn't a tree.
            if (!m_GraphView.GraphWindow.GraphEditor.IsTree) {
                DrawArrow(painter, startPosition, endPosition);
            }
        }

        /// <summary>
        /// Returns the shallowest split height among all links leaving the same output slot,
        /// expressed in this element's local space.
        /// </summary>
        private float GetGroupVerticalSplitPosition()
        {
            // Split heights are computed in the parent's space. The content container stands in
            // for the parent before the element is attached.
            var parentElement = parent != null ? parent : m_GraphView.ContentViewContainer;
            var verticalSplitPosition = GetVerticalSplitPosition();

            // Find the minimum point between all the connections.
            if (m_OutputSlot != null && m_InputSlot != null) {
                // This loop only runs for completed connections. A dragged connection uses its own
                // split height alone.
                foreach (var connection in m_OutputSlot.Connections) {
                    if (connection == this) {
                        continue;
                    }

                    var connectionVerticalSplitPosition = connection.GetVerticalSplitPosition();
                    if (connectionVerticalSplitPosition < verticalSplitPosition) {
                        verticalSplitPosition = connectionVerticalSplitPosition;
                    }
                }
            }

            // The vertical split position is relative while this uses a fixed position. Convert the vertical split position to relative. 
            var worldSplitStartPoint = parentElement.LocalToWorld(new Vector2(0, verticalSplitPosition));
            var relativeSplitStartPoint = this.WorldToLocal(worldSplitStartPoint);
            return relativeSplitStartPoint.y;
        }

        private float GetVerticalSplitPosition()
        {
            var outputTarget = EffectiveOutputSlot;
            var inputTarget = EffectiveInputSlot;

            // Determine the main positions for input and output nodes.
            var mainOutputPosition = (outputTarget?.EditorNode != null) ? 
                outputTarget.EditorNode.worldBound.position + new Vector2(outputTarget.EditorNode.worldBound.width / 2, outputTarget.EditorNode.worldBound.height / 2) : 
                m_MousePosition;

            var mainInputPosition = (inputTarget?.EditorNode != null) ? 
                inputTarget.EditorNode.worldBound.position + new Vector2(inputTarget.EditorNode.worldBound.width / 2, inputTarget.EditorNode.worldBound.height / 2) : 
                m_MousePosition;

            var startPosition = outputTarget?.GetPosition(mainInputPosition) ?? m_MousePosition;
            var endPosition = inputTarget?.GetPosition(mainOutputPosition) ?? m_MousePosition;

            // Convert to local space relative to the parent container.
            var parentElement = parent != null ? parent : m_GraphView.ContentViewContainer;
            var localStartPosition = parentElement.WorldToLocal(startPosition);
            var localEndPosition = parentElement.WorldToLocal(endPosition);

            // Calculate the vertical split based on y positions.
            var yDiff = Mathf.Abs(localStartPosition.y - localEndPosition.y);

            // Return the y position where the vertical split should be applied.
            return (localStartPosition.y < localEndPosition.y ? localStartPosition.y : localEndPosition.y) + yDiff / 1.5f;
        }

        /// <summary>
        /// Calculates the control points for the bezier curve.
        /// </summary>
        /// <param name="startPosition">The start position.</param>
        /// <param name="endPosition">The end position.</param>
        /// <param name="controlPoint1">The first control point.</param>
        /// <param name="controlPoint2">The second control point.</param>
        private void GetBezierControlPoints(Vector2 startPosition, Vector2 endPosition, out Vector2 controlPoint1, out Vector2 controlPoint2)
        {
            var dx = Mathf.Abs(endPosition.x - startPosition.x);
            var dy = Mathf.Abs(endPosition.y - startPosition.y);
            // Handle length is half the larger axis distance, but at least 50. For example, dx=40
            // and dy=60 gives max(30, 50) = 50.
            var controlPointOffset = Mathf.Max(Mathf.Max(dx, dy) * 0.5f, 50f);
            var outputTarget = EffectiveOutputSlot;
            var inputTarget = EffectiveInputSlot;
        
            // Control points depend on the closest point of the parents.
            if (outputTarget != null) {
                // The nearest side decides which way the curve leaves the node. The curve then
                // exits perpendicular to that side.
                var closestSide = GetClosestSide(startPosition, outputTarget.EditorNode);
                    switch (closestSide) {
                        case NodeSide.Top:
                            controlPoint1 = new Vector2(startPosition.x, startPosition.y - controlPointOffset);
                            break;
                        case NodeSide.Bottom:
                            controlPoint1 = new Vector2(startPosition.x, startPosition.y + controlPointOffset);
                            break;
                        case NodeSide.Left:
                            controlPoint1 = new Vector2(startPosition.x - controlPointOffset, startPosition.y);
                            break;
                        case NodeSide.Right:
                            controlPoint1 = new Vector2(startPosition.x + controlPointOffset, startPosition.y);
                            break;
                        default:
                            controlPoint1 = new Vector2(startPosition.x + controlPointOffset, startPosition.y);
                            break;
                    }
            } else {
                // Without an output node, the handle points away from the end vertically.
                controlPoint1 = startPosition.y < endPosition.y ? new Vector2(startPosition.x, startPosition.y - controlPointOffset) : new Vector2(startPosition.x, startPosition.y + controlPointOffset);
            }

            if (inputTarget != null) {
                // The side is measured from startPosition, which matches how
                // GetClosestSideLocation chose the end point. The handle is therefore
                // perpendicular to the side the curve lands on.
                var closestSide = GetClosestSide(startPosition, inputTarget.EditorNode);
                    switch (closestSide) {
                        case NodeSide.Top:
                            controlPoint2 = new Vector2(endPosition.x, endPosition.y - controlPointOffset);
                            break;
                        case NodeSide.Bottom:
                            controlPoint2 = new Vector2(endPosition.x, endPosition.y + controlPointOffset);
                            break;
                        case NodeSide.Left:
                            controlPoint2 = new Vector2(endPosition.x - controlPointOffset, endPosition.y);
                            break;
                        case NodeSide.Right:
                            controlPoint2 = new Vector2(endPosition.x + controlPointOffset, endPosition.y);
                            break;
                        default:
                            controlPoint2 = new Vector2(endPosition.x - controlPointOffset, endPosition.y);
                            break;
                }
            } else {
                // Without an input node, the handle is placed so the curve approaches the mouse
                // vertically.
                controlPoint2 = endPosition.y < startPosition.y ? new Vector2(endPosition.x, endPosition.y + controlPointOffset) : new Vector2(endPosition.x, endPosition.y - controlPointOffset);
            }
        }

        /// <summary>
        /// Calculates the tangent based on the closest side.
        /// </summary>
        /// <param name="startPosition">The start position.</param>
        /// <param name="endPosition">The end position.</param>
        /// <param name="controlPoint2">The second control point.</param>
        /// <returns>The position along the tangent.</returns>
        private Vector2 CalculateArrowTangent(Vector2 startPosition, Vector2 endPosition, Vector2? controlPoint2 = null)
        {
            var inputTarget = EffectiveInputSlot;
            var outputTarget = EffectiveOutputSlot;
            // Determine the tangent vector based on the closest side in hierarchy graphs.
            if (inputTarget != null && inputTarget.EditorNode != null) {
                var closestSide = GetClosestSide(startPosition, inputTarget.EditorNode);
                switch (closestSide) {
                    case NodeSide.Top:
                        return new Vector2(0, 1);
                    case NodeSide.Bottom:
                        return new Vector2(0, -1);
                    case NodeSide.Left:
                        return new Vector2(1, 0);
                    case NodeSide.Right:
                        return new Vector2(-1, 0);
                    default:
                        // This fallback only runs for a NodeSide value outside the four declared
                        // ones.
                        return controlPoint2.HasValue ? (endPosition - controlPoint2.Value).normalized : (endPosition - startPosition).normalized;
                }
            }

            // If the output exists but the input doesn't, reverse the tangent to draw outside the node.
            if (outputTarget == null) {
                // Without an input node, the arrow direction follows the vertical order of the two
                // ends.
                return startPosition.y < endPosition.y ? new Vector2(0, 1) : new Vector2(0, -1);
            } else {
                return endPosition.y < startPosition.y ? new Vector2(0, -1) : new Vector2(0, 1);
            }
        }

        /// <summary>
        /// Returns the local connection point based on the closest side in hierarchy graphs.
        /// </summary>
        /// <param name="startPosition">The position to check.</param>
        /// <param name="inputNode">The node to check.</param>
        /// <param name="container">The parent of the element.</param>
        /// <returns>The connection point of the closest side.</returns>
        private Vector2 GetClosestSideLocation(Vector2 startPosition, EditorNode inputNode, VisualElement container = null)
        {
            // Without a node, the start point itself is returned, which gives a zero-length link.
            if (inputNode == null) {
                return startPosition;
            }

            var relativeElement = container ?? this;

            // Calculate local bounds of the element.
            var bounds = inputNode.worldBound;
            var localTopLeft = relativeElement.WorldToLocal(bounds.position);
            var localBottomRight = relativeElement.WorldToLocal(bounds.position + bounds.size);
            var width = localBottomRight.x - localTopLeft.x;
            var height = localBottomRight.y - localTopLeft.y;

            var closestSide = GetClosestSide(startPosition, inputNode, container);

            // Return the closest point based on the side.
            switch (closestSide) {
                case NodeSide.Top:
                    return new Vector2(localTopLeft.x + width / 2, localTopLeft.y);
                case NodeSide.Bottom:
                    return new Vector2(localTopLeft.x + width / 2, localBottomRight.y);
                case NodeSide.Left:
                    // Left and right attach points are a fixed 14 below the node's top, not the
                    // one-third point used when choosing the side. This keeps them level with a
                    // node's header whatever the node's height.
                    return new Vector2(localTopLeft.x, localTopLeft.y + c_GraphSideTopOffset);
                case NodeSide.Right:
                    return new Vector2(localBottomRight.x, localTopLeft.y + c_GraphSideTopOffset);
            }
            // Only reached for a NodeSide value outside the four declared ones. It returns the
            // bottom-left corner.
            return new Vector2(localTopLeft.x, localBottomRight.y);
        }

        /// <summary>
        /// Draws an arrow between the start and end points.
        /// </summary>
        /// <param name="painter">The painter.</param>
        /// <param name="startPosition">The start position.</param>
        /// <param name="endPosition">The end position.</param>
        private void DrawArrow(Painter2D painter, Vector2 startPosition, Vector2 endPosition)
        {
            // The tangent must match the one GenerateMesh used to shorten the curve. Both take the
            // first non-default branch, because the same side is chosen.
            var tangent = CalculateArrowTangent(startPosition, endPosition);

            // Calculate arrow points.
            var hoverFactor = m_Hover ? 1.333f : 1f; // Make the arrow bigger while the user is hovering.
            var arrowSize = c_ArrowSize * hoverFactor;

            // Adjust the end position for the input slot.
            var inputTarget = EffectiveInputSlot;
            // With an input slot, the tip stops 6 short of the node edge so it does not overlap
            // the border.
            var adjustedEndPosition = endPosition - tangent * (inputTarget != null ? c_ArrowOffset : 0);
            var baseCenter = adjustedEndPosition - tangent * arrowSize;

            var normal = new Vector2(-tangent.y, tangent.x);
            // The base half-width is size × tan(0.5 rad) ≈ 0.546 × size. That is about 4.4 for
            // size 8 and about 5.8 when hovered.
            var baseVertex1 = baseCenter + normal * (arrowSize * Mathf.Tan(c_ArrowAngle));
            var baseVertex2 = baseCenter - normal * (arrowSize * Mathf.Tan(c_ArrowAngle));

            // Draw the arrow.
            painter.BeginPath();
            painter.MoveTo(adjustedEndPosition);
            painter.LineTo(baseVertex1);
            painter.LineTo(baseVertex2);
            painter.ClosePath();
            // The arrow is filled with the stroke colour so it always matches the line, including
            // the creation colour.
            painter.fillColor = painter.strokeColor;
            painter.Fill();
        }

        /// <summary>
        /// Updates the position and size of the connection.
        /// </summary>
        private void UpdateLayoutRect()
        {
            // A repaint is requested even when the early return below is taken, so a dragged line
            // with no slots still redraws.
            MarkDirtyRepaint();

            // Convert the start and end points to local space.
            var outputTarget = EffectiveOutputSlot;
            var inputTarget = EffectiveInputSlot;
            if (inputTarget == null && outputTarget == null) {
                return;
            }

            var mainOutputPosition = (outputTarget != null && outputTarget.EditorNode != null) ? outputTarget.EditorNode.worldBound.position + new Vector2(outputTarget.EditorNode.worldBound.width / 2, outputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;
            var mainInputPosition = (inputTarget != null && inputTarget.EditorNode != null) ? inputTarget.EditorNode.worldBound.position + new Vector2(inputTarget.EditorNode.worldBound.width / 2, inputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;

            var parentElement = parent != null ? parent : m_GraphView.ContentViewContainer;
            var startPosition = outputTarget == null ? m_MousePosition : outputTarget.GetPosition(mainInputPosition);
            // This repeats the end-point choice made by GenerateMesh, but in world space. Going
            // through parent space keeps the bounds and the drawn line in agreement.
            var endPosition = m_GraphView.GraphWindow.GraphEditor.IsTree ?
                                                    inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition) :
                                                    inputTarget != null && inputTarget.EditorNode != null ?
                                                    parentElement.LocalToWorld(GetClosestSideLocation(parentElement.WorldToLocal(startPosition), inputTarget.EditorNode, parentElement)) :
                                                    inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition);

            float minX, minY, maxX, maxY;
            if (m_GraphView.GraphWindow.GraphEditor.IsTree) {

                var localStartPosition = parentElement.WorldToLocal(startPosition);
                var localEndPosition = parentElement.WorldToLocal(endPosition);

                // Calculate the bounding box for the line.
                minX = Mathf.Min(localStartPosition.x, localEndPosition.x);
                maxX = Mathf.Max(localStartPosition.x, localEndPosition.x);
                minY = Mathf.Min(localStartPosition.y, localEndPosition.y);
                maxY = Mathf.Max(localStartPosition.y, localEndPosition.y);

                // Add padding to the bounding box to ensure the line is fully contained.
                minX -= 10;
                maxX += 10;
                minY -= 10;
                maxY += 10;
            } else {
                // Calculate control points.
                var localStartPosition = parentElement.WorldToLocal(startPosition);
                var localEndPosition = parentElement.WorldToLocal(endPosition);

                // Control points are computed in parent space, so their side choice uses the same
                // geometry as the drawing.
                GetBezierControlPoints(localStartPosition, localEndPosition, out var controlPoint1, out var controlPoint2);

                // Find the bounding box for the Bezier curve.
                minX = maxX = localStartPosition.x;
                minY = maxY = localStartPosition.y;

                // The curve is sampled 21 times, including both ends, to approximate its extent.
                // Control points alone would overestimate it, and the ends alone would clip the
                // bulge.
                const int segments = 20; // Increase the number of segments for more accurate bounding box.
                for (int i = 0; i <= segments; i++) {
                    float t = i / (float)segments;
                    Vector2 point = EvaluateBezier(localStartPosition, controlPoint1, controlPoint2, localEndPosition, t);

                    minX = Mathf.Min(minX, point.x);
                    maxX = Mathf.Max(maxX, point.x);
                    minY = Mathf.Min(minY, point.y);
                    maxY = Mathf.Max(maxY, point.y);
                }

                // Add padding to the bounding box to ensure the curve is fully contained.
                minX -= 10;
                maxX += 10;
                minY -= 10;
                maxY += 10;
            }
            
            // Set the layout rect.
            var layoutRect = new Rect(minX, minY, maxX - minX, maxY - minY);
            // Moving the element to this rect is what makes the later WorldToLocal calls in
            // GenerateMesh produce coordinates inside its own box.
            SetRect(layoutRect);
        }

        /// <summary>
        /// Evaluates a position at a the specified time along the Bezier curve.
        /// </summary>
        /// <param name="p0">The start position.</param>
        /// <param name="p1">The first control point.</param>
        /// <param name="p2">The second control point.</param>
        /// <param name="p3">The end position.</param>
        /// <param name="t">The time (0-1).</param>
        /// <returns>A position on the Bezier curve.</returns>
        private static Vector2 EvaluateBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            // Standard cubic Bernstein form. t=0 returns p0 and t=1 returns p3.
            return uuu * p0 + 3 * uu * t * p1 + 3 * u * tt * p2 + ttt * p3;
        }

        /// <summary>
        /// The mouse has moved and the line could be hovered.
        /// </summary>
        /// <param name="evt">Contains event information.</param>
        private void OnMouseMove(MouseMoveEvent evt)
        {
            // Unchanged positions are skipped, so repeated events do no geometry work.
            if (m_MousePosition == evt.mousePosition) {
                return;
            }
            
            m_MousePosition = evt.mousePosition;

            // Check for a new target if this is a joint.
            if (m_OutputSlot == null || m_InputSlot == null) {
                // While dragging, the nearest compatible slot is looked up from whichever end is
                // fixed. A null result means the link will show the creation menu on release.
                m_TargetSlot = m_GraphView.GetCompatibleTarget(m_InputSlot != null ? m_InputSlot : m_OutputSlot, evt.mousePosition);
                MarkDirtyRepaint();
                return;
            }

            // Check to see if the position contains the hovered line.
            var contains = ContainsPoint(WorldToLocal(evt.mousePosition));

            // Refresh if the hover state changes.
            if (contains != m_Hover) {
                m_Hover = contains;
                MarkDirtyRepaint();
            }
        }

        /// <summary>
        /// A mouse button has been raised.
        /// </summary>
        /// <param name="evt">Contains event information.</param>
        private void OnMouseUp(MouseUpEvent evt)
        {
            // Button 0 is the left mouse button. Other buttons leave the drag in progress.
            if (evt.button != (int)MouseButton.LeftMouse) {   // Only look for left mouse button clicks.
                return;
            }

            // Determine if the connection should be connected.
            Connect(evt.target as VisualElement);
        }

        /// <summary>
        /// Attempts to attach the joint to the new target.
        /// </summary>
        /// <param name="mouseOverElement">The element that the mouse was over.</param>
        private void Connect(VisualElement mouseOverElement)
        {
            // Direction is captured before the slots change. It records which end was missing, and
            // that decides which node types the menu offers.
            var direction = m_InputSlot == null ? Direction.Output : Direction.Input;

            // If the joint is within a valid target then it should be connected to the target. Otherwise a node should be shown allowing the user to place a new node.
            if (m_TargetSlot != null) {
                // The original slots are saved so they can be restored if the graph rejects the
                // link.
                var originalInput = m_InputSlot;
                var originalOutput = m_OutputSlot;
                if (m_InputSlot == null) {
                    m_InputSlot = m_TargetSlot;
                } else {
                    m_OutputSlot = m_TargetSlot;
                }

                // The target is cleared before calling Connect, so the effective-slot fallbacks no
                // longer apply.
                m_TargetSlot = null;

                // The graph may reject the connection.
                if (m_GraphView.Connect(this)) {
                    // Update connection opacities.
                    var colorState = m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyEnabled(m_InputSlot.EditorNode.RuntimeNode as ILogicNode) ? ColorState.Default : ColorState.Disabled;
                    SetColorState(colorState);
                    if (m_InputSlot != null && m_InputSlot.EditorNode != null) {
                        m_InputSlot.EditorNode.SetColorState(colorState);
                    }

                    // A link completed by dragging did not subscribe to collapse changes in the
                    // constructor, so it subscribes here.
                    GraphEventHandler.RegisterEvent(GraphEventType.NodeCollapsedExpanded, UpdateCollapseState);
                    UpdateLayoutRect();

                    // Refresh the graph to show the new connection.
                    m_GraphView.GraphWindow.SerializeGraph(false, true);

                    // Once connected, mouse-up must stop triggering Connect. Otherwise a later
                    // click would run this method again on a finished link.
                    m_GraphView.UnregisterCallback<MouseUpEvent>(OnMouseUp);
                    m_GraphView.GraphWindow?.rootVisualElement?.parent?.UnregisterCallback<MouseUpEvent>(OnMouseUp);
                    UnregisterCallback<MouseUpEvent>(OnMouseUp);
                } else {
                    // The pre-drag slots are restored before removal so that cleanup sees the same
                    // state it did before the attempt.
                    m_InputSlot = originalInput;
                    m_OutputSlot = originalOutput;

                    m_GraphView.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
                    m_GraphView.RemoveElement(this, true);
                }
            } else {
                m_GraphView.UnregisterCallback<MouseMoveEvent>(OnMouseMove);

                bool show = true;
                // Do not show the context menu if the position is inside the input node.
                if (mouseOverElement != null) {
                    // Releasing over the node the drag started from cancels the drag instead of
                    // opening the creation menu.
                    var editorNode = (m_InputSlot == null ? m_OutputSlot : m_InputSlot).EditorNode;
                    var targetEditorNode = mouseOverElement.GetFirstAncestorOfType<EditorNode>();
                    if (editorNode == targetEditorNode) {
                        show = false;
                    }
                }

                // Show the node creation context menu. If one doesn't exist then the connection should be removed.
                if (show) {
                    // The menu is opened at the mouse in screen coordinates by adding the window
                    // position. If it is closed with no choice, the last callback removes the
                    // connection.
                    FilterWindow.ShowFilterWindow(m_GraphView.GraphWindow, new SearchWindowContext(m_GraphView.GraphWindow.position.position + m_MousePosition), m_GraphView.GraphWindow.GetAddNodeTypes(direction == Direction.Output, true),
                                                                        FilterWindow.FilterType.CascadingAttribute, m_GraphView.GraphWindow.GetAddNodeName(true), false, null, OnFilterWindowSelection, null,
                                                                        null,() => { m_GraphView.RemoveElement(this, true); });
                }
                else {
                    m_GraphView.RemoveElement(this, true);
                }
            }

            // These cleanup steps run on every outcome, so the graph menu, drag listeners and
            // panner are restored whether or not the link was made.
            m_GraphView.OnCanShowContextMenu -= CanShowContextMenu;

            GraphEventHandler.Invoke<bool, IConnectionSlot>(GraphEventType.TransitionStartStopDrag, false, null);

            m_GraphView.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            m_GraphView.GraphWindow?.rootVisualElement?.parent?.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            RemoveManipulator(m_ConnectionPanner);
        }

        /// <summary>
        /// Callback triggered whenever the filter window has selected an item.
        /// </summary>
        /// <param name="selectedObject">The selected object.</param>
        /// <param name="baseType">The type of object to base the selection on.</param>
        /// <param name="windowPosition">The position of the window.</param>
        private void OnFilterWindowSelection(object selectedObject, System.Type baseType, Vector2 windowPosition)
        {
            // The temporary dragged connection is removed first. A new connection object is then
            // built between real nodes.
            m_GraphView.RemoveElement(this, true);

            // Capture the node placement location and create a node from the select element.
            var position = m_GraphView.ContentViewContainer.WorldToLocal(windowPosition - m_GraphView.GraphWindow.position.position);

            var newNode = m_GraphView.AddNode(selectedObject, baseType, position);
            // The new node takes the place of whichever end was missing.
            var outputEditorNode = m_OutputSlot == null ? newNode : m_OutputSlot.EditorNode;
            var inputEditorNode = m_InputSlot == null ? newNode : m_InputSlot.EditorNode;
            // The new node stays unconnected when the graph refuses the connection.
            var connection = m_GraphView.GraphWindow.GraphEditor.CanConnect(outputEditorNode.RuntimeNode, inputEditorNode.RuntimeNode) ? m_GraphView.CreateConnection(outputEditorNode, inputEditorNode) : null;
            m_GraphView.Connect(connection);
            m_GraphView.GraphWindow.SerializeGraph(false, true);
        }

        /// <summary>
        /// Returns true if the point contains the line.
        /// </summary>
        /// <param name="localPoint">The local point to check.</param>
        /// <returns>True if the specified point contains the line.</returns>
        public override bool ContainsPoint(Vector2 localPoint)
        {
            // Convert the start and end points to local space.
            var outputTarget = EffectiveOutputSlot;
            var inputTarget = EffectiveInputSlot;
            var mainOutputPosition = (outputTarget != null && outputTarget.EditorNode != null) ? outputTarget.EditorNode.worldBound.position + new Vector2(outputTarget.EditorNode.worldBound.width / 2, outputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;
            var mainInputPosition = (inputTarget != null && inputTarget.EditorNode != null) ? inputTarget.EditorNode.worldBound.position + new Vector2(inputTarget.EditorNode.worldBound.width / 2, inputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;

            var startPosition = WorldToLocal(outputTarget == null ? m_MousePosition : outputTarget.GetPosition(mainInputPosition));
            var endPosition = m_GraphView.GraphWindow.GraphEditor.IsTree ?
                                                    WorldToLocal(inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition)) :
                                                    inputTarget != null && inputTarget.EditorNode != null ?
                                                    GetClosestSideLocation(startPosition, inputTarget.EditorNode) :
                                                    WorldToLocal(inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition));

            var lineWidth = m_Hover ? c_HoverLineWidth : c_DefaultLineWidth;
            // A point counts as a hit within half the line width of the centre line.
            var hoverWidth = lineWidth / 2f;
            if (m_GraphView.GraphWindow.GraphEditor.IsTree) {
                var minPoint = startPosition.y < endPosition.y ? startPosition : endPosition;
                // The first vertical segment runs from the upper end down to the shared rail
                // height.
                var height = Mathf.Abs(minPoint.y - GetGroupVerticalSplitPosition());

                // Find where the vertical lines will be drawn.
                var rect = new Rect(minPoint.x - hoverWidth, minPoint.y, lineWidth, height);
                if (rect.Contains(localPoint)) {
                    return true;
                }

                var x = startPosition.x < endPosition.x ? startPosition.x : endPosition.x;
                // The rail spans from the leftmost end, with a width equal to the horizontal gap
                // between the ends.
                rect = new Rect(x - hoverWidth, minPoint.y + height, Mathf.Abs(startPosition.x - endPosition.x), lineWidth);
                if (rect.Contains(localPoint)) {
                    return true;
                }

                var maxPoint = startPosition.y > endPosition.y ? startPosition : endPosition;
                // The second vertical segment runs from the rail down to the lower end.
                var diffY = Mathf.Abs((minPoint.y + height) - maxPoint.y);
                rect = new Rect(maxPoint.x - hoverWidth, minPoint.y + height, lineWidth, diffY);
                if (rect.Contains(localPoint)) {
                    return true;
                }
            } else {
                Vector2 controlPoint1, controlPoint2;
                GetBezierControlPoints(startPosition, endPosition, out controlPoint1, out controlPoint2);

                var arrowTangent = CalculateArrowTangent(startPosition, endPosition, controlPoint2);
                var hoverFactor = m_Hover ? 1.333f : 1f;
                var arrowSize = c_ArrowSize * hoverFactor;
                var adjustedEndPosition = endPosition - arrowTangent * ((inputTarget != null ? c_ArrowOffset : 0) + arrowSize);


                // Check if the point is near the bezier curve.
                float minDistance = float.MaxValue;
                // Here the curve is sampled 101 times rather than 21, because hit testing needs
                // finer spacing than bounds fitting.
                int segments = 100;
                for (int i = 0; i <= segments; i++) {
                    float t = i / (float)segments;
                    // Sampling ends at the shortened end point, so the curve test stops where the
                    // arrow starts.
                    Vector2 point = EvaluateBezier(startPosition, controlPoint1, controlPoint2, adjustedEndPosition, t);
                    float distance = Vector2.Distance(localPoint, point);
                    minDistance = Mathf.Min(minDistance, distance);
                }

                // Check if the point is near the arrow.
                // Calculate arrow points.
                var apex = endPosition - arrowTangent * (inputTarget != null ? c_ArrowOffset : 0);
                var baseCenter = apex - arrowTangent * (arrowSize);

                // Calculate perpendicular vector for arrow base.
                var normal = new Vector2(-arrowTangent.y, arrowTangent.x);
                var base1 = baseCenter + normal * (arrowSize * Mathf.Tan(c_ArrowAngle));
                var base2 = baseCenter - normal * (arrowSize * Mathf.Tan(c_ArrowAngle));

                var distanceToApex = Vector2.Distance(localPoint, apex);
                var distanceToBase1 = Vector2.Distance(localPoint, base1);
                var distanceToBase2 = Vector2.Distance(localPoint, base2);
                // The three arrow corners count as hits within half the line width, which catches
                // points just outside the triangle's edges.
                if (distanceToApex <= hoverWidth ||
                    distanceToBase1 <= hoverWidth ||
                    distanceToBase2 <= hoverWidth) {
                    return true;
                }

                // Calculate vectors and dot products once
                var v0 = base2 - apex;
                var v1 = base1 - apex;
                var v2 = localPoint - apex;

                float d00 = Vector2.Dot(v0, v0);
                float d01 = Vector2.Dot(v0, v1);
                float d02 = Vector2.Dot(v0, v2);
                float d11 = Vector2.Dot(v1, v1);
                float d12 = Vector2.Dot(v1, v2);

                // Barycentric coordinates
                float invDenom = 1 / (d00 * d11 - d01 * d01);
                float u = (d11 * d02 - d01 * d12) * invDenom;
                float v = (d00 * d12 - d01 * d02) * invDenom;

                if (u >= 0 && v >= 0 && u + v <= 1) {
                    return true;
                }
                return minDistance <= hoverWidth;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the input rect overlaps part of the line.
        /// </summary>
        /// <param name="rect">The rect that is being checked.</param>
        /// <returns>True if the rect overlaps part of the line.</returns>
        public override bool Overlaps(Rect rect)
        {
            // Convert the start and end points to local space.
            var outputTarget = EffectiveOutputSlot;
            var inputTarget = EffectiveInputSlot;
            var mainOutputPosition= (outputTarget != null && outputTarget.EditorNode != null) ? outputTarget.EditorNode.worldBound.position + new Vector2(outputTarget.EditorNode.worldBound.width / 2, outputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;
            var mainInputPosition = (inputTarget != null && inputTarget.EditorNode != null) ? inputTarget.EditorNode.worldBound.position + new Vector2(inputTarget.EditorNode.worldBound.width / 2, inputTarget.EditorNode.worldBound.height / 2) : m_MousePosition;

            var startPosition = WorldToLocal(outputTarget == null ? m_MousePosition : outputTarget.GetPosition(mainInputPosition));
            var endPosition = m_GraphView.GraphWindow.GraphEditor.IsTree ?
                                                    WorldToLocal(inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition)) :
                                                    inputTarget != null && inputTarget.EditorNode != null ?
                                                    GetClosestSideLocation(startPosition, inputTarget.EditorNode) :
                                                    WorldToLocal(inputTarget == null ? m_MousePosition : inputTarget.GetPosition(mainOutputPosition));

            // Check if the rect overlaps any part of the line
            var lineWidth = m_Hover ? c_HoverLineWidth : c_DefaultLineWidth;
            if (m_GraphView.GraphWindow.GraphEditor.IsTree) {
                var minPoint = startPosition.y < endPosition.y ? startPosition : endPosition;
                var height = Mathf.Abs(minPoint.y - GetGroupVerticalSplitPosition());

                // Find where the vertical lines will be drawn.
                var lineRect = new Rect(minPoint.x - lineWidth / 2, minPoint.y, lineWidth, height);
                if (lineRect.Overlaps(rect)) {
                    return true;
                }

                var x = startPosition.x < endPosition.x ? startPosition.x : endPosition.x;
                lineRect = new Rect(x - lineWidth / 2, minPoint.y + height, Mathf.Abs(startPosition.x - endPosition.x), lineWidth);
                if (lineRect.Overlaps(rect)) {
                    return true;
                }

                var maxPoint = startPosition.y > endPosition.y ? startPosition : endPosition;
                var diffY = Mathf.Abs((minPoint.y + height) - maxPoint.y);
                lineRect = new Rect(maxPoint.x - lineWidth / 2, minPoint.y + height, lineWidth, diffY);
                if (lineRect.Overlaps(rect)) {
                    return true;
                }
            } else {
                Vector2 controlPoint1, controlPoint2;
                GetBezierControlPoints(startPosition, endPosition, out controlPoint1, out controlPoint2);

                // Each segment is enclosed in a rect padded by the line width. The check is
                // conservative, so a marquee can select the link slightly outside its stroke.
                int segments = 100;
                for (int i = 0; i < segments; i++) {
                    float t = i / (float)segments;
                    float tNext = (i + 1) / (float)segments;
                    Vector2 p0 = EvaluateBezier(startPosition, controlPoint1, controlPoint2, endPosition, t);
                    Vector2 p1 = EvaluateBezier(startPosition, controlPoint1, controlPoint2, endPosition, tNext);
                    // Unlike ContainsPoint, this samples the curve up to the true end point, so
                    // the arrow region is included.
                    var lineRect = new Rect(Mathf.Min(p0.x, p1.x) - lineWidth / 2,
                                            Mathf.Min(p0.y, p1.y) - lineWidth / 2,
                                            Mathf.Abs(p1.x - p0.x) + lineWidth,
                                            Mathf.Abs(p1.y - p0.y) + lineWidth);
                    if (lineRect.Overlaps(rect)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Override the select method to support color.
        /// </summary>
        /// <param name="select">Should the element be selected?</param>
        protected override void Select(bool select)
        {
            base.Select(select);

            // Change the color to show the selection.
            m_Color = select ? SelectedColor : m_Active ? ActiveColor : DefaultColor;
            if (select) {
                BringToFront();
            } else if (!m_Active) {
                SendToBack();
            }

            if (m_Disabled) {
                m_Color *= DisabledMultiplier;
            }

            MarkDirtyRepaint();
        }

        /// <summary>
        /// Updates the color state.
        /// </summary>
        /// <param name="colorState">The color state to show.</param>
        /// <param name="transitionDuration">How long the transition is going to last.</param>
        public virtual void SetColorState(ColorState colorState, float transitionDuration = 0f)
        {
            // Identify is ignored, so neither colour nor ordering changes.
            if (colorState == ColorState.Identify) {
                return;
            }

            // Only the default and active states change the active flag.
            if (colorState == ColorState.Default || colorState == ColorState.Active) {
                // Any other state, such as Disabled, leaves the active flag as it was.
                m_Active = colorState == ColorState.Active;
            }

            // Active connections are drawn in front, disabled connections behind.
            if (m_Active) {
                BringToFront();
            } else if (colorState == ColorState.Disabled) {
                SendToBack();
            }

            // Cancel the original fade event.
            if (m_FadeScheduledEvent != null && m_FadeScheduledEvent.isActive) {
                m_FadeScheduledEvent.Pause();
                m_FadeScheduledEvent = null;
            }

            // Add a pulse effect when the graph is active.
            if (!m_GraphView.GraphWindow.GraphEditor.IsTree && colorState == ColorState.Active) {
                m_Color = ActiveColor;
                MarkDirtyRepaint();

                var startTime = Time.time;
                m_FadeScheduledEvent = schedule.Execute(() =>
                {
                    // Active non-tree links flash. The colour holds at ActiveColor for 0.3s,
                    // because the lerp value is negative and clamped, then fades to DefaultColor
                    // over the next 0.3s.
                    m_Color = Color.Lerp(ActiveColor, DefaultColor, ((Time.time - startTime - c_GraphFadeDelay) / c_GraphFadeDuration));
                    MarkDirtyRepaint();
                }).Every(10).StartingIn(30).Until(() => Time.time > startTime + c_GraphFadeDelay + c_GraphFadeDuration);
            } else {

                // Set the disabled color.
                if ((m_InputSlot != null && m_InputSlot.EditorNode != null && !m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyEnabled(m_InputSlot.EditorNode.RuntimeNode as ILogicNode)) // If the hierarchy is disabled then the input node is disabled.
                    || ((m_OutputSlot != null && m_OutputSlot.EditorNode != null && 
                        !m_GraphView.GraphWindow.Graph.IsNodeEnabled(m_OutputSlot.EditorNode.RuntimeNode is ILogicNode, m_GraphView.GraphWindow.GraphEditor.GetNodeIndex(m_OutputSlot.EditorNode.RuntimeNode))))) { // If the graph is not enabled stop the color being changed.
                    m_Disabled = true;
                } else {
                    m_Disabled = false;
                }

                // A selected link keeps its selection colour. Only the disabled flag is updated,
                // and Select applies it later.
                if (!m_Selected) {
                    var color = m_Active ? ActiveColor : DefaultColor;
                    if (m_Disabled) {
                        color *= DisabledMultiplier;
                    }

                    // Perform a transition over the duration.
                    if (transitionDuration > 0) {
                        var originalColor = m_Color;
                        var startTime = Time.time;
                        m_FadeScheduledEvent = schedule.Execute(() =>
                        {
                            // Lerp clamps t to [0, 1], so a late final update cannot overshoot the
                            // target colour.
                            m_Color = Color.Lerp(originalColor, color, (Time.time - startTime) / transitionDuration);
                            MarkDirtyRepaint();
                        }).Every(10).Until(() => Time.time > startTime + transitionDuration);
                    } else {
                        m_Color = color;
                        MarkDirtyRepaint();
                    }
                }
            }            
        }

        /// <summary>
        /// Updates the display state based on the parent node collapse state.
        /// </summary>
        private void UpdateCollapseState()
        {
            // The link is hidden when a collapsed ancestor hides its input node. m_InputSlot must
            // be set, which holds on both paths that subscribe.
            var collapsed = m_GraphView.GraphWindow.GraphEditor.IsNodeHierarchyCollapsed(m_InputSlot.EditorNode.RuntimeNode, false);
            style.display = collapsed ? DisplayStyle.None : DisplayStyle.Flex;
        }

        //Helper enum just meant for determining a closeness between sides.
        private enum NodeSide
        {
            Top,
            Bottom,
            Left,
            Right
        }
    }
}
