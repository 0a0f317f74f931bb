// Stand-in for TextMeshPro (namespace TMPro): the UI text component TextMeshProUGUI with its base TMP_Text.
// It keeps its text, colour and font size and draws nothing; the host's screen command shows its text.
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic, IShowsText
	{
		[UnityEngine.SerializeField] protected string m_text = "";
		[UnityEngine.SerializeField] protected float m_fontSize = 36f;

		public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }

		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

		string IShowsText.ShownText { get { return m_text; } }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
