/*
 * Downloads asset bundles through WWW and hands out asynchronous load operations that a coroutine
 * can yield on. Static calls such as Initialize and LoadAssetAsync queue a download keyed by
 * bundle name and add an operation to a shared list. Each frame, the single AssetBundleManager
 * object's Update moves finished downloads into the loaded table or the error table, then ticks
 * every operation and drops it once its Update returns false. An operation polls
 * GetLoadedAssetBundle until its bundle appears, then starts the Unity asset request. Initialize
 * has to run first, since only it creates the manager object whose Update drives all of this.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace AssetBundles {
    /// <summary>
    /// Base for operations that the manager ticks and a coroutine yields on: as an IEnumerator,
    /// MoveNext returns true until IsDone, so yield return on an operation waits frame by frame,
    /// and Current is always null.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator {
        public abstract bool Update();
        public abstract bool IsDone();

        #region IEnumerator
        public object Current {
            get {
                return null;
            }
        }

        public bool MoveNext() {
            return !IsDone();
        }

        public void Reset() {
        }
        #endregion
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation {
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }

    /// <summary>
    /// Wraps an object already at hand: IsDone is true at once, Update returning false makes the
    /// manager drop it on its first tick, and GetAsset gives the object cast to T, or null when it
    /// is not a T.
    /// </summary>
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation {
        UnityEngine.Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject) {
            m_SimulatedObject = simulatedObject;
        }

        public override bool Update() {
            //noop
            return false;
        }

        public override bool IsDone() {
            return true;
        }
        public override T GetAsset<T>() {
            return m_SimulatedObject as T;
        }
    }

    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation {
        protected string m_AssetBundleName;
        protected string m_AssetName;
        protected string m_DownloadingError;
        protected System.Type m_Type;
        /// <summary>
        /// Stays null until the bundle is loaded; a non-null request is what marks the asset load
        /// as started, and both GetAsset and IsDone read it.
        /// </summary>
        protected AssetBundleRequest m_Request = null;

        public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type) {
            m_AssetBundleName = bundleName;
            m_AssetName = assetName;
            m_Type = type;
        }

        public override T GetAsset<T>() {
            if (m_Request != null && m_Request.isDone)
                return m_Request.asset as T;
            else
                return null;
        }

        // Returns true while the bundle is still loading; once it is there the asset request starts.
        public override bool Update() {
            // Once the request exists the manager may drop this operation, because the request
            // finishes by itself and IsDone reads it directly.
            if (m_Request != null)
                return false;

            // The error is kept so IsDone can end the operation after a failed download; while the
            // bundle is still downloading, both the bundle and the error come back null and the
            // operation stays in the list.
            LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle != null) {
                m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
                return false;
            }
            else {
                return true;
            }
        }

        public override bool IsDone() {
            // A failed download ends the operation with no asset.
            if (m_Request == null && m_DownloadingError != null) {
                Debug.LogError(m_DownloadingError);
                return true;
            }

            return m_Request != null && m_Request.isDone;
        }
    }

    /// <summary>
    /// Runs the base step each tick but returns false only after the asset request has finished, so
    /// the manager keeps ticking it until then; on finishing, it hands the loaded object to
    /// AssetBundleManifestObject.
    /// </summary>
    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type)
            : base(bundleName, assetName, type) {
        }

        public override bool Update() {
            // The base return value is not used, because this operation has to stay listed past
            // the request start in order to hand over the asset when it completes.
            base.Update();

            if (m_Request != null && m_Request.isDone) {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }
            else
                return true;
        }
    }

    /// <summary>
    /// Pairs a loaded bundle with a reference count that starts at 1, for the LoadAssetBundle call
    /// that began its download.
    /// </summary>
    public class LoadedAssetBundle {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle) {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }

    /// <summary>
    /// Loads asset bundles and the assets in them, as Unity's AssetBundle manager sample does. The scripts give each
    /// bundle's own URL to SetSourceAssetBundleURL and then Initialize the bundle by name, so a bundle is loaded from
    /// the URL set last; there is no manifest of dependencies.
    /// </summary>
    public class AssetBundleManager : MonoBehaviour {
        /// <summary>
        /// Read when a download is queued, not when it finishes, so changing it later does not
        /// redirect a download already under way.
        /// </summary>
        static string m_BaseDownloadingURL = "";
        static AssetBundleManager s_Instance;
        /// <summary>
        /// A name sits in at most one of the loaded and downloading tables: LoadAssetBundle skips
        /// names found in either, and Update takes a name out of the downloading table when its
        /// download ends.
        /// </summary>
        static Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        static Dictionary<string, WWW> m_DownloadingWWWs = new Dictionary<string, WWW>();
        static Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        /// <summary>
        /// Ticked in list order each frame; an operation leaves the list as soon as its Update
        /// returns false.
        /// </summary>
        static List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        // No dependencies are loaded, so the manifest is not kept.
        public static AssetBundleManifest AssetBundleManifestObject {
            set { }
        }

        public static void SetSourceAssetBundleURL(string absolutePath) {
            m_BaseDownloadingURL = absolutePath;
        }

        // Starts loading the bundle at the source URL under this name; the operation ends when it is loaded.
        public static AssetBundleLoadManifestOperation Initialize(string manifestAssetBundleName) {
            // Awake runs inside the GameObject constructor, so the static tables are cleared
            // before the download below is queued, not after it; DontDestroyOnLoad keeps the
            // manager and its Update alive across scene loads.
            if (s_Instance == null) {
                var go = new GameObject("AssetBundleManager", typeof(AssetBundleManager));
                DontDestroyOnLoad(go);
            }

            LoadAssetBundle(manifestAssetBundleName);
            // The asset name is fixed, and the operation finishes when the request for that asset
            // in the loaded bundle completes.
            var operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest));
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Queues or references the bundle, then returns an operation that starts the asset request
        /// once the bundle is loaded; if it is already loaded, that happens on the next manager
        /// Update.
        /// </summary>
        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type) {
            LoadAssetBundle(assetBundleName);
            var operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        /// <summary>
        /// Unloads only when the count reaches zero, and Unload(false) leaves assets already taken
        /// from the bundle in memory; names that are unknown, still downloading or failed are
        /// ignored.
        /// </summary>
        public static void UnloadAssetBundle(string assetBundleName) {
            string error;
            LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName, out error);
            if (bundle == null)
                return;

            if (--bundle.m_ReferencedCount == 0) {
                bundle.m_AssetBundle.Unload(false);
                m_LoadedAssetBundles.Remove(assetBundleName);
            }
        }

        /// <summary>
        /// A recorded error for the name takes precedence over a loaded bundle; with neither, both
        /// the result and the error are null, which the operations read as still downloading.
        /// </summary>
        internal static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error) {
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
                return null;

            LoadedAssetBundle bundle;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            return bundle;
        }

        // A bundle already loaded is referenced once more; otherwise it is downloaded from the source URL.
        static void LoadAssetBundle(string assetBundleName) {
            LoadedAssetBundle bundle;
            if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) {
                bundle.m_ReferencedCount++;
                return;
            }

            // A second request during a download joins the pending one instead of starting
            // another.
            if (m_DownloadingWWWs.ContainsKey(assetBundleName))
                return;

            // A new attempt clears the earlier failure so GetLoadedAssetBundle stops reporting it.
            m_DownloadingErrors.Remove(assetBundleName);
            // The name only keys the table; the bytes come from the current source URL, and every
            // bundle is cached under version 0.
            m_DownloadingWWWs.Add(assetBundleName, WWW.LoadFromCacheOrDownload(m_BaseDownloadingURL, 0));
        }

        // The first manager starts with no bundles and no operations.
        void Awake() {
            s_Instance = this;
            m_LoadedAssetBundles.Clear();
            m_DownloadingWWWs.Clear();
            m_DownloadingErrors.Clear();
            m_InProgressOperations.Clear();
        }

        void Update() {
            // Finished keys are collected and removed after the loop, because a Dictionary cannot
            // be changed while it is being enumerated.
            var keysToRemove = new List<string>();
            foreach (var keyValue in m_DownloadingWWWs) {
                WWW download = keyValue.Value;
                // The error is checked before isDone; a download that completes without holding a
                // valid bundle is also turned into an error entry.
                if (download.error != null) {
                    m_DownloadingErrors[keyValue.Key] = string.Format("Failed downloading bundle {0} from {1}: {2}", keyValue.Key, download.url, download.error);
                    keysToRemove.Add(keyValue.Key);
                }
                else if (download.isDone) {
                    AssetBundle bundle = download.assetBundle;
                    if (bundle == null)
                        m_DownloadingErrors[keyValue.Key] = string.Format("{0} is not a valid asset bundle.", keyValue.Key);
                    else
                        m_LoadedAssetBundles.Add(keyValue.Key, new LoadedAssetBundle(bundle));
                    keysToRemove.Add(keyValue.Key);
                }
            }

            foreach (var key in keysToRemove)
                m_DownloadingWWWs.Remove(key);

            // The index advances only when an operation is kept, so RemoveAt does not skip the
            // element that slides into slot i.
            for (int i = 0; i < m_InProgressOperations.Count;) {
                if (!m_InProgressOperations[i].Update())
                    m_InProgressOperations.RemoveAt(i);
                else
                    i++;
            }
        }
    }
}
