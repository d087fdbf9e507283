/*
 * Manages patched game assets: a JSON registry, delivered inside a cached asset bundle, lists each
 * asset path, its type name and the patch version that carries it, and each load is routed either
 * to the built-in Resources folder or to that patch bundle. Refresh, Check and CheckLocal run
 * coroutines on GameClient that fill the registry tables, set status and progress, and then fire
 * the one stored callback on the next tick. The static Load overloads run _Load on the singleton,
 * which falls back to Resources.Load when the registry has no newer version, or when the patch is
 * not cached or fails to load. Loads that open patch bundles are serialized through a shared
 * in-loading flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ResourceSystem : MonoBehaviour
{
    static ResourceSystem _instance = null;
    /// <summary>
    /// Lazily finds an existing component in the scene or creates a new GameObject carrying one;
    /// either way the object is renamed and marked DontDestroyOnLoad, so the registry tables
    /// survive scene changes.
    /// </summary>
    public static ResourceSystem Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Object.FindObjectOfType(typeof(ResourceSystem)) as ResourceSystem;
                if (_instance == null)
                {
                    GameObject resSys = new GameObject();
                    _instance = resSys.AddComponent<ResourceSystem>();
                }
                _instance.gameObject.name = "ResourceSystem";
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Name of the registry bundle in the cache and under the server path,
    /// "registry_android.patch"; ReadLocalRegistry and Refresh look it up under a GameClient http
    /// version.
    /// </summary>
    public static string RegistryName
    {
        get
        {
            string name = "registry";
            
            name += "_android";
            
            return name + ".patch";
        }
    }

    /// <summary>
    /// Example: PatchName(7) gives "patch_android_7.patch". Patch bundles are cached and loaded
    /// under cache version 1, so the patch version lives only in the name.
    /// </summary>
    public static string PatchName(int version)
    {
        string name = "patch_";

        name += "android_";

        return name + version + ".patch";
    }
    
    /// <summary>
    /// Written only by Refresh; CheckLocal leaves it unchanged.
    /// </summary>
    protected Status m_eStatus = Status.UnChecked;
    public Status status
    {
        get { return m_eStatus; }
    }

    /// <summary>
    /// Fraction from 0 to 1 of patch downloads finished; Refresh resets it to 0 when given a url.
    /// </summary>
    float m_fProgress = 1.0f;
    public float Progress
    {
        get { return m_fProgress; }
        set { m_fProgress = value; }
    }

    /// <summary>
    /// One callback slot shared by Refresh, Check and CheckLocal, so a later call overwrites a
    /// pending one; the coroutines invoke it through NextTick.
    /// </summary>
    Callback m_pfunCallback = null;

    /// <summary>
    /// When true, Refresh keeps patch bundles open long enough to load every newer asset into
    /// Resource.asset, and _Load hands that asset back directly.
    /// </summary>
    bool m_bPreLoaded = false;
    /// <summary>
    /// Set while a _Load coroutine has a patch bundle open; other _Load coroutines poll it each
    /// frame before opening one.
    /// </summary>
    bool m_bInLoading = false;

    /// <summary>
    /// One registry row: the patch version that carries an asset of one type, plus the asset itself
    /// once preloaded.
    /// </summary>
    public class Resource
    {
        public int version;
        public Object asset;
    }

    public class Handle
    {
        public System.Type type = typeof(object);
        public string path;
        public string callerInfo;
        public OnResourceLoad callback;
    }

    public class Loader
    {
        List<Handle> m_listHandles = new List<Handle>();
        
        /// <summary>
        /// On the next tick, each callback first receives the default card image, then Load is
        /// issued again for the handle's path with any "Assets/Resources/" prefix removed, because
        /// _Load adds that prefix itself.
        /// </summary>
        public void Reload()
        {
            if( m_listHandles.Count == 0 ){
                return;
            }

            GameClient.Instance.NextTick ( () => {
                Object default_img = Resources.Load("Imgs/Cards/Img/img_maxCard_default");
                foreach (Handle handle in m_listHandles)
                {
                    handle.callback(default_img);
                    Load( handle.path.Replace("Assets/Resources/", string.Empty), handle.type, handle.callback);
                }
            } );
        }

        /// <summary>
        /// A handle whose callerInfo is already present overwrites that handle's path and callback
        /// instead of being added, so each caller holds at most one handle; the earlier handle's
        /// type is kept.
        /// </summary>
        public void AddHandle(Handle handle)
        {
            foreach (var it in m_listHandles)
            {
                if (it.callerInfo == handle.callerInfo)
                {
                    it.path = handle.path;
                    it.callback = handle.callback;
                    return;
                }
            }

            m_listHandles.Add(handle);
        }
    }

    /// <summary>
    /// Resources for one asset path, keyed by the type name string from the registry's second
    /// column.
    /// </summary>
    public class ResourceEntry
    {
        public Dictionary<string, Resource> m_dictResources;

        public ResourceEntry()
        {
            m_dictResources = new Dictionary<string, Resource>();
        }

        public void Add(string type, Resource res)
        {
            m_dictResources[type] = res;
        }

        public Resource Get(System.Type type)
        {
            Resource res;
            
            // An untyped request returns the first resource in dictionary enumeration order;
            // ParseRegistry creates an entry only together with a resource, so registered entries
            // hold at least one.
            if ( type == typeof(Object) || type == typeof(object) ){
                var enumerator = m_dictResources.GetEnumerator();
                enumerator.MoveNext();
                return enumerator.Current.Value;
            }

            // Typed requests look up type.ToString(), the full type name; a missing type returns
            // null, which _Load treats as a local load.
            if (m_dictResources.TryGetValue(type.ToString(), out res))
            {
                return res;
            }

            return null;
        }
    }

    public class BundleEntry
    {
        public AssetBundle assetBundle;
    }

    /// <summary>
    /// Keyed by the full "Assets/Resources/..." path as written in the registry; m_dictBundles is
    /// keyed by patch version and holds only versions newer than the client.
    /// </summary>
    Dictionary<string, ResourceEntry> m_dictAssets = new Dictionary<string, ResourceEntry>();
    Dictionary<int, BundleEntry> m_dictBundles = new Dictionary<int, BundleEntry>();

    /// <summary>
    /// Loaded again through Resources.Load on each access.
    /// </summary>
    public Object DefaultImg
    {
        get
        {
            return Resources.Load("Imgs/Cards/Img/img_maxCard_default");
        }
    }
    
    // refresh from web
    public void Refresh(string url, Callback cb)
    {
        m_pfunCallback = cb;
        GameClient.Instance.StartCoroutine(Refresh(url));
    }
    // check compatibility
    public void Check(Callback cb)
    {
        m_pfunCallback = cb;
        GameClient.Instance.StartCoroutine(Refresh(string.Empty));
    }
    /// <summary>
    /// Reads only the cached registry bundle, with no download, and does not change status.
    /// </summary>
    public void CheckLocal(Callback cb)
    {
        m_pfunCallback = cb;
        GameClient.Instance.StartCoroutine(ReadLocalRegistry());
    }

    public delegate void OnResourceLoad(Object asset);
    public static void Load(string name, OnResourceLoad cb)
    {
        Instance.StartCoroutine(Instance._Load(name, typeof(Object), null, null, false, cb));
    }
    public static void Load(string name, System.Type type, OnResourceLoad cb)
    {
        Instance.StartCoroutine(Instance._Load(name, type, null, null, false, cb));
    }
    public static void Load(string name, ref Loader loader, OnResourceLoad cb)
    {
        Load(name, typeof (Object), ref loader, false, cb);
    }
    public static void Load(string name, ref Loader loader, bool defaultFirst, OnResourceLoad cb)
    {
        Load(name, typeof(Object), ref loader, defaultFirst, cb);
    }
    /// <summary>
    /// Creates a Loader when the caller passed none, so the ref argument is non-null after the
    /// call; the load itself runs as a coroutine, so cb may fire in a later frame.
    /// </summary>
    static void Load(string name, System.Type type, ref Loader loader, bool defaultFirst, OnResourceLoad cb)
    {
        if (loader == null)
        {
            loader = new Loader();
        }

        Instance.StartCoroutine(Instance._Load(name, type, null, null, defaultFirst, cb));
    }

    /// <summary>
    /// With defaultFirst, cb is called twice: first with the default card image, then with the real
    /// asset.
    /// </summary>
    IEnumerator _Load(string name, System.Type type, Loader loader, string callerInfo, bool defaultFirst, OnResourceLoad cb)
    {
        if (defaultFirst)
        {
            cb(DefaultImg);
        }

        string assetName = "Assets/Resources/" + name;
        ResourceEntry entry;
        if (m_dictAssets.TryGetValue(assetName, out entry))
        {
            Resource res = entry.Get(type);

            // A version at or below ClientVersion means the build already contains that asset;
            // e.g. ClientVersion 5 and res.version 5 loads from Resources.
            if (res == null || res.version <= GameClient.Instance.ClientVersion)
            {
                if( res == null ){
                    DebugLog.LogError("Asset " + name + " res == null");
                }
                cb(LoadLocal(name, type));
                yield break;
            }

            if (m_bPreLoaded && res.asset != null)
            {
                DebugLog.Log("Asset has been preloaded");
                cb(res.asset);
                yield break;
            }

            // Coroutines run on the main thread, so checking and then setting the flag with no
            // yield in between works as a lock; every exit after that point clears it before
            // calling cb.
            if (m_bInLoading)
            {
                DebugLog.Log("Waiting for other loading thread");
                while (m_bInLoading)
                {
                    yield return null;
                }
                DebugLog.Log("Wait complete!");
            }
            m_bInLoading = true;

            // Only patches already in the cache are used here; downloading them is left to
            // Refresh.
            if (!Caching.IsVersionCached(PatchName(res.version), 1))
            {
                DebugLog.Log("AssetBundle not in caching");
                m_bInLoading = false;
                cb(LoadLocal(name, type));
                yield break;
            }

            WWW www = WWW.LoadFromCacheOrDownload( PatchName(res.version), 1);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                DebugLog.LogError("Error: Loading AssetBundle " + PatchName(res.version) + "Failed: " + www.error);
                m_bInLoading = false;
                cb(LoadLocal(name, type));
                yield break;
            }

            AssetBundle assetBundle = www.assetBundle;

            DebugLog.Log("Asset " + name + " in registry.");
            Object asset = assetBundle.Load(assetName, type);

            // Unload(false) releases the bundle but keeps the loaded asset alive, so a bundle
            // stays open only for this one load.
            assetBundle.Unload(false);

            // Only textures are recorded as handles, so Reload replays only those.
            if (loader != null && asset is Texture)
            {
                Handle handle = new Handle();
                handle.path = name;
                handle.callerInfo = callerInfo;
                handle.type = type;
                handle.callback = cb;
                loader.AddHandle(handle);
            }

            m_bInLoading = false;
            cb(asset);
            yield break;
        }

        // Paths absent from the registry come from Resources.
        cb(LoadLocal(name, type));
    }

    Object LoadLocal(string name, System.Type type)
    {
        return Resources.Load(name, type);
    }

    /// <summary>
    /// The registry JSON is an array of rows [path, type name, version]; e.g. rows for path P with
    /// a texture at version 4 and a material at 6, with ClientVersion 5, give one entry holding two
    /// resources and a single bundle entry for 6.
    /// </summary>
    void ParseRegistry(string text)
    {
        // Both tables are cleared first, so a new registry replaces the old one rather than
        // merging, and previously preloaded assets are dropped.
        m_dictAssets.Clear();
        m_dictBundles.Clear();

        JsonData registry = JsonMapper.ToObject(text);
        for (int i = 0; i < registry.Count; ++i)
        {
            string name = registry[i][0].ToString();
            int version = (int)registry[i][2];

            Resource res = new Resource();
            res.version = version;

            ResourceEntry entry = null;
            if (!m_dictAssets.TryGetValue(name, out entry))
            {
                entry = new ResourceEntry();
                m_dictAssets.Add(name, entry);
            }

            entry.Add(registry[i][1].ToString(), res);

            if (res.version <= GameClient.Instance.ClientVersion)
            {
                continue;
            }

            // The indexer rather than Add lets many rows of the same version share one
            // BundleEntry.
            m_dictBundles[res.version] = new BundleEntry();
        }

        registry.Clear();
    }

    /// <summary>
    /// Each failure path still fires the callback on the next tick, so the caller's flow goes on
    /// with the tables left as they were.
    /// </summary>
    IEnumerator ReadLocalRegistry()
    {
        if (!Caching.IsVersionCached(RegistryName, GameClient.Instance.LocalHttpVersion))
        {
            if (m_pfunCallback != null)
            {
                GameClient.Instance.NextTick(m_pfunCallback);
            }
            yield break;
        }

        WWW www = WWW.LoadFromCacheOrDownload(RegistryName, GameClient.Instance.LocalHttpVersion);
        yield return www;
        AssetBundle registryBundle = www.assetBundle;
        if (!string.IsNullOrEmpty(www.error) || registryBundle == null)
        {
            if (m_pfunCallback != null)
            {
                GameClient.Instance.NextTick(m_pfunCallback);
            }
            yield break;
        }

        TextAsset registry = registryBundle.Load("registry", typeof(TextAsset)) as TextAsset;
        if (registry == null)
        {
            if (m_pfunCallback != null)
            {
                GameClient.Instance.NextTick(m_pfunCallback);
            }
            yield break;
        }
        ParseRegistry(registry.text);
        // Unload(true) is done after parsing, since the text has already been copied into the
        // tables.
        registryBundle.Unload(true);

        if (m_pfunCallback != null)
        {
            GameClient.Instance.NextTick(m_pfunCallback);
        }
    }

    /// <summary>
    /// An empty url means check mode, as started by Check: patches are not fetched from the
    /// network, and the first missing cached registry or patch sets OutofDate and ends the
    /// coroutine.
    /// </summary>
    IEnumerator Refresh(string url)
    {
        bool bChecking = false;

        if (string.IsNullOrEmpty(url))
        {
            bChecking = true;
        }

        if (!bChecking)
        {
            DebugLog.Log("Begin update from " + url);
            m_fProgress = 0;
        }

        // read registry from web or version cached
        if (bChecking)
        {
            if (GameClient.Instance.HasNewVersion || !Caching.IsVersionCached(RegistryName, GameClient.Instance.HttpVersion))
            {
                m_eStatus = Status.OutofDate;
                GameClient.Instance.NextTick(m_pfunCallback);
                yield break;
            }
        }

        // In check mode the cache test above means this request is served from the cache under
        // HttpVersion.
        WWW www = WWW.LoadFromCacheOrDownload(GameClient.Instance.m_strHost + "public/wp8/" + RegistryName, GameClient.Instance.HttpVersion);
        yield return www;
        AssetBundle registryBundle = www.assetBundle;
        if (!string.IsNullOrEmpty(www.error) || registryBundle == null)
        {
            // QuitIfUpdateFailed decides whether a failed registry download is fatal (Failure) or
            // the game starts with the assets it already has.
            if (!GameClient.Instance.QuitIfUpdateFailed)
            {
                m_fProgress = 1.0f;
                // Use stale assets when "Normal Start"
                m_eStatus = Status.UptoDate;
            }
            else
            {
                m_eStatus = Status.Failure;
            }
            DebugLog.LogError( "Error: Loading registry.patch Failed " + www.error);
            GameClient.Instance.NextTick(m_pfunCallback);
            yield break;
        }

        TextAsset registry = registryBundle.Load("registry", typeof(TextAsset)) as TextAsset;
        if (registry == null)
        {
            // A registry bundle without the "registry" TextAsset sets Failure regardless of
            // QuitIfUpdateFailed.
            m_eStatus = Status.Failure;
            GameClient.Instance.NextTick(m_pfunCallback);
            yield break;
        }
        ParseRegistry(registry.text);
        registryBundle.Unload(true);
        DebugLog.Log("Load registry.patch success, " + m_dictAssets.Count + " asset entries found, " + m_dictBundles.Count + " patches needed");

        int counter = 0;
        foreach (KeyValuePair<int, BundleEntry> pair in m_dictBundles)
        {
            int patchVersion = pair.Key;
            if (patchVersion <= GameClient.Instance.ClientVersion)
            {
                continue;
            }

            // got 404 when WWW.LoadFromCacheOrDownload
            // this case is the wrong time to update (dirty machine caching)
            if (bChecking && !Caching.IsVersionCached(PatchName(patchVersion), 1))
            {
                m_eStatus = Status.OutofDate;
                GameClient.Instance.NextTick(m_pfunCallback);
                yield break;
            }

            // for preload
            if (bChecking && !m_bPreLoaded && Application.platform != RuntimePlatform.WindowsEditor)
            {
                continue;
            }

            DebugLog.Log("Prepare to loading patch_" + patchVersion);
            // In check mode url is empty, so the request uses the bare patch name, which the cache
            // test above found cached.
            www = WWW.LoadFromCacheOrDownload(url + PatchName(patchVersion), 1);
            DebugLog.Log("Has been loading patch_" + patchVersion);
            
            while (!www.isDone)
            {
                // Progress counts finished bundles plus the fraction of the current one; e.g. 4
                // bundles, one finished and the current at 0.5, gives (1 + 0.5) / 4 = 0.375.
                m_fProgress = ( counter + www.progress )/ m_dictBundles.Count;
                yield return null;
            }
            counter++;
            m_fProgress = (float)counter / (m_dictBundles.Count);
            DebugLog.Log("Has loaded patch_" + patchVersion);

            // A failed patch stops the loop; patches fetched earlier stay in the cache.
            if (!string.IsNullOrEmpty(www.error))
            {
                if (!GameClient.Instance.QuitIfUpdateFailed)
                {
                    m_eStatus = Status.UptoDate;
                }
                else
                {
                    m_eStatus = Status.Failure;
                }
                DebugLog.LogError("Error: Updating Assetbundle " + PatchName(patchVersion) + " Failed " + www.error);
                GameClient.Instance.NextTick(m_pfunCallback);
                yield break;
            }

            DebugLog.Log("Update Assetbundle" + PatchName(patchVersion) + " Success");
            if (!m_bPreLoaded && Application.platform != RuntimePlatform.WindowsEditor)
            {
                // Without preload (and outside the Windows editor, which preloads) the bundle only
                // needs to reach the cache, so it is unloaded along with its assets right away.
                www.assetBundle.Unload(true);
            }
            else
            {
                m_dictBundles[patchVersion].assetBundle = www.assetBundle;
            }
        }

        // The preload pass loads each resource newer than the client from the bundle stored above,
        // resolving the registry's type name in the UnityEngine assembly; Unload(false) then
        // releases every bundle while keeping those assets.
        if (m_bPreLoaded || Application.platform == RuntimePlatform.WindowsEditor)
        {
            foreach (KeyValuePair<string, ResourceEntry> pairEntry in m_dictAssets)
            {
                string assetName = pairEntry.Key;
                ResourceEntry entry = pairEntry.Value;

                foreach ( KeyValuePair<string, Resource> pairResource in entry.m_dictResources){
                    Resource res = pairResource.Value;
                    if (res.version > GameClient.Instance.ClientVersion)
                    {
                        string strType = pairResource.Key;
                        System.Type type = System.Type.GetType(strType+", UnityEngine");
                    
                        res.asset = m_dictBundles[res.version].assetBundle.Load(assetName, type);
                    }
                }
            }
            foreach (KeyValuePair<int, BundleEntry> pair in m_dictBundles)
            {
                pair.Value.assetBundle.Unload(false);
            }
        }

        // Reached only when every needed patch was found in the cache or downloaded without error.
        m_eStatus = Status.UptoDate;
        GameClient.Instance.NextTick(m_pfunCallback);
    }

    /// <summary>
    /// UnChecked until a Refresh or Check sets another value.
    /// </summary>
    public enum Status
    {
        UnChecked,
        OutofDate,
        UptoDate,
        Failure,
    }
}
