/*
 * Tints a button's text and child sprites between an idle and an active color as it is pressed,
 * with optional toggle behaviour and radio groups. Two static registries are kept: every enabled
 * button, so setAllInactive can reset them all, and buttons grouped by RadioName, so activating
 * one returns the others in its group to idle. Buttons join the registries in OnEnable and leave
 * them in OnDisable. A button marked not enabled shows a half-transparent idle color and ignores
 * active and inactive changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorButton : MonoBehaviour {

    public tk2dTextMesh tex;
    public bool toggle;

    public Color idleColor = Color.black;
    public Color activeColor = Color.white;

    private Color disabledColor = Color.white;

    public string RadioName = string.Empty;

    public bool UseDefaultColors = true;
    public bool isEnabled = true;

    private tk2dUIItem trigger;

    private bool isActive;

    /// <summary>
    /// Shared by all instances; an emptied group list stays in the dictionary and is refilled when
    /// a button with that name is enabled again.
    /// </summary>
    static Dictionary<string, List<ColorButton>> radioDict = new Dictionary<string, List<ColorButton>>();

    tk2dSprite[] icons;
    static List<ColorButton> allActive = new List<ColorButton>();

    public static void setAllInactive()
    {
        foreach (ColorButton b in allActive)
        {
            b.setInactive();
        }
    }

    void setIconColor(Color col)
    {
        if (icons != null)
        {
            foreach (tk2dSprite s in icons)
            {
                // Sprites whose name contains circleBg, or that are tagged UnTintable, keep their
                // own color.
                if (s.name.IndexOf("circleBg") == -1)
                {
                    if (s.tag != "UnTintable")
                    {
                        s.color = col;
                    }
                }
            }

        }
    }

    void OnEnable()
    {
        allActive.Add(this);

        trigger = GetComponent<tk2dUIItem>();

        // Global GuiColors replace the inspector colors only when UseDefaultColors is set and a
        // GuiColors instance exists at enable time.
        if (UseDefaultColors && GuiColors.ActiveInstance != null)
        {
            idleColor = GuiColors.ActiveInstance.ColorButtonOff;
            activeColor = GuiColors.ActiveInstance.ColorButtonOn;

        }
        disabledColor = idleColor;
        // Idle color at half its alpha, so an opaque black idle color gives black at alpha 0.5.
        disabledColor.a *= 0.5f;

        icons = GetComponentsInChildren<tk2dSprite>();

        if (tex != null)
        {
            if (isEnabled)
                tex.color = idleColor;
            else
                tex.color = disabledColor;
        }
        if (isEnabled)
            setIconColor(idleColor);
        else
            setIconColor(disabledColor);

        if (RadioName != string.Empty)
        {
            if (!radioDict.ContainsKey(RadioName))
            {
                var newRadioItem = new List<ColorButton>();

                newRadioItem.Add(this);

                radioDict[RadioName] = newRadioItem;
            }
            else
            {
                radioDict[RadioName].Add(this);
            }

        }

        setInactive();

        if (trigger != null)
        {
            trigger.OnClick += onTriggerClick;
            trigger.OnDown += onTriggerDown;
            trigger.OnUp += onTriggerUp;
        }
    }

    /// <summary>
    /// For a toggle the flag flips on every press: the first press sets it true so onTriggerUp
    /// keeps the active color, the second sets it false so release returns to idle.
    /// </summary>
    void onTriggerDown()
    {

        setActive();

        if (toggle)
        {
            isActive = !isActive;
        }
    }

    void onTriggerClick()
    {

    }

    public void setEnabled(bool val)
    {
        isEnabled = val;
        // Re-reads the child sprites so icons added since enabling are recolored too.
        icons = GetComponentsInChildren<tk2dSprite>();
        if (val)
        {
            if (tex != null)
                tex.color = idleColor;

            setIconColor(idleColor);
        }
        else
        {
            if (tex != null)
                tex.color = disabledColor;

            setIconColor(disabledColor);

        }

    }

    public void setInactive()
    {
        if (!isEnabled) return;

        if (tex != null)
            tex.color = idleColor;

        setIconColor(idleColor);
        isActive = false;
    }

    public void setActive()
    {
        if (!isEnabled) return;

        if (tex != null)
            tex.color = activeColor;
        setIconColor(activeColor);

        if (RadioName != string.Empty && radioDict.ContainsKey(RadioName))
        {
            List<ColorButton> radioButtons = radioDict[RadioName];

            foreach (ColorButton b in radioButtons)
            {
                if (b != this)
                    b.setInactive();
            }
        }
    }

    void onTriggerUp()
    {
        if (toggle)
        {
            if (isActive) return;
        }

        setInactive();
    }

    void OnDisable()
    {
        allActive.Remove(this);

        if (trigger != null)
        {
            trigger.OnClick -= onTriggerClick;
            trigger.OnDown -= onTriggerDown;
            trigger.OnUp -= onTriggerUp;
        }

        if (RadioName != string.Empty && radioDict.ContainsKey(RadioName))
        {
            List<ColorButton> radioButtons = radioDict[RadioName];
            radioButtons.Remove(this);
        }
    }
}
