// Stand-in for the Spine runtime's skeleton (namespace Spine): of a skeleton's pose it keeps only the skin
// it wears, by name (the stand-in has no skeleton data, so any name is a skin).
namespace Spine
{
	/// <summary>A set of attachments for a skeleton, known by its name.</summary>
	public class Skin
	{
		internal Skin(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class Skeleton
	{
		/// <summary>The skin worn; null for none (the skeleton's default attachments).</summary>
		public Skin Skin { get; private set; }

		/// <summary>Wears the named skin (null or empty: none).</summary>
		public void SetSkin(string skinName)
		{
			Skin = string.IsNullOrEmpty(skinName) ? null : new Skin(skinName);
		}
	}
}
