/*
 * One leaderboard entry showing a rank, a score and a picture, able to play a scale bounce when
 * its score changes. SetData fills it from a LeaderboardRank and chooses between a downloaded
 * picture and a guest sprite; SetRank and SetScore update the text afterwards. Its position is
 * read from its sibling index, and its size comes from fixed constants.
 */
using UnityEngine;
using Holoville.HOTween;
using UnityEngine.UI;

public class TournamentSlotUi : MonoBehaviour
{
    public TextBoxProxy _rankText;
    public TextBoxProxy _coinsText;

    public Image _playerPicture;
    public RawImage _fbPicture;
    public Image _avatar;
    public Image _avatarBgGreen;
    public Image _avatarBgBlue;

    public AnimationCurve _bounceCurve;

    LeaderboardRank _data;
    bool _bouncing;
    RectTransform _rt;

    /// <summary>
    /// Position follows sibling order under the parent, so reordering siblings changes it; Awake
    /// must have run to set _rt.
    /// </summary>
    public int _currentIndex { get { return _rt.GetSiblingIndex(); } }

    const float _slotHeight = 67.8f;
    const float _slotWidth = 85f;

    /// <summary>
    /// Starts true so the first SetData always writes the score text.
    /// </summary>
    bool _wasOtherPlayer = true;

    public void Awake()
    {
        _rt = GetComponent<RectTransform>();
    }

    public void SetData(LeaderboardRank data, int index)
    {
        _data = data;
        _rankText.text = (data.r).ToString("N0");
        // For the current player the score is written only when the previous SetData was for
        // someone else, so repeated updates leave that text to SetScore.
        if (!data.IsCurrentPlayer() || _wasOtherPlayer)
        {
            _coinsText.text = data.s.ToString("N0");
        }

        if (data.IsCurrentPlayer())
        {
            // Copies the green sprite into the blue background; it is not put back when the slot
            // later shows another player.
            _avatarBgBlue.sprite = _avatarBgGreen.sprite;
            _wasOtherPlayer = false;
        }
        else
        {
            _wasOtherPlayer = true;
        }

        // The guest sprite is always set, even when the downloaded picture is the one shown.
        _playerPicture.sprite = TournamentDataManagerModel.GetGuestSprite(data.g);
        if (!string.IsNullOrEmpty(data.f))
        {
            _fbPicture.gameObject.SetActive(true);
            _playerPicture.gameObject.SetActive(false);

            FCQuadSpriteDownload autoDownload = GetComponent<FCQuadSpriteDownload>();
            if (autoDownload == null)
            {
                autoDownload = gameObject.AddComponent<FCQuadSpriteDownload>();
                autoDownload._image = _fbPicture;
            }
            autoDownload.DownloadAndReplaceExternalTextureCacheToMemory(TournamentGameUiFCE.GetFacebookPicFilename(data.f, false));
        }
        else
        {
            _fbPicture.gameObject.SetActive(false);
            _playerPicture.gameObject.SetActive(true);
        }
    }

    public Transform GetPointsHitTransform()
    {
        return _avatar.transform;
    }

    public bool IsCurrentPlayer()
    {
        return _data.IsCurrentPlayer();
    }

    public float GetHeight()
    {
        return _slotHeight;
    }
    public float GetWidth()
    {
        return _slotWidth;
    }

    public void SetRank(double rank)
    {
        _rankText.text = rank.ToString("N0");
    }

    public void SetScore(double score, bool bounce = true)
    {
        _coinsText.text = score.ToString("N0");

        // _bouncing blocks a new tween while one runs; z is moved to -10 during the bounce and set
        // to -1 when the tween completes.
        if (bounce && !_bouncing && transform != null)
        {
            _bouncing = true;

            Vector3 tempPos = transform.localPosition;
            tempPos.z = -10f;
            transform.localPosition = tempPos;

            HOTween.To(transform, 
                0.4f, 
                new TweenParms().
                    Prop("localScale", new Vector3(1.3f, 1.3f, 1)).
                    Ease(_bounceCurve).
                    OnComplete(delegate() { Vector3 endPos = transform.localPosition;
                                            endPos.z = -1f; 
                                            transform.localPosition = endPos;
                                            _bouncing = false; }));
        }
    }

    public void ConnectedToFacebook(string fbId)
    {
    }

    public void SetGuestPicture(string guestPicture)
    {
    }

    public void ShowFacebookIcon(string fbId)
    {
    }

    public LeaderboardRank Data()
    {
        return _data;
    }
}
