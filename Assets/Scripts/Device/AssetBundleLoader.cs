using System.Collections;
using UnityEngine;
using MelbeRel.Common;

namespace Melberel.Mobile.Util
{
    /// <summary>Downloads an asset bundle (cached by url and version) and takes one asset of type T out of it.</summary>
    public class AssetBundleLoader
    {
        private const string TAG = "AssetBundleLoader";

        /// <summary>The asset last loaded, null when the load failed.</summary>
        public UnityEngine.Object Obj { get; private set; }

        /// <summary>
        /// Coroutine: loads the bundle at url and keeps the asset called name (the bundle's main asset when name is
        /// empty, or its first asset of type T when no asset has that name) in Obj, then calls onLoaded.
        /// isNewUrl: skip the cache and download again. manifest: unused (the bundles have no dependencies).
        /// </summary>
        public IEnumerator LoadBundle<T>(string url, int version, string name, string manifest, bool isNewUrl, VoidToVoidCallBack onLoaded) where T : UnityEngine.Object
        {
            // Cleared first so that a failed load leaves Obj null rather than the previous asset.
            Obj = null;
            // A plain WWW bypasses the cache, and version is only used on the cached path.
            WWW www = isNewUrl ? new WWW(url) : WWW.LoadFromCacheOrDownload(url, version);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                LogUtil.E(TAG, "LoadBundle() GOT error:{0} for url:{1}.", www.error, url);
            }
            else
            {
                AssetBundle bundle = www.assetBundle;
                if (bundle == null)
                {
                    LogUtil.E(TAG, "LoadBundle() GOT no asset bundle from url:{0}.", url);
                }
                else
                {
                    UnityEngine.Object asset = string.IsNullOrEmpty(name) ? bundle.mainAsset : bundle.LoadAsset(name, typeof(T));
                    // This also catches a main or named asset of another type, falling back to the
                    // first asset of type T.
                    if (!(asset is T))
                    {
                        UnityEngine.Object[] all = bundle.LoadAllAssets(typeof(T));
                        asset = (all != null && all.Length > 0) ? all[0] : null;
                    }
                    Obj = asset as T;
                    // Unload(false) frees the bundle but leaves the loaded asset alive in Obj.
                    bundle.Unload(false);
                }
            }
            www.Dispose();

            // onLoaded runs on every outcome, so callers tell failure by Obj being null.
            if (onLoaded != null)
                onLoaded();
        }
    }
}
