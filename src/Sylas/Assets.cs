/*
 * Loads the mod's embedded asset bundle and its sound bank from the assembly's manifest resources.
 * PopulateAssets must run before any call to Load, since Load reads MainAssetBundle directly.
 */
using System;
using System.Reflection;
using R2API;
using UnityEngine;

namespace Sylas
{
    internal class Assets
    {
        public static AssetBundle MainAssetBundle = null;

        public static T Load<T>(string name) where T : UnityEngine.Object
        {
            return MainAssetBundle.LoadAsset<T>(name);
        }

        public static void PopulateAssets()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The bundle is loaded only once. Later calls keep the bundle that is already loaded.
            if (MainAssetBundle == null)
            {
                // The resource name resolves to "Sylas.AssetBundle.sylasassets".
                using (var assetStream = assembly.GetManifestResourceStream("Sylas.AssetBundle." + "Sylas".ToLower() + "assets"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }
            // Unlike the bundle, the sound bank is read and added to SoundAPI on every call to
            // PopulateAssets.
            using (var assetStream = assembly.GetManifestResourceStream("Sylas.Sylas.bnk"))
            {
                var data = new byte[assetStream.Length];
                assetStream.Read(data, 0, data.Length);
                SoundAPI.SoundBanks.Add(data);
            }
        }
    }
}
