using UnityEngine;

// custom tag to use on weird pay tables
public class CustomTag : MonoBehaviour
{
	public string _tag;

}
