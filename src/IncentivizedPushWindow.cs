/*
 * Full-screen window that shows the push-notification offer. It loads its image at runtime and
 * publishes itself as instance, so IncentivizedPush.Show does not create a duplicate. It forwards
 * the player's first answer to IncentivizedPush; closing the window counts as No.
 */
using UnityEngine;

public class IncentivizedPushWindow : FullScreenWindow {
	public static IncentivizedPushWindow instance;
	public Renderer _renderer;

	private Material _mat;
	private Texture2D _tex;
	
	private bool _buttonClicked = false;
	
    public override void Awake() {
		// instance is assigned before anything else, so it is set even while the window is still
		// being built.
		instance = this;
		LoadSprite();
		base.Awake();
	}

	public override void Start() {
		base.Start();
		DoneLoading();
	}
	
	public void LoadSprite() {
		// The path depends on the scale factor. For example, a factor of 2 loads
		// "incentivized-push-2x.jpg" as a TextAsset and decodes its bytes into the texture.
		TextAsset bindata = Resources.Load<TextAsset>("images/Promo-IncentivizedPush/incentivized-push-" + Brain.instance._scaleFactor + "x.jpg");
		_tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
		// HideAndDontSave objects are not cleaned up with the scene, which is why OnDestroy
		// destroys the texture and the material explicitly.
		_tex.hideFlags = HideFlags.HideAndDontSave;
		_tex.LoadImage(bindata.bytes);

		_mat = new Material(Shader.Find("tk2d/BlendVertexColor"));
		_mat.mainTexture = _tex;
		_mat.hideFlags = HideFlags.HideAndDontSave;
		_renderer.material = _mat;
	}

    public override void Hide() {
		// Hiding the window is treated as a No answer. If Yes was already clicked, the
		// _buttonClicked guard ignores this.
		NoButtonOnClick();
        base.Hide();
	}

	private void YesButtonOnClick() {
		// Only the first answer is reported. Any later click or Hide does nothing.
		if(!_buttonClicked) {
			_buttonClicked = true;
			IncentivizedPush.YesButtonOnClick();
			CloseButtonOnClick();
		}
	}

	private void NoButtonOnClick() {
		if(!_buttonClicked) {
			_buttonClicked = true;
			IncentivizedPush.NoButtonOnClick();
			CloseButtonOnClick();
		}
	}

	private void OnDestroy() {
		if(_tex != null) {
			Destroy(_tex);
			_tex = null;
		}
		if(_mat != null) {
			Destroy(_mat);
			_mat = null;
		}
	}
}
