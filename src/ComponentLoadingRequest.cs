/*
 * Bundles a resource path, an instantiate-on-completion flag and an optional callback typed to T.
 * The Unity ResourceRequest starts null and is left for other code to assign.
 */
using System;
using UnityEngine;

public class ComponentLoadingRequest<T> {
	
	public ResourceRequest _resourceRequest = null;
    public Action<T> _callback = null;
    public bool _instantiateOnCompletion;
    public string _path = string.Empty;
    
    public ComponentLoadingRequest(string path, bool instantiateOnCompletion, Action<T> callback = null) {
        _path = path;
        _resourceRequest = null;
        _callback = callback;
        _instantiateOnCompletion = instantiateOnCompletion;
    }
}
