// Stand-in for the Unity engine (UnityEngine): the frame loop the example drives (EngineLoop), Time and Input. Not the engine; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingLevel;
        internal static AsyncOperation pendingOp;
        static float fixedTime; // game time not yet stepped through by FixedUpdate
        static readonly Queue<Action> touches = new Queue<Action>();

        public static event Action FrameTick;

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }
        public static void MarkPrefabHolder(Type t) { Engine.prefabHolders.Add(t); }

        /// <summary>Live root objects of the scene (active or not), in creation order.</summary>
        public static GameObject[] RootObjects
        {
            get { var l = new List<GameObject>(); foreach (GameObject g in Engine.objects) if (!g.destroyed && g.transform.parentRef == null) l.Add(g); return l.ToArray(); }
        }

        /// <summary>A touch's events, raised in the next frame before the scripts' Update, as the UI manager raises them: a script's exception is logged and the frame goes on.</summary>
        public static void Touch(Action events) { touches.Enqueue(events); }

        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("No scene registered as " + name);
            foreach (GameObject g in RootObjects) Engine.DestroyNow(g);
            Engine.objects.RemoveAll(g => g.destroyed);
            Engine.building++;
            try
            {
                build();
                for (int i = 0; i < Engine.objects.Count; i++)
                    foreach (Component c in Engine.objects[i].components.ToArray()) if (c is MonoBehaviour mb) Engine.Fill(mb);
                Engine.DropReplaced();
            }
            finally { Engine.building--; Engine.built.Clear(); }
            foreach (GameObject g in RootObjects) Engine.Sync(g);
        }

        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.smoothDeltaTime = Time.deltaTime;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Input.NextFrame();

            GameObject[] objs = Engine.objects.ToArray();
            foreach (GameObject g in objs)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.onEnabled && !mb.started && !mb.destroyed) { mb.started = true; Engine.Message(mb, "Start"); }
            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime) Each(objs, "FixedUpdate");
            while (touches.Count > 0)
            {
                try { touches.Dequeue()(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Each(objs, "Update");
            Engine.RunTimers();
            Engine.RunRoutines(false);
            FrameTick?.Invoke();
            Each(objs, "LateUpdate");
            Engine.RunRoutines(true);

            foreach (KeyValuePair<Object, float> d in Engine.doomed.ToArray())
                if (d.Value <= Time.time) { Engine.doomed.Remove(d); Engine.DestroyNow(d.Key); }
            Engine.objects.RemoveAll(g => g.destroyed);

            if (pendingLevel != null)
            {
                string level = pendingLevel; AsyncOperation op = pendingOp;
                pendingLevel = null; pendingOp = null;
                LoadScene(level);
                if (op != null) op.isDone = true;
            }
        }

        static void Each(GameObject[] objs, string message)
        {
            foreach (GameObject g in objs)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.started && mb.onEnabled && !mb.destroyed) Engine.Message(mb, message);
        }

        public static void Quit()
        {
            foreach (GameObject g in Engine.objects.ToArray())
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Message(mb, "OnApplicationQuit");
            PlayerPrefs.Save(); // Unity writes the PlayerPrefs when the game quits
        }

        public static void Reset()
        {
            foreach (GameObject g in RootObjects) Engine.DestroyNow(g);
            Engine.objects.Clear();
            Engine.routines.Clear();
            Engine.timers.Clear();
            Engine.doomed.Clear();
            scenes.Clear();
            touches.Clear();
            pendingLevel = null; pendingOp = null; fixedTime = 0;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.smoothDeltaTime = Time.realtimeSinceStartup = 0;
            Time.timeScale = 1; Time.frameCount = 0;
            Input.Clear();
            PlayerPrefs.Load(); // the game starts again with what it saved
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }
    public sealed class Gyroscope
    {
        public bool enabled;
        public Vector3 rotationRate;
    }

    public static class Input
    {
        static bool pressed, downNext, upNext, down, up;
        public static Vector3 mousePosition { get; private set; }
        static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static readonly Gyroscope gyro = new Gyroscope();

        /// <summary>Sets the simulated pointer; Down/Up read true during the next frame after a change.</summary>
        public static void SimulatePointer(Vector3 screenPos, bool isPressed)
        {
            mousePosition = screenPos;
            if (isPressed && !pressed) downNext = true;
            if (!isPressed && pressed) upNext = true;
            pressed = isPressed;
        }
        /// <summary>Sets the simulated touches of the frames to come; none when all fingers are lifted.</summary>
        public static void SimulateTouches(params Touch[] now) => touches = now;
        internal static void NextFrame() { down = downNext; up = upNext; downNext = upNext = false; }
        internal static void Clear() { pressed = downNext = upNext = down = up = false; mousePosition = Vector3.zero; touches = new Touch[0]; }

        public static bool GetMouseButton(int button) => button == 0 && (pressed || down);
        public static bool GetButton(string name) => pressed || down;
        public static bool GetButtonDown(string name) => down;
        public static bool GetButtonUp(string name) => up;
        public static float GetAxis(string name) => 0;
    }
}
