// Stand-in for TextMeshPro's ShaderUtilities: the ids of the text shader's material properties. The Unity
// stand-in's materials keep their values by property name, so a property's id here is its name.
namespace TMPro
{
	public static class ShaderUtilities
	{
		/// <summary>The text face colour property.</summary>
		public static readonly string ID_FaceColor = "_FaceColor";
	}
}
