/*
 * Drives a floating name tag for one GameUnit: the name with rank marks, a country flag, a star or
 * kill label and a 20-dot health bar, all following the unit through UIFollowTarget. Two
 * countdowns decide visibility: mShowAllTime keeps the whole tag shown and mShowNameTime keeps the
 * name shown. Hovering, coming into view, visible HUD text, health changes and alwaysVisible raise
 * each timer to at least 3 seconds. Update fades every part toward shown or hidden, and does not
 * reveal the name of invisible or fogged units unless the player has true sight.
 */
using UnityEngine;

/// <summary>
/// This script should be attached to the root of the nametag / tooltip prefab.
/// </summary>

[RequireComponent(typeof(UIRect))]
[RequireComponent(typeof(UIFollowTarget))]
public class UIGameUnitHud : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance to build health text; cleared before each use.
    /// </summary>
    static System.Text.StringBuilder mSb = new System.Text.StringBuilder();

    public GameUnit unit;
    public UILabel nameLabel;
    public UILabel healthLabel;
    public UILabel starLabel;
    public UISprite country;
    public HUDText hudText;
    public bool alwaysVisible = false;

    /// <summary>
    /// Health gradient from empty to full; any length of one or more works with the indexing in
    /// Update.
    /// </summary>
    public Color[] hpColors = new Color[] { Color.red, Color.yellow, Color.green };

    [System.NonSerialized] UIRect mRect;
    [System.NonSerialized] UIFollowTarget mFollow;
    /// <summary>
    /// Last seen values; -1 makes the first comparison in Update refresh.
    /// </summary>
    [System.NonSerialized] int mLastFaction = -1;
    [System.NonSerialized] int mLastKillCount = -1;
    [System.NonSerialized] float mLastHP = -1f;
    /// <summary>
    /// Seconds left to show the whole tag and the name; they count down in Update only while the
    /// follow target is visible.
    /// </summary>
    [System.NonSerialized] float mShowAllTime = 0f;
    [System.NonSerialized] float mShowNameTime = 0f;

    /// <summary>
    /// Marks rank with stars around the name: adversary ships or boss tier above 2 get three, tier
    /// 2 gets two, tier 1 gets one; other ships and non-ships show the plain name. Example: a
    /// tier-2 ship named Raven shows "** Raven **".
    /// </summary>
    public void UpdateNameTag ()
    {
        if (nameLabel != null)
        {
            GameShip ship = unit as GameShip;

            if (ship != null && (ship.adversary != 0 || ship.bossTier > 2))
            {
                nameLabel.text = "*** " + unit.name + " ***";
                return;
            }
            
            if (ship != null && ship.bossTier == 2)
            {
                nameLabel.text = "** " + unit.name + " **";
            }
            else if (ship != null && ship.bossTier == 1)
            {
                nameLabel.text = "* " + unit.name + " *";
            }
            else
            {
                nameLabel.text = unit.name;
            }
        }
    }

    void Start ()
    {
        // Without a unit, only this component is removed; the game object stays.
        if (unit)
        {
            UpdateNameTag();
            
            mRect = GetComponent<UIRect>();
            mFollow = GetComponent<UIFollowTarget>();
            // Coming into view refreshes the name and restarts the timers.
            mFollow.onChange = OnVisibilityChange;

            if (unit.player == null)
            {
                country.enabled = false;
            }
            else
            {
                string cc = unit.player.countryCode;

                if (string.IsNullOrEmpty(cc))
                {
                    country.enabled = false;
                }
                else
                {
                    country.spriteName = cc;
                    country.enabled = true;
                }
            }

            // Starts transparent; the Update call below applies the first state at once.
            mRect.alpha = 0f;

            UIEventListener el = UIEventListener.Get(unit.gameObject);
            // Assignment replaces any onHover already set on the unit's listener.
            el.onHover = OnHover;

            Update();
        }
        else Destroy(this);
    }

    void OnVisibilityChange (bool vis)
    {
        if (unit != null) UpdateNameTag();
        if (vis) ResetTimers();
    }

    void ResetTimers ()
    {
        // Raises each timer to at least 3 seconds without cutting a longer one: 1.2 seconds left
        // becomes 3, 5 stays 5.
        mShowAllTime = Mathf.Max(3f, mShowAllTime);
        mShowNameTime = Mathf.Max(3f, mShowNameTime);
    }

    public void OnHover (GameObject go, bool isOver)
    {
        if (isOver)
        {
            UpdateNameTag();

            // Without true sight, hovering an invisible unit or one under fog influence above 0.25
            // leaves the timers alone.
            if (!MyPlayer.hasTrueSight)
            {
                if (unit.HasBuff<BuffInvisibility>()) return;
                if (FogEffect.GetInfluence(unit.position) > 0.25f) return;
            }

            ResetTimers();
        }
    }

    void Update ()
    {
        if (!unit)
        {
            // Removes the whole tag once the unit is destroyed.
            Destroy(gameObject);
            return;
        }

        GameBuilding b = unit as GameBuilding;
        // A building with secondaryHealth below 1 shows that value instead of its health, and the
        // tag stays shown.
        float hp = (b != null && b.secondaryHealth < 1f) ? b.secondaryHealth : unit.health; 

        if (alwaysVisible)
        {
            ResetTimers();
        }
        else if (b != null && b.secondaryHealth < 1f)
        {
            mShowAllTime = Mathf.Max(3f, mShowAllTime);
        }

        // Faction colors are read only when the faction changes; a missing faction keeps the
        // previous gradient.
        if (mLastFaction != unit.factionID)
        {
            mLastFaction = unit.factionID;
            TNet.DataNode fac = GameConfig.GetFaction(unit.factionID);
            if (fac != null)
            {
                nameLabel.gradientTop = fac.GetChild<Color>("name0");
                nameLabel.gradientBottom = fac.GetChild<Color>("name1");
                nameLabel.effectColor = fac.GetChild<Color>("name2");
            }
        }

        if (starLabel != null)
        {
            if (unit.HasBuff<BuffImprove>())
            {
                BuffImprove buff = unit.GetComponent<BuffImprove>();
                // Strength 15 shows one mark, 30 shows two, and any other value shows three.
                int strength = Mathf.RoundToInt(buff.strength);
                if (strength == 15)
                {
                    starLabel.text = "(D)";
                }
                else if (strength == 30)
                {
                    starLabel.text = "(D)(D)";
                }
                else
                {
                    starLabel.text = "(D)(D)(D)";
                }
                // Makes the kill text rebuild once the buff ends.
                mLastKillCount = -1;
            }
            else
            { 
                int kills = unit.killCount;

                if (mLastKillCount != kills)
                {
                    mLastKillCount = kills;

                    // More than five kills shows a single "(SK)" label; otherwise one asterisk per
                    // kill, so 3 kills give "***".
                    if (kills > 5)
                    {
                        starLabel.text = "(SK)";
                    }
                    else
                    {
                        string txt = string.Empty;

                        for (int i = 0; i < kills && i < 5; ++i)
                        {
                            txt += '*';
                        }

                        starLabel.text = txt;
                    }
                }
            }
        }

        var alpha = mRect.alpha;
        var trueSight = MyPlayer.hasTrueSight;

        if (mFollow.isVisible)
        {
            // The name may show with true sight, or when the unit is not invisible and fog
            // influence is below 0.25.
            bool showName = trueSight || (!unit.HasBuff<BuffInvisibility>() && (FogEffect.GetInfluence(unit.position) < 0.25f));
            bool isHovered = (UICamera.hoveredObject == unit.gameObject);

            // Visible HUD text, or hovering a unit whose name may show, keeps both timers at 3
            // seconds or more.
            if (hudText.isVisible || (showName && isHovered)) ResetTimers();

            var rt = Time.deltaTime;
            // Buildings always count as active; other units use isActive.
            var isActive = (unit is GameBuilding || unit.isActive);
            bool nameShown = false;

            // If there is some show timer left
            if (mShowNameTime > 0f)
            {
                // Name tag is visible always until all other damage numbers from this unit were spent
                if (isHovered || !hudText.isVisible)
                {
                    if (showName && isActive)
                    {
                        // While the whole tag is transparent, the name snaps to full and its timer
                        // is not spent.
                        if (alpha == 0f)
                        {
                            nameLabel.alpha = 1f;
                        }
                        else
                        {
                            // Eases up by rt * 5 and spends the name timer only while the tag
                            // itself is partly visible.
                            var val = Mathf.Lerp(nameLabel.alpha, 1f, rt * 5f);
                            nameLabel.alpha = (val > 0.999f) ? 1f : val;
                            mShowNameTime -= rt;
                        }

                        if (country.enabled) country.UpdateAnchors();
                        nameShown = true;
                    }
                }
            }

            // Hide the name
            if (!nameShown && nameLabel.alpha > 0f)
            {
                // Fades out faster (rt * 8) than it fades in (rt * 5), snapping to 0 below 0.001.
                var val = Mathf.Lerp(nameLabel.alpha, 0f, rt * 8f);
                nameLabel.alpha = (val < 0.001f) ? 0f : val;

                if (country.enabled) country.UpdateAnchors();
            }

            // If there is some show timer left
            if (mShowAllTime > 0f)
            {
                // Show the effect
                alpha = Mathf.Lerp(alpha, 1f, rt * 5f);
                mRect.alpha = (alpha > 0.999f) ? 1f : alpha;
                mShowAllTime -= rt;
            }
            else if (alpha > 0f)
            {
                // Hide the effect
                alpha = Mathf.Lerp(alpha, 0f, rt * 8f);
                mRect.alpha = (alpha < 0.001f) ? 0f : alpha;
            }

            if (healthLabel != null)
            {
                var t = healthLabel.alpha;

                // The bar shows only for damaged, active units; full health or an inactive unit
                // fades it out.
                if (hp < 1f && isActive)
                {
                    // Update the health bar
                    if (mLastHP != hp)
                    {
                        // Any health change keeps the whole tag shown for at least 3 seconds.
                        mShowAllTime = Mathf.Max(3f, mShowAllTime);
                        mLastHP = hp;
                        // Example with the default three colors: hp 0.75 gives f 1.5 and idx 1,
                        // halfway from yellow to green, (0.5, 1, 0); hp 0.25 gives halfway from
                        // red to yellow, (1, 0.5, 0). A negative hp puts idx below 0 and keeps the
                        // first color.
                        float f = hp * (hpColors.Length - 1);
                        int idx = Mathf.FloorToInt(f);
                        Color c = hpColors[0];

                        if (idx >= 0)
                        {
                            if (idx + 1 < hpColors.Length)
                            {
                                float lerp = f - idx;
                                c = Color.Lerp(hpColors[idx], hpColors[idx + 1], lerp);
                            }
                            else if (idx < hpColors.Length)
                            {
                                c = hpColors[idx];
                            }
                            else
                            {
                                c = hpColors[hpColors.Length - 1];
                            }
                        }

                        // Different colors tint differently, so make sure the colors used are consistent in brightness
                        float val = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
                        // Scales so the brightest channel is 1: (0.5, 0.25, 0) becomes (1, 0.5,
                        // 0); near-black colors are left as they are.
                        if (val > 0.01f) { val = 1f / val; c.r *= val; c.g *= val; c.b *= val; }

                        // Builds 20 dots: round(hp * 20) in the health color and the rest in dark
                        // grey. hp 0.43 gives 9 colored and 11 grey dots; a negative hp gives all
                        // grey.
                        int ct = Mathf.Max(0, Mathf.RoundToInt(hp * 20f));
                        mSb.Length = 0;
                        mSb.Append("[");
                        mSb.Append(NGUIText.EncodeColor(c));
                        mSb.Append("]");
                        for (int i = 0; i < ct; ++i) mSb.Append(".");
                        mSb.Append("[333333]");
                        for (int i = ct; i < 20; ++i) mSb.Append(".");
                        healthLabel.text = mSb.ToString();
                    }

                    if (t != 1f)
                    {
                        t = Mathf.Lerp(t, 1f, rt * 5f);
                        if (t > 0.999f) t = 1f;
                        healthLabel.alpha = t;
                    }
                }
                else if (t != 0f)
                {
                    t = Mathf.Lerp(t, 0f, rt * 5f);
                    if (t < 0.001f) t = 0f;
                    healthLabel.alpha = t;
                }
            }
        }
        else
        {
            // Out of view, fades the tag and the name without touching the timers.
            Hide();
        }
    }

    void Hide()
    {
        var alpha = mRect.alpha;
        float rt = Time.deltaTime;
        if (alpha > 0f)
        {
            alpha = Mathf.Lerp(alpha, 0f, rt * 8f);
            mRect.alpha = (alpha < 0.001f) ? 0f : alpha;
        }

        if (nameLabel.alpha > 0f)
        {
            var val = Mathf.Lerp(nameLabel.alpha, 0f, rt * 8f);
            nameLabel.alpha = (val < 0.001f) ? 0f : val;
        }
    }
}
