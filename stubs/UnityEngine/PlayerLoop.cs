// Not an engine type: the stand-in's own driving surface (the engine's player loop, level loading, input devices and the data Resources holds), for tests and the start program.
using System;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        // How a level is built when a script loads it by name.
        public static Action<string> LevelBuilder;

        // What the engine's data (prefabs and the like) holds at a Resources path, as a test builds it.
        public static readonly System.Collections.Generic.Dictionary<string, Object> Assets = new System.Collections.Generic.Dictionary<string, Object>();

        // Set by Application.Quit.
        public static bool QuitRequested { get; internal set; }

        // One frame: pending Starts, FixedUpdate for each fixedDeltaTime of scaled time elapsed, Update, coroutines,
        // LateUpdate, each enabled camera's render (OnPostRender to the scripts on its object), then the deferred
        // destroys, then a pending level load.
        public static void RunFrame(float deltaTime)
        {
            Time.s_frame++;
            Time.s_deltaTime = deltaTime * Time.timeScale;
            Time.s_time += Time.s_deltaTime;
            Time.s_realtime += deltaTime;
            MonoBehaviour.RunStarts();
            while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
            {
                Time.s_fixedTime += Time.fixedDeltaTime;
                Time.s_inFixedUpdate = true;
                try { MonoBehaviour.RunAll(Messages.FixedUpdate); }
                finally { Time.s_inFixedUpdate = false; }
            }
            MonoBehaviour.RunAll(Messages.Update);
            Coroutine.RunAll();
            MonoBehaviour.RunAll(Messages.LateUpdate);
            foreach (Camera camera in Object.FindObjectsOfType(typeof(Camera)))
                if (camera.enabled) MonoBehaviour.PostRender(camera.gameObject);
            Object.DestroyPending();
            Application.LoadPending();
            Input.EndFrame();
        }

        // What a keyboard or pad would do.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.s_keys.Add(key);
            else Input.s_keys.Remove(key);
        }

        public static void SetButton(string name, bool down)
        {
            if (down) Input.s_buttons.Add(name);
            else Input.s_buttons.Remove(name);
        }

        public static void SetAxis(string name, float value) { Input.s_axes[name] = value; }
    }
}
