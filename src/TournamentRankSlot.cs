/*
 * Fills one leaderboard row from a LeaderboardRank: a picture, the rank, a name, three numbers
 * formatted with group separators, and a highlighted background when the row belongs to the
 * current player.
 */
using UnityEngine;
using UnityEngine.UI;

public class TournamentRankSlot : MonoBehaviour
{
    public TextBoxProxy _rank;
    public TextBoxProxy _name;
    public TextBoxProxy _points;
    public TextBoxProxy _winnings;
    public TextBoxProxy _xp;

    public Image _icon;
    public RawImage _fbImage;
    public Sprite[] _iconList;

    public Image _bgImage;

    public Sprite _normalBg;
    public Sprite _highlightedBg;

    public void SetData(LeaderboardRank data)
    {
        // An empty or null data.f selects a guest sprite built from data.g; otherwise a picture is
        // downloaded into _fbImage.
        if (string.IsNullOrEmpty(data.f))
        {
            // player is a guest
            _icon.sprite = TournamentDataManagerModel.GetGuestSprite(data.g);
        }
        else
        {
            FCQuadSpriteDownload autoDownload = GetComponent<FCQuadSpriteDownload>();
            // The downloader is added on the first call and reused when the same row is filled
            // again.
            if (autoDownload == null)
            {
                autoDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
                autoDownload._image = _fbImage;
            }
            autoDownload.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(data.f, false));
        }

        // data.r is displayed plus one, so 0 shows as 1.
        _rank.text = (data.r + 1).ToString();
        _name.text = data.n;
        _points.text = data.s.ToString("N0");
        _winnings.text = data.p.ToString("N0");
        _xp.text = data.x.ToString("N0");

        _bgImage.sprite = (data.IsCurrentPlayer()) ? _highlightedBg : _normalBg;
    }
}
