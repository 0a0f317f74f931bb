/*
 * Has the same shape as the generic component request, but its callback is fixed to GameObject.
 * The ResourceRequest stays null until something outside this class assigns it.
 */
using System;
using UnityEngine;

public class GameObjectLoadingRequest {
	
	public ResourceRequest _resourceRequest = null;
    public Action<GameObject> _callback = null;
    public bool _instantiateOnCompletion;
    public string _path = string.Empty;
    
    public GameObjectLoadingRequest(string path, bool instantiateOnCompletion, Action<GameObject> callback = null) {
        _path = path;
        _resourceRequest = null;
        _callback = callback;
        _instantiateOnCompletion = instantiateOnCompletion;
    }
}
