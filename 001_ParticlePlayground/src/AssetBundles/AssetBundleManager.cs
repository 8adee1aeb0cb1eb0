    using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace AssetBundles {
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

    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull {
        public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type)
            : base(bundleName, assetName, type) {
        }

        public override bool Update() {
            base.Update();

            if (m_Request != null && m_Request.isDone) {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                return false;
            }
            else
                return true;
        }
    }

    public class LoadedAssetBundle {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle) {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }
}
