// Stand-in for the Unity engine: only the members that RMLauncher's scripts, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine to its end at once, on the calling thread.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                WaitForSeconds wait = routine.Current as WaitForSeconds;
                if (wait != null)
                {
                    // This blocks the calling thread for the whole wait, whereas Unity resumes the
                    // coroutine on a later frame.
                    Thread.Sleep((int)(wait.seconds * 1000));
                }
            }
        }
    }

    public class GameObject
    {
        List<Component> components = new List<Component>();
        /// <summary>
        /// A new object starts inactive in this stub, whereas in Unity a newly created GameObject
        /// is active.
        /// </summary>
        public bool activeSelf { get; private set; }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// A name that matches no parameterless method on any component is skipped silently here,
        /// whereas Unity's SendMessage by default reports an error when nothing receives the
        /// message.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, null);
                }
            }
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Screen
    {
        // No window here.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
        }
    }

    public static class Application
    {
        public static event Action quitting;

        // No browser here.
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        /// <summary>
        /// In this stub Quit only raises quitting; in Unity it also shuts the player down.
        /// </summary>
        public static void Quit()
        {
            if (quitting != null)
            {
                quitting();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Slider : Component
    {
        public float value;
        public float maxValue;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandlerFile
    {
        internal string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }
    }

    public class UnityWebRequestAsyncOperation
    {
    }

    public class UnityWebRequest
    {
        public const string kHttpVerbGET = "GET";
        public enum Result { Success, ConnectionError, ProtocolError }

        string url;
        public string method;
        public DownloadHandlerFile downloadHandler;
        public Result result;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        // Does the GET at once and writes the body to the handler's file.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(downloadHandler.path)));
                new WebClient().DownloadFile(url, downloadHandler.path);
                result = Result.Success;
            }
            catch (WebException e)
            {
                result = e.Response is HttpWebResponse ? Result.ProtocolError : Result.ConnectionError;
            }
            return new UnityWebRequestAsyncOperation();
        }
    }
}
