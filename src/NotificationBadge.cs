using UnityEngine;

/// <summary>
/// A small count shown over a button (e.g. unread support messages); hidden while the count is 0.
/// </summary>
public class NotificationBadge : MonoBehaviour
{
	public GameObject _badge;
	public TextBoxProxy _countText;

	public void SetBadgeNumber(int count)
	{
		_badge.SetActive(count > 0);
		_countText.text = count.ToString();
	}
}
