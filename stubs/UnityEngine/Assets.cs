// Stand-in for Unity's AssetBundle, Addressables and networking (a single-player host: the server and every authority are here).
// An asset bundle is read from a plain text listing: one asset a line as "Type name"; a GameObject's children follow,
// indented two spaces a level, as "name: Component ...", and "~state parameter time:value ..." gives its Animator a curve.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            List<GameObject> stack = new List<GameObject>();
            foreach (string raw in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                if (depth == 0)
                {
                    Object asset = words[0] == "GameObject" ? NewObject(words[1], words.Skip(2)) : words[0] switch
                    {
                        "Sprite" => new Sprite { name = words[1], texture = new Texture2D(1, 1) { name = words[1] } },
                        "Texture2D" => new Texture2D(1, 1) { name = words[1] },
                        "Material" => new Material(Shader.Find("Standard")) { name = words[1] },
                        _ => (Object)Activator.CreateInstance(Type(words[0]))
                    };
                    asset.name = words[1];
                    if (asset is GameObject root)
                    {
                        root.asset = true;
                        stack = new List<GameObject> { root };
                    }
                    bundle.assets.Add(asset);
                }
                else if (words[0].StartsWith("~"))
                {
                    var curves = stack[depth - 1].GetComponent<Animator>().curves;
                    string state = words[0].Substring(1);
                    if (!curves.ContainsKey(state)) curves[state] = new Dictionary<string, AnimationCurve>();
                    curves[state][words[1]] = new AnimationCurve(words.Skip(2).Select(k => k.Split(':'))
                        .Select(k => new Keyframe(float.Parse(k[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(k[1], System.Globalization.CultureInfo.InvariantCulture))).ToArray());
                }
                else
                {
                    GameObject child = NewObject(words[0].TrimEnd(':'), words.Skip(1));
                    child.transform.SetParent(stack[depth - 1].transform, false);
                    stack.RemoveRange(depth, stack.Count - depth);
                    stack.Add(child);
                }
            }
            foreach (GameObject root in bundle.assets.OfType<GameObject>())
            {
                RoR2.ChildLocator locator = root.GetComponent<RoR2.ChildLocator>();
                if (locator) locator.transformPairs = root.transform.Walk().Skip(1)
                    .Select(t => new RoR2.ChildLocator.NameTransformPair { name = t.name, transform = t }).ToArray();
            }
            return bundle;
        }

        static GameObject NewObject(string name, IEnumerable<string> components)
        {
            GameObject go = new GameObject(name.TrimEnd(':')) { asset = true };
            foreach (string c in components) go.AddComponent(Type(c));
            go.asset = false;
            return go;
        }

        static Type Type(string name) => typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == name && typeof(Object).IsAssignableFrom(t));
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        public T Result;
        public T WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    // Game assets are blank placeholders named after their path (see RoR2/GameAssets.cs).
    public static class Addressables
    {
        /// <summary>
        /// The asset already exists when the handle is returned, so WaitForCompletion just hands
        /// back Result, whereas Addressables loads in the background and blocks there until the
        /// load is done.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new AsyncOperationHandle<T> { Result = (T)(object)RoR2.GameAssets.Load(typeof(T), key.ToString()) };
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active => true;
        /// <summary>
        /// Spawn does nothing here, while in UNet it registers the object on the server and creates
        /// it on connected clients.
        /// </summary>
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool hasAuthority => true;
    }

    public class NetworkIdentity : Behaviour
    {
        public bool localPlayerAuthority;
        public bool hasAuthority => true;
    }

    public class NetworkWriter
    {
        internal readonly Queue<object> values = new Queue<object>();
        public void Write(int value) => values.Enqueue(value);
    }

    public class NetworkReader
    {
        readonly Queue<object> values;
        public NetworkReader(NetworkWriter writer) { values = new Queue<object>(writer.values); }
        public int ReadInt32() => (int)values.Dequeue();
    }
}
