/*
 * Shows one shared tooltip panel for UICamera's tooltip object. Show fills the icon, title,
 * caption, description and optional comparison box, sizes the labels, places the panel at the last
 * input position and sets the fade target to 1. Update eases the alpha toward that target each
 * frame with a slight shrink while appearing, and deactivates the panel once it has faded out. The
 * tooltip fades out when UICamera's tooltip object changes, when Hide is called, or on any press,
 * through a handler that ShowNow subscribes and Hide removes.
 */
using UnityEngine;

/// <summary>
/// Unified tooltip implementation. Add to the root of the tooltip.
/// </summary>

public class UIGameTooltip : MonoBehaviour
{
	/// <summary>
	/// Last awakened instance; the static Show, Hide and isVisible do nothing while it is null.
	/// </summary>
	static UIGameTooltip mInstance;

	public UIRect rect;
	public UISprite iconSprite;
	public UIWidget iconBG;
	public UILabel titleLabel;
	public UILabel captionLabel;
	public UILabel contentLabel;
	public EnvelopContent contentBG;
	public UILabel comparisonLabel;
	public EnvelopContent comparisonBG;
	/// <summary>
	/// Widest description width in pixels before the text wraps; zero or less leaves the width
	/// free.
	/// </summary>
	public int maxWidth = 400;

	/// <summary>
	/// Tooltip object current when shown; once UICamera.tooltipObject differs, the fade-out starts.
	/// </summary>
	GameObject mTooltip;

	Camera mCam;
	Transform mTrans;
	/// <summary>
	/// Fade target, either 0 or 1, and the eased value moving toward it.
	/// </summary>
	float mTarget = 0f;
	float mCurrent = 0f;
	/// <summary>
	/// Position re-applied on every fade frame; FitOnScreen sets it.
	/// </summary>
	Vector3 mPos;

	void Awake () { mInstance = this; }
	void OnDestroy () { mInstance = null; UICamera.onPress -= OnGenericPress; }

	void Start ()
	{
		if (rect == null) rect = GetComponent<UIRect>();
		mCam = NGUITools.FindCameraForLayer(rect.gameObject.layer);
		mTrans = rect.transform;
		// Starts fully transparent, so the first Show fades in.
		rect.alpha = 0f;

		if (comparisonLabel != null && comparisonBG != null)
		{
			comparisonLabel.gameObject.SetActive(false);
			comparisonBG.gameObject.SetActive(false);
		}

		if (rect != this) rect.gameObject.SetActive(false);
	}

	/// <summary>
	/// Update the alpha.
	/// </summary>

	protected virtual void Update ()
	{
		if (mTooltip != UICamera.tooltipObject)
		{
			mTooltip = null;
			mTarget = 0f;
		}

		// Fade the tooltip
		if (mTarget == 1f && !rect.gameObject.activeInHierarchy)
		{
			rect.gameObject.SetActive(true);
		}

		if (mCurrent != mTarget)
		{
			// At 60 fps, RealTime.deltaTime * 20 moves about a third of the remaining distance
			// each frame (1/60 * 20 ≈ 0.33); the snap below ends the approach.
			mCurrent = Mathf.Lerp(mCurrent, mTarget, RealTime.deltaTime * 20f);
			if (Mathf.Abs(mCurrent - mTarget) < 0.001f) mCurrent = mTarget;
			// Squaring eases the alpha: mCurrent 0.5 gives alpha 0.25.
			rect.alpha = mCurrent * mCurrent;

			// Scale runs from 1.175 at alpha 0 to 1 at alpha 1; alpha 0.5 gives 1.0875.
			Vector3 scale = Vector3.one * (1.175f - rect.alpha * 0.175f);
			mTrans.localPosition = mPos;
			mTrans.localScale = scale;

			// Hide when no longer needed.
			if (mTarget == 0f && rect.alpha < 0.01f)
			{
				mCurrent = mTarget;

				if (rect != this) rect.gameObject.SetActive(false);
			}
		}
	}

	void OnGenericPress(GameObject go, bool isPressed) { if (isPressed) Hide(); }

