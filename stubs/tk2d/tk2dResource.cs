// Stand-in for 2D Toolkit's tk2dResource: an asset in a bundle that points at the object it stands for.
public class tk2dResource : UnityEngine.Object
{
	public UnityEngine.Object objectReference;
}
