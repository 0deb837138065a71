using UnityEngine;

using Melberel.Mobile.Util;

public class PlayBoxController : MonoBehaviour
{
    // Static instance of this class
    static PlayBoxController s_Instance = null;
    // Property of the instance that will determine and return the right instance.
    public static PlayBoxController Instance
    {
        get
        {
            // Look the instance up in the scene if it has not been set yet.
            if (s_Instance == null)
            {
                // Cached after the first successful lookup.
                s_Instance = FindObjectOfType(typeof(PlayBoxController)) as PlayBoxController;
            }
            // When called, the instance will be returned.
            return s_Instance;
        }
        set
        {
            s_Instance = value;
        }
    }

    private const string TAG = "PlayBoxController";

    private float originalScaleX;
    private float originalScaleY;
    private float originalScaleZ;
    private GameObject bundleInstance;
    private bool planeCreated;
    private bool isDebugging = true;

	void Awake ()
    {
        planeCreated = false;
	}

    /// <summary>
    /// Replaces any previous bundle instance; changes nothing if the loader or its object is null.
    /// </summary>
    public void OnCreateBundleInstance()
    {
        if(SystemManager.Instance.Loader4AssetBundle==null)
        {
            LogUtil.E(TAG,"OnCreateBundleInstance() RETURNED AS SystemManager.Instance.Loader4AssetBundle == null.");
            return;
        }

        if (SystemManager.Instance.Loader4AssetBundle.Obj == null)
        {
            LogUtil.E(TAG, "OnCreateBundleInstance() RETURNED AS SystemManager.Instance.Loader4AssetBundle.Obj == null.");
            return;
        }

        // DestroyImmediate, not Destroy, so the old copy is gone before UnloadUnusedAssets runs
        // and its assets count as unused.
        if (bundleInstance != null)
        {
            DestroyImmediate(bundleInstance);
            bundleInstance = null;
            Resources.UnloadUnusedAssets();
        }

        GameObject obj = SystemManager.Instance.Loader4AssetBundle.Obj as GameObject;
        Vector3 pos;
        Vector3 scale;
        Quaternion rot;
        // Needs an active object named TableCenter in the scene.
        GameObject tableCenter = GameObject.Find("TableCenter");
        pos = tableCenter.transform.position;
        scale = tableCenter.transform.localScale;
        rot = tableCenter.transform.rotation;
        
        
        // Setting the parent afterwards keeps world position, rotation and scale, so localScale is
        // recalculated relative to this transform.
        bundleInstance = Instantiate(obj, pos, rot) as GameObject;
        // After instantiation, copy the scale of the table center.

        bundleInstance.transform.localScale = scale;
        // Become a child of this controller.
        bundleInstance.transform.parent = this.transform;

        planeCreated = true;
    }
}
