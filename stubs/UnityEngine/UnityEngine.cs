// A plain stand-in for the Unity engine, which cannot run here. It holds only what
// src/GalroLioSDK.cs calls (MonoBehaviour, GameObject with its name constructor and
// AddComponent<T>(), Object.DontDestroyOnLoad) and PlayerLoop.RunFrame, which runs one frame
// as Unity's player loop does. It is not Unity and does nothing else of it.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// The stand-in loads no scenes, so every object already lives for the whole run.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            PlayerLoop.sComponents.Add(component);
            return component;
        }
    }

    /// <summary>
    /// Stand-in only: the frames that Unity's player loop would run.
    /// </summary>
    public static class PlayerLoop
    {
        internal readonly static List<MonoBehaviour> sComponents = new List<MonoBehaviour>();

        /// <summary>
        /// Calls Update, private or not, on every component added so far, in the order they were
        /// added, and returns how many components have one.
        /// </summary>
        public static int RunFrame()
        {
            int updated = 0;
            foreach (MonoBehaviour component in sComponents.ToArray())
            {
                MethodInfo update = component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (update != null)
                {
                    update.Invoke(component, null);
                    updated++;
                }
            }
            return updated;
        }
    }
}
