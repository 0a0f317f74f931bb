using UnityEngine;
using System.Collections;

/// <summary>
/// Singleton. ManageSingleton creates a host object on demand, and Awake destroys the whole
/// GameObject of any later duplicate.
/// </summary>
public class AsynchronousLoadingManager : MonoBehaviour {
	/// <summary>
	/// The prefix is empty, so names are paths relative to a Resources folder.
	/// </summary>
	private static readonly string ASYNCHRONOUS_RESOURCE_DIRECTORY_PATH = string.Empty;
	public static AsynchronousLoadingManager _instance{ get { return __instance; } }
	private static AsynchronousLoadingManager __instance;
	
	public static void ManageSingleton()
	{
		if (__instance == null) 
		{
			GameObject obj = new GameObject("_AsynchronousLoadingManager");
			__instance = obj.AddComponent<AsynchronousLoadingManager>();
		}
	}
	
	void Awake () {
		if (__instance == null)
		{
			__instance = this;
		} else if (__instance != this) {
			Destroy(gameObject);
		}
	}

	public ComponentLoadingRequest<T> RequestComponentLoad<T>(string resourceName, bool instantiateOnCompletion = false, System.Action<T> callback = null)
	{
		ComponentLoadingRequest<T> newRequest = new ComponentLoadingRequest<T>(ASYNCHRONOUS_RESOURCE_DIRECTORY_PATH + resourceName, instantiateOnCompletion, callback);
		// StartCoroutine runs up to the first yield, so the returned request already holds its
		// ResourceRequest.
		StartCoroutine(LoadingCoroutine(newRequest));

		return newRequest;
	}

	private IEnumerator LoadingCoroutine<T>(ComponentLoadingRequest<T> request)
	{
		request._resourceRequest = Resources.LoadAsync (request._path);
		yield return request._resourceRequest;

		// The callback is skipped when the asset or the component is missing, so callers must not
		// wait on it. If the asset is not a GameObject, the cast throws.
		if (request._resourceRequest.asset != null) 
		{
			if(request._instantiateOnCompletion)
			{
				// When instantiating, the component comes from the new clone. Otherwise it comes
				// from the loaded prefab itself, so changes to it alter the asset.
				GameObject instantiatedComponentObj = (GameObject) Instantiate(request._resourceRequest.asset);
				T requestedComponent = instantiatedComponentObj.GetComponent<T>();
				if(requestedComponent != null && request._callback != null)
				{
					request._callback(requestedComponent);		
				}
			}

			else 
			{
				T requestedComponent = ((GameObject) request._resourceRequest.asset).GetComponent<T>();
				if(requestedComponent != null && request._callback != null)
				{
					request._callback(requestedComponent);
				}
			}
		}
	}

	public GameObjectLoadingRequest RequestGameObjectLoad(string resourceName, bool instantiateOnCompletion = false, System.Action<GameObject> callback = null)
	{
		GameObjectLoadingRequest newRequest = new GameObjectLoadingRequest(ASYNCHRONOUS_RESOURCE_DIRECTORY_PATH + resourceName, instantiateOnCompletion, callback);
		StartCoroutine(LoadingCoroutine(newRequest));

		return newRequest;
	}
	
	private IEnumerator LoadingCoroutine(GameObjectLoadingRequest request)
	{
		request._resourceRequest = Resources.LoadAsync (request._path);
		yield return request._resourceRequest;
		
		if (request._resourceRequest.asset != null) 
		{
			if(request._instantiateOnCompletion)
			{
				// Here "as" yields null for a non-GameObject asset and the callback still runs
				// with null, while the other branch's cast throws.
				GameObject go = Instantiate(request._resourceRequest.asset) as GameObject;
				if(request._callback != null)
				{
					request._callback(go);
				}
			}
			
			else 
			{
				if(request._callback != null)
				{
					request._callback((GameObject) request._resourceRequest.asset);
				}
			}
		}
	}
}
