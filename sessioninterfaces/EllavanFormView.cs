// Part of sessioninterfaces, missing from the tree and written from its caller 089 (the ELM provider's
// archiving page): the console's form view that tells its page when the scope tree is hidden or
// shown, and the table of images the console's nodes share (a key per image, its index in the
// snap-in's images).
using System.Collections.Generic;
using Microsoft.ManagementConsole;

namespace sessioninterfaces
{
    public delegate void ScopeTreeClickedHandler();

    public class EllavanFormView : FormView
    {
        public event ScopeTreeClickedHandler HideScopeTreeClicked;
        public event ScopeTreeClickedHandler ShowScopeTreeClicked;

        /// <summary>What the console does when the user hides (false: shows) the scope tree.</summary>
        public void OnScopeTreeClicked(bool hide)
        {
            ScopeTreeClickedHandler handler = hide ? HideScopeTreeClicked : ShowScopeTreeClicked;
            if (handler != null)
                handler();
        }
    }

    public static class ImagesLibrary
    {
        private static readonly Dictionary<string, object> images = new Dictionary<string, object>();

        public static bool ContainsKey(string key)
        {
            lock (images)
                return images.ContainsKey(key);
        }

        public static object GetValue(string key)
        {
            lock (images)
                return images[key];
        }

        public static void Add(string key, object value)
        {
            lock (images)
                images[key] = value;
        }
    }
}
