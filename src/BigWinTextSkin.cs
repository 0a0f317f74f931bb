/*
 * Holds the big-win label sets and text boxes, and picks the label whose range contains a
 * win-to-wager value. The lookup walks a label array in order and returns the first match, or null
 * when none fits. ShowBonusGems swaps the normal panel for the gem panel once it has gem text to
 * show.
 */
using System;
using UnityEngine;

public class BigWinTextSkin : MonoBehaviour {

public bool _generic;
public RangedLabel[] _labels;
public RangedLabel[] _freeSpinsLabels;
public RangedLabel _specificLabel;

public bool _useFader;
public GameObject _normalPanel;
public GameObject _gemPanel;

public TextBoxProxy _creditText;
public TextBoxProxy _gemCreditText;
public TextBoxProxy _messageBox;
public TextBoxProxy _gemText;

[Serializable]
public class RangedLabel
{
/// <summary>
/// A value of -1 leaves that bound open; _begin is inclusive and _end is exclusive.
/// </summary>
public int _begin = -1;
public int _end = -1;
public Transform _instantiatedObjectPrefab;
public Vector2 _bannerPosition = new Vector2(0.5f, 0.5f);

public tk2dSprite _label;
public Transform _labelTransform;

[Serializable]
public class DecorationSettings
{
public Transform _transform;
public bool _visible = true;
}
}

public RangedLabel GetRangedLabel(double winWager)
{
return GetRangedLabelFromLabels(winWager, _labels);
}

public RangedLabel GetRangedFreeSpinsLabel(double winWager)
{
return GetRangedLabelFromLabels(winWager, _freeSpinsLabels);
}

/// <summary>
/// Example: with ranges [-1,5) and [5,-1), a value of 5 fails the first range because 5 is not
/// below 5, so the second is returned. Overlapping ranges resolve to whichever comes first.
/// </summary>
private RangedLabel GetRangedLabelFromLabels(double winWager, RangedLabel[] labels)
{
foreach (RangedLabel label in labels)
{
bool goodBegin = false;

if (label._begin == -1)
{
goodBegin = true;
}
else
{
if (winWager >= label._begin)
goodBegin = true;
}

bool goodEnd = false;
if (goodBegin)
{
if (label._end == -1)
{
goodEnd = true;
}
else
{
if (winWager < label._end)
goodEnd = true;	
}
}

if (goodBegin && goodEnd)
{
return label;
}
}

return null;	
}

public void ShowBonusGems(string text)
{
// Without a gem text box the panels stay as they are.
if (_gemText != null)
{
_gemText.text = text;
_normalPanel.SetActive(false);
_gemPanel.SetActive(true);
}
}
}
