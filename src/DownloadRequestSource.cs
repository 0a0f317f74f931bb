/// <summary>
/// Who asked for a download. A request keeps one callback group per source, and its asset bundle
/// stays loaded while any source still uses it.
/// </summary>
public enum DownloadRequestSource
{
	ThemeSelector,
	SlotMachine,
	Promo,
	TournamentsResults,
}
