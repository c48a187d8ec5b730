using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GarleRix.Scripting
{
    public static class SObjects
    {
        /// <summary>
        /// The GameObject itself, or the one a component sits on; null for anything else.
        /// </summary>
        public static GameObject GameObjectOf(Object obj)
        {
            if (obj is GameObject go)
                return go ? go : null;
            if (obj is Component component)
                return component ? component.gameObject : null;
            return null;
        }
    }

    /// <summary>
    /// Ids for the objects a script's state refers to. An object of the script's scene is named
    /// by its path of sibling indices from the scene's roots, "p:0/3/1", plus "#Type:n" for the
    /// n-th component of that type; an asset the graph refers to is "a:n", its place among the
    /// graph's objects. A game may add its own id forms.
    /// </summary>
    public class SObjectIds
    {
        private readonly SGraph _graph;
        private readonly Scene _scene;
        private List<Object> _assets;

        public SObjectIds(SGraph graph, Scene scene)
        {
            _graph = graph;
            _scene = scene;
        }

        public string GetId(Object obj)
        {
            if (!obj)
                return "";
            if (TryGetCustomId(obj, out string id))
                return id;
            GameObject go = SObjects.GameObjectOf(obj);
            if (go != null && go.scene == _scene)
            {
                var path = new List<int>();
                for (Transform t = go.transform; t != null; t = t.parent)
                    path.Add(t.parent != null ? t.GetSiblingIndex() : System.Array.IndexOf(_scene.GetRootGameObjects(), t.gameObject));
                path.Reverse();
                return "p:" + string.Join("/", path) + (obj is Component component ? ComponentSuffix(component) : "");
            }
            int asset = Assets.IndexOf(obj);
            return asset >= 0 ? "a:" + asset : "";
        }

        public Object Resolve(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            if (TryResolveCustom(id, out Object obj))
                return obj;
            if (id.StartsWith("a:"))
            {
                return int.TryParse(id.Substring(2), out int asset) && asset < Assets.Count ? Assets[asset] : null;
            }
            if (!id.StartsWith("p:"))
                return null;
            SplitComponent(id, out string path, out string type, out int index);
            GameObject[] roots = _scene.GetRootGameObjects();
            Transform current = null;
            foreach (string part in path.Substring(2).Split('/'))
            {
                if (!int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) || i < 0)
                    return null;
                if (current == null)
                {
                    if (i >= roots.Length)
                        return null;
                    current = roots[i].transform;
                }
                else
                {
                    if (i >= current.childCount)
                        return null;
                    current = current.GetChild(i);
                }
            }
            if (current == null)
                return null;
            return type != null ? FindComponent(current.gameObject, type, index) : current.gameObject;
        }

        protected virtual bool TryGetCustomId(Object obj, out string id)
        {
            id = null;
            return false;
        }

        protected virtual bool TryResolveCustom(string id, out Object obj)
        {
            obj = null;
            return false;
        }

        /// <summary>
        /// "#Type:n" for the n-th component of its type on its GameObject.
        /// </summary>
        protected static string ComponentSuffix(Component component)
        {
            Component[] same = component.GetComponents(component.GetType()).Where(c => c.GetType() == component.GetType()).ToArray();
            return "#" + component.GetType().Name + ":" + System.Array.IndexOf(same, component);
        }

        /// <summary>
        /// Takes the component suffix off an id: type is null when the id names a GameObject.
        /// </summary>
        protected static void SplitComponent(string id, out string path, out string type, out int index)
        {
            int hash = id.LastIndexOf('#');
            if (hash < 0)
            {
                path = id;
                type = null;
                index = 0;
                return;
            }
            path = id.Substring(0, hash);
            string suffix = id.Substring(hash + 1);
            int colon = suffix.LastIndexOf(':');
            type = colon < 0 ? suffix : suffix.Substring(0, colon);
            index = colon < 0 || !int.TryParse(suffix.Substring(colon + 1), out int i) ? 0 : i;
        }

        protected static Component FindComponent(GameObject go, string type, int index)
        {
            Component[] matches = go.GetComponents<Component>().Where(c => c != null && c.GetType().Name == type).ToArray();
            return index >= 0 && index < matches.Length ? matches[index] : null;
        }

        private List<Object> Assets
        {
            get
            {
                if (_assets == null)
                {
                    var collected = new List<KeyValuePair<string, Object>>();
                    foreach (SNode node in _graph.Nodes)
                        node.CollectObjects(collected);
                    _assets = collected.Select(pair => pair.Value).ToList();
                }
                return _assets;
            }
        }
    }
}
