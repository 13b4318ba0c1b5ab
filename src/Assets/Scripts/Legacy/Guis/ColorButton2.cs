/*
 * Colours a button with idle, active and disabled colours, and supports an optional toggle and
 * radio groups keyed by RadioName. Every enabled instance is held in a static list, which lets
 * setAllInactive reset them all, and in its group's list in a static dictionary. OnEnable picks
 * colours, registers the button, hooks the tk2dUIItem events and schedules a fade-out of the label
 * after four seconds. OnDisable undoes the registration and the hooks.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorButton2 : MonoBehaviour {

    public tk2dTextMesh tex;
    public tk2dSprite icon;
    public tk2dSprite background;

    public bool toggle;

    public Color idleColor = Color.black;
    public Color activeColor = Color.white;

    /// <summary>
    /// Set in OnEnable to idleColor at half alpha, e.g. alpha 1 becomes 0.5.
    /// </summary>
    private Color disabledColor = Color.white;

    public string RadioName = string.Empty;

    public bool UseDefaultColors = true;
    private bool isEnabled = true;

    private tk2dUIItem trigger;

    private bool isActive;

    /// <summary>
    /// Group members are added on enable and removed on disable, so only enabled buttons of a group
    /// are reset together.
    /// </summary>
    static Dictionary<string, List<ColorButton2>> radioDict = new Dictionary<string, List<ColorButton2>>();

    /// <summary>
    /// Holds every enabled button, whatever its highlight state.
    /// </summary>
    static List<ColorButton2> allActive = new List<ColorButton2>();

    public static void setAllInactive()
    {
        foreach (ColorButton2 b in allActive)
        {
            b.setInactive();
        }
    }

    void Awake ()
    {
    }

    void setIconColor(Color col)
    {
        icon.color = col;
    }

    void OnEnable()
    {
        // Drops any pending fadeoutText so that only the one scheduled below runs.
        CancelInvoke();

        allActive.Add(this);

        trigger = GetComponent<tk2dUIItem>();

        // With default colours on, the GuiColors values override the inspector colours on every
        // enable.
        if (UseDefaultColors && GuiColors.ActiveInstance != null)
        {
            idleColor =  GuiColors.ActiveInstance.GuiBaseColor;
            activeColor = GuiColors.ActiveInstance.ColorButtonOn;

        }
        disabledColor = idleColor;
        disabledColor.a *= 0.5f;

        if (tex != null) { 
            if(isEnabled)
                tex.color = idleColor; 
            else
                tex.color = disabledColor;

            tex.gameObject.SetActive(true);

            // Called by name; tex needs a CompoundTk2dFader component.
            Invoke("fadeoutText", 4f);
        }
        if(isEnabled)
            setIconColor(idleColor);
        else
            setIconColor(disabledColor);

        if (RadioName != string.Empty)
        {
            if(!radioDict.ContainsKey(RadioName))
            {
                var newRadioItem = new List<ColorButton2> ();

                newRadioItem.Add(this);

                radioDict[RadioName] = newRadioItem;
            }
            else
            {
                radioDict[RadioName].Add(this);
            }
            
        }

        // In the unhighlighted state the text and icon take activeColor and the background
        // idleColor. A disabled button skips this and keeps its dimmed colours.
        setInactive();

        if (trigger != null)
        {
            trigger.OnClick += onTriggerClick;
            trigger.OnDown += onTriggerDown;
            trigger.OnUp += onTriggerUp;
        }
    }

    void fadeoutText()
    {
        tex.GetComponent<CompoundTk2dFader>().FadeOut();
    }
    
    /// <summary>
    /// setActive highlights this button and resets its group partners; a toggle then flips
    /// isActive. The first press sets isActive, so the release keeps the highlight, and a second
    /// press clears it, so the release unhighlights. A button without toggle stays lit until a
    /// partner is pressed or setAllInactive runs.
    /// </summary>
    void onTriggerDown()
    {

        setActive();

        if(toggle) {
            isActive = !isActive;
        }
    }

    void onTriggerClick()
    {

    }

    /// <summary>
    /// Only text and icon change here; the background and isActive keep their values.
    /// </summary>
    public void setEnabled(bool val)
    {
        isEnabled = val;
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

        if( tex != null )
            tex.color = activeColor;

        background.color = idleColor;
        icon.color = activeColor;
        isActive = false;
    }

    private void setActive()
    {
        // Disabled buttons neither light up nor reset their group.
        if (!isEnabled) return;

        if (tex != null)
            tex.color = activeColor;

        background.color = activeColor;

        icon.color = idleColor;

        if (RadioName != string.Empty && radioDict.ContainsKey(RadioName))
        {
            List<ColorButton2> radioButtons = radioDict[RadioName];

            foreach (ColorButton2 b in radioButtons)
            {
                // Partners that are disabled ignore setInactive and keep their colours.
                if(b != this)
                    b.setInactive();
            }
        }
    }

    void onTriggerUp()
    {
        if(toggle) {
            if (isActive) return;

            setInactive();
        }
    }

    void OnDisable()
    {
        // The group's list stays in the dictionary even when empty, ready for the next enable.
        allActive.Remove(this);

        if (trigger != null)
        {
            trigger.OnClick -= onTriggerClick;
            trigger.OnDown -= onTriggerDown;
            trigger.OnUp -= onTriggerUp;
        }

        if (RadioName != string.Empty && radioDict.ContainsKey(RadioName))
        {
            List<ColorButton2> radioButtons = radioDict[RadioName];
            radioButtons.Remove(this);
        }
    }
}
