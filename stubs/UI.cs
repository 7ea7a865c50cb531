// A plain stand-in for Unity's UI, TextMeshPro and scene loading: it is not Unity, and holds only what
// the game's scripts and the example call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // >>>> The host builds each scene in code
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static void LoadScene(string name)
        {
            Engine.Clear();
            // Loads at once, unlike Unity, which waits a frame.
            scenes[name]();
        }
    }
}
