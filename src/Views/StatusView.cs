/*
 * StatusView is a toolbar strip that adds itself to the graph window's vertical layout and shows
 * play, pause and step controls centered above an error counter. The constructor builds every
 * element first and only then calls DisplayErrors and UpdateControlButtons, because both of those
 * methods use the stored fields. The view refreshes itself through subscriptions to the graph
 * editor's error check and the editor's play and pause events, so the controls follow state
 * changes made elsewhere in Unity. OnDestroy, run when the window closes, removes each of those
 * subscriptions.
 */
namespace Opsive.GraphDesigner.Editor.Views
{
    using UnityEngine;
    using UnityEngine.UIElements;
    using UnityEditor;
    using Opsive.GraphDesigner.Editor.Elements;
    using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

    /// <summary>
    /// Shows the play mode state of the graph and any errors.
    /// </summary>
    public class StatusView : VisualElement
    {
        /// <summary>
        /// Asset GUIDs that EditorUtility.LoadAsset resolves to textures. Each control has a light
        /// and a dark variant, and EditorGUIUtility.isProSkin picks between them.
        /// </summary>
        private const string c_PlayLightIconGuid = "6540da9e2ae732c43b5ddd7eec9d7e2f";
        private const string c_PlayDarkIconGuid = "3d7e5db506665a04e80009e543ae5bab";
        private const string c_StopLightIconGuid = "902d4bb0b29289e45b3a2b172d5c2758";
        private const string c_StopDarkIconGuid = "f47d0bff9e60cd04ca7d6e66120cdc9d";
        private const string c_PauseLightIconGuid = "11a7234d91f4d8f42b93dd00c022cca4";
        private const string c_PauseDarkIconGuid = "d254f8eb4bf629c42a2458b27ec63ae4";
        private const string c_StepLightIconGuid = "ee7114315133e1b4eb826990014700ee";
        private const string c_StepDarkIconGuid = "e8f2e204fc31abf45a6672bb76870862";

        /// <summary>
        /// The window is kept so that OnDestroy can unsubscribe from the same GraphEditor and
        /// window instances the constructor subscribed to.
        /// </summary>
        private GraphWindow m_GraphWindow;
        private IconButton m_PlayButton;
        private IconButton m_PauseButton;
        private IconButton m_StepButton;
        private VisualElement m_ErrorContainer;
        /// <summary>
        /// The error count is a Button rather than a label, so clicking the text opens the
        /// ErrorWindow just as the icon does.
        /// </summary>
        private Button m_ErrorText;

        /// <summary>
        /// StatusView constructor.
        /// </summary>
        /// <param name="graphWindow">The graph window that this status view belongs to.</param>
        public StatusView(GraphWindow graphWindow)
        {
            m_GraphWindow = graphWindow;
            // Constructing the view is enough to show it, because the view inserts itself into the
            // window here.
            m_GraphWindow.VerticalLayout.Add(this);

            name = "status-toolbar";
            style.marginRight = 12;
            AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");
            AddToClassList(EditorGUIUtility.isProSkin ? "status-toolbar-dark" : "status-toolbar-light");
            var layout = new VisualElement();
            layout.AddToClassList("horizontal-layout");
            layout.style.flexGrow = 1;
            layout.style.justifyContent = Justify.Center;
            // With absolute position and left and right set to 0, the button row spans the full
            // width and stays centered regardless of the error container, which sits in normal
            // flow.
            layout.style.position = Position.Absolute;
            layout.style.left = 0;
            layout.style.right = 0;
            Add(layout);

            m_PlayButton = new IconButton(EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_PlayDarkIconGuid : c_PlayLightIconGuid), IconButton.ButtonStyle.NoBorder);
            m_PlayButton.AddToClassList("link-cursor");
            m_PlayButton.Image.AddToClassList("link-cursor");
            m_PlayButton.style.paddingTop = m_PlayButton.style.paddingBottom = 1;
            // Toggles play mode, either requesting play or requesting stop. Unity may not apply
            // the change right away, so the playModeStateChanged subscription below refreshes the
            // icons again once the state really changes.
            m_PlayButton.clicked += () =>
            {
                if (Application.isPlaying) {
                    EditorApplication.isPlaying = false;
                } else {
                    EditorApplication.isPlaying = true;
                }
                UpdateControlButtons();
            };
            layout.Add(m_PlayButton);

            m_PauseButton = new IconButton(EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_PauseDarkIconGuid : c_PauseLightIconGuid), IconButton.ButtonStyle.NoBorder);
            m_PauseButton.AddToClassList("link-cursor");
            m_PauseButton.Image.AddToClassList("link-cursor");
            m_PauseButton.style.paddingTop = m_PauseButton.style.paddingBottom = 1;
            m_PauseButton.clicked += () =>
            {
                // Pause toggles even outside play mode; only the tint in UpdateControlButtons
                // reflects the flag.
                EditorApplication.isPaused = !EditorApplication.isPaused;
                UpdateControlButtons();
            };
            layout.Add(m_PauseButton);