    void ShowNow(string ttIcon, Color color, string ttTitle, string ttCaption, string ttDescription, string ttCompare, bool tintIcon)
    {
		// Subscribed each time a tooltip is shown; any press then hides it.
		UICamera.onPress -= OnGenericPress;
		UICamera.onPress += OnGenericPress;

		if (!rect.gameObject.activeInHierarchy)
		{
			rect.gameObject.SetActive(true);
		}

		mTooltip = UICamera.tooltipObject;

        if (iconSprite != null)
        {
            iconSprite.spriteName = ttIcon;
            // tintIcon puts the color on the icon and leaves the background white; otherwise the
            // icon stays white and the background takes the color.
            iconSprite.color = tintIcon ? color : Color.white;
        }

        if (titleLabel != null)
        {
            titleLabel.text = ttTitle;
        }

        if (captionLabel != null)
        {
            captionLabel.text = ttCaption;
        }

        if (contentLabel != null)
        {
            contentLabel.text = ttDescription;
        }

        if (iconBG != null)
        {
            iconBG.color = tintIcon ? Color.white : color;
        }

        if (comparisonLabel != null && comparisonBG != null)
        {
            if (string.IsNullOrEmpty(ttCompare))
            {
                comparisonLabel.gameObject.SetActive(false);
                comparisonBG.gameObject.SetActive(false);
            }
            else
            {
                // Measured unwrapped first, then clamped: a printed width under 80 is widened to
                // 80, and one over 200 wraps at 200 and grows in height.
                comparisonLabel.overflowMethod = UILabel.Overflow.ResizeFreely;
                comparisonLabel.text = ttCompare;
                comparisonLabel.gameObject.SetActive(true);

                if (comparisonLabel.printedSize.x < 80)      
                {
                    comparisonLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
                    comparisonLabel.width = 80;
                }
                else 
                if (comparisonLabel.printedSize.x > 200)      
                { 
                    comparisonLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
                    comparisonLabel.width = 200;
                }

                comparisonBG.gameObject.SetActive(true);
                comparisonBG.Execute();
            }
        }

		if (contentLabel != null)
		{
            // Fade-in is requested only when a content label exists.
            mTarget = 1f;

            if (titleLabel != null) titleLabel.text = ttTitle;
            contentLabel.overflowMethod = UILabel.Overflow.ResizeFreely;

            if (!string.IsNullOrEmpty(ttDescription))
            {
                // Literal backslash-n sequences in the text become line breaks.
                contentLabel.text = ttDescription.Replace("\\n", "\n");
                contentLabel.gameObject.SetActive(true);
            }
            else
            {
                contentLabel.gameObject.SetActive(false);
            }
			
            // Example: with maxWidth 400, a 560-pixel printed line makes the label 400 wide and
            // taller; a 300-pixel line keeps its own size.
            if (maxWidth > 0)
            {
                if (contentLabel.printedSize.x > maxWidth)
                {
                    contentLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
                    contentLabel.width = maxWidth;
                }
			}
		}

        // Fitted after the labels are sized, so the background wraps their final bounds.
        if (contentBG != null)
        {
            contentBG.Execute();
        }

		FitOnScreen();
		UICamera.CancelNextTooltip();
    }

	void FitOnScreen ()
	{
		// Anchors at the last input position or, while a popup list is open, at that popup's
		// starting position converted to screen space.
		mPos = UICamera.lastEventPosition;

		if (UIPopupList.current != null && UIPopupList.isOpen)
		{
			mPos = mCam.WorldToScreenPoint(UIPopupList.current.startingPosition);
		}

		NGUITools.FitOnScreen(mCam, mTrans, (contentBG != null) ? contentBG.transform : mTrans, mPos);
		// Keeps the clamped local position so the fade in Update re-applies it.
		mPos = mTrans.localPosition;
	}

	/// <summary>
	/// Is the tooltip visible?
	/// </summary>

	static public bool isVisible { get { return mInstance != null && mInstance.mTarget == 1f; } }

	/// <summary>
	/// Show a tooltip using the specified text.
	/// </summary>

	static public void Show (string icon, Color color, string title, string caption = null, string details = null, string compare = null, bool colorIcon = false)
	{
        if (mInstance != null) mInstance.ShowNow(icon, color, title, caption, details, compare, colorIcon);
	}

	/// <summary>
	/// Hide the tooltip.
	/// </summary>

	static public void Hide ()
	{
		// Only sets the fade target; Update deactivates the panel once it is nearly transparent.
		if (mInstance != null)
        {
            mInstance.mTooltip = null;
            mInstance.mTarget = 0f;
			UICamera.onPress -= mInstance.OnGenericPress;
        }
	}
}
