// Stand-in for the Unity editor: play mode, pause, editor callbacks and the host's editor tick.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public enum PlayModeStateChange
    {
        EnteredEditMode,
        ExitingEditMode,
        EnteredPlayMode,
        ExitingPlayMode
    }

    public enum PauseState
    {
        Paused,
        Unpaused
    }

    public sealed class EditorApplication
    {
        public delegate void CallbackFunction();
        public delegate void HierarchyWindowItemCallback(int instanceID, Rect selectionRect);

        private static bool s_WillChangePlaymode;
        private static bool s_IsPaused;

        public static CallbackFunction update;
        public static HierarchyWindowItemCallback hierarchyWindowItemOnGUI;
        public static Action<PlayModeStateChange> playModeStateChanged;
        public static Action<PauseState> pauseStateChanged;

        /// <summary>Entering play mode raises ExitingEditMode then EnteredPlayMode; leaving it ExitingPlayMode then EnteredEditMode.</summary>
        public static bool isPlaying
        {
            get => Application.isPlaying;
            set {
                if (value == Application.isPlaying) { return; }
                if (value) {
                    s_WillChangePlaymode = true;
                    playModeStateChanged?.Invoke(PlayModeStateChange.ExitingEditMode);
                    Application.isPlaying = true;
                    s_WillChangePlaymode = false;
                    playModeStateChanged?.Invoke(PlayModeStateChange.EnteredPlayMode);
                } else {
                    s_WillChangePlaymode = true;
                    playModeStateChanged?.Invoke(PlayModeStateChange.ExitingPlayMode);
                    Application.isPlaying = false;
                    s_WillChangePlaymode = false;
                    playModeStateChanged?.Invoke(PlayModeStateChange.EnteredEditMode);
                }
            }
        }

        /// <summary>True while playing, and while the editor is on its way into play mode.</summary>
        public static bool isPlayingOrWillChangePlaymode { get => Application.isPlaying ? !s_WillChangePlaymode : s_WillChangePlaymode; }

        public static bool isPaused
        {
            get => s_IsPaused;
            set {
                if (value == s_IsPaused) { return; }
                s_IsPaused = value;
                pauseStateChanged?.Invoke(value ? PauseState.Paused : PauseState.Unpaused);
            }
        }

        /// <summary>Pauses, then plays one frame of the game clock.</summary>
        public static void Step()
        {
            if (!Application.isPlaying) { return; }
            isPaused = true;
            Time.HostAdvance(Time.unscaledDeltaTime > 0 ? Time.unscaledDeltaTime : 0.02f);
            HostStepRequested = true;
        }

        /// <summary>Set by Step: the host plays the frame on its next tick and clears it.</summary>
        public static bool HostStepRequested { get; set; }

        /// <summary>Host hook: one editor frame. Runs update, OnInspectorUpdate of the open windows, then the UI tick.</summary>
        public static void HostTick(long milliseconds = 100)
        {
            Undo.IncrementCurrentGroup();
            update?.Invoke();
            foreach (var window in new List<EditorWindow>(EditorWindow.OpenWindows)) {
                if (window != null) { window.InvokeMessage("OnInspectorUpdate"); }
            }
            HostInput.Tick(milliseconds);
        }
    }
}