            m_StepButton = new IconButton(EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_StepDarkIconGuid : c_StepLightIconGuid), IconButton.ButtonStyle.NoBorder);
            m_StepButton.AddToClassList("link-cursor");
            m_StepButton.Image.AddToClassList("link-cursor");
            m_StepButton.style.paddingTop = m_StepButton.style.paddingBottom = 1;
            m_StepButton.clicked += () =>
            {
                // Stepping is guarded here as well as by SetEnabled, so a click outside play mode
                // does nothing.
                if (Application.isPlaying) {
                    EditorApplication.Step();
                }
            };
            layout.Add(m_StepButton);

            m_ErrorContainer = new VisualElement();
            m_ErrorContainer.AddToClassList("horizontal-layout");
            // FlexEnd pushes the error icon and text to the end of the toolbar, away from the
            // centered controls.
            m_ErrorContainer.style.alignSelf = Align.FlexEnd;
            Add(m_ErrorContainer);
            var errorIcon = new IconButton(EditorUtility.LoadAsset<Texture>(ErrorWindow.ErrorIcon), IconButton.ButtonStyle.NoBorder);
            errorIcon.AddToClassList("link-cursor");
            errorIcon.Image.AddToClassList("link-cursor");
            errorIcon.style.paddingTop = errorIcon.style.paddingBottom = 1;
            errorIcon.clicked += () =>
            {
                ErrorWindow.ShowWindow();
            };
            m_ErrorContainer.Add(errorIcon);
            m_ErrorText = new Button();
            m_ErrorText.name = "no-border-button";
            m_ErrorText.AddToClassList("link-cursor");
            m_ErrorText.style.paddingLeft = 0;
            // The negative margin tightens the gap between the text and the error icon.
            m_ErrorText.style.marginLeft = -2;
            m_ErrorText.clicked += () =>
            {
                ErrorWindow.ShowWindow();
            };
            m_ErrorContainer.Add(m_ErrorText);

            // These subscriptions are removed in OnDestroy. The static EditorApplication events
            // would otherwise keep referencing this view after its window closes.
            m_GraphWindow.GraphEditor.OnCheckForErrors += DisplayErrors;
            m_GraphWindow.OnWindowClose += OnDestroy;

            // The controls need to be automatically updated when the state changes externally from the interface.
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
            EditorApplication.pauseStateChanged += OnPauseStateChanged;

            // Initialize the interface.
            DisplayErrors();
            UpdateControlButtons();
        }

        /// <summary>
        /// Updates the play, pause, and step buttons.
        /// </summary>
        private void UpdateControlButtons()
        {
            // While playing, the play button shows the stop icon, since a click will then exit
            // play mode.
            if (Application.isPlaying) {
                m_PlayButton.Image.image = EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_StopDarkIconGuid : c_StopLightIconGuid);
            } else {
                m_PlayButton.Image.image = EditorUtility.LoadAsset<Texture>(EditorGUIUtility.isProSkin ? c_PlayDarkIconGuid : c_PlayLightIconGuid);
            }
            // Step is only meaningful during play, so it is disabled and drawn at half alpha
            // otherwise. Pause is instead tinted gray while paused.
            m_StepButton.SetEnabled(Application.isPlaying);
            m_PauseButton.Image.tintColor = EditorApplication.isPaused ? new Color(0.8f, 0.8f, 0.8f, 1) : Color.white;
            m_StepButton.Image.tintColor = (Application.isPlaying ? Color.white : new Color(1, 1, 1, 0.5f));
        }

        /// <summary>
        /// Called when the play mode state has changed.
        /// </summary>
        /// <param name="state">The new play mode state.</param>
        private void OnPlayModeStateChanged(PlayModeStateChange state)
        {
            UpdateControlButtons();
        }

        /// <summary>
        /// Called when the pause state has changed.
        /// </summary>
        /// <param name="state">The new pause state.</param>
        private void OnPauseStateChanged(PauseState state)
        {
            UpdateControlButtons();
        }

        /// <summary>
        /// Display any errors from the graph.
        /// </summary>
        private void DisplayErrors()
        {
            // With no graph loaded the counter is hidden. Its text is left as it was, and it is
            // only reset on the branch below.
            if (m_GraphWindow.Graph == null) {
                m_ErrorContainer.style.display = DisplayStyle.None;
                return;
            }

            // Display the number of errors if they exist.
            var errors = m_GraphWindow.GraphEditor.GetErrors();
            if (errors == null || errors.Count == 0) {
                m_ErrorContainer.style.display = DisplayStyle.None;
                m_ErrorText.text = string.Empty;
            } else {
                m_ErrorContainer.style.display = DisplayStyle.Flex;
                // Pluralizes by count. For example, 1 yields "1 Error" and 3 yields "3 Errors";
                // zero never reaches this line.
                m_ErrorText.text = string.Format("{0} Error{1}", errors.Count, errors.Count > 1 ? "s" : string.Empty);
            }
        }

        /// <summary>
        /// Called when the view is being destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // Mirrors every subscription made in the constructor, so no handler fires on this view
            // after the window closes.
            m_GraphWindow.GraphEditor.OnCheckForErrors -= DisplayErrors;
            m_GraphWindow.OnWindowClose -= OnDestroy;

            EditorApplication.playModeStateChanged -= OnPlayModeStateChanged;
            EditorApplication.pauseStateChanged -= OnPauseStateChanged;
        }
    }
}
