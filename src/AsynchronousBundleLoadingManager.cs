using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AsynchronousBundleLoadingManager : MonoBehaviour {
	private static readonly string ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH = Application.streamingAssetsPath + "/-assetBundledPrefabs/";
	public static AsynchronousBundleLoadingManager _instance{ get { return __instance; } }
	private static AsynchronousBundleLoadingManager __instance;
	private Dictionary<string, AssetBundle> _loadedBundles;	// string is bundlename

	public static void ManageSingleton()
	{
		if (__instance == null) 
		{
			GameObject obj = new GameObject("_AsynchronousLoadingManager");
			__instance = obj.AddComponent<AsynchronousBundleLoadingManager>();
		}
	}

	public static string GetAsynchronousAssetBundleDirectoryPath()
	{
		#if UNITY_EDITOR || UNITY_IPHONE
		return ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + "iOS/";
		#elif UNITY_ANDROID
		return ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + "android/";
		#else
		return ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH;
		#endif
	}

	void Awake () {
		if (__instance == null)
		{
			__instance = this;
			_loadedBundles = new Dictionary<string, AssetBundle>();
		} else if (__instance != this) {
			Destroy(gameObject);
		}
	}

	public ComponentBundleLoadingRequest<T> RequestComponentLoad<T>(string assetBundleName, string assetName, bool instantiateOnCompletion = false, System.Action<T> callback = null)
	{
		ComponentBundleLoadingRequest<T> newRequest = new ComponentBundleLoadingRequest<T>(ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + assetBundleName, assetName, instantiateOnCompletion, callback);
		newRequest._bundleName = assetBundleName;
		StartCoroutine(LoadingCoroutine(newRequest));

		return newRequest;
	}

	private IEnumerator LoadingCoroutine<T>(ComponentBundleLoadingRequest<T> request)
	{
		AssetBundle bundle = null;
		if (!_loadedBundles.TryGetValue(request._bundleName, out bundle))
		{
			bundle = AssetBundle.CreateFromFile(request._path);
			_loadedBundles.Add(request._bundleName, bundle);
		}
		
		request._assetBundleRequest = bundle.LoadAssetAsync(request._name);
		yield return request._assetBundleRequest;

		if (request._assetBundleRequest.asset != null) 
		{
			if(request._instantiateOnCompletion)
			{
				GameObject instantiatedComponentObj = (GameObject) Instantiate(request._assetBundleRequest.asset);
				T requestedComponent = instantiatedComponentObj.GetComponent<T>();
				if(requestedComponent != null && request._callback != null)
				{
					request._callback(requestedComponent);		
				}
			}

			else 
			{
				T requestedComponent = ((GameObject) request._assetBundleRequest.asset).GetComponent<T>();
				if(requestedComponent != null && request._callback != null)
				{
					request._callback(requestedComponent);
				}
			}
		}
	}

	public GameObjectBundleLoadingRequest RequestGameObjectLoad(string assetBundleName, string assetName, bool instantiateOnCompletion = false, System.Action<GameObject> callback = null)
	{
		GameObjectBundleLoadingRequest newRequest = new GameObjectBundleLoadingRequest(ASYNCHRONOUS_ASSET_BUNDLE_DIRECTORY_PATH + assetBundleName, assetName, instantiateOnCompletion, callback);
		newRequest._bundleName = assetBundleName;
		StartCoroutine(LoadingCoroutine(newRequest));
		
		return newRequest;
	}
	
	private IEnumerator LoadingCoroutine(GameObjectBundleLoadingRequest request)
	{
		AssetBundle bundle = null;
		if (!_loadedBundles.TryGetValue(request._bundleName, out bundle))
		{
			bundle = AssetBundle.CreateFromFile(request._path);
			_loadedBundles.Add(request._bundleName, bundle);
		}
		
		request._assetBundleRequest = bundle.LoadAssetAsync(request._name);
		yield return request._assetBundleRequest;
		
		if (request._assetBundleRequest.asset != null) 
		{
			GameObject resultObj = (GameObject) request._assetBundleRequest.asset;
			if (request._instantiateOnCompletion)
			{
				resultObj = (GameObject) Instantiate(request._assetBundleRequest.asset);
			}

			if(request._callback != null)
			{
				request._callback(resultObj);		
			}
		}
	}
}

public class ComponentBundleLoadingRequest<T> {
	public string _path = string.Empty;
	public string _bundleName = string.Empty;
	public string _name = string.Empty;
	public bool _instantiateOnCompletion;
	public AssetBundleRequest _assetBundleRequest;
	public System.Action<T> _callback;

	public ComponentBundleLoadingRequest(string path, string name, bool instantiateOnCompletion, System.Action<T> callback = null)
	{
		_path = path;
		_name = name;	
		_assetBundleRequest	= null;
		_callback = callback;
		_instantiateOnCompletion = instantiateOnCompletion;
	}
}

public class GameObjectBundleLoadingRequest {
	public string _path = string.Empty;
	public string _bundleName = string.Empty;
	public string _name = string.Empty;
	public bool _instantiateOnCompletion;
	public AssetBundleRequest _assetBundleRequest;
	public System.Action<GameObject> _callback;
	
	public GameObjectBundleLoadingRequest(string path, string name, bool instantiateOnCompletion, System.Action<GameObject> callback = null)
	{
		_path = path;
		_name = name;	
		_assetBundleRequest	= null;
		_callback = callback;
		_instantiateOnCompletion = instantiateOnCompletion;
	}
}
