/*
 * Turns an NGUI key binding into one the player can reassign, storing each key as a string under a
 * Keybindings child of TNManager.playerDataNode, with one regular entry and one controller entry
 * per action. Reading or writing savedKeyBinding first loads the stored keys once, seeding
 * defaults when groups are absent. Writing updates the data node, re-caches both keys, flags the
 * player for sync and save, and refreshes the caption. Rebinding starts from a right-click popup
 * or a direct Rebind call, which makes this instance the single static listener; Update then
 * captures the next key, or clears the binding on Escape, right mouse or JoystickButton4/5.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Key binding that the player can rebind, saved in the player's data.
/// </summary>

public class UIGameKeyBinding : UIKeyBinding
{
	/// <summary>
	/// Raised after a rebind sets or clears the key, once the new value is stored.
	/// </summary>
	public delegate void OnChange ();

    public UILabel caption;

	/// <summary>
	/// Name shown in status messages; when null, the rebind prompt uses regularBinding as is and
	/// the set and clear messages use its localized text.
	/// </summary>
	[System.NonSerialized] public string visibleName;
    /// <summary>
    /// Child name under Keybindings for keyboard and mouse; controllerBinding is the one used under
    /// the controller scheme, and when it is empty the regular key serves both schemes.
    /// </summary>
    public string regularBinding;
    public string controllerBinding;

    /// <summary>
    /// Set in Start; when a UISkillIcon sits on the same object, right-click does not open the
    /// rebind popup.
    /// </summary>
    [System.NonSerialized] UISkillIcon mIcon;
    /// <summary>
    /// Guards the lazy first load, done by savedKeyBinding or Start, whichever runs first.
    /// </summary>
    [System.NonSerialized] bool mLoaded = false;
    /// <summary>
    /// Cached keys: mKey0 from regularBinding, mKey1 from controllerBinding, or a copy of mKey0
    /// when there is no controller entry.
    /// </summary>
    [System.NonSerialized] KeyCode mKey0 = KeyCode.None;
    [System.NonSerialized] KeyCode mKey1 = KeyCode.None;
    /// <summary>
    /// Frame in which Rebind was called; input in that frame is not taken as the new key.
    /// </summary>
    [System.NonSerialized] int mStartFrame = 0;

    public OnChange onChange;

    /// <summary>
    /// The one binding currently waiting for a key; starting a rebind on another instance replaces
    /// it.
    /// </summary>
    public static UIGameKeyBinding rebind = null;
    /// <summary>
    /// Key just assigned by a rebind; listening ends when this key is released.
    /// </summary>
    static KeyCode cancelKey = KeyCode.None;

    /// <summary>
    /// Example: setting "SkillRepair" gives regularBinding "SkillRepair" and controllerBinding
    /// "SkillRepair Controller", matching the default entry names.
    /// </summary>
    public string bindingName { set { regularBinding = value; controllerBinding = value + " Controller"; } }
    /// <summary>
    /// Entry that the savedKeyBinding setter writes or removes: the controller name only under the
    /// controller scheme and only when one is defined.
    /// </summary>
    string activeBindingName { get { return (UICamera.currentScheme != UICamera.ControlScheme.Controller || string.IsNullOrEmpty(controllerBinding)) ? regularBinding : controllerBinding; } }

    /// <summary>
    /// Saved key binding.
    /// </summary>

    public KeyCode savedKeyBinding
    {
        get
        {
			if (!mLoaded)
			{
				mLoaded = true;
				UpdateKeyBindings();
			}
			// The controller scheme reads mKey1; every other scheme reads mKey0.
			return (UICamera.currentScheme != UICamera.ControlScheme.Controller) ? mKey0 : mKey1;
        }
        set
        {
			if (!mLoaded)
			{
				mLoaded = true;
				UpdateKeyBindings();
			}

            // None removes the entry rather than storing the text "None"; a missing entry reads
            // back as KeyCode.None in GetKeyCode.
            if (value == KeyCode.None)
            {
                var node = TNManager.playerDataNode.GetChild("Keybindings");
                if (node != null) node.RemoveChild(activeBindingName);
            }
            else
            {
                // The true argument creates Keybindings when absent, so the first saved key can be
                // written.
                var node = TNManager.playerDataNode.GetChild("Keybindings", true);
                node.SetChild(activeBindingName, value.ToString());
            }

            // Re-reads both keys from the node so the cache matches what was just written, then
            // redraws the caption and the key code.
            Cache();
            MyPlayer.syncNeeded = true;
			MyPlayer.saveNeeded = true;
			UpdateSelf();
        }
    }

    /// <summary>
    /// Register the event listeners and sanitize the values.
    /// </summary>

    protected override void Start()
    {
        base.Start();
        mIcon = GetComponent<UISkillIcon>();
		if (!mLoaded)
		{
			mLoaded = true;
			UpdateKeyBindings();
		}
    }

    /// <summary>
    /// Resets the cache, fills in default bindings by group and re-caches. Each group is detected
    /// by one entry: the Keybindings node itself, then Map, then SkillRepair Controller. When that
    /// entry is missing, the group's AddMissingChild calls run and a save is requested, so clearing
    /// Map or SkillRepair Controller makes the next call run that group again.
    /// </summary>
    public void UpdateKeyBindings()
    {
        mKey0 = KeyCode.None;
        mKey1 = KeyCode.None;

        var bindings = TNManager.playerDataNode.GetChild("Keybindings");

        if (bindings == null)
        {
            bindings = TNManager.playerDataNode.GetChild("Keybindings", true);

            bindings.AddMissingChild("SkillRepair", "R");
            bindings.AddMissingChild("SkillNormalVolley", "V");
            bindings.AddMissingChild("SkillAimedVolley", "V");
            bindings.AddMissingChild("SkillRecklessVolley", "V");
            bindings.AddMissingChild("SkillHaste", "H");
            bindings.AddMissingChild("SkillChainShot", "C");
            bindings.AddMissingChild("SkillInferno", "Q");
            bindings.AddMissingChild("SkillPoison", "E");
            bindings.AddMissingChild("SkillFog", "F");
            bindings.AddMissingChild("SkillDeflect", "G");
            bindings.AddMissingChild("SkillImprove", "B");
            MyPlayer.saveNeeded = true;
        }

        if (bindings.GetChild("Map") == null)
        {
            bindings.AddMissingChild("Map", "M");
            bindings.AddMissingChild("Inventory", "I");
            bindings.AddMissingChild("Talents", "K");
            bindings.AddMissingChild("Fast Travel", "T");
            bindings.AddMissingChild("Players", "Tab");
            MyPlayer.saveNeeded = true;
        }

        if (bindings.GetChild("SkillRepair Controller") == null)
        {
            bindings.AddMissingChild("SkillRepair Controller", "JoystickButton0");
            bindings.AddMissingChild("SkillNormalVolley Controller", "JoystickButton1");
            bindings.AddMissingChild("SkillAimedVolley Controller", "JoystickButton1");
            bindings.AddMissingChild("SkillRecklessVolley Controller", "JoystickButton1");
            bindings.AddMissingChild("SkillInferno Controller", "JoystickButton2");
            bindings.AddMissingChild("SkillPoison Controller", "JoystickButton3");
            MyPlayer.saveNeeded = true;
        }

        if (bindings != null)
        {
            Cache();
			UpdateSelf();
		}
    }

    /// <summary>
    /// Reads the keys without adding defaults; when Keybindings is absent, the previous cached
    /// values stay.
    /// </summary>
    void Cache()
    {
        var bindings = TNManager.playerDataNode.GetChild("Keybindings");

        if (bindings != null)
        {
            mKey0 = GetKeyCode(bindings, regularBinding);
            mKey1 = !string.IsNullOrEmpty(controllerBinding) ? GetKeyCode(bindings, controllerBinding) : mKey0;
        }
    }

    /// <summary>
    /// Parses a stored name such as "Tab" or "JoystickButton0" into a KeyCode; a missing entry, a
    /// non-string value or a name that Enum.Parse rejects all yield KeyCode.None.
    /// </summary>
    static KeyCode GetKeyCode (DataNode node, string bindingName)
    {
        node = node.GetChild(bindingName);

        if (node != null && node.value is string)
        {
            try
            {
                return (KeyCode)System.Enum.Parse(typeof(KeyCode), (string)node.value);
            }
            catch (System.Exception)
            {
            }
        }
        return KeyCode.None;
    }

    /// <summary>
    /// Track the current control scheme, and update the button appropriately.
    /// </summary>

    protected override void OnEnable ()
    {
		base.OnEnable();
        UICamera.onSchemeChange += UpdateSelf;
    }

    /// <summary>
    /// Track the current control scheme, and update the button appropriately.
    /// </summary>

    protected override void OnDisable ()
    {
		base.OnDisable();
        // Removing the handler here balances OnEnable, so the static event stops calling a
        // disabled binding.
        UICamera.onSchemeChange -= UpdateSelf;
    }

    /// <summary>
    /// Update the visible key caption in the label.
    /// </summary>

    void UpdateSelf ()
    {
        // Reading savedKeyBinding here also triggers the first load when needed.
        var key = savedKeyBinding;

        // While the skill bar is being edited with a controller, the binding has no key and its
        // caption is greyed.
        if (UISkillBar.isEditing && UICamera.currentScheme == UICamera.ControlScheme.Controller)
        {
            keyCode = KeyCode.None;

            if (key != KeyCode.None)
            {
                if (caption != null)
                {
                    caption.text = NGUITools.KeyToCaption(key);
                    caption.color = new Color(0.35f, 0.35f, 0.35f);
                    caption.symbolStyle = NGUIText.SymbolStyle.Colored;
                }
            }
            else if (caption != null)
            {
                caption.text = string.Empty;
            }
        }
        else
        {
            if (key != KeyCode.None)
            {
                // The key is cleared now and applied one frame later by DelayedKeyChange, so the
                // binding has no key in the frame where it changes.
                keyCode = KeyCode.None;
                StartCoroutine(DelayedKeyChange(key));
            }
            else keyCode = KeyCode.None;

            if (caption != null)
            {
                if (key != KeyCode.None)
                {
                    caption.text = NGUITools.KeyToCaption(key);
                    caption.color = Color.white;
                    caption.symbolStyle = NGUIText.SymbolStyle.Normal;
                }
                else caption.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Waits one frame through yield return null, then sets the key code; it is started only from
    /// UpdateSelf.
    /// </summary>
    System.Collections.IEnumerator DelayedKeyChange (KeyCode key)
    {
        yield return null;
        keyCode = key;
    }

	void CancelRebind ()
	{
		rebind = null;
		cancelKey = KeyCode.None;
	}

    /// <summary>
    /// Check to see if we should rebind the value.
    /// </summary>

    protected override void Update ()
    {
        // Setting a key does not end listening; listening ends once that key is released, and the
        // reset runs through a short Invoke instead of inline.
        if (rebind == this && cancelKey != KeyCode.None && UICamera.GetKeyUp(cancelKey))
		{
			Invoke("CancelRebind", 0.001f);
		}
		else if (rebind == this && mStartFrame != Time.frameCount && Input.anyKeyDown)
        {
            string visible = visibleName ?? Localization.Get(regularBinding);

            // Escape, right mouse and JoystickButton4/5 clear the binding instead of being bound;
            // rebind is dropped before the write.
            if (UICamera.GetKeyDown(KeyCode.Escape) ||
                UICamera.GetKeyDown(KeyCode.Mouse1) ||
                UICamera.GetKeyDown(KeyCode.JoystickButton4) ||
                UICamera.GetKeyDown(KeyCode.JoystickButton5))
            {
                rebind = null;
                savedKeyBinding = KeyCode.None;
                if (onChange != null) onChange();
                string msg = Localization.Format("Key Binding Cleared", "[ffcc00]" + visible + "[-]");
                UIStatusBar.Show(msg, 2f);
            }
            else
            {
                // A left click is never bound, and listening continues.
                if (UICamera.GetKeyDown(KeyCode.Mouse0)) return;

                // Takes the first key in NGUITools.keys that went down this frame; keys not in
                // that list cannot be bound, and listening continues.
                for (int i = 0, imax = NGUITools.keys.Length; i < imax; ++i)
                {
                    KeyCode key = NGUITools.keys[i];

                    if (UICamera.GetKeyDown(key))
                    {
                        savedKeyBinding = key;
                        if (onChange != null) onChange();
                        string msg = Localization.Format("Key Binding Set", "[ffcc00]" + NGUITools.KeyToCaption(key) + "[-]", "[ffcc00]" + visible + "[-]");
                        UIStatusBar.Show(msg, 2f);
                        cancelKey = key;
                        break;
                    }
                }
            }
        }
        else if (!UICamera.inputHasFocus && (UICamera.disableController || keyCode < KeyCode.JoystickButton0))
        {
            // Normal key handling runs only with no text input focused, with controller input
            // disabled or a key below JoystickButton0 in KeyCode (keyboard and mouse codes), and
            // not while the skill bar is edited.
            if (!UISkillBar.isEditing)
            {
                base.Update();
            }
        }
    }

    protected override void OnBindingPress (bool isPressed)
    {
        UIProTip.Show(33, null);
        base.OnBindingPress(isPressed);
    }

    /// <summary>
    /// When right-clicked, show the key binding option popup list.
    /// </summary>

    void OnClick () { if (UICamera.currentTouchID == -2 && mIcon == null) { NGUITools.PlaySound(GameAudio.instance.tap); ShowRebindOption(); } }

    /// <summary>
    /// Reached from OnClick on a right-click (NGUI touch ID -2). Fills the shared popup from
    /// UIGameWindow with a single Rebind entry; EventDelegate.Set replaces earlier onChange
    /// handlers, so only this binding receives the choice. Does nothing without a game window.
    /// </summary>
    public void ShowRebindOption ()
    {
        UIPopupList ls = UIGameWindow.popupList;

        if (ls != null)
        {
            ls.Clear();
            ls.AddItem(Localization.Get("Key Binding"), "Rebind");
            EventDelegate.Set(ls.onChange, OnPopupItem);
            ls.Show();
        }
    }

    void OnPopupItem ()
    {
        // Only the "Rebind" item starts listening; the selection is cleared either way.
        string val = UIPopupList.current.data as string;
        if (val == "Rebind") Rebind();
        UICamera.selectedObject = null;
    }

    /// <summary>
    /// Ask the widget to listen for a key press.
    /// </summary>

    public void Rebind ()
    {
        UIProTip.Hide(33, true);
        // Makes this the single listening instance and records the frame, so input from this frame
        // is skipped.
        rebind = this;
        mStartFrame = Time.frameCount;
        string visible = visibleName ?? regularBinding;
        UIStatusBar.Show(Localization.Format("Key Binding Info", "[ffcc00]" + visible + "[-]"));
    }
}
