using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The window that introduces a machine's special symbols the first time it opens: one page per
/// symbol in the theme's help-screen list, with the symbol's name, description and picture. The
/// next button turns the page; after the last page it closes the window.
/// </summary>
public class MachineSymbolTutorial : FullScreenWindow
{
	public TextBoxProxy _title;
	public TextBoxProxy _body;
	public Image _symbolImage;
	public Button _nextButton;

	private SymbolValue[] _symbols;
	private int _page;

	public override void Start()
	{
		base.Start();

		_symbols = UiManager.instance._themeConfig._helpScreenSymbols;
		_nextButton.onClick.AddListener(NextButtonPressed);
		ShowPage(0);

		DoneLoading();
	}

	private void ShowPage(int page)
	{
		_page = page;
		SymbolValue value = _symbols[page];
		SymbolCollectionManagerModel model = SlotMachine.instance._symbolCollectionManager._model;
		Symbol symbol = model.GetSymbolForSymbolId(value);
		_title.text = symbol._name.ToUpper();
		_body.text = symbol._desc;
		_symbolImage.sprite = model.GetSpriteIdForSymbolId(value)._sprite;
	}

	public void NextButtonPressed()
	{
		if (_page + 1 < _symbols.Length)
		{
			ShowPage(_page + 1);
		}
		else
		{
			Hide();
		}
	}
}
