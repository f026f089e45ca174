// Stand-in for the game engine (UnityEngine).
using System;
using System.IO;

namespace UnityEngine
{
    public class Object { }

    public class MonoBehaviour : Object { }

    public class Sprite : Object { }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color black => new Color(0, 0, 0, 1);
    }

    public record struct Color32(byte r, byte g, byte b, byte a);

    public static class Application
    {
        /// <summary>
        /// A PersistentData folder under the working directory, not Unity's per-user application
        /// data folder.
        /// </summary>
        public static string persistentDataPath => Path.GetFullPath("PersistentData");
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceSprite { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }
}
