/*
 * Each frame it reads the zone's town ownership, combat state and contest timer, and decides
 * whether to fade in three things: a faction bar, a contest or embassy button, and a status label.
 * UpdateBars builds the bar from one sprite per faction that holds towns, each sized by its share
 * of the towns. While the label is visible, UpdateLabel refreshes its text once per second through
 * InvokeRepeating. Clicking the button runs ChallengeZone, which opens a confirmation dialog
 * before acting. The mIndicatorVisible and mButtonVisible flags make each show or hide tween start
 * only when the state changes, not on every frame.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Script used to visualize info about how the current zone is being contested.
/// </summary>

public class UIZoneControl : MonoBehaviour
{
	/// <summary>
	/// Pairs a bar sprite with the faction it shows; factionID starts at -1 so the first UpdateBars
	/// pass always sets the sprite's color.
	/// </summary>
	class Entry
	{
		public UISprite sprite;
		public int factionID = -1;
	}

	public UIAtlas atlas;
	public string spriteName;
	public GameObject spriteParent;
	public UIWidget indicator;
	public UITweener indicatorTween;
	public UIButton contestButton;
	public UILabel contestLabel;
	public UITweener contestTween;
	public UILabel label;

	bool mIndicatorVisible = false;
	bool mButtonVisible = false;
	/// <summary>
	/// Seconds left before the label starts fading out; Update resets it to 3 while the label
	/// should stay up.
	/// </summary>
	float mTimerShow = 0f;
	List<Entry> mSprites = new List<Entry>();

	public delegate void IssueChallengeDelegate ();
	/// <summary>
	/// When set, this runs instead of GameZone.BeginContest after the player confirms the contest
	/// dialog.
	/// </summary>
	public IssueChallengeDelegate issueChallenge;

	void Start ()
	{
		label.alpha = 0f;
		contestButton.gameObject.SetActive(false);
		// The button starts inactive and only appears once Update finds every showButton condition
		// true.
		EventDelegate.Set(contestButton.onClick, ChallengeZone);
	}

	void Update ()
	{
		Vector3 touchPos = Drararix.InputManager.primaryTouch;
		float halfWidth = Screen.width * 0.5f;

		// Whether the touch is over the top middle part of the screen
		bool middle = (touchPos.x > halfWidth - 250f) &&
			(touchPos.x < halfWidth + 250f) &&
			(touchPos.y > Screen.height - 80f);

		bool pirates, others;
		OtherFactionsPresent(out pirates, out others);

		// The bar shows during combat, or whenever any town in the zone belongs to a faction other
		// than the player's active faction.
		bool show = GameZone.isInCombat || others || pirates;

		if (show)
		{
			UpdateBars();

			if (!mIndicatorVisible)
			{
				mIndicatorVisible = true;
				TweenAlpha.Begin(indicatorTween.gameObject, 0.2f, 1f);
				indicatorTween.gameObject.SetActive(true);
				// Clearing onFinished drops a deactivate callback left by an unfinished hide
				// tween; otherwise that callback would switch the indicator off right after it
				// reappeared.
				indicatorTween.onFinished.Clear();
				indicatorTween.PlayForward();
			}
		}
		else if (mIndicatorVisible)
		{
			// The bars are updated once more on hide, so they show the latest split while they
			// fade out.
			UpdateBars();
			mIndicatorVisible = false;
			TweenAlpha.Begin(indicatorTween.gameObject, 0.2f, 0f);
			indicatorTween.PlayReverse();
			indicatorTween.SetOnFinished(delegate() { indicatorTween.gameObject.SetActive(false); } );
		}

		float timer = GameZone.contestedTime;
		bool canEmbassy = canEstablishEmbassy;

		// If the player is a part of a faction, the region is not blocked, and the fight is currently not ongoing,
		// display the challenge button (clicking which will start the contest), otherwise hide it.
		bool showButton = (MyPlayer.activeFaction != 0) && !GameZone.isSafe && !GameConfig.alwaysAtWar && GameZone.piratesDefeated &&
			(canEmbassy || middle) &&
			(canEmbassy || (others && GameZone.CanCaptureToOwn(MyPlayer.activeFaction))) &&
			(GameWorld.region != null) &&
			(canEmbassy || (timer == 0f && MyPlayer.hasNearbyRegionUnderControl)) &&
			(MyPlayer.ownedShip != null) && !MyPlayer.ownedShip.isInCombat &&
			(GameZone.regionType != GameZone.RegionType.Normal || !MyPlayer.ownedShip.HasBuff<BuffWhiteFlag>());

		// The embassy case skips three checks: the touch over the top middle, the capture rule and
		// the zero timer. A contest needs all three, plus no white flag buff in a Normal region.
		if (showButton)
		{
			if (!mButtonVisible)
			{
				mButtonVisible = true;

				UpdateContestedButton();

				contestButton.collider.enabled = true;
				contestButton.SetState(UIButtonColor.State.Normal, true);
				contestButton.gameObject.SetActive(true);
				// Drops any pending deactivate callback from a previous hide, for the same reason
				// as the indicator.
				contestTween.onFinished.Clear();
				contestTween.PlayForward();
			}
		}
		else if (mButtonVisible)
		{
			mButtonVisible = false;
			contestButton.collider.enabled = false;
			contestButton.SetState(UIButtonColor.State.Disabled, false);
			contestTween.PlayReverse();
			// Deactivation waits until the reverse tween finishes, so the button fades out instead
			// of vanishing.
			contestTween.SetOnFinished(delegate () { contestButton.gameObject.SetActive(false); });
		}

		if (middle || (timer > 0f && timer < 15f))
		{
			// For example, a timer of 14 s keeps the label up; after the timer and the touch both
			// stop qualifying, it stays up 3 more seconds.
			mTimerShow = 3f;
		}
		else
		{
			mTimerShow -= Time.deltaTime;
		}

		show = (mTimerShow > 0f);

		float targetAlpha = label.alpha;

		if (show)
		{
			// Fading in takes 0.25 s from zero, since alpha rises by 4 per second.
			targetAlpha += Time.deltaTime * 4f;
		}
		else
		{
			// Fading out is slower: from alpha 1, a drop of 0.5 per second takes 2 s.
			targetAlpha -= Time.deltaTime * 0.5f;
		}

		targetAlpha = Mathf.Clamp01(targetAlpha);

		if (targetAlpha != label.alpha)
		{
			if (label.alpha == 0f && targetAlpha > 0f)
			{
				// The once-per-second text refresh starts as the label leaves zero alpha; the
				// 0.001 s delay sets the text almost at once.
				InvokeRepeating("UpdateLabel", 0.001f, 1f);
			}
			else if (targetAlpha == 0f && label.alpha < 0.01f)
			{
				targetAlpha = 0f;
				// Stops the periodic refresh once the label has faded out, so hidden text isn't
				// rebuilt.
				CancelInvoke("UpdateLabel");
			}

			label.alpha = targetAlpha;
		}
	}

	/// <summary>
	/// Whether the the player can establish an embassy (get a peace offer from the faction occupying this region)
	/// </summary>

	bool canEstablishEmbassy
	{
		// Needs a ship out of combat, docked at a neutral town in a zone where the player's
		// faction owns no towns. The docked town's faction must own more than two towns and be
		// dominant. The stored "em" value must be below the server time in seconds, and
		// ChallengeZone pushes that value 7200 s ahead after use.
		get
		{
			if (GameWorld.region == null) return false;
			if (GameConfig.alwaysAtWar) return false;
			if (GameZone.isSafe) return false;
			if (MyPlayer.activeFaction == 0) return false;

			return (MyPlayer.ownedShip != null) && (MyPlayer.dockedTown != null) && !MyPlayer.ownedShip.isInCombat &&
			MyPlayer.GetReaction(MyPlayer.dockedTown) == GameConfig.Reaction.Neutral &&
			GameTown.Count(MyPlayer.activeFaction) == 0 &&
			GameTown.Count(MyPlayer.dockedTown.factionID) > 2 &&
			MyPlayer.dockedTown.factionID == GameTown.GetDominantFaction(false) &&
			MyPlayer.Get("em", 0L) < (TNManager.serverTime / 1000);
		}
	}

	/// <summary>
	/// Update the contested button.
	/// </summary>

	void UpdateContestedButton ()
	{
		// The label matches the action ChallengeZone will take for the same eligibility check.
		if (canEstablishEmbassy)
		{
			contestLabel.text = Localization.Get("Establish an Embassy");
		}
		else
		{
			contestLabel.text = Localization.Get("Contest the Area");
		}
	}

	/// <summary>
	/// Whether there are other factions in this region (including pirates).
	/// </summary>

	static void OtherFactionsPresent (out bool pirates, out bool others)
	{
		// Towns of the player's active faction are skipped; faction 0 counts as pirates and any
		// other ID counts as others.
		pirates = false;
		others = false;
		int faction = MyPlayer.activeFaction;

		for (int i = 0; i < GameTown.list.size; ++i)
		{
			int f = GameTown.list[i].factionID;

			if (f == faction) continue;

			if (f == 0)
			{
				pirates = true;
			}
			else
			{
				others = true;
			}
		}
	}

	void UpdateLabel ()
	{
		float timer = GameZone.contestedTime;

		// Keeps the button label in step with embassy eligibility while the label is being
		// refreshed.
		UpdateContestedButton();

		// The timer's sign picks the mode: zero means controlled, negative means locked with the
		// absolute value as time left, and positive means contested.
		if (timer == 0f)
		{
			string text = Localization.Get("Controlled by");

			label.text = string.Format(text, Localization.Get("Fac" + GameTown.GetDominantFaction(false)));
			label.enabled = true;
		}
		else if (timer < 0f)
		{
			string text = Localization.Get("Locked zone");
			timer = -timer;

			int minutes = Mathf.FloorToInt(timer / 60f);
			// For example, 125.7 s gives minutes 2 and seconds 5, shown as "2:05".
			int seconds = Mathf.FloorToInt(timer - minutes * 60);
			string time = minutes + ":" + (seconds < 10 ? "0" + seconds : seconds.ToString());
			label.text = string.Format(text, Localization.Get("Fac" + GameTown.GetDominantFaction(false)), time);
			label.enabled = true;
		}
		else
		{
			int minutes = Mathf.FloorToInt(timer / 60f);
			int seconds = Mathf.FloorToInt(timer - minutes * 60);
			string time = minutes + ":" + (seconds < 10 ? "0" + seconds : seconds.ToString());
			label.text = string.Format(Localization.Get("Contested zone"), time);
			label.enabled = true;
		}
	}

	/// <summary>
	/// Update the colored bar, splitting it up into a bunch of sprites per faction.
	/// </summary>

	void UpdateBars ()
	{
		int total = GameTown.list.size;

		// With no towns, every bar sprite is destroyed and the list emptied.
		if (total == 0)
		{
			if (mSprites.size != 0)
			{
				for (int i = 0; i < mSprites.size; ++i)
				{
					Destroy(mSprites[i].sprite.gameObject);
				}
				mSprites.Clear();
			}
		}
		else
		{
			int fullWidth = indicator.width;
			int height = indicator.height;
			float offset = 0f;

			// Entries are town counts indexed by faction ID; the number of nonzero entries is how
			// many sprites are needed.
			int[] factions = GameTown.CountAll(false);
			int factionCount = 0;
			for (int i = 0, imax = factions.Length; i < imax; ++i) if (factions[i] > 0) ++factionCount;

			// Surplus sprites are removed from the end and missing ones appended; survivors are
			// reused and recolored below.
			if (factionCount != mSprites.size)
			{
				while (mSprites.size > factionCount)
				{
					int index = mSprites.size - 1;
					Entry ent = mSprites[index];
					Destroy(ent.sprite.gameObject);
					mSprites.RemoveAt(index);
				}

				while (mSprites.size < factionCount)
				{
					Entry ent = new Entry();
					ent.sprite = NGUITools.AddSprite(spriteParent, atlas, spriteName, 10);
					ent.sprite.pivot = UIWidget.Pivot.TopLeft;
					ent.sprite.height = height;
					ent.sprite.cachedTransform.localPosition = Vector3.zero;
					mSprites.Add(ent);
				}
			}

			// Update the entries
			for (int i = 0, imax = factions.Length, spriteIndex = 0; i < imax; ++i)
			{
				int count = factions[i];
				if (count == 0) continue;

				// spriteIndex only advances for factions with towns, so sprite k belongs to the k-th such
				// faction in ID order.
				Entry e = mSprites[spriteIndex++];

				// Update the faction color
				if (e.factionID != i)
				{
					e.factionID = i;
					e.sprite.color = GameConfig.GetFactionColor(i);
				}

				// Position the sprite
				Transform t = e.sprite.cachedTransform;
				Vector3 pos = t.localPosition;
				pos.x = offset;
				t.localPosition = pos;

				// Update the width of the sprite
				e.sprite.width = Mathf.RoundToInt((float)fullWidth * count / total);
				// For example, a width of 300 and 5 towns split 3 and 2 give widths 180 and 120,
				// with the second sprite starting at x 180.
				offset += e.sprite.width;
			}
		}
	}

	/// <summary>
	/// Callback -- zone control label at the bottom of the game was clicked.
	/// </summary>

	void ChallengeZone ()
	{
		if (canEstablishEmbassy)
		{
			UIDialogWindow.Show(Localization.Get("Establish an Embassy"), Localization.Get("Embassy Info"), delegate ()
			{
				// Eligibility is checked again when the dialog is confirmed, since the state can
				// change while the dialog is open.
				if (canEstablishEmbassy)
				{
					// Stores the server time in seconds plus 7200, so canEstablishEmbassy stays
					// false for the next 7200 s.
					MyPlayer.Set("em", (TNManager.serverTime / 1000) + 7200);
					MyPlayer.dockedTown.EstablishEmbassy(MyPlayer.activeFaction);
				}
			}, null);
		}
		else if (!GameZone.piratesDefeated)
		{
			// No dialog appears while pirates remain; only a status message.
			UIStatusBar.ShowLocalized("Pirates about");
		}
		else
		{
			UIDialogWindow.Show(Localization.Get("Contest the Area"), Localization.Get("Contest Info"), delegate ()
			{
				if (issueChallenge != null)
				{
					issueChallenge();
				}
				else
				{
					GameZone.BeginContest();
				}
			}, null);
		}
	}
}
